/*
 * Wraps a Bluetooth manager and a device driver to connect to one device, track a coarse
 * connection state and optionally authenticate with a token. Every connect path ends in the
 * channel overload of ConnectAsync. That overload hands the channel to the driver and then polls
 * State, which only the channel's status events move to Connected. The token overload adds retries
 * through TryConnectWithRetry, waits for the driver's channel and sends the token. The token kept
 * from that call or from SendPinAsync is what ReconnectAsync sends again, and discovery events
 * from the manager are passed on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Exceptions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;

namespace PELBEDOR.Core.Portable.Services
{
    public class PelbedorBluetoothService : IPelbedorBluetoothService
    {
        /// <summary>
        /// Coarse state seen by callers; in this class only Connecting, Connected and Disconnected
        /// are ever assigned.
        /// </summary>
        public enum ConnectionState
        {
            Disconnected,
            Connecting,
            Authenticating,
            Connected
        }

        private readonly IBluetoothManager bluetoothManager;
        private readonly IUneDeviceDriverFull driver;
        private readonly IDelayService delayService;
        /// <summary>
        /// Channel of the current or last connection attempt. It is kept so its StatusChange
        /// handler can be detached before another channel is used, and ReconnectAsync checks it to
        /// tell whether a connection was ever attempted.
        /// </summary>
        private IChannel bluetoothChannel;

        public event EventHandler DeviceDiscoveryFinished;

        public event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;

        public event EventHandler StateChanged;

        private ConnectionState currentState;
        public ConnectionState State
        {
            get { return currentState; }
            // Raises StateChanged on every assignment, even when the value is unchanged, so
            // listeners can receive repeated notifications of the same state.
            private set
            {
                currentState = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string DeviceName { get; set; }
        public string DeviceAddress { get; private set; }
        public IBluetoothDataSource DeviceDataSource { get; set; }
        /// <summary>
        /// Set by SendPinAsync or by a successful token connect; ReconnectAsync sends it again.
        /// </summary>
        public byte[] Token { get; set; }
        /// <summary>
        /// The manager's discovery events are subscribed here for the lifetime of the service; no
        /// member of this class removes these handlers.
        /// </summary>
        public PelbedorBluetoothService(IBluetoothManager bluetoothManager, IUneDeviceDriverFull driver, IDelayService delayService)
        {
            this.bluetoothManager = bluetoothManager;
            this.bluetoothManager.DeviceDiscovered += this.BluetoothManagerDeviceDiscovered;
            this.bluetoothManager.DeviceDiscoveryFinished += this.BluetoothManagerDeviceDiscoveryFinished;
            this.driver = driver;
            this.delayService = delayService;

        }

        /// <summary>
        /// Both discovery handlers pass the manager's sender and arguments through unchanged, so
        /// subscribers see the manager as sender.
        /// </summary>
        private void BluetoothManagerDeviceDiscoveryFinished(object sender, EventArgs e)
        {
            DeviceDiscoveryFinished?.Invoke(sender, e);
        }

        private void BluetoothManagerDeviceDiscovered(object sender, IBluetoothDataSource device)
        {
            DeviceDiscovered?.Invoke(sender, device);
        }

        /// <summary>
        /// Calls the driver's disconnect whatever State is and does not change State. Any failure
        /// is reported to App Center and swallowed, so callers never get an exception from here.
        /// </summary>
        public async Task DisconnectHardAndSafe()
        {
            try
            {
                await this.driver.DisconnectAsync();
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("DisconnectHardAndSafe " + e.Message);
                Crashes.TrackError(e);
            }
        }

        public async Task<bool> ConnectAsync(IBluetoothDataSource target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));

            // The source and its address are recorded before connecting, so they stay set even if
            // the connection fails; the channel overload takes DeviceName from the same source.
            DeviceDataSource = target;
            DeviceAddress = DeviceDataSource.Address;

            var channel = new Channel { Source = (IVirtualDataSource)target };

            return await ConnectAsync(channel);
        }


        /// <summary>
        /// Asks the manager for a channel whose address equals targetAddress exactly. DeviceAddress
        /// is updated first, so it holds the requested address even when no channel comes back.
        /// </summary>
        public async Task<bool> ConnectAsync(string targetAddress, System.Threading.CancellationToken cancellationToken = default)
        {
            this.DeviceAddress = targetAddress;
            var channel = await this.bluetoothManager.RequestSpecificChannel(new ChannelFilter { AddressFilter = targetAddress, AddressCompareMethod = CompareMethod.Equals }, cancellationToken);

            // A null channel becomes an exception, which TryConnectWithRetry catches and answers
            // with a disconnect and one more attempt.
            if (channel == null)
            {
                throw new BluetoothException("Channel was null. This could be because there exists already an connection to the bluetooth device.");
            }

            return await ConnectAsync(channel, cancellationToken);
        }

        public async Task<bool> ConnectAsync(IChannel targetChannel, System.Threading.CancellationToken cancellationToken = default)
        {
            // Detach the previous channel's handler so a late status event from it cannot change
            // State during the new attempt.
            if (this.bluetoothChannel != null)
            {
                this.bluetoothChannel.StatusChange -= this.BtChannelOnStatusChange;
            }

            this.bluetoothChannel = targetChannel;
            this.DeviceName = targetChannel.Source.Name;
            // State becomes Connecting before the handler is attached, so any status event of the
            // new channel is applied after this and can overwrite it.
            this.State = ConnectionState.Connecting;
            this.bluetoothChannel.StatusChange += this.BtChannelOnStatusChange;

            // Success is not taken from this call but from a Connected status event that reaches
            // BtChannelOnStatusChange while the loop below polls.
            await this.driver.ConnectAsync(this.bluetoothChannel as Channel);

            //Wait for connection         
            int time = 0;
            // State is checked at 0, 100, … 1900 ms of counted delay. Once time reaches 2000 the
            // loop ends and false is returned. Cancellation also returns false, without
            // disconnecting.
            while (time < 2000)
            {
                if (this.State == ConnectionState.Connected)
                {
                    return true;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                await this.delayService.Delay(100);
                time += 100;
            }

            return false;
        }


        /// <summary>
        /// Only Connected and Disconnected change State. Lost, transitional and error statuses
        /// leave it as it is, so a ConnectionLost status alone does not mark the service
        /// disconnected. A status outside the listed values throws.
        /// </summary>
        private void BtChannelOnStatusChange(Channel channel, ChannelStatusChange status)
        {
            switch (status.SourceStatus)
            {
                case DataSourceStatus.Connected:
                    this.State = ConnectionState.Connected;
                    break;
                case DataSourceStatus.Disconnected:
                    this.State = ConnectionState.Disconnected;
                    break;
                case DataSourceStatus.ConnectionLost:
                case DataSourceStatus.Connecting:
                case DataSourceStatus.Disconnecting:
                case DataSourceStatus.Scanning:
                case DataSourceStatus.Enumerating:
                case DataSourceStatus.Initializing:
                case DataSourceStatus.Error:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Connects with retries, waits for the driver to expose its channel, then sends the token.
        /// False means the connection failed or was cancelled, while a timeout or a rejected token
        /// throws.
        /// </summary>
        public async Task<bool> ConnectAsync(string targetAddress, byte[] token, System.Threading.CancellationToken cancellationToken = default)
        {
            if (!await TryConnectWithRetry(targetAddress, cancellationToken))
            {
                return false;
            }

            bool pause = true;
            // This wait has no time limit; only cancellation ends it without a channel. The 10 ms
            // delay still runs once after the channel has appeared.
            while (pause) // wait until driver has a channel
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                if (this.driver?.Channel != null)
                {
                    pause = false;
                }

                await this.delayService.Delay(10);
            }

            //try to sent the token

            Task<AuthenticationResult> authenticationTask = driver.SendTokenAsync(token);

            // Waits at most 10 seconds for the token reply. This timeout does not observe
            // cancellationToken, and the send task is not cancelled here when it fires.
            if (await Task.WhenAny(authenticationTask, Task.Delay(10000)) != authenticationTask)
            {
                throw new System.TimeoutException("Sending Token timed-out.");
            }

            // The await unwraps the task; .Result is the AuthenticationResult's own member,
            // compared with AuthenticationResultType.Authenticated.
            var authenticationResult = (await authenticationTask).Result;

            if (authenticationResult != AuthenticationResultType.Authenticated)
            {
                throw new BluetoothException("Connection failed due to an authentication error.");
            }

            // The token is stored only after the device accepted it, so ReconnectAsync does not
            // reuse a rejected token.
            this.Token = token;

            return true;
        }

        /// <summary>
        /// Makes up to three connect attempts. A first attempt that returns false is followed by a
        /// disconnect and a second attempt. An exception from either attempt is logged and followed
        /// by a disconnect and one more attempt inside the catch, and an exception there is logged
        /// and returns false. Cancellation seen after an attempt disconnects and returns false.
        /// </summary>
        private async Task<bool> TryConnectWithRetry(string targetAddress, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                bool result = await ConnectAsync(targetAddress, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    // Passing true keeps the driver's DriverConfig.
                    await DisconnectAsync(true);
                    return false;
                }
                if (!result)
                {
                    await this.DisconnectAsync(true);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    result = await ConnectAsync(targetAddress, cancellationToken);

                    if (cancellationToken.IsCancellationRequested)
                    {
                        await DisconnectAsync(true);
                        return false;
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("TryConnectWithRetry " + e.Message);
                Crashes.TrackError(e);
                try
                {
                    await this.DisconnectAsync(true);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return false;
                    }

                    return await ConnectAsync(targetAddress, cancellationToken);
                }
                catch (Exception ex)
                {
                    Analytics.TrackEvent("TryConnectWithRetry --> ConnectAsync " + ex.Message);
                    Crashes.TrackError(ex);
                    return false;
                }

            }

        }

        /// <summary>
        /// Does nothing unless State is Connected or Connecting. With reconnectAllowed false the
        /// driver's DriverConfig is cleared as well. State is then set to Disconnected directly
        /// rather than through a channel status event.
        /// </summary>
        public async Task DisconnectAsync(bool reconnectAllowed)
        {
            if (this.State != ConnectionState.Connected && this.State != ConnectionState.Connecting)
            {
                return;
            }

            await this.driver.DisconnectAsync();

            if (!reconnectAllowed)
            {
                this.driver.DriverConfig = null;
            }

            this.State = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Only reconnects if a channel was used before, reusing the last DeviceAddress and Token
        /// with no cancellation token.
        /// </summary>
        public async Task<bool> ReconnectAsync()
        {
            if (this.bluetoothChannel == null)
            {
                return false;
            }

            return await ConnectAsync(this.DeviceAddress, this.Token);
        }

        public void StartScan()
        {
            this.bluetoothManager.StartScan();
        }

        public void StopScan()
        {
            this.bluetoothManager.StopScan();
        }

        public async Task<List<IBluetoothDataSource>> ScanDevicesAsync()
        {
            return await this.bluetoothManager.ScanDevicesAsync();
        }

        /// <summary>
        /// Stores the token returned for the PIN whatever the authentication outcome, so a later
        /// ReconnectAsync sends it.
        /// </summary>
        public async Task<AuthenticationResult> SendPinAsync(string btPin)
        {
            var result = await this.driver.SendPinAsync(btPin);
            this.Token = result.Token;
            return result;

        }
    }
}
