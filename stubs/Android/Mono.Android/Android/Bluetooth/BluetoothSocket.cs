// Stand-in for Android's BluetoothSocket (Mono.Android: Android.Bluetooth): an RFCOMM connection whose streams reach the simulated UNE device.
using System;
using System.Collections.Concurrent;
using System.IO;
using UneDeviceStandIn;

namespace Android.Bluetooth
{
    /// <summary>
    /// An RFCOMM socket. Its input stream blocks until the device writes and throws
    /// Java.IO.IOException once the socket is closed; writes go to the device.
    /// </summary>
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothDevice device;
        private readonly bool secure;
        private readonly BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
        private SimulatedUneDevice.Connection connection;

        internal BluetoothSocket(BluetoothDevice device, bool secure)
        {
            this.device = device;
            this.secure = secure;
            InputStream = new SocketStream(this, true);
            OutputStream = new SocketStream(this, false);
        }

        public Stream InputStream { get; }

        public Stream OutputStream { get; }

        public bool IsConnected => connection != null && !received.IsAddingCompleted;

        public BluetoothDevice RemoteDevice => device;

        /// <summary>Blocks until connected; a secure socket to an unbonded device pairs first.</summary>
        public void Connect()
        {
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled || received.IsAddingCompleted)
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            }

            if (secure && device.BondState != Bond.Bonded)
            {
                device.Pair();
            }

            connection = device.Device.Open(bytes =>
            {
                try
                {
                    received.Add(bytes);
                }
                catch (InvalidOperationException)
                {
                    // Written after the socket closed: lost, as on a real link.
                }
            });
        }

        /// <summary>
        /// Close only stops new data arriving: bytes already received stay readable until drained,
        /// whereas reading a closed Android socket throws at once.
        /// </summary>
        public void Close() => received.CompleteAdding();

        public override void Dispose() => Close();

        private sealed class SocketStream : Stream
        {
            private readonly BluetoothSocket socket;
            private readonly bool input;
            private byte[] pending = new byte[0];
            private int pendingOffset;

            public SocketStream(BluetoothSocket socket, bool input)
            {
                this.socket = socket;
                this.input = input;
            }

            public override bool CanRead => input;
            public override bool CanSeek => false;
            public override bool CanWrite => !input;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (pendingOffset == pending.Length)
                {
                    if (!socket.received.TryTake(out var next, -1))
                    {
                        throw new Java.IO.IOException("bt socket closed, read return: -1");
                    }

                    pending = next;
                    pendingOffset = 0;
                }

                var n = Math.Min(count, pending.Length - pendingOffset);
                Array.Copy(pending, pendingOffset, buffer, offset, n);
                pendingOffset += n;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (!socket.IsConnected)
                {
                    throw new Java.IO.IOException("Broken pipe");
                }

                socket.connection.Write(buffer, offset, count);
            }

            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
