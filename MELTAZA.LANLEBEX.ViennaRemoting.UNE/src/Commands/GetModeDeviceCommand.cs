/*
 * Reads the current mode as one reply byte, using a caller-supplied command and parameter; -1
 * marks an error reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetModeDeviceCommand : ErrorAwareDeviceCommand<int>
    {
        public GetModeDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = command;
            Parameter = parameter;
        }

        protected override int OnSuccess(MemoryStream data)
        {
            // Yields 0–255, or -1 when the stream is exhausted, which equals the error value.
            return data.ReadByte();
        }

        protected override int OnError(MemoryStream data)
        {
            return -1;
        }
    }
}
