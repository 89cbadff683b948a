/*
 * Code-behind for the settings view: its constructor only builds the XAML-defined content, which
 * is compiled at build time.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using PELBEDOR.MasterEntities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : VisibilityAwareContentView
    {
        public SettingsView()
        {
            InitializeComponent();
        }
	}
}
