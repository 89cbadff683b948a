/*
 * Tests how the channel rebuilds frames when the byte stream arrives in pieces of any size.
 * ReadSource stands in for the data source: Deliver raises BytesReceived with one shared buffer,
 * then overwrites that buffer, and SendBytes records what the channel writes out. OpenChannel
 * connects such a source to a Channel that has an enabled ViennaProtocol and collects a copy of
 * each ProtocolReceived payload. The tests use Framing.Frame to wrap payloads, deliver them split
 * or merged, and compare the payloads that come out, or the bytes that Send writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using MELTAZA.LANLEBEX.DeviceRemoting.ViennaRemoting;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// The channel's reassembly of frames from reads that split or merge them.
    /// </summary>
    public class FramingTests
    {
        /// <summary>A source that delivers given reads through one reused buffer.</summary>
        private class ReadSource : IVirtualDataSource
        {
            /// <summary>
            /// Every read is passed through this one array, so the channel must copy what it needs
            /// before the handler returns.
            /// </summary>
            private readonly byte[] shared = new byte[1024];
            public event BytesReceivedEventHandler BytesReceived;
            public event StatusChangedEventHandler StatusChanged;
            public string Name { get; set; }
            public string Address => "00:00:00:00:00:00";
            public DataSourceStatus Status => DataSourceStatus.Connected;
            public Task StartAsync() => Task.CompletedTask;
            public Task StopAsync() => Task.CompletedTask;
            public List<byte> Sent { get; } = new List<byte>();
            public void SendBytes(byte[] bytes, uint size) => Sent.AddRange(bytes.Take((int)size));

            /// <summary>
            /// Raises BytesReceived with only the first bytes.Length bytes of the shared buffer
            /// counted as valid.
            /// </summary>
            public void Deliver(IEnumerable<byte> read)
            {
                var bytes = read.ToArray();
                bytes.CopyTo(shared, 0);
                BytesReceived?.Invoke(this, shared, (uint)bytes.Length);
                // Overwriting the buffer after the event means any payload that still points into
                // it shows 0xEE, which makes the comparisons fail.
                shared.AsSpan().Fill(0xEE);
            }
        }

        /// <summary>
        /// The returned list fills as ProtocolReceived fires, one array per frame, in order of
        /// arrival.
        /// </summary>
        private static (ReadSource, List<byte[]>) OpenChannel()
        {
            var source = new ReadSource();
            var channel = new Channel { Source = source };
            channel.Protocols.Add(new ViennaProtocol { Enabled = true });
            var received = new List<byte[]>();
            // ToArray keeps each payload separate from whatever buffer the event handed over.
            channel.ProtocolReceived += (s, ev) => received.Add(ev.Data.ToArray());
            return (source, received);
        }

        [Fact]
        public void SplitFrameIsReassembledAcrossReads()
        {
            var (source, received) = OpenChannel();
            // The payload contains 0x10 0x03 0x0D, the same bytes the sender puts at the end of a
            // frame, so only correct escaping keeps the frame whole.
            var frame = Framing.Frame(new byte[] { (byte)'b', (byte)'d', 0x10, 0x03, 0x0D, 0x2A });

            // Feeding the frame one byte per read forces the channel to keep partial state across
            // every call.
            foreach (var b in frame)
            {
                source.Deliver(new[] { b });
            }

            Assert.Single(received);
            Assert.Equal(new byte[] { (byte)'b', (byte)'d', 0x10, 0x03, 0x0D, 0x2A }, received[0]);
        }

        [Fact]
        public void MergedFramesInOneReadGiveOneEventEach()
        {
            var (source, received) = OpenChannel();

            // A single read holds two whole frames plus the first two bytes of a third.
            source.Deliver(Framing.Frame(new byte[] { (byte)'u', (byte)'p', 0x11 })
                .Concat(Framing.Frame(new byte[] { (byte)'v', (byte)'v' }))
                .Concat(Framing.Frame(new byte[] { (byte)'b' }).Take(2)));
            // The rest of the third frame completes it, so three events are expected in total and
            // none arrives early.
            source.Deliver(Framing.Frame(new byte[] { (byte)'b' }).Skip(2));

            Assert.Equal(new[] { "up\u0011", "vv", "b" },
                received.Select(r => new string(r.Select(b => (char)b).ToArray())));
        }

        [Fact]
        public void ViennaProtocolFramesTheWholeStream()
        {
            var source = new ReadSource();
            var channel = new Channel { Source = source };
            var vienna = new ViennaProtocol { Enabled = true };
            channel.Protocols.Add(vienna);
            var stream = new System.IO.MemoryStream();
            stream.Write(new byte[] { (byte)'s', (byte)'p', 0x10 });

            vienna.Send(stream);

            // Sending "sp" followed by 0x10 gives that 0x10 doubled, then 0x10 0x03 0x0D to close
            // the frame.
            Assert.Equal(new byte[] { (byte)'s', (byte)'p', 0x10, 0x10, 0x10, 0x03, 0x0D }, source.Sent);
        }
    }
}
