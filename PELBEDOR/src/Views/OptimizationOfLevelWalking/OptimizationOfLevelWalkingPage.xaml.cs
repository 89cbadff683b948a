/*
 * Configures the shared OptimizationOfLevelWalkingViewModel with a translated title, the logout
 * and navigation buttons, and a status bar with no back button. It then shows
 * OptimizationOfLevelWalkingPageView as the page content.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.OptimizationOfLevelWalking
{
    public class OptimizationOfLevelWalkingPage : VisibilityReportingPelbedorPage
    {




        public OptimizationOfLevelWalkingPage()
        {
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();

            // The view model comes from the app-wide locator, so these settings apply to the
            // instance that other code reads.
            var viewModel = App.ViewModelLocator.OptimizationOfLevelWalkingViewModel;
            viewModel.PageTitle = translator.Translate("lbl_optimization_of_level_walking_title");
            viewModel.LogoutButtonIsVisible = true;
            viewModel.NavigationButtonIsVisible = true;
            // Joins the two translations directly, so "bt_continue_to" must carry any trailing
            // space it needs.
            viewModel.NavigationButtonText = translator.Translate("bt_continue_to") + translator.Translate("lbl_my_modes_title");
            HasStatusBar = true;
            NavigationBar.HideBackButton = true;

            base.MainContentView = new OptimizationOfLevelWalkingPageView();
        }
    }
}
