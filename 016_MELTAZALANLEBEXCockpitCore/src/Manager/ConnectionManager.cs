using System;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Manager
{
    public class ConnectionManager : IConnectionManager
    {
        private readonly IViennaBluetoothService bluetoothService;
        private readonly CockpitDeviceService deviceService;
        private readonly ICockpitDevicePollingService pollingService;

        public ConnectionManager(IAppLifeCycleService appLifeCycleService, IViennaBluetoothService bluetoothService,
            ICockpitDeviceService deviceService, ICockpitDevicePollingService pollingService)
        {
            this.bluetoothService = bluetoothService;
            this.deviceService = deviceService as CockpitDeviceService;
            this.pollingService = pollingService;

            appLifeCycleService.AppEnteringModeStart += async (sender, e) => await ConnectSelectedDeviceAsync();
            appLifeCycleService.AppEnteringModeResume += async (sender, e) => await ConnectSelectedDeviceAsync();
            appLifeCycleService.AppEnteringModeSleep += async (sender, e) =>
            {
                pollingService.Stop();
                await bluetoothService.DisconnectAsync();
            };
        }

        /// <summary>
        /// Connects to the selected device with its token, authenticates and
        /// reads its configuration; the device service then reports the app online.
        /// </summary>
        public async Task ConnectSelectedDeviceAsync()
        {
            if (deviceService == null || bluetoothService.State != ViennaBluetoothService.ConnectionState.Disconnected)
            {
                return;
            }

            var device = await deviceService.GetSelectedDevice(false);
            if (device == null)
            {
                return;
            }

            try
            {
                if (await bluetoothService.ConnectAsync(device.Address, device.Token)
                    && await bluetoothService.AuthenticateAndLoadConfigAsync(null))
                {
                    await deviceService.RefreshSelectedDeviceAsync();
                    deviceService.UpdateOnlineState();
                    pollingService.Start();
                }
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(ConnectionManager));
            }
        }
    }
}
