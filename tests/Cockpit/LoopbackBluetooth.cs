using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using Tests.Device;
using UneDeviceStandIn;

namespace Tests.Cockpit
{
    /// <summary>
    /// The phone's Bluetooth with the simulated device in reach: a channel to its address reaches
    /// the device over a loopback source.
    /// </summary>
    internal class LoopbackBluetooth : IBluetoothManager
    {
        private readonly SimulatedUneDevice device;

        public LoopbackBluetooth(SimulatedUneDevice device)
        {
            this.device = device;
        }

        public event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;

        public event EventHandler DeviceDiscoveryFinished;

        public void StartScan() => DeviceDiscoveryFinished?.Invoke(this, EventArgs.Empty);

        public void StopScan()
        {
        }

        public Task<List<IBluetoothDataSource>> ScanDevicesAsync() => Task.FromResult(new List<IBluetoothDataSource>());

        public Task<Channel> RequestSpecificChannel(ChannelFilter filter, CancellationToken token = default(CancellationToken)) =>
            Task.FromResult(filter.AddressFilter == device.Settings.Address
                ? new Channel { Source = new DeviceRig.LoopbackSource(device) }
                : null);
    }
}
