using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.DeviceRemoting.Channel
{
    public delegate void ChannelStatusChangeEventHandler(Channel channel, ChannelStatusChange status);

    public delegate void ChannelEventHandler(object sender, Channel channel);

    /// <summary>
    /// A data source with the protocols that read and write its frames.
    /// </summary>
    public interface IChannel
    {
        event ChannelStatusChangeEventHandler StatusChange;

        IVirtualDataSource Source { get; }

        ProtocolCollection Protocols { get; }

        /// <summary>True once a device owns this channel.</summary>
        bool Accepted { get; set; }

        DataSourceStatus SourceStatus { get; }

        Task StopAsync();

        /// <summary>Drops any partly received frame.</summary>
        void ResetChannel();

        void RaiseChannelException(ChannelException exception);
    }
}
