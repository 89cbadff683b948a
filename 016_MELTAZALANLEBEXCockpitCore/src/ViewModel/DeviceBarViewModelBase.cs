using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// A page with the device bar: the selected device's name, and with more than one stored device
    /// a choice among them that selects the chosen one as the manage components page does.
    /// </summary>
    public class DeviceBarViewModelBase : CockpitViewModelBase
    {
        private readonly IDeviceDatabaseService deviceDatabaseService;
        private readonly IDialogServiceAdapter dialogService;
        private List<OBDevice> devices;
        private OBDevice selectedDevice;

        public DeviceBarViewModelBase(IDeviceDatabaseService deviceDatabaseService, IDialogServiceAdapter dialogService)
        {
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
