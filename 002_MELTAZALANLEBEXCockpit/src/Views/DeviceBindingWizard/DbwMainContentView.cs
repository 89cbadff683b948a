using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    /// <summary>
    /// Shows the wizard's current step; the steps after the preparation come with the binding job.
    /// </summary>
    public class DbwMainContentView : ContentView
    {
        public DbwMainContentView()
        {
            Content = new DbwPreperationView();
        }
    }
}
