/*
 * Device list cell whose layout comes from build-compiled XAML; the constructor only loads that
 * markup.
 */
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard.DbwDeviceList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwDeviceViewCell : ViewCell
    {
        public DbwDeviceViewCell()
        {
            InitializeComponent();
        }
    }
}
