/*
 * Builds a beep request with one of two fixed four-byte patterns and resolves to true once a reply
 * event arrives.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class BeepCommand : SimpleCommand<bool>
    {
        public BeepCommand(BeepType type, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.BEEP;
            if (type == BeepType.Connecting)
            {
                // Each ushort becomes two bytes in the machine's byte order (low byte first on
                // little-endian), so Parameter is the tune followed by the duration, four bytes in
                // all; both variants share the same duration word.
                var tune = BitConverter.GetBytes((ushort)0xE000);
                var duration = BitConverter.GetBytes((ushort)0xBEA);
                Parameter = tune.Concat(duration).ToArray();
            }
            else if (type == BeepType.Setup)
            {
                var tune = BitConverter.GetBytes((ushort)0xE1C7);
                var duration = BitConverter.GetBytes((ushort)0xBEA);
                Parameter = tune.Concat(duration).ToArray();
            }
        }

        protected override bool OnProtocolEventReceived(MemoryStream data)
        {
            // Rewinds the stream and returns true without looking at the reply.
            data.Position = 0;
            return true;
        }

        internal enum BeepType
        {
            Connecting,
            Setup
        }
    }
}
