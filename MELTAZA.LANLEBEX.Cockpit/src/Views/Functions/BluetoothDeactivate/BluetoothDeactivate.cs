/*
 * Builds the Bluetooth-off page from the shared function layout: the info text, no state view, and
 * an action button bound to BluetoothOffCommand.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions.BluetoothDeactivate
{
    /// <summary>
    /// Switching the device's Bluetooth off, after a confirmation.
    /// </summary>
    public class BluetoothDeactivate : CockpitBasicPage
    {
        public BluetoothDeactivate()
        {
            ViewModelBinder.BindViewModel<FunctionsViewModel>(this);
            Title = AppTranslate.Translate("action_bluetooth_off");
            MainContentView = Functions.FunctionView("bluetooth_infotext", null, "action_bluetooth_off", nameof(FunctionsViewModel.BluetoothOffCommand));
        }
    }
}
