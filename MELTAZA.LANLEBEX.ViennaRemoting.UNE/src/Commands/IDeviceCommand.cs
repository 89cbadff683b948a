using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    public interface IDeviceCommand
    {
        /// <summary>Gets or sets the command name.</summary>
        string Command { get; set; }
        /// <summary>
        /// Bytes sent after the command name; may be empty when the command takes no data.
        /// </summary>
        byte[] Parameter { get; set; }
        /// <summary>Signals that the command has been fullfilled and has set its <see cref="DeviceCommand{T}.TaskCompletionSource"/> (aka not processing protocol events any further)...
        /// You can use this to remove the command from the commandqueue...</summary>
        bool Finished { get; }

        /// <summary>
        /// Returns true when the event was consumed by this command, so the dispatcher stops
        /// passing it on.
        /// </summary>
        bool OnProtocolEventReceived(ProtocolEvent ev);
    }
}
