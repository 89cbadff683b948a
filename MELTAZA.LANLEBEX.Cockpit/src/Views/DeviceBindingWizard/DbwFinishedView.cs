/*
 * A Xamarin.Forms content view whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwFinishedView : ContentView
    {
        public DbwFinishedView()
        {
            // Builds the view's elements from the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
