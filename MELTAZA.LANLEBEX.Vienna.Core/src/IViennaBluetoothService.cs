using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;

namespace MELTAZA.LANLEBEX.Vienna.Core.Services
{
    /// <summary>
    /// Scans for devices, connects to one over Bluetooth and authenticates the connection by PIN
    /// or token; the connected device is reached through Driver.
    /// </summary>
    public interface IViennaBluetoothService
    {
        event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;

        event EventHandler DeviceDiscoveryFinished;

        /// <summary>
        /// Raised whenever State is set.
        /// </summary>
        event EventHandler StateChanged;

        ViennaBluetoothService.ConnectionState State { get; }

        IUneDeviceDriver Driver { get; }

        string DeviceAddress { get; }

        /// <summary>
        /// Token of the last successful authentication, for connecting again without the PIN.
        /// </summary>
        byte[] Token { get; }

        void StartScan();

        void StopScan();

        Task<List<IBluetoothDataSource>> ScanDevicesAsync();

        /// <summary>
        /// Opens the link to the device with the given address; authentication follows.
        /// </summary>
        Task<bool> ConnectAsync(string targetAddress, CancellationToken cancellationToken = default);

        /// <summary>
        /// Opens the link and authenticates with the token of an earlier connection.
        /// </summary>
        Task<bool> ConnectAsync(string targetAddress, byte[] token, CancellationToken cancellationToken = default);

        Task<AuthenticationResult> SendPinAsync(string btPin);

        /// <summary>
        /// Authenticates with the device's password and loads its configuration into the driver.
        /// </summary>
        Task<bool> AuthenticateAndLoadConfigAsync(Action<double> progress, CancellationToken cancellationToken = default);

        Task DisconnectAsync();
    }
}
