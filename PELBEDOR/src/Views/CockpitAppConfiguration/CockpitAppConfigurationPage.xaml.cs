/*
 * Builds the cockpit app configuration page. It resolves the translator from SimpleIoc and writes
 * a translated title and header button settings into the view model taken from the locator. It
 * then turns the status bar on, hides the back button and sets CockpitAppConfigurationPageView as
 * the content.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;

using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.CockpitAppConfiguration
{
    public class CockpitAppConfigurationPage : VisibilityReportingPelbedorPage
    {
        public CockpitAppConfigurationPage()
        {
            var tranlator = SimpleIoc.Default.GetInstance<ITranslator>();

            var vm = App.ViewModelLocator.CockpitAppConfigurationViewModel;
            vm.PageTitle = tranlator.Translate("lbl_cockpit_app_configuration_title");
            vm.LogoutButtonIsVisible = true;
            vm.NavigationButtonIsVisible = true;
            // The two translations are joined with no separator, so any space between them must
            // come from the translated strings.
            vm.NavigationButtonText = tranlator.Translate("bt_continue_to") + tranlator.Translate("lbl_data_overview_title");

            HasStatusBar = true;
            NavigationBar.HideBackButton = true;

            MainContentView = new CockpitAppConfigurationPageView();
        }
    }
}
