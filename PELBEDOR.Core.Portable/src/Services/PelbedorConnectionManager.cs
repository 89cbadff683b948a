/*
 * Watches a Bluetooth device link and restores it when it fails. A polling loop reads the device
 * mode about every two seconds and raises safety-mode and mode events. When the link or a mode
 * read fails, the loop starts reconnection attempts and raises ConnectionLost. Reconnection races
 * a retry loop against a timeout on one shared cancellation source, and on success starts polling
 * again on the main thread. The Reconnecting flag links the two: while it is true, polling stops
 * and a second reconnection start is ignored.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Services
{
    public class PelbedorConnectionManager : IConnectionManager, INotifyPropertyChanged
    {
        private readonly IPelbedorBluetoothService btService;
        private readonly IPelbedorDeviceService service;
        /// <summary>
        /// Shared by the retry loop and its timeout delay, so cancelling it stops whichever is
        /// still running; replaced on every reconnection start.
        /// </summary>
        private CancellationTokenSource reconnectTokenSource;
        /// <summary>
        /// Cancelled and replaced on each polling start, so an older loop stops at its next token
        /// check.
        /// </summary>
        private CancellationTokenSource connectionAliveTokenSource;
        private bool reconnecting;

        public event EventHandler Reconnected;
        public event EventHandler ReconnectingAborted;
        /// <summary>
        /// Raised with ShowError false by StartFromDisconnected, and with null arguments when the
        /// polling loop loses the device.
        /// </summary>
        public event EventHandler<ConnectionlostInfo> ConnectionLost;

        public event EventHandler EnteredSafetyMode;
        public event EventHandler ExitedSafetyMode;
        public event EventHandler<int> ModeChangeRequested;
        public string CurrentPageKey { get; set; }

        public bool Reconnecting
        {
            get => reconnecting;
            set
            {
                // Raises PropertyChanged only on a real change, so repeated assignments of the
                // same value stay silent.
                if (reconnecting == value)
                {
                    return;
                }

                reconnecting = value;

                NotifyPropertyChanged();
            }
        }

        public bool IsInSafetyMode { get; private set; }
        public int LastReadMode { get; set; }

        //milliseconds
        public int ReconnectFrequence { get; set; } = 3000;
        //milliseconds
        public int ReconnectAttemptTimeOut { get; set; } = 110000;

        public PelbedorConnectionManager(IPelbedorBluetoothService btService, IPelbedorDeviceService service)
        {
            this.service = service;
            this.btService = btService;
            reconnecting = false;
        }

        /// <summary>
        /// Runs disconnect, reconnect and password authentication in that order. Every exception is
        /// reported and turned into false, so the retry loop simply tries again.
        /// </summary>
        private async Task<bool> TryReconnect()
        {
            try
            {
                await btService.DisconnectAsync(true);
                if (!await btService.ReconnectAsync())
                {
                    return false;
                }

                if (!await service.DeviceProtocolAuthenticateAsync())
                {
                    // A failed password check lands in the catch below, so it counts as one failed
                    // attempt.
                    throw new Exception("CK: Authentication (Password) failed");
                }
                return true;
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("TryReconnect " + ex.Message);
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Starts one background reconnection run. A call made while a run is active does nothing.
        /// </summary>
        public void StartReconnectionAttempts()
        {
            if (Reconnecting)
            {
                return;
            }

            reconnectTokenSource = new CancellationTokenSource();
            // Set before the task starts, so a second call, or the polling loop's while check,
            // sees the reconnection at once.
            Reconnecting = true;
            Task.Run(async () =>
            {
                var reconnectTask = ReconnectLoop(reconnectTokenSource.Token);
                var timeoutTask = Task.Delay(ReconnectAttemptTimeOut, reconnectTokenSource.Token);
                var completedTask =
                    await Task.WhenAny(reconnectTask, timeoutTask);
                // Any completion of the reconnect loop counts as connected here, including a
                // cancelled loop, not only one that set isConnected; a faulted loop (a Bluetooth
                // error) ends the attempts as the timeout does.
                if (completedTask == reconnectTask && !reconnectTask.IsFaulted)
                {
                    //Connected
                    reconnectTokenSource.Cancel(false);
                    Reconnecting = false;
                    Reconnected?.Invoke(this, null);
                    // Runs after Reconnecting is cleared, because the polling loop exits at once
                    // while that flag is true.
                    Device.BeginInvokeOnMainThread(StartConnectionAliveLoop);
                    
                    await service.BeepForSetup();
                }
                else
                {
                    // Timeout
                    reconnectTokenSource.Cancel(false);
                    Reconnecting = false;
                    ReconnectingAborted?.Invoke(this, null);
                }
            });
        }

        /// <summary>
        /// Retries until an attempt succeeds or the token is cancelled. With the defaults, at most
        /// about 36 waits of 3000 ms fit into 110000 ms, and fewer in practice because each attempt
        /// takes time of its own.
        /// </summary>
        private async Task ReconnectLoop(CancellationToken ct)
        {
            var isConnected = false;
            while (!isConnected)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                // Task.Delay throws TaskCanceledException when the token is cancelled, so the loop
                // ends cancelled rather than by break; WhenAny still returns it as the completed
                // task.
                await Task.Delay(ReconnectFrequence, ct);
                // Each attempt starts from a dropped link.
                await btService.DisconnectAsync(true);

                if (ct.IsCancellationRequested)
                {
                    break;
                }

                isConnected = await TryReconnect();

                // If the timeout fired during the attempt, the link just made is dropped so an
                // aborted run leaves no connection open. The next top-of-loop check then breaks if
                // the attempt failed.
                if (ct.IsCancellationRequested)
                {
                    await btService.DisconnectAsync(true);
                }
            }
        }

        /// <summary>
        /// Clears safety mode, then begins reconnecting without showing an error to listeners.
        /// </summary>
        public void StartFromDisconnected()
        {
            IsInSafetyMode = false;
            StartReconnectionAttempts();
            ConnectionLost?.Invoke(this, new ConnectionlostInfo { ShowError = false });
        }

        /// <summary>
        /// Polls the device until the link fails, the token is cancelled or a reconnection starts.
        /// </summary>
        public void StartConnectionAliveLoop()
        {
            connectionAliveTokenSource?.Cancel(false);
            connectionAliveTokenSource = new CancellationTokenSource();
            // Each loop keeps its own token, so a later start that replaces the source still
            // stops it.
            var aliveToken = connectionAliveTokenSource.Token;

            Task.Run(async () =>
            {
                var connectionAlive = true;
                while (!Reconnecting && connectionAlive)
                {
                    try
                    {
                        if (aliveToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // A missing link, or a device that cannot take commands, is thrown so it
                        // takes the same lost-connection path as a failed read.
                        if (btService.State != PelbedorBluetoothService.ConnectionState.Connected ||
                            !service.CanSendCommands)
                        {
                            throw new Exception();
                        }

                        var currentMode = await service.GetModeAsync(TimeSpan.FromMilliseconds(5000));
                        // A negative mode is treated as a failed read.
                        if (currentMode < 0)
                        {
                            throw new Exception();
                        }

                        // The safety-mode events fire only when the state flips, not on every
                        // poll.
                        if (service.IsModeSafetyMode(currentMode) && !IsInSafetyMode)
                        {
                            IsInSafetyMode = true;
                            EnteredSafetyMode?.Invoke(this, null);
                        }

                        if (!service.IsModeSafetyMode(currentMode) && IsInSafetyMode)
                        {
                            IsInSafetyMode = false;
                            ExitedSafetyMode?.Invoke(this, null);
                        }

                        // Raised on every non-safety poll, even when the mode is unchanged.
                        if (!service.IsModeSafetyMode(currentMode)) ModeChangeRequested?.Invoke(this,currentMode);

                        // This delay takes no token, so a cancelled loop can run up to two more
                        // seconds before it checks again.
                        await Task.Delay(2000);
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent("StartConnectionAliveLoop " + ex.Message);
                        if (aliveToken.IsCancellationRequested)
                        {
                            // A cancelled loop is not reported as lost. Continuing returns to the
                            // token check at the top of the try, which breaks out.
                            continue;
                        }

                        Crashes.TrackError(ex);
                        // Polling ends here and reconnection takes over; a successful reconnection
                        // starts a new polling loop.
                        IsInSafetyMode = false;
                        connectionAlive = false;
                        StartReconnectionAttempts();
                        ConnectionLost?.Invoke(this,null);
                    }
                }
            }, connectionAliveTokenSource.Token);
        }

        public void StartConnectionManager()
        {
            // The field is set directly, so no PropertyChanged is raised.
            reconnecting = false;
            IsInSafetyMode = false;
            StartConnectionAliveLoop();
        }

        public void StopConnectionManager()
        {
            reconnecting = false;
            IsInSafetyMode = false;
            // Cancelling the reconnect source ends both the retry loop and its timeout, so a
            // running reconnection task still raises one of its two events.
            connectionAliveTokenSource?.Cancel();
            reconnectTokenSource?.Cancel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, here "Reconnecting".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
