/*
 * Sets up the shared StancePhaseViewModel with a translated title, logout and navigation buttons,
 * and a status bar with no back button. It then hosts StancePhasePageView as the content.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace PELBEDOR.Views.StancePhase
{
    public class StancePhasePage : VisibilityReportingPelbedorPage
    {
        public StancePhasePage()
        {
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();

            var viewModel = App.ViewModelLocator.StancePhaseViewModel;
            viewModel.PageTitle = translator.Translate("lbl_stance_phase_title");
            viewModel.LogoutButtonIsVisible = true;
            viewModel.NavigationButtonIsVisible = true;
            // The navigation button names the level-walking page as the next step in the flow.
            viewModel.NavigationButtonText = translator.Translate("bt_continue_to") + translator.Translate("lbl_optimization_of_level_walking_title");
            HasStatusBar = true;

            NavigationBar.HideBackButton = true;
            MainContentView = new StancePhasePageView();
        }
    }
}
