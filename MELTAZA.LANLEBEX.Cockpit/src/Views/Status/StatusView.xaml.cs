/*
 * Code-behind for a Xamarin.Forms view whose XAML markup is compiled at build time.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using PELBEDOR.MasterEntities;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Status
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StatusView : VisibilityAwareContentView
	{
		public StatusView()
		{
			// Builds the controls declared in the XAML; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
