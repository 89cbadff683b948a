/*
 * Builds the general settings page. It takes the translator from SimpleIoc, sets the view model's
 * title and its logout and navigation buttons, enables the status bar, hides the back button and
 * shows GeneralSettingsPageView.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;

using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.GeneralSettings
{
    public class GeneralSettingsPage : VisibilityReportingPelbedorPage
    {
        public GeneralSettingsPage()
        {
            var tranlator = SimpleIoc.Default.GetInstance<ITranslator>();

            var vm = App.ViewModelLocator.GeneralSettingsViewModel;
            vm.PageTitle = tranlator.Translate("lbl_global_settings_title");
            vm.LogoutButtonIsVisible = true;
            vm.NavigationButtonIsVisible = true;
            // The button text names the cockpit app configuration page by reusing that page's
            // title key after the continue prefix.
            vm.NavigationButtonText = tranlator.Translate("bt_continue_to") + tranlator.Translate("lbl_cockpit_app_configuration_title");

            HasStatusBar = true;
            NavigationBar.HideBackButton = true;
            MainContentView = new GeneralSettingsPageView();
        }
    }
}
