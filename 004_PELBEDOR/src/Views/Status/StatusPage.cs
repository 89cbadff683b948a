using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Adapter.SystemView;
using PELBEDOR.Core.Portable.Messages;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.Services.EventBroker;
using PELBEDOR.Core.Portable.Services.EventBroker.Events;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using MELTAZA.LANLEBEX.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using PELBEDOR.Resx.i18n;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace PELBEDOR.Views.Status
{
    /// <summary>
    /// The title is a fixed string, not one looked up through the translator.
    /// </summary>
    public class StatusPage : BasicPage
    {
        public StatusPage()
        {
            Title = "Status";
            MainContentView = new StatusPageView();
        }
    }
}
