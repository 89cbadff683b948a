using System;
using System.Text;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling.BasicProtocol;

namespace MELTAZA.LANLEBEX.DeviceRemoting.Authentication
{
    /// <summary>
    /// A virtual device that authenticates over the basic protocol before it speaks its own;
    /// basic protocol events go to the running authenticator.
    /// </summary>
    public class AuthenticatingDevice : VirtualDevice.VirtualDevice
    {
        protected static Encoding AsciiEncoding { get; } = Encoding.ASCII;

        internal event Action<ProtocolEvent> BasicProtocolReceived;

        protected override bool OnProtocolReceived(ProtocolEvent ev)
        {
            if (ev is BasicProtocolEvent)
            {
                BasicProtocolReceived?.Invoke(ev);
                return true;
            }

            return base.OnProtocolReceived(ev);
        }
    }
}
