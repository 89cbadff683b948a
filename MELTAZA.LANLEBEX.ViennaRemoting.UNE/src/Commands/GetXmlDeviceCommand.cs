/*
 * Sends a caller-supplied XML read request and returns every reply byte from the current position
 * to the end, or an empty array on an error reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetXmlDeviceCommand : ErrorAwareDeviceCommand<byte[]>
    {
        public GetXmlDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = command;
            Parameter = parameter;
        }

        protected override byte[] OnSuccess(MemoryStream data)
        {
            // When Position already equals Length, the result is an empty array, the same as the
            // error result.
            var length = data.Length - data.Position;
            var xmlBytes = new byte[length];
            data.Read(xmlBytes, 0, (int)length);
            return xmlBytes;
        }

        protected override byte[] OnError(MemoryStream data)
        {
            return new byte[0];
        }
    }
}
