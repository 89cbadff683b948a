/*
 * Writes a 32-byte user record: the current local day, month and year, four zero bytes, a
 * 10-character app name and a 14-character user name.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class SetUserdataDeviceCommand : ErrorAwareDeviceCommand<bool>
    {
        public SetUserdataDeviceCommand(string userName, string appName, TimeSpan? timeout, CancellationToken cancellationToken)
            : base(timeout, cancellationToken)
        {
            Command = CommandCodes.WRITE_USER_INFO;
            Parameter = CreateParams(userName, appName);
        }

        private byte[] CreateParams(string userName, string appName)
        {
            // Offsets are 0 day, 1 month, 2–3 year, 4–7 zero, 8–17 app name and 18–31 user name,
            // which fills all 32 bytes.
            var buffer = new byte[32];
            var datetime = DateTime.Now;

            // require len(AppName) == 10
            appName = (appName + "          ").Substring(0, 10);

            // require len(UserName) == 14
            userName = (userName + "              ").Substring(0, 14);

            // A null name concatenates as empty and becomes spaces. Windows-1252 gives one byte
            // per character, so each copy fits its slot.
            var appNameBytes = DataConverter.TextToBytes(appName);
            var userNamesBytes = DataConverter.TextToBytes(userName);
            var yearData = BitConverter.GetBytes(datetime.Year);

            buffer[0] = Convert.ToByte(datetime.Day);
            buffer[1] = Convert.ToByte(datetime.Month);
            // Only two of BitConverter's four bytes are kept; on a little-endian machine the year
            // 0x0123 is written as 0x23, then 0x01.
            buffer[2] = yearData[0];
            buffer[3] = yearData[1];
            buffer[4] = 0x00;   /* manipulation status tag */
            buffer[5] = 0x00;   /* manipulation status tag */
            buffer[6] = 0x00;
            buffer[7] = 0x00;
            Array.Copy(appNameBytes, 0, buffer, 8, appNameBytes.Length);
            Array.Copy(userNamesBytes, 0, buffer, 18, userNamesBytes.Length);
            return buffer;
        }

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
