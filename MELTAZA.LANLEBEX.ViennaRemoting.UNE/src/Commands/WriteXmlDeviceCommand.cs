/*
 * Sends a command with raw parameter bytes and reports true when the device sends a matching ACK.
 * It reports false on the device's error reply.
 */
using System;
using System.IO;
using System.Threading;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class WriteXmlDeviceCommand :
        ErrorAwareDeviceCommand<bool>
    {
        public WriteXmlDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = command;
            Parameter = parameter;
        }

        /// <summary>
        /// The ACK payload is not inspected, because matching the command bytes in the base class
        /// is enough for success.
        /// </summary>
        protected override bool OnSuccess(MemoryStream data)
        {
            return true;
        }

        protected override bool OnError(MemoryStream data)
        {
            return false;
        }
    }
}
