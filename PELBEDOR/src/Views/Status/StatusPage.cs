/*
 * Status page with a fixed English title; all of its content comes from StatusPageView.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using MELTAZA.LANLEBEX.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace PELBEDOR.Views.Status
{
    public class StatusPage : BasicPage
    {
        public StatusPage()
        {
            Title = "Status";
            MainContentView = new StatusPageView();
        }
    }
}
