using System.Collections.Generic;

namespace MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling
{
    /// <summary>
    /// The wire format of every protocol: the payload (two ASCII command characters, then the
    /// parameters) with each DLE byte doubled, followed by the 3-byte end marker DLE ETX CR.
    /// </summary>
    public static class Framing
    {
        public const byte Dle = 0x10;
        public const byte Etx = 0x03;
        public const byte Cr = 0x0D;

        public static byte[] Frame(byte[] payload)
        {
            var frame = new List<byte>(payload.Length + 3);
            foreach (var b in payload)
            {
                frame.Add(b);
                if (b == Dle)
                {
                    frame.Add(Dle);
                }
            }

            frame.Add(Dle);
            frame.Add(Etx);
            frame.Add(Cr);
            return frame.ToArray();
        }

        /// <summary>
        /// Reassembles payloads from reads that may split or merge frames.
        /// </summary>
        public class Reader
        {
            private readonly List<byte> payload = new List<byte>();
            private int state; // 0 data, 1 after DLE, 2 after DLE ETX

            public void Reset()
            {
                payload.Clear();
                state = 0;
            }

            /// <summary>
            /// Copies the first <paramref name="count"/> bytes and returns the payloads they complete.
            /// </summary>
            public List<byte[]> Read(byte[] buffer, int count)
            {
                var frames = new List<byte[]>();
                for (var i = 0; i < count; i++)
                {
                    var b = buffer[i];
                    if (state == 2)
                    {
                        // The CR closes the frame.
                        frames.Add(payload.ToArray());
                        Reset();
                    }
                    else if (state == 1)
                    {
                        state = b == Etx ? 2 : 0;
                        if (b != Etx)
                        {
                            payload.Add(b);
                        }
                    }
                    else if (b == Dle)
                    {
                        state = 1;
                    }
                    else
                    {
                        payload.Add(b);
                    }
                }

                return frames;
            }
        }
    }
}
