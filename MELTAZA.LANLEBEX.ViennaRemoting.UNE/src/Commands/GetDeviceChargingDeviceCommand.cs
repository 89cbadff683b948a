/*
 * Queries the charging state with a parameter that differs from the battery-percentage query. It
 * reads a primary error byte and a charging byte from the reply and packs them into a
 * DeviceChargingCommandResult.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetDeviceChargingDeviceCommand : ErrorAwareDeviceCommand<DeviceChargingCommandResult>
    {
        /// <summary>
        /// Error code 5 is a special code that is used to provide the charging status.
        /// </summary>
        private const int BATTERY_CHARGING_SYMBOL_ID = 0x05;

        public GetDeviceChargingDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.BATTERY;
            Parameter = new byte[] { 0x08 };
        }

        protected override DeviceChargingCommandResult OnSuccess(MemoryStream data)
        {
            //primary error byte
            var result = new DeviceChargingCommandResult();

            // A nonzero first byte is stored as the error code. An empty stream reads -1, which
            // the byte cast turns into 0xFF and so a SeriousError.
            var primaryErrorByte = data.ReadByte();
            if (primaryErrorByte != 0x00)
            {
                result.DeviceErrorCode = (byte)primaryErrorByte;
            }

            var chargingErrorCode = data.ReadByte();
            // Only the value 5 in the second byte means charging; any other value, including -1 at
            // end of stream, leaves it false.
            result.IsCharging = (chargingErrorCode == BATTERY_CHARGING_SYMBOL_ID);

            return result;
        }

        protected override DeviceChargingCommandResult OnError(MemoryStream data)
        {
            // An error reply gives a default result: code 0, which maps to Ok, and not charging.
            return new DeviceChargingCommandResult();
        }
    }
}
