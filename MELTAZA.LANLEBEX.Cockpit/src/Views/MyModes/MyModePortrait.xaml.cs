/*
 * Builds the tile's controls from its XAML, which the attribute compiles ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.MyModes
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MyModePortrait : ContentView
	{
		public MyModePortrait ()
		{
			InitializeComponent ();
		}
	}
}
