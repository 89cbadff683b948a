/*
 * Progress indicator cell whose layout comes from build-compiled XAML; the constructor only loads
 * that markup.
 */
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard.DbwDeviceList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwProgressIndicatorViewCell
    {
        public DbwProgressIndicatorViewCell()
        {
            InitializeComponent();
        }
    }
}
