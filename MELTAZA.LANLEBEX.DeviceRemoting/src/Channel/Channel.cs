/*
 * Connects one IVirtualDataSource to a ProtocolCollection. The Source setter moves byte and status
 * subscriptions from the old source to the new one. Incoming bytes go under a lock into a
 * Framing.Reader that returns complete frames, and each frame is offered to every enabled
 * protocol; each decoded event is stamped with this channel and raised. Outgoing payloads are
 * framed and written to the source. StartAsync clears partial input before starting the source,
 * and StopAsync also clears Accepted.
 */
using System;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.DeviceRemoting.Channel
{
    /// <summary>
    /// Joins a data source to its protocols: received bytes are copied and reassembled into frames,
    /// each frame goes to the enabled protocols, and their events are raised as ProtocolReceived.
    /// The source's status changes are passed on as StatusChange.
    /// </summary>
    public class Channel : IChannel
    {
        private readonly Framing.Reader reader = new Framing.Reader();
        private IVirtualDataSource source;

        public Channel()
        {
            Protocols = new ProtocolCollection(this);
        }

        public event EventHandler<ProtocolEvent> ProtocolReceived;

        public event ChannelStatusChangeEventHandler StatusChange;

        public IVirtualDataSource Source
        {
            get => source;
            set
            {
                // Detaching the previous source keeps its events from reaching this channel after
                // a swap; assigning null only detaches.
                if (source != null)
                {
                    source.BytesReceived -= Source_BytesReceived;
                    source.StatusChanged -= Source_StatusChanged;
                }

                source = value;

                if (source != null)
                {
                    source.BytesReceived += Source_BytesReceived;
                    source.StatusChanged += Source_StatusChanged;
                }
            }
        }

        public ProtocolCollection Protocols { get; }

        public bool Accepted { get; set; }

        public ChannelStatus ChannelStatus { get; private set; }

        /// <summary>
        /// Reports Disconnected while no source is attached.
        /// </summary>
        public DataSourceStatus SourceStatus => source?.Status ?? DataSourceStatus.Disconnected;

        public Task StartAsync()
        {
            // The reset comes first so that bytes left over from an earlier session are not joined
            // to the first frame of the new one.
            ResetChannel();
            ChannelStatus = ChannelStatus.Started;
            return source.StartAsync();
        }

        public Task StopAsync()
        {
            ChannelStatus = ChannelStatus.Stopped;
            Accepted = false;
            return source.StopAsync();
        }

        public void ResetChannel()
        {
            // The same lock guards Read in Source_BytesReceived, so a reset and a read never work
            // on the reader at once.
            lock (reader)
            {
                reader.Reset();
            }
        }

        /// <summary>Reports an error that occurred while the channel's data was handled.</summary>
        public void RaiseChannelException(ChannelException exception)
        {
            OBTrace.LogException(exception.SourceException ?? exception);
        }

        /// <summary>
        /// Frames the payload and writes it to the source.
        /// </summary>
        internal void Send(byte[] payload)
        {
            var frame = Framing.Frame(payload);
            source.SendBytes(frame, (uint)frame.Length);
        }

        private void Source_BytesReceived(object sender, byte[] buffer, uint size)
        {
            System.Collections.Generic.List<byte[]> frames;
            lock (reader)
            {
                // Read returns a list, so one buffer may complete no frame or several.
                frames = reader.Read(buffer, (int)size);
            }

            // Decoding and event raising happen outside the lock, so handlers never run while
            // holding the reader.
            foreach (var frame in frames)
            {
                foreach (var protocol in Protocols)
                {
                    if (!protocol.Enabled)
                    {
                        continue;
                    }

                    // A null result means the protocol does not claim the frame; one frame may
                    // still produce events from several protocols.
                    var ev = protocol.Decode(frame);
                    if (ev != null)
                    {
                        ev.Channel = this;
                        ProtocolReceived?.Invoke(this, ev);
                    }
                }
            }
        }

        private void Source_StatusChanged(object sender, DataSourceStatus status)
        {
            StatusChange?.Invoke(this, new ChannelStatusChange { SourceStatus = status });
        }
    }
}
