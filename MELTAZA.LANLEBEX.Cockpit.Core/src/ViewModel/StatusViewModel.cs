/*
 * Fills a list with the current mode's states each time the view appears. First the device bar
 * loads, then the list is cleared, and each state is added and read from the device over the
 * Bluetooth driver before the next one. Each item carries a reset callback that resets the state
 * on the device and reads it again, with the view disabled meanwhile. A failed read is logged and
 * shown as "...".
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// The states of the current mode, read from the device each time the page appears; resettable
    /// ones are reset on the device and read again.
    /// </summary>
    public class StatusViewModel : DeviceBarViewModelBase
    {
        public StatusViewModel(ICockpitDeviceService deviceService, IViennaBluetoothService bluetoothService,
            IDeviceDatabaseService deviceDatabaseService, IDialogServiceAdapter dialogService)
            : base(deviceService, bluetoothService, deviceDatabaseService, dialogService)
        {
        }

        public ObservableCollection<StateItem> StatesOfTheCurrentlySelectedMode { get; } = new ObservableCollection<StateItem>();

        /// <summary>
        /// Run by the view when it appears.
        /// </summary>
        public Action OnAppearing => async () => await LoadStatesAsync();

        private async Task LoadStatesAsync()
        {
            await LoadDeviceBarAsync();
            // Cleared after the device bar has loaded, so the items of an earlier appearance are
            // not kept.
            StatesOfTheCurrentlySelectedMode.Clear();
            ViewEnabled = deviceService.AppIsOnline;
            var mode = CurrentMode();
            // A null mode, or a mode without states, leaves the list empty.
            if (mode?.States == null)
            {
                return;
            }

            foreach (var state in mode.States)
            {
                var item = new StateItem(state, async reset => await ResetAsync(reset));
                StatesOfTheCurrentlySelectedMode.Add(item);
                // Reads run one at a time. The item is already in the list, so it shows before its
                // value arrives.
                await ReadAsync(item);
            }
        }

        private async Task ReadAsync(StateItem item)
        {
            try
            {
                await bluetoothService.Driver.GetStatusValueAsync(item.State);
                // The call's return value isn't used; the shown text is the state object's
                // ToString once the call has completed.
                item.Value = item.State.ToString();
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(StatusViewModel));
                item.Value = "...";
            }
        }

        private async Task ResetAsync(StateItem item)
        {
            ViewEnabled = false;
            try
            {
                // A failed reset is only logged. The value is read again either way, so the item
                // ends up with the device's current value or "...".
                await bluetoothService.Driver.ResetStatusValueAsync(item.State);
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(StatusViewModel));
            }

            await ReadAsync(item);
            // Always reached, because both the reset and the read catch every exception.
            ViewEnabled = true;
        }
    }
}
