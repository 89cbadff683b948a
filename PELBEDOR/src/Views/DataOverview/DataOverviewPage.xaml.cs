/*
 * Sets up the data overview page the way the other main pages are set up: a translated title,
 * visible logout and navigation buttons, the status bar on, the back button hidden, and
 * DataOverviewPageView as content.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;

using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.DataOverview
{
    public class DataOverviewPage : VisibilityReportingPelbedorPage
    {
        public DataOverviewPage()
        {
            var tranlator = SimpleIoc.Default.GetInstance<ITranslator>();

            var vm = App.ViewModelLocator.DataOverviewViewModel;
            vm.PageTitle = tranlator.Translate("lbl_data_overview_title");
            vm.LogoutButtonIsVisible = true;
            vm.NavigationButtonIsVisible = true;
            // Unlike the neighbouring pages, this button label comes from a single key and is not
            // a joined pair.
            vm.NavigationButtonText = tranlator.Translate("btn_close_connection");

            HasStatusBar = true;
            NavigationBar.HideBackButton = true;
            MainContentView = new DataOverviewPageView();
        }
    }
}
