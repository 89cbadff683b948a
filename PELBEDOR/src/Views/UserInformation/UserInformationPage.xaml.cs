/*
 * Configures the shared UserInformationViewModel's title, logout button and "continue to
 * calibration" text, and gives the page a status bar with no back button. It also queues a demo
 * check on the status bar view model and then hosts UserInformationPageView.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace PELBEDOR.Views.UserInformation
{
    public class UserInformationPage : VisibilityReportingPelbedorPage
    {
        public UserInformationPage()
        {
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();
            var deviceAdapter = SimpleIoc.Default.GetInstance<IFormsDevice>();

            var viewModel = App.ViewModelLocator.UserInformationViewModel;
            viewModel.PageTitle = translator.Translate("lbl_user_information_title");
            viewModel.LogoutButtonIsVisible = true;
            // NavigationButtonIsVisible is not set here, so the button keeps whatever visibility
            // the view model already has.
            viewModel.NavigationButtonText = translator.Translate("bt_continue_to") + translator.Translate("lbl_calibration_title");
            HasStatusBar = true;

            NavigationBar.HideBackButton = true;
            var statusBarViewModel = App.ViewModelLocator.StatusBarViewModel;
            // BeginInvokeOnMainThread queues CheckForDemo instead of running it inline, so the
            // constructor does not wait for it.
            deviceAdapter.BeginInvokeOnMainThread(() => { statusBarViewModel.CheckForDemo(); });

            MainContentView = new UserInformationPageView();
        }
    }
}
