using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MELTAZA.LANLEBEX.DeviceRemoting.ChannelContainer
{
    public delegate void ChannelItemEventHandler(Channel.Channel channel);

    /// <summary>
    /// A list of channels that reports each insert and removal.
    /// </summary>
    public class ChannelCollection : Collection<Channel.Channel>
    {
        public event ChannelItemEventHandler ItemInserted;

        public event ChannelItemEventHandler ItemRemoved;

        protected override void InsertItem(int index, Channel.Channel item)
        {
            base.InsertItem(index, item);
            ItemInserted?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            ItemRemoved?.Invoke(item);
        }
    }

    /// <summary>
    /// The channels devices may search when they connect without a dedicated channel.
    /// </summary>
    public class ChannelContainer
    {
        public ChannelCollection Channels { get; } = new ChannelCollection();

        /// <summary>The channels no device has accepted yet.</summary>
        public IEnumerable<Channel.Channel> UnusedChannels => Channels.Where(c => !c.Accepted).ToList();

        public void StopAllUnAcceptedChannels()
        {
            foreach (var channel in UnusedChannels)
            {
                _ = channel.StopAsync();
            }
        }
    }
}
