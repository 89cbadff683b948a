/*
 * Queries a one-byte version with a caller-supplied command and parameter and returns it as
 * decimal text, or an empty string on an error reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetEmbeddedInterfaceVersionDeviceCommand : ErrorAwareDeviceCommand<string>
    {
        public GetEmbeddedInterfaceVersionDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = command;
            Parameter = parameter;
        }
        protected override string OnSuccess(MemoryStream data)
        {
            var version = new byte[1];
            // If no byte is left, Read returns 0 and the array stays zero, giving "0"; the byte
            // 0x0C gives "12".
            data.Read(version, 0, 1);
            return version[0].ToString();            
        }

        protected override string OnError(MemoryStream data)
        {
            return String.Empty;
        }
    }
}
