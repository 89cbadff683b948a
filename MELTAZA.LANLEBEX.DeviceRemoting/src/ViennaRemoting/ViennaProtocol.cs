using System.IO;
using System.Text;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.DeviceRemoting.ViennaRemoting
{
    /// <summary>
    /// The command protocol of Vienna devices: a command is two ASCII characters and its
    /// parameters; the reply echoes the command (or its first character and 'x' for an error).
    /// </summary>
    public class ViennaProtocol : Protocol
    {
        public ViennaProtocol() : base("VIENNAPROTOCOL")
        {
        }

        public void Send(string command) => SendPayload(Encoding.ASCII.GetBytes(command));

        /// <summary>Sends the whole stream, wherever it is positioned.</summary>
        public void Send(MemoryStream payload) => SendPayload(payload.ToArray());

        protected internal override ProtocolEvent Decode(byte[] payload) =>
            new ViennaProtocolEvent { Data = new MemoryStream(payload) };
    }

    public class ViennaProtocolEvent : ProtocolEvent
    {
    }

    public interface IViennaDevice
    {
        bool SendCommand(string cmd, byte[] parameter);
    }
}
