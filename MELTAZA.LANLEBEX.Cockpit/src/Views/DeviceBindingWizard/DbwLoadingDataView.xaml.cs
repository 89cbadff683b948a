/*
 * Code-behind for a content view whose elements all come from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DbwLoadingDataView : ContentView
	{
		public DbwLoadingDataView()
		{
			InitializeComponent();
		}
	}
}
