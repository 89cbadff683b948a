/*
 * Code-behind for a compiled XAML content view whose constructor just loads its markup.
 */
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwSimplePinCode : ContentView
    {
        public DbwSimplePinCode()
        {
            // Builds the elements declared in XAML, so named elements are set only after this
            // call.
            InitializeComponent();
        }
    }
}
