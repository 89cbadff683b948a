using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions.BluetoothDeactivate
{
    /// <summary>
    /// Switching Bluetooth off; its content comes with the functions job.
    /// </summary>
    public class BluetoothDeactivate : CockpitBasicPage
    {
        public BluetoothDeactivate()
        {
            Title = AppTranslate.Translate("action_bluetooth_off");
            NavigationBar.HideBackButton = true;
        }
    }
}
