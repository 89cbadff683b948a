// Stand-in for the UNE device: the device side of the framing, the PIN/token exchange and the Vienna commands, answered from the device's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace UneDeviceStandIn
{
    /// <summary>
    /// A simulated UNE device. It holds its ruleset XMLs, modes, sliders, states and settings;
    /// each <see cref="Open"/> is one Bluetooth connection to it.
    /// </summary>
    public class SimulatedUneDevice
    {
        private const int XmlChunkSize = 128;
        private readonly object sync = new object();
        private readonly byte[][] xmls = new byte[3][];
        private readonly Dictionary<int, byte[]> writeBuffers = new Dictionary<int, byte[]>();
        private readonly Dictionary<int, short[]> sliders = new Dictionary<int, short[]>(); // low hig min max stp act adj
        private readonly Dictionary<int, uint> stateValues = new Dictionary<int, uint> { [4] = 125400, [5] = 312, [6] = 80 };
        private readonly HashSet<int> modes = new HashSet<int>();
        private readonly Dictionary<int, bool> toggles = new Dictionary<int, bool> { [0x14] = false, [0x17] = true, [0x18] = false };
        private readonly DateTime[] serviceDates =
        {
            new DateTime(2026, 3, 2), new DateTime(2027, 3, 2), new DateTime(2024, 11, 20), new DateTime(2025, 5, 20), new DateTime(2025, 11, 20)
        };

        public SimulatedUneDevice(UneDeviceSettings settings)
        {
            Settings = settings;
            var assembly = typeof(SimulatedUneDevice).Assembly;
            var names = new[] { "xml1", "xml2", "sliders" };
            for (var i = 0; i < 3; i++)
            {
                using (var stream = assembly.GetManifestResourceStream(names[i]))
                using (var copy = new MemoryStream())
                {
                    stream?.CopyTo(copy);
                    xmls[i] = copy.ToArray();
                }
            }

            if (xmls[2].Length > 0)
            {
                foreach (var s in XDocument.Parse(Encoding.UTF8.GetString(xmls[2]).TrimStart('\uFEFF')).Descendants("Slider"))
                {
                    sliders[Convert.ToUInt16(s.Element("ind").Value, 16)] =
                        new[] { "low", "hig", "min", "max", "stp", "act", "adj" }.Select(n => Convert.ToInt16(s.Element(n).Value, 16)).ToArray();
                }
            }

            if (xmls[0].Length > 0)
            {
                foreach (var m in XDocument.Parse(Encoding.GetEncoding("ISO-8859-1").GetString(xmls[0])).Descendants("Modus"))
                {
                    modes.Add(Convert.ToUInt16(m.Element("ind").Value, 16));
                }
            }
        }

        public UneDeviceSettings Settings { get; }

        private int Mode { get; set; }

        public bool Charging { get; set; }

        private byte SleepModeCode { get; set; } = 1;

        private byte ServiceStrategy { get; set; }

        private byte[] UserData { get; set; }

        /// <summary>Opens a connection; <paramref name="send"/> gets the bytes the device writes back.</summary>
        public Connection Open(Action<byte[]> send) => new Connection(this, send);

        /// <summary>
        /// One connection: it reassembles the received frames and answers each. Until a PIN or token
        /// is accepted only the basic protocol is answered.
        /// </summary>
        public class Connection
        {
            private readonly SimulatedUneDevice device;
            private readonly Action<byte[]> send;
            private readonly Framing.Reader reader = new Framing.Reader();
            private bool paired;

            internal Connection(SimulatedUneDevice device, Action<byte[]> send)
            {
                this.device = device;
                this.send = send;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                var bytes = new byte[count];
                Array.Copy(buffer, offset, bytes, 0, count);
                foreach (var frame in reader.Read(bytes, count))
                {
                    if (frame.Length < 2)
                    {
                        continue;
                    }

                    byte[] answer;
                    lock (device.sync)
                    {
                        try
                        {
                            answer = paired ? device.Answer(frame) : Pair(frame);
                        }
                        catch (Exception)
                        {
                            // A malformed parameter is refused like an unknown command.
                            answer = new byte[] { frame[0], (byte)'x', 0xFF };
                        }
                    }

                    if (answer != null)
                    {
                        send(Framing.Frame(answer));
                    }
                }
            }

            private byte[] Pair(byte[] frame)
            {
                var key = frame.Skip(2).ToArray();
                var token = HexToBytes(device.Settings.Token);
                if (frame[0] == 'A' && frame[1] == 'P' && Encoding.ASCII.GetString(key) == device.Settings.Pin)
                {
                    paired = true;
                    return new[] { frame[0], frame[1] }.Concat(token).ToArray();
                }

                if (frame[0] == 'A' && frame[1] == 'T' && key.SequenceEqual(token))
                {
                    paired = true;
                    return new[] { frame[0], frame[1] };
                }

                return frame[0] == 'A' ? new byte[] { (byte)'A', (byte)'x', 0x01 } : null;
            }
        }

        private static byte[] HexToBytes(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        private static byte[] Bytes(string cmd, params byte[] data) => Encoding.ASCII.GetBytes(cmd).Concat(data).ToArray();

        private static byte[] Hex4(int value) => Encoding.ASCII.GetBytes(((short)value).ToString("X4"));

        /// <summary>The reply to a Vienna command, or null for none.</summary>
        private byte[] Answer(byte[] frame)
        {
            var cmd = Encoding.ASCII.GetString(frame, 0, 2);
            var p = frame.Skip(2).ToArray();
            var nack = new byte[] { frame[0], (byte)'x', 0x01 };
            if (Settings.Fail == "silent:" + cmd)
            {
                return null;
            }

            if (Settings.Fail == "nack:" + cmd)
            {
                return nack;
            }

            switch (cmd)
            {
                case "be":
                    return Bytes(cmd, Encoding.ASCII.GetBytes(Settings.Password));
                case "bf":
                    return Encoding.ASCII.GetString(p) == Settings.Password ? Bytes(cmd) : nack;
                case "vv":
                    return new byte[] { 0x02 }.Concat(Encoding.UTF8.GetBytes("BL2020H 3.1.4")).ToArray();
                case "up":
                    return Bytes(cmd, 0x10);
                case "ui":
                    return Bytes(cmd, 0x05);
                case "ua":
                    var date = serviceDates[p[0] % serviceDates.Length];
                    return Bytes(cmd, (byte)date.Day, (byte)date.Month, (byte)date.Year, (byte)(date.Year >> 8));
                case "bd":
                    if (p[0] == 0x08)
                    {
                        return Bytes(cmd, 0x00, (byte)(Charging ? 0x05 : 0x00));
                    }

                    if (toggles.TryGetValue(p[0], out var on))
                    {
                        return Bytes(cmd, new[] { p[0] }.Concat(Encoding.ASCII.GetBytes(on ? "ON" : "OFF")).ToArray());
                    }

                    if (!stateValues.TryGetValue(p[0], out var value))
                    {
                        return nack;
                    }

                    return Bytes(cmd, new[] { p[0] }.Concat(p[0] == 6 ? new[] { (byte)value } : BitConverter.GetBytes(value)).ToArray());
                case "bc":
                    stateValues[p[0]] = 0;
                    return Bytes(cmd);
                case "bj":
                case "bu":
                    if (!toggles.ContainsKey(p[0]))
                    {
                        return nack;
                    }

                    toggles[p[0]] = !toggles[p[0]];
                    return Bytes(cmd);
                case "bm":
                    if (!modes.Contains(p[0]))
                    {
                        return nack;
                    }

                    Mode = p[0];
                    return Bytes(cmd);
                case "bn":
                    return Bytes(cmd, (byte)Mode);
                case "bg":
                    return Bytes(cmd, SleepModeCode);
                case "bh":
                    SleepModeCode = p[0];
                    return Bytes(cmd);
                case "sa":
                case "sg":
                    return sliders.TryGetValue(p[0], out var s) ? Bytes(cmd, Hex4(s[cmd == "sa" ? 5 : 6])) : Bytes("sx", 0x04);
                case "sp":
                case "ss":
                    return SetSlider(cmd, p[0], Convert.ToInt16(Encoding.ASCII.GetString(p, 1, 4), 16));
                case "ba":
                case "sd":
                    var xml = xmls[cmd == "sd" ? 2 : p[0] % 2];
                    var offset = p[1] | (p[2] << 8);
                    return Bytes(cmd, xml.Skip(offset).Take(XmlChunkSize).ToArray());
                case "bw":
                    var at = p[1] | (p[2] << 8);
                    writeBuffers.TryGetValue(p[0], out var buffer);
                    var grown = new byte[Math.Max(buffer?.Length ?? 0, at + p.Length - 3)];
                    buffer?.CopyTo(grown, 0);
                    Array.Copy(p, 3, grown, at, p.Length - 3);
                    writeBuffers[p[0]] = grown;
                    return Bytes(cmd);
                case "bx":
                    foreach (var written in writeBuffers)
                    {
                        xmls[written.Key % 2] = written.Value;
                    }

                    var confirmed = writeBuffers.Count > 0;
                    writeBuffers.Clear();
                    return Bytes(cmd, (byte)(confirmed ? 0x00 : 0x01));
                case "uv":
                    UserData = p;
                    return Bytes(cmd);
                case "uM":
                    ServiceStrategy = p[0];
                    return Bytes(cmd);
                case "bo":
                case "uq":
                case "di":
                    return Bytes(cmd);
                case "ds":
                    if (Settings.NextRollAngles.TryDequeue(out var roll))
                    {
                        Settings.RollAngle = roll;
                    }

                    return new byte[] { 0x64 }.Concat(BitConverter.GetBytes(Settings.RollAngle)).Concat(BitConverter.GetBytes(Settings.JointAngle)).ToArray();
                default:
                    return new byte[] { frame[0], (byte)'x', 0xFF };
            }
        }

        /// <summary>
        /// An actual value must lie within min..max on a step; an adjustment must lie within its
        /// offsets low..hig and keep the actual value plus it within min..max. Otherwise the device
        /// answers error 03.
        /// </summary>
        private byte[] SetSlider(string cmd, int index, short value)
        {
            if (!sliders.TryGetValue(index, out var s))
            {
                return Bytes("sx", 0x04);
            }

            var ok = cmd == "sp"
                ? value >= s[2] && value <= s[3] && (value - s[2]) % Math.Max((int)s[4], 1) == 0
                : value >= s[0] && value <= s[1] && s[5] + value >= s[2] && s[5] + value <= s[3];
            if (!ok)
            {
                return Bytes("sx", 0x03);
            }

            s[cmd == "sp" ? 5 : 6] = value;
            // The slider dump that a later connection loads carries the value set.
            var dump = XDocument.Parse(Encoding.UTF8.GetString(xmls[2]).TrimStart('\uFEFF'));
            dump.Descendants("Slider").First(e => Convert.ToUInt16(e.Element("ind").Value, 16) == index).Element(cmd == "sp" ? "act" : "adj").Value = value.ToString("X4");
            xmls[2] = Encoding.UTF8.GetBytes(dump.Declaration + "\n" + dump);
            return Bytes(cmd);
        }
    }
}
