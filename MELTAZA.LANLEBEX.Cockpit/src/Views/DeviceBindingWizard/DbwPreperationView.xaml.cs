/*
 * Code-behind for a wizard content view whose constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELTAZA.LANLEBEX.Cockpit.Common;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DbwPreperationView : ContentView
    {
        public DbwPreperationView()
        {
            InitializeComponent();
        }
    }
}
