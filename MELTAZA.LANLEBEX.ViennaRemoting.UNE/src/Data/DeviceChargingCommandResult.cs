/*
 * Carries the outcome of the charging query: a raw error byte, its severity band and whether the
 * device is charging.
 */
namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data
{
    public class DeviceChargingCommandResult
    {
        public DeviceChargingCommandResult()
        {
            DeviceErrorCode = 0;
            IsCharging = false;
        }

        public byte DeviceErrorCode { get; set; }

        public DeviceErrorState DeviceErrorState
        {
            get
            {
                return GetDeviceErrorStateByCode(DeviceErrorCode);
            }
        }

        /// <summary>
        /// The bands are 0x00 Ok, 0x01 Warning, 0x02–0x7F Error and 0x80–0xFF SeriousError. The
        /// checks run from the highest band down, so 0x80 is a SeriousError, not an Error.
        /// </summary>
        public static DeviceErrorState GetDeviceErrorStateByCode(byte deviceErrorCode)
        {
            if (deviceErrorCode == 0x00)
                return DeviceErrorState.Ok;

            if (deviceErrorCode >= 0x80)
                return DeviceErrorState.SeriousError;

            if (deviceErrorCode >= 0x02)
                return DeviceErrorState.Error;

            return DeviceErrorState.Warning;
        }

        public bool IsCharging { get; set; } 
    }
}
