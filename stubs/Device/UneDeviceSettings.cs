// Stand-in for the UNE device: its identity and injected failure, read from environment variables.
using System;

namespace UneDeviceStandIn
{
    /// <summary>
    /// Name, address, Bluetooth PIN, token and device password of the simulated device, the angles
    /// its sensors measure, and a failure to inject: UNE_DEVICE_FAIL "silent:cc" leaves command cc
    /// unanswered, "nack:cc" refuses it.
    /// </summary>
    public class UneDeviceSettings
    {
        public string Name { get; set; } = "OB_17KO1[3]7001234";

        public string Address { get; set; } = "00:17:0E:70:12:34";

        public string Pin { get; set; } = "4829";

        /// <summary>The token issued for the right PIN, as hex.</summary>
        public string Token { get; set; } = "5A3C9E01F1D2B7A4";

        public string Password { get; set; } = "UNE7-PW";

        public string Fail { get; set; }

        /// <summary>The roll angle and the knee joint angle the device's sensors measure (its calibration dump).</summary>
        public short RollAngle { get; set; } = -35;

        public short JointAngle { get; set; } = 172;

        /// <summary>The roll angles of a leg that moves, measured one a reading; the last one read stays the roll angle.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<short> NextRollAngles { get; } = new System.Collections.Concurrent.ConcurrentQueue<short>();

        public static UneDeviceSettings FromEnvironment()
        {
            var s = new UneDeviceSettings();
            s.Name = Environment.GetEnvironmentVariable("UNE_DEVICE_NAME") ?? s.Name;
            s.Address = Environment.GetEnvironmentVariable("UNE_DEVICE_ADDRESS") ?? s.Address;
            s.Pin = Environment.GetEnvironmentVariable("UNE_DEVICE_PIN") ?? s.Pin;
            s.Token = Environment.GetEnvironmentVariable("UNE_DEVICE_TOKEN") ?? s.Token;
            s.Password = Environment.GetEnvironmentVariable("UNE_DEVICE_PASSWORD") ?? s.Password;
            s.Fail = Environment.GetEnvironmentVariable("UNE_DEVICE_FAIL");
            s.RollAngle = short.Parse(Environment.GetEnvironmentVariable("UNE_DEVICE_ROLL_ANGLE") ?? s.RollAngle.ToString());
            s.JointAngle = short.Parse(Environment.GetEnvironmentVariable("UNE_DEVICE_JOINT_ANGLE") ?? s.JointAngle.ToString());
            return s;
        }
    }
}
