/*
 * Reads the ruleset version and formats the third reply byte as major.minor.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetRulesetVersionDeviceCommand : SimpleCommand<string>
    {
        public GetRulesetVersionDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.READ_RULESETVERSION;
        }

        protected override string OnProtocolEventReceived(MemoryStream data)
        {
            var versionCodes = new byte[3];
            data.Read(versionCodes, 0, 3);

            // The high nibble is the major part and the low nibble the minor: 0x23 gives "2.3" and
            // 0x1A gives "1.10". A short reply leaves zero bytes, giving "0.0".
            var major = (byte) (versionCodes[2] >> 4);
            var minor = (byte) (versionCodes[2] & 15);
            return major + "." + minor;
        }
    }
}
