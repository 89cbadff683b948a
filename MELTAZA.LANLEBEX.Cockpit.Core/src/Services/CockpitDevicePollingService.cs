/*
 * Runs a background loop that reads the battery level, the charging state and the mode from the
 * connected driver every five seconds, keeps them in its properties and in the device service, and
 * raises Polled after each full round. Start and Stop share one cancellation source; a failed read
 * disconnects, raises ConnectionLost and ends the loop until Start is called again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Reads the battery level, its charging and the current mode every few seconds while started,
    /// so that a mode the device changes to by itself (e.g. a safety mode) reaches the app; a
    /// failed read ends the connection, which the device service reports as offline.
    /// </summary>
    public class CockpitDevicePollingService : ICockpitDevicePollingService
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

        private readonly IViennaBluetoothService bluetoothService;
        private readonly CockpitDeviceService deviceService;
        private CancellationTokenSource cancellation;

        public CockpitDevicePollingService(IViennaBluetoothService bluetoothService, ICockpitDeviceService deviceService)
        {
            this.bluetoothService = bluetoothService;
            this.deviceService = deviceService as CockpitDeviceService;
        }

        public event EventHandler Polled;

        public event EventHandler ConnectionLost;

        public int BatteryPercentage { get; private set; }

        public bool IsCharging { get; private set; }

        public void Start()
        {
            // Cancels any earlier loop first, so it ends at its next check; the token is copied
            // into a local because the field is replaced by the next Start or cleared by Stop.
            Stop();
            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            Task.Run(() => PollAsync(token));
        }

        public void Stop()
        {
            cancellation?.Cancel();
            cancellation = null;
        }

        private async Task PollAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    BatteryPercentage = await bluetoothService.Driver.GetBatteryPercentageAsync(null, token);
                    IsCharging = (await bluetoothService.Driver.GetDeviceChargingAsync(null, token)).IsCharging;
                    var mode = await bluetoothService.Driver.GetModeAsync(null, token);
                    if (deviceService != null)
                    {
                        // The setter raises CurrentlySelectedModeIndexChanged only when the value
                        // differs, so an unchanged mode raises no event each round.
                        deviceService.CurrentlySelectedModeIndex = mode;
                    }

                    Polled?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e) when (!token.IsCancellationRequested)
                {
                    OBTrace.LogException(e, nameof(CockpitDevicePollingService));
                    await bluetoothService.DisconnectAsync();
                    ConnectionLost?.Invoke(this, EventArgs.Empty);
                    return;
                }

                try
                {
                    // Stop during the wait cancels the delay, which throws TaskCanceledException
                    // and ends the loop at once instead of after up to five seconds.
                    await Task.Delay(Interval, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
