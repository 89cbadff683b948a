/*
 * Builds the my modes page: a translated title, visible logout and navigation buttons, the status
 * bar on, the back button hidden, and MyModesPageView as content.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.MyModes
{
    public class MyModesPage : MasterEntities.VisibilityReportingPelbedorPage
    {
        public MyModesPage()
        {
            var tranlator = SimpleIoc.Default.GetInstance<ITranslator>();

            var vm = App.ViewModelLocator.MyModesViewModel;
            vm.PageTitle = tranlator.Translate("lbl_my_modes_title");
            vm.LogoutButtonIsVisible = true;
            vm.NavigationButtonIsVisible = true;
            // The label points on to the general settings page by appending that page's title
            // translation.
            vm.NavigationButtonText = tranlator.Translate("bt_continue_to") + tranlator.Translate("lbl_global_settings_title");

            HasStatusBar = true;
            NavigationBar.HideBackButton = true;

            MainContentView = new MyModesPageView();
        }
    }
}
