/*
 * Reads one dump record: the reply must start with a fixed marker byte, and the bytes after it are
 * returned; otherwise the result is null.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class ReadSingleDumpDeviceCommand : SimpleCommand<byte[]>
    {
        public ReadSingleDumpDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.READ_DUMP_SINGLE_CODE;
        }

        protected override byte[] OnProtocolEventReceived(MemoryStream data)
        {
            if (data.ReadByte() != 0x64)
                return null;

            // Sized as Length minus one, which equals the remaining bytes when the stream starts
            // at position 0.
            var command = new byte[data.Length - 1];
            data.Read(command, 0, (int)(data.Length - 1));

            return command;
        }
    }
}
