using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using UneDeviceStandIn;

namespace Tests.Device
{
    /// <summary>
    /// Connects a driver to the simulated device as the app does: a Channel over the device's data
    /// source, then the driver's ConnectAsync.
    /// </summary>
    internal static class DeviceRig
    {
        static DeviceRig()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static async Task<UneAdminDeviceDriver> ConnectAsync(SimulatedUneDevice device)
        {
            var driver = new UneAdminDeviceDriver { SupportsSimpleAuthentication = true };
            await driver.ConnectAsync(new Channel { Source = new LoopbackSource(device) });
            return driver;
        }

        public static async Task<UneAdminDeviceDriver> AuthenticatedAsync(SimulatedUneDevice device)
        {
            var driver = await ConnectAsync(device);
            await driver.SendPinAsync(device.Settings.Pin);
            await driver.AuthenticateAsync(await driver.RequestPasswordAsync());
            return driver;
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
}
