using System.Threading.Tasks;

namespace MELTAZA.LANLEBEX.DeviceRemoting
{
    /// <summary>
    /// Raised for each read; the buffer may be reused, so only the first <paramref name="size"/>
    /// bytes are valid and only until the handler returns.
    /// </summary>
    public delegate void BytesReceivedEventHandler(object sender, byte[] buffer, uint size);

    public delegate void BytesSentEventHandler(object sender, byte[] buffer, uint size);

    public delegate void StatusChangedEventHandler(object sender, DataSourceStatus status);

    /// <summary>
    /// A byte pipe to a device (for example a Bluetooth SPP connection) that a channel reads and
    /// writes.
    /// </summary>
    public interface IVirtualDataSource
    {
        event BytesReceivedEventHandler BytesReceived;

        event StatusChangedEventHandler StatusChanged;

        string Name { get; set; }

        string Address { get; }

        DataSourceStatus Status { get; }

        /// <summary>Completes when the source is connected; faults when it cannot connect.</summary>
        Task StartAsync();

        /// <summary>Completes when the source is disconnected.</summary>
        Task StopAsync();

        void SendBytes(byte[] bytes, uint size);
    }
}
