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

        /// <summary>
        /// Reads the selected device from the database when asked or when none is held; a
        /// different device than before is reported.
        /// </summary>
        public async Task<OBDevice> GetSelectedDevice(bool reload)
        {
            if (reload || SelectedDevice == null)
            {
                var previous = SelectedDevice;
                SelectedDevice = await deviceDatabaseService.GetSelectedDeviceAsync();
                if (previous != null && previous.DeviceId != SelectedDevice?.DeviceId)
                {
                    OnSelectedDeviceChanged();
                }
            }

            return SelectedDevice;
        }

        protected virtual void OnSelectedDeviceChanged()
        {
            SelectedDeviceChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
