/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceBar : ContentView
	{
        public DeviceBar()
		{
			// Builds the XAML-defined children; they are unavailable before this call.
			InitializeComponent();
		}
    }
}
