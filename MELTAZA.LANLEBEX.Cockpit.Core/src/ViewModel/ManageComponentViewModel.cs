/*
 * Keeps Devices as a copy of what the device database holds, reloading it when the page appears
 * and after every change. Selecting and deleting both write to the database first, then end the
 * Bluetooth link and polling where needed, ask the device service for the selected device with
 * true, reload the list and send CreateMasterDetailMessage so the menu is rebuilt. Edit mode
 * blocks selection and is switched off when the page goes away.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Messages;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// The stored devices: select one, delete one (after asking), or add one with the wizard.
    /// </summary>
    public class ManageComponentViewModel : CockpitViewModelBase
    {
        private readonly IDeviceDatabaseService deviceDatabaseService;
        private readonly ICockpitDeviceService deviceService;
        private readonly IDialogServiceAdapter dialogService;
        private readonly IViennaBluetoothService bluetoothService;
        private readonly ICockpitDevicePollingService pollingService;
        private bool editMode;

        public ManageComponentViewModel(IDeviceDatabaseService deviceDatabaseService, ICockpitDeviceService deviceService,
            IDialogServiceAdapter dialogService, IOBNavigationService navigationService, IViennaBluetoothService bluetoothService,
            ICockpitDevicePollingService pollingService)
        {
            this.deviceDatabaseService = deviceDatabaseService;
            this.deviceService = deviceService;
            this.dialogService = dialogService;
            this.bluetoothService = bluetoothService;
            this.pollingService = pollingService;
            EditModeCommand = new RelayCommand(() => EditMode = !EditMode);
            // Adding a device opens the binding wizard page by its key.
            AddDeviceCommand = new RelayCommand(async () => await navigationService.NavigateTo("DEVICEBINDING_PAGE"));
        }

        public ObservableCollection<OBDevice> Devices { get; } = new ObservableCollection<OBDevice>();

        public bool EditMode
        {
            get { return editMode; }
            set { Set(ref editMode, value); }
        }

        public RelayCommand EditModeCommand { get; }

        public RelayCommand AddDeviceCommand { get; }

        /// <summary>
        /// async void because the view calls it as a lifecycle hook; the list is refilled on every
        /// appearance.
        /// </summary>
        public async void OnAppearing()
        {
            await LoadDevicesAsync();
        }

        public void OnDisappearing()
        {
            EditMode = false;
        }

        /// <summary>
        /// Makes the device the selected one; the connection to the device selected before ends and
        /// the menu is built again, which connects to the new one.
        /// </summary>
        public async void DeviceSelected(OBDevice device)
        {
            // Taps are ignored in edit mode and on the device that is already selected, so nothing
            // is disconnected for them.
            if (EditMode || device.IsSelected)
            {
                return;
            }

            foreach (var stored in await deviceDatabaseService.GetDevicesAsync())
            {
                // Each stored device is saved with IsSelected true only when its DeviceId matches
                // the tapped one.
                stored.IsSelected = stored.DeviceId == device.DeviceId;
                await deviceDatabaseService.SaveDeviceAsync(stored);
            }

            // The old link ends only after the new selection is saved.
            await LetGoOfDeviceAsync();
            await deviceService.GetSelectedDevice(true);
            await LoadDevicesAsync();
            Messenger.Default.Send(new CreateMasterDetailMessage());
        }

        /// <summary>
        /// Deleting the selected device also ends its connection.
        /// </summary>
        public async Task DeleteDevice(OBDevice device)
        {
            if (!await dialogService.ShowConfirmation("msg_confirm_component_delete", "title_dialog_component_delete"))
            {
                return;
            }

            await deviceDatabaseService.DeleteDeviceAsync(device);
            // The link is closed only when the deleted device was the selected one; deleting
            // another device leaves the connection as it is.
            if (device.IsSelected)
            {
                await LetGoOfDeviceAsync();
            }

            await deviceService.GetSelectedDevice(true);
            await LoadDevicesAsync();
            Messenger.Default.Send(new CreateMasterDetailMessage());
        }

        private async Task LetGoOfDeviceAsync()
        {
            // Polling is stopped before the link is closed.
            pollingService.Stop();
            await bluetoothService.DisconnectAsync();
        }

        private async Task LoadDevicesAsync()
        {
            // The devices are fetched before Clear, so the list is not empty while the database is
            // queried.
            var devices = await deviceDatabaseService.GetDevicesAsync();
            Devices.Clear();
            foreach (var device in devices)
            {
                Devices.Add(device);
            }
        }
    }
}
