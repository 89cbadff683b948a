/*
 * Shows the connected device's modes as selectable tiles and switches the device's mode when a
 * tile is tapped. OnAppearing rebuilds the tiles from the driver's mode dictionary. It also runs
 * through the dispatcher whenever the device service reports a change of the online state or of
 * the current mode index. SwitchMode asks for confirmation and disables the view while the driver
 * call runs. It shows a message on failure. On success it marks the tapped tile and writes the new
 * index back to the device service.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// The device's modes as tiles, the current one selected; a tile asks, then switches the mode.
    /// </summary>
    public class MyModesViewModel : CockpitViewModelBase
    {
        private readonly ICockpitDeviceService deviceService;
        private readonly IViennaBluetoothService bluetoothService;
        private readonly IDialogServiceAdapter dialogService;

        public MyModesViewModel(ICockpitDeviceService deviceService, IViennaBluetoothService bluetoothService, IDialogServiceAdapter dialogService,
            IDispatcherService dispatcherService)
        {
            this.deviceService = deviceService;
            this.bluetoothService = bluetoothService;
            this.dialogService = dialogService;
            MyModeSelectedCommand = new RelayCommand<MyModeItem>(SwitchMode);
            // OnAppearing changes the bound collection and ViewEnabled, so both event handlers
            // hand it to the UI thread instead of running it directly.
            deviceService.AppIsOnlineStateChanged += (sender, online) => dispatcherService.InvokeOnUiThread(OnAppearing);
            deviceService.CurrentlySelectedModeIndexChanged += (sender, e) => dispatcherService.InvokeOnUiThread(OnAppearing);
        }

        public ObservableCollection<MyModeItem> Modes { get; } = new ObservableCollection<MyModeItem>();

        public RelayCommand<MyModeItem> MyModeSelectedCommand { get; }

        /// <summary>
        /// Shows the modes of the loaded device configuration, again whenever the app goes online or
        /// offline or the device's mode changes; offline there are none.
        /// </summary>
        public void OnAppearing()
        {
            // The tiles are cleared first, so offline the page shows none and a rebuild never adds
            // a mode twice.
            Modes.Clear();
            ViewEnabled = deviceService.AppIsOnline;
            var modes = bluetoothService.Driver?.DriverConfig?.Modes;
            if (!deviceService.AppIsOnline || modes == null)
            {
                return;
            }

            // Tiles are ordered by Index rather than by dictionary order. Titles count from 1, so
            // the mode with index 0 is shown as "1. " followed by its name.
            foreach (var mode in modes.Values.OrderBy(m => m.Index))
            {
                Modes.Add(new MyModeItem
                {
                    Index = mode.Index,
                    TitleWithIndex = $"{mode.Index + 1}. {mode.Name}",
                    Selected = mode.Index == deviceService.CurrentlySelectedModeIndex
                });
            }
        }

        private async void SwitchMode(MyModeItem item)
        {
            // A null item, a tap on the already selected tile or a declined confirmation ends here
            // without calling the driver; the dialog is only shown for an unselected tile.
            if (item == null || item.Selected || !await dialogService.ShowConfirmation("msg_confirm_mode_switch", "title_dialog_mode_switch"))
            {
                return;
            }

            ViewEnabled = false;
            bool switched;
            // Any exception from the driver call counts as a failed switch, so the view is always
            // enabled again and the failure message is shown.
            try
            {
                switched = await bluetoothService.Driver.SetModeAsync(item.Index);
            }
            catch (System.Exception)
            {
                switched = false;
            }

            ViewEnabled = true;
            if (!switched)
            {
                await dialogService.ShowMessage("msg_dialog_switch_mode_failed", "title_dialog_switch_mode_failed");
                return;
            }

            foreach (var mode in Modes)
            {
                mode.Selected = mode == item;
            }

            // Only the concrete service has a settable index. Its setter raises
            // CurrentlySelectedModeIndexChanged when the value differs, which rebuilds the tiles
            // through OnAppearing.
            if (deviceService is CockpitDeviceService cockpitDeviceService)
            {
                cockpitDeviceService.CurrentlySelectedModeIndex = item.Index;
            }
        }
    }
}
