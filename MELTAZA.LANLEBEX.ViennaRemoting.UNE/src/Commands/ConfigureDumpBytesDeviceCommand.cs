/*
 * Sends a caller-supplied byte list to configure dumping and reports whether the reply starts with
 * the expected acknowledgement byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class ConfigureDumpBytesDeviceCommand : SimpleCommand<bool>
    {
        public ConfigureDumpBytesDeviceCommand(IEnumerable<byte> parameters, TimeSpan? timeout, CancellationToken cancellationToken)
            : base(timeout, cancellationToken)
        {
            Command = CommandCodes.CONFIGURE_DUMP_BYTES_CODE;
            // DUMP_END_BYTE is appended as a terminator, so the input {1, 2} is sent as {1, 2,
            // 0xFF}.
            Parameter = parameters.Concat(new byte[] {CommandCodes.DUMP_END_BYTE}).ToArray();
        }

        protected override bool OnProtocolEventReceived(MemoryStream data)
        {
            // At end of stream ReadByte returns -1, which also gives false.
            return data.ReadByte() == 0x64;
        }
    }
}
