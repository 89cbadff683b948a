/*
 * Code-behind of a Xamarin.Forms content view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard.DbwDeviceList {
		[XamlCompilation (XamlCompilationOptions.Compile)]
		public partial class DbwDeviceListView : ContentView {

		public DbwDeviceListView () {
			// Builds the XAML-declared children; without this call the view renders empty.
			InitializeComponent ();
		}
	}
}
