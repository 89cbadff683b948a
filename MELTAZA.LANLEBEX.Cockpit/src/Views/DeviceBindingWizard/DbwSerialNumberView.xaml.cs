/*
 * Code-behind for a compiled XAML content view, whose constructor only loads its markup-defined
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwSerialNumberView : ContentView
    {
        public DbwSerialNumberView()
        {
            // Builds the controls declared in the paired XAML; without this call the view shows
            // nothing.
            InitializeComponent();
        }
    }
}
