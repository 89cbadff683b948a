using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;

namespace MELTAZA.LANLEBEX.Vienna.Core.Services
{
    /// <summary>
    /// Wraps the platform's Bluetooth manager and the UNE device driver: scanning, connecting with
    /// one retry, authentication by PIN or token, and the connection state.
    /// </summary>
    public class ViennaBluetoothService : IViennaBluetoothService
    {
        public enum ConnectionState
        {
            Disconnected,
            Connecting,
            Connected
        }

        private readonly UneDeviceDriver driver;
        private IBluetoothManager bluetoothManager;
        private IChannel bluetoothChannel;
        private ConnectionState state;

        public event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;

        public event EventHandler DeviceDiscoveryFinished;

        public event EventHandler StateChanged;

        /// <summary>
        /// The Bluetooth manager is the platform's and is taken from the service locator on first
        /// use, as the platform registers it before the app's services.
        /// </summary>
        public ViennaBluetoothService(UneDeviceDriver driver)
        {
            // The devices take the Bluetooth PIN in the app (simple authentication), then a token.
            driver.SupportsSimpleAuthentication = true;
            this.driver = driver;
        }

        public ConnectionState State
        {
            get { return state; }
            private set
            {
                state = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IUneDeviceDriver Driver => driver;

        public string DeviceAddress { get; private set; }

        public byte[] Token { get; private set; }

        private IBluetoothManager BluetoothManager
        {
            get
            {
                if (bluetoothManager == null)
                {
                    bluetoothManager = ServiceLocator.Current.GetInstance<IBluetoothManager>();
                    bluetoothManager.DeviceDiscovered += (sender, device) => DeviceDiscovered?.Invoke(sender, device);
                    bluetoothManager.DeviceDiscoveryFinished += (sender, e) => DeviceDiscoveryFinished?.Invoke(sender, e);
                }

                return bluetoothManager;
            }
        }

        public void StartScan()
        {
            BluetoothManager.StartScan();
        }

        public void StopScan()
        {
            BluetoothManager.StopScan();
        }

        public Task<List<IBluetoothDataSource>> ScanDevicesAsync()
        {
            return BluetoothManager.ScanDevicesAsync();
        }

        /// <summary>
        /// Returns false when no channel to the address can be had or the link is not up and taken by
        /// the driver within two seconds.
        /// </summary>
        public async Task<bool> ConnectAsync(string targetAddress, CancellationToken cancellationToken = default)
        {
            DeviceAddress = targetAddress;
            var channel = await BluetoothManager.RequestSpecificChannel(new ChannelFilter { AddressFilter = targetAddress, AddressCompareMethod = CompareMethod.Equals }, cancellationToken);
            if (channel == null)
            {
                return false;
            }

            if (bluetoothChannel != null)
            {
                bluetoothChannel.StatusChange -= ChannelOnStatusChange;
            }

            bluetoothChannel = channel;
            State = ConnectionState.Connecting;
            bluetoothChannel.StatusChange += ChannelOnStatusChange;

            await driver.ConnectAsync(channel);

            // The driver links the channel on its own status event, which may come after ours.
            for (var time = 0; time < 2000; time += 100)
            {
                if (State == ConnectionState.Connected && driver.Channel != null)
                {
                    return true;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                await Task.Delay(100);
            }

            return State == ConnectionState.Connected && driver.Channel != null;
        }

        /// <summary>
        /// Links (a second try after a failed first one) and authenticates with the token; false
        /// when the link fails or the device refuses the token.
        /// </summary>
        public async Task<bool> ConnectAsync(string targetAddress, byte[] token, CancellationToken cancellationToken = default)
        {
            bool connected;
            try
            {
                connected = await ConnectAsync(targetAddress, cancellationToken);
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(ViennaBluetoothService));
                connected = false;
            }

            if (!connected && !cancellationToken.IsCancellationRequested)
            {
                await DisconnectAsync();
                connected = await ConnectAsync(targetAddress, cancellationToken);
            }

            if (!connected || cancellationToken.IsCancellationRequested)
            {
                await DisconnectAsync();
                return false;
            }

            var result = token == null ? null : await driver.SendTokenAsync(token);
            if (result == null || result.Result != AuthenticationResultType.Success)
            {
                await DisconnectAsync();
                return false;
            }

            Token = token;
            return true;
        }

        /// <summary>
        /// The device's own authentication (it hands out the password it then expects), followed by
        /// loading its configuration; false when the device refuses.
        /// </summary>
        public async Task<bool> AuthenticateAndLoadConfigAsync(Action<double> progress, CancellationToken cancellationToken = default)
        {
            var password = await driver.RequestPasswordAsync(null, cancellationToken);
            if (!await driver.AuthenticateAsync(password, null, cancellationToken))
            {
                return false;
            }

            await driver.LoadDeviceConfigAsync(progress ?? (value => { }), null, cancellationToken);
            return true;
        }

        /// <summary>
        /// The token of the result is kept for later connections when the PIN was accepted.
        /// </summary>
        public async Task<AuthenticationResult> SendPinAsync(string btPin)
        {
            var result = await driver.SendPinAsync(btPin);
            if (result.Result != AuthenticationResultType.Failed)
            {
                Token = result.Token;
            }

            return result;
        }

        public async Task DisconnectAsync()
        {
            if (State == ConnectionState.Disconnected)
            {
                return;
            }

            await driver.DisconnectAsync();
            State = ConnectionState.Disconnected;
        }

        private void ChannelOnStatusChange(Channel channel, ChannelStatusChange status)
        {
            switch (status.SourceStatus)
            {
                case DataSourceStatus.Connected:
                    State = ConnectionState.Connected;
                    break;
                case DataSourceStatus.Disconnected:
                case DataSourceStatus.ConnectionLost:
                    State = ConnectionState.Disconnected;
                    break;
            }
        }
    }
}
