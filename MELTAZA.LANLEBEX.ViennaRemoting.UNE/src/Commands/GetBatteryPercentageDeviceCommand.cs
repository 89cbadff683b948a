/*
 * Reads the battery charge: one reply byte is skipped and the following byte is returned as the
 * percentage, with -1 standing for an error reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetBatteryPercentageDeviceCommand : ErrorAwareDeviceCommand<int>
    {
        public GetBatteryPercentageDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.BATTERY;
            Parameter = new byte[] { 0x06 };
        }

        /// <summary>
        /// Returns 0–255 from the second byte. If the reply ends early, ReadByte yields -1, the
        /// same value OnError returns.
        /// </summary>
        protected override int OnSuccess(MemoryStream data)
        {
            //skip one byte
            data.ReadByte();
            
            //next byte contains battery percentage
            return data.ReadByte();
        }

        protected override int OnError(MemoryStream data)
        {
            return -1;
        }
    }
}
