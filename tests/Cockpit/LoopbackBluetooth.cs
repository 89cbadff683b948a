using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.DeviceRemoting;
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
                ? new Channel { Source = new LoopbackSource(device) }
                : null);
    }

    /// <summary>The phone's end of a socket to the device; reads arrive on a reader thread.</summary>
    internal class LoopbackSource : IVirtualDataSource
    {
        private readonly SimulatedUneDevice device;
        private readonly BlockingCollection<byte[]> inbox = new BlockingCollection<byte[]>();
        private SimulatedUneDevice.Connection link;

        public LoopbackSource(SimulatedUneDevice device)
        {
            this.device = device;
            Name = device.Settings.Name;
        }

        public event BytesReceivedEventHandler BytesReceived;
        public event StatusChangedEventHandler StatusChanged;
        public string Name { get; set; }
        public string Address => device.Settings.Address;
        public DataSourceStatus Status { get; private set; }

        public Task StartAsync()
        {
            link = device.Open(inbox.Add);
            new Thread(() =>
            {
                var buffer = new byte[1024];
                foreach (var bytes in inbox.GetConsumingEnumerable())
                {
                    bytes.CopyTo(buffer, 0);
                    BytesReceived?.Invoke(this, buffer, (uint)bytes.Length);
                }
            }) { IsBackground = true }.Start();
            SetStatus(DataSourceStatus.Connected);
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            inbox.CompleteAdding();
            SetStatus(DataSourceStatus.Disconnected);
            return Task.CompletedTask;
        }

        public void SendBytes(byte[] bytes, uint size) => link.Write(bytes, 0, (int)size);

        private void SetStatus(DataSourceStatus status)
        {
            Status = status;
            StatusChanged?.Invoke(this, status);
        }
    }
}
