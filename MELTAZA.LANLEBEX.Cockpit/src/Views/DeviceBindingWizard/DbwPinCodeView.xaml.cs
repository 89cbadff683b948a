/*
 * Code-behind for a Xamarin.Forms ContentView whose XAML is compiled at build time; it adds no
 * logic beyond loading that markup.
 */
namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    using MELTAZA.LANLEBEX.Cockpit.Common;
    using MELTAZA.LANLEBEX.Cockpit.Localization;
    using MELTAZA.LANLEBEX.StandardControls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwPinCodeView : ContentView
    {
        public DbwPinCodeView()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
