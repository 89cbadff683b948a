using System.IO;

namespace MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling.BasicProtocol
{
    /// <summary>
    /// The protocol spoken before authentication: the PIN and token exchange.
    /// </summary>
    public class BasicProtocol : Protocol
    {
        public BasicProtocol() : base("BASICPROTOCOL")
        {
        }

        public void Send(byte[] payload) => SendPayload(payload);

        protected internal override ProtocolEvent Decode(byte[] payload) =>
            new BasicProtocolEvent { Data = new MemoryStream(payload) };
    }

    public class BasicProtocolEvent : ProtocolEvent
    {
    }
}
