/*
 * Asks for the service date chosen by a ServiceDate value and decodes the six-byte reply into day,
 * month and a two-byte year. Any other reply length throws InvalidDataException.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetServiceDateDeviceCommand : SimpleCommand<DateTime>
    {
        public GetServiceDateDeviceCommand(ServiceDate serviceDate, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.READ_NEXT_SERVICE_DATE;
            Parameter = new[] { (byte)serviceDate };
        }

        protected override DateTime OnProtocolEventReceived(MemoryStream data)
        {
            var answer = new byte[6];

            if (data.Length != 6)
                throw new InvalidDataException($"Expected 6 bytes got '{data.Length}' bytes from the device.");

            data.Read(answer, 0, 6);

            var day = answer[2];
            var month = answer[3];
            // The year is little-endian: the bytes 0x34 then 0x12 give 0x1234, which is 4660.
            var year = (ushort)((answer[5] << 8) | answer[4]);

            try
            {
                return new DateTime(year, month, day);
            }
            catch
            {
                // An impossible day or month, such as month 13 or day 0, returns DateTime.MinValue
                // instead of throwing.
                return new DateTime(1, 1, 1);
            }
        }
    }
}
