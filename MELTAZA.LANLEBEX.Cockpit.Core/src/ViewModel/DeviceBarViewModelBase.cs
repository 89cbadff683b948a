using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// A page with the device bar: the selected device's name, and with more than one stored device
    /// a choice among them that selects the chosen one as the manage components page does; and the
    /// current mode of the connected device, whose sliders or states the page shows.
    /// </summary>
    public class DeviceBarViewModelBase : CockpitViewModelBase
    {
        protected readonly ICockpitDeviceService deviceService;
        protected readonly IViennaBluetoothService bluetoothService;
        private readonly IDeviceDatabaseService deviceDatabaseService;
        private readonly IDialogServiceAdapter dialogService;
        private List<OBDevice> devices;
        private OBDevice selectedDevice;

        public DeviceBarViewModelBase(ICockpitDeviceService deviceService, IViennaBluetoothService bluetoothService,
            IDeviceDatabaseService deviceDatabaseService, IDialogServiceAdapter dialogService)
        {
            this.deviceService = deviceService;
            this.bluetoothService = bluetoothService;
            this.deviceDatabaseService = deviceDatabaseService;
            this.dialogService = dialogService;
            DeviceBarCommand = new RelayCommand(async () => await ChooseDeviceAsync());
        }

        public List<OBDevice> Devices
        {
            get { return devices; }
            private set { Set(ref devices, value); }
        }

        public OBDevice SelectedDevice
        {
            get { return selectedDevice; }
            private set { Set(ref selectedDevice, value); }
        }

        public RelayCommand DeviceBarCommand { get; }

        /// <summary>
        /// Reads the stored devices again; the view runs this when it appears.
        /// </summary>
        protected async Task LoadDeviceBarAsync()
        {
            Devices = await deviceDatabaseService.GetDevicesAsync();
            SelectedDevice = Devices.FirstOrDefault(device => device.IsSelected);
        }

        /// <summary>
        /// The current mode of the device while the app is online, else null.
        /// </summary>
        protected Mode CurrentMode()
        {
            var modes = bluetoothService.Driver?.DriverConfig?.Modes;
            return deviceService.AppIsOnline && modes != null && modes.TryGetValue(deviceService.CurrentlySelectedModeIndex, out var mode) ? mode : null;
        }

        private async Task ChooseDeviceAsync()
        {
            if (Devices == null || Devices.Count < 2)
            {
                return;
            }

            if (await dialogService.ShowSelection(Devices, "bt_component_select", SelectedDevice, nameof(OBDevice.CustomName)) is OBDevice device)
            {
                if (!SimpleIoc.Default.IsRegistered<ManageComponentViewModel>())
                {
                    SimpleIoc.Default.Register<ManageComponentViewModel>();
                }

                SimpleIoc.Default.GetInstance<ManageComponentViewModel>().DeviceSelected(device);
            }
        }
    }
}
