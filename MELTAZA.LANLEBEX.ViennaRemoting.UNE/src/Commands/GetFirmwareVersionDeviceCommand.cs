/*
 * Reads the firmware version text: the reply after its first byte, capped at 20 bytes and decoded
 * as UTF-8.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetFirmwareVersionDeviceCommand : SimpleCommand<string>
    {
        public GetFirmwareVersionDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.READ_VERSION;
        }

        protected override string OnProtocolEventReceived(MemoryStream data)
        {
            data.Position = 0; // set memory stream pointer to 1st pos.

            // Skips one byte and keeps up to 20, so a 30-byte reply yields bytes 1–20. A reply of
            // one byte or none yields null.
            var codes = DataConverter.MemoryStreamToByteBuffer(data, 1, 20);

            //Format is one to ignore + at least 2 codes, e.g. 2 + "BL2020H"
            if (codes == null || codes.Length <= 2)
            {
                // Null, or only one or two bytes left after the skip, counts as no version.
                return "";
            }
            return DataConverter.BytesToText(codes, true);
        }
    }
}
