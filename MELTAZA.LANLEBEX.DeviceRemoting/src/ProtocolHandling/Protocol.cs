using System;
using System.Collections.ObjectModel;
using System.IO;

namespace MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling
{
    /// <summary>
    /// A received message: the payload of one frame, positioned at its start.
    /// </summary>
    public class ProtocolEvent : EventArgs
    {
        public Channel.IChannel Channel { get; set; }

        public MemoryStream Data { get; set; }
    }

    /// <summary>
    /// A protocol on a channel, found in the channel's Protocols under its key. Only enabled
    /// protocols get the received frames.
    /// </summary>
    public abstract class Protocol
    {
        protected Protocol(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public bool Enabled { get; set; }

        public Channel.Channel Channel { get; internal set; }

        /// <summary>Makes the event for a received payload, or null if it is not this protocol's.</summary>
        protected internal abstract ProtocolEvent Decode(byte[] payload);

        protected void SendPayload(byte[] payload)
        {
            Channel.Send(payload);
        }
    }

    /// <summary>
    /// The protocols of one channel by key; adding a second protocol with the same key throws.
    /// </summary>
    public class ProtocolCollection : KeyedCollection<string, Protocol>
    {
        private readonly Channel.Channel channel;

        public ProtocolCollection(Channel.Channel channel)
        {
            this.channel = channel;
        }

        protected override string GetKeyForItem(Protocol item) => item.Key;

        protected override void InsertItem(int index, Protocol item)
        {
            base.InsertItem(index, item);
            item.Channel = channel;
        }
    }
}
