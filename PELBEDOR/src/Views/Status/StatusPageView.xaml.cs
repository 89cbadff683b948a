/*
 * Code-behind for the status view; it only builds the controls declared in its XAML.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using MELTAZA.LANLEBEX.StandardControls;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.Status
{
    public partial class StatusPageView : ContentView
    {
        public StatusPageView()
        {
            InitializeComponent();
        }
    }
}
