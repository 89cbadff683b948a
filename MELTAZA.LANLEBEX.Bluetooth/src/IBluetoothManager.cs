using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;

namespace MELTAZA.LANLEBEX.Bluetooth
{
    public delegate void BluetoothDataSourceDiscoveredEventHandler(object sender, IBluetoothDataSource device);

    public enum BluetoothAdapterState
    {
        On,
        Off,
        Unknown
    }

    public enum BluetoothBondState
    {
        Bonded,
        Bonding,
        NotBonded,
        Unknown,
        Error
    }

    public enum BluetoothDataType
    {
        SPP
    }

    /// <summary>
    /// A Bluetooth device as a data source a channel can read and write.
    /// </summary>
    public interface IBluetoothDataSource : IVirtualDataSource
    {
    }

    /// <summary>
    /// Finds Bluetooth devices and hands out channels to them.
    /// </summary>
    public interface IBluetoothManager
    {
        /// <summary>Raised once per device found while scanning.</summary>
        event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;

        event EventHandler DeviceDiscoveryFinished;

        /// <summary>Scans until StopScan.</summary>
        void StartScan();

        void StopScan();

        /// <summary>Scans one round and returns the devices found.</summary>
        Task<List<IBluetoothDataSource>> ScanDevicesAsync();

        /// <summary>
        /// A channel to the first bonded or discovered device the filter accepts; null when the scan
        /// finds none.
        /// </summary>
        Task<Channel> RequestSpecificChannel(ChannelFilter filter, CancellationToken token = default(CancellationToken));
    }

    /// <summary>
    /// The phone's Bluetooth adapter.
    /// </summary>
    public interface IBluetoothAdapterService
    {
        /// <summary>Asks the user to switch Bluetooth on; true if it is already on.</summary>
        Task<bool> ShowBluetoothEnableDialog();
    }
}
