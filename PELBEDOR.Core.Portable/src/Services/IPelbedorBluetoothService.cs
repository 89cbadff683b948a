using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IPelbedorBluetoothService
    {
        /// <summary>
        /// Raised per device found while scanning. The discovery-finished event follows.
        /// </summary>
        event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;

        event EventHandler DeviceDiscoveryFinished;

        event EventHandler StateChanged;

        string DeviceName { get; }

        string DeviceAddress { get; }

        IBluetoothDataSource DeviceDataSource { get; set; }

        /// <summary>
        /// Read StateChanged to learn when this value changes.
        /// </summary>
        PelbedorBluetoothService.ConnectionState State { get; }

        /// <summary>
        /// Sends the Bluetooth PIN and returns the authentication outcome.
        /// </summary>
        Task<AuthenticationResult> SendPinAsync(string btPin);

        /// <summary>
        /// Connects to data source
        /// </summary>
        /// <param name="target">The Bluetooth data source</param>
        /// <returns></returns>
        Task<bool> ConnectAsync(IBluetoothDataSource target);

        /// <summary>
        /// Connects to target
        /// </summary>
        /// <param name="target">The Bluetooth target address</param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <returns>True if connection is established</returns>
        Task<bool> ConnectAsync(string target, CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnects from currently connected data source
        /// </summary>
        /// <param name="reconnectAllowed">Description</param>
        /// <returns>Boolean value</returns>
        Task DisconnectAsync(bool reconnectAllowed);

        /// <summary>
        /// Disconnect variant separate from DisconnectAsync. It takes no reconnect flag.
        /// </summary>
        Task DisconnectHardAndSafe();

        Task<List<IBluetoothDataSource>> ScanDevicesAsync();

        /// <summary>
        /// StartScan and StopScan report results through events, while ScanDevicesAsync returns
        /// them as a list.
        /// </summary>
        void StartScan();

        void StopScan();

        Task<bool> ReconnectAsync();

        /// <summary>
        /// Connects by address with a token, used for authentication.
        /// </summary>
        Task<bool> ConnectAsync(string targetAddress, byte[] token, CancellationToken cancellationToken = default);
    }
}
