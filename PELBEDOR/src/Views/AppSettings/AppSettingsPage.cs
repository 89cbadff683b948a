/*
 * A settings page that hides the navigation back button and shows AppSettingsPageView as its main
 * content.
 */
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace PELBEDOR.Views.AppSettings
{
    public class AppSettingsPage : VisibilityReportingPelbedorPage
    {
        public AppSettingsPage()
        {
            NavigationBar.HideBackButton = true;

            MainContentView = new AppSettingsPageView();
        }
    }
}
