using System;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Holds the selected device, read from the app's database.
    /// </summary>
    public class DeviceService
    {
        protected readonly IDeviceDatabaseService deviceDatabaseService;

        public event EventHandler SelectedDeviceChanged;

        public DeviceService(IDeviceDatabaseService deviceDatabaseService)
        {
            this.deviceDatabaseService = deviceDatabaseService;
        }

        public OBDevice SelectedDevice { get; private set; }

        public async Task<OBDevice> GetSelectedDevice(bool reload)
        {
            if (reload || SelectedDevice == null)
            {
                SelectedDevice = await deviceDatabaseService.GetSelectedDeviceAsync();
            }

            return SelectedDevice;
        }

        protected virtual void OnSelectedDeviceChanged()
        {
            SelectedDeviceChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
