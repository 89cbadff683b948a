/*
 * Ties the Bluetooth link of the selected device to the app's life cycle: starting or resuming
 * connects, sleeping stops polling and disconnects, and a connection lost while polling leads to a
 * question whether to reconnect. A connect uses the device's stored address and token,
 * authenticates and loads the configuration, then refreshes the stored device, updates the online
 * state and starts polling; a link that does not end up online is closed again.
 */
using System;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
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
        private readonly IDialogServiceAdapter dialogService;

        public ConnectionManager(IAppLifeCycleService appLifeCycleService, IViennaBluetoothService bluetoothService,
            ICockpitDeviceService deviceService, ICockpitDevicePollingService pollingService, IDialogServiceAdapter dialogService)
        {
            this.bluetoothService = bluetoothService;
            // Only CockpitDeviceService gives the refresh and online members used here; with
            // another implementation the cast yields null and ConnectSelectedDeviceAsync does
            // nothing.
            this.deviceService = deviceService as CockpitDeviceService;
            this.pollingService = pollingService;
            this.dialogService = dialogService;

            appLifeCycleService.AppEnteringModeStart += async (sender, e) => await ConnectSelectedDeviceAsync();
            appLifeCycleService.AppEnteringModeResume += async (sender, e) => await ConnectSelectedDeviceAsync();
            appLifeCycleService.AppEnteringModeSleep += async (sender, e) =>
            {
                // Polling is stopped before the disconnect so that its token is already cancelled;
                // a read failing because of the disconnect then raises no ConnectionLost and no
                // reconnect question.
                pollingService.Stop();
                await bluetoothService.DisconnectAsync();
            };
            pollingService.ConnectionLost += async (sender, e) => await OfferReconnectAsync();
        }

        /// <summary>
        /// Connects to the selected device with its token, authenticates and
        /// reads its configuration; the device service then reports the app online.
        /// </summary>
        public async Task ConnectSelectedDeviceAsync()
        {
            // Skips the attempt unless the service reports Disconnected, so a link already in
            // place is not opened again.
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
                // The && stops early: authentication runs only after a successful connect, and a
                // false from either call leaves the app offline.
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

            // A link that did not get online is let go, so that the next try connects anew.
            if (!deviceService.AppIsOnline)
            {
                await bluetoothService.DisconnectAsync();
            }
        }

        /// <summary>
        /// Says that the connection was lost and connects again while the user asks for it; a
        /// failed try is said and offered again.
        /// </summary>
        private async Task OfferReconnectAsync()
        {
            try
            {
                var messageKey = "msg_confirm_reconnect";
                // Example: the user is asked msg_confirm_reconnect and says yes, the connect
                // fails, so msg_retry_reconnect is asked; a no there ends the loop, and a no to
                // the first question ends it without any connect.
                while (await dialogService.ShowConfirmation(messageKey, "title_dialog_connect"))
                {
                    await ConnectSelectedDeviceAsync();
                    if (deviceService.AppIsOnline)
                    {
                        return;
                    }

                    messageKey = "msg_retry_reconnect";
                }
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(ConnectionManager));
            }
        }
    }
}
