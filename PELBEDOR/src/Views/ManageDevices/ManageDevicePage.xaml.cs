/*
 * Builds the device management page: a translated title, a visible logout button, a hidden back
 * button, and ManageDevicesPageView as content. Unlike the setup pages, it switches on no
 * navigation button and no status bar.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.ManageDevices
{
    public class ManageDevicePage : MasterEntities.VisibilityReportingPelbedorPage
    {
        public ManageDevicePage()
        {
            var tranlator = SimpleIoc.Default.GetInstance<ITranslator>();

            var vm = App.ViewModelLocator.ManageDevicesViewModel;
            vm.PageTitle = tranlator.Translate("lbl_manage_devices_title");
            vm.LogoutButtonIsVisible = true;

            NavigationBar.HideBackButton = true;

            MainContentView = new ManageDevicesPageView();
        }
    }
}
