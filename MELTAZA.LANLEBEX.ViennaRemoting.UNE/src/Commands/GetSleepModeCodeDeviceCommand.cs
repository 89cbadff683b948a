/*
 * Queries the sleep mode code with no parameter and yields the first reply byte on success, or 0
 * when the error path runs.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    /// <summary>
    /// Returns the current sleep mode code; 0 on error.
    /// </summary>
    internal class GetSleepModeCodeDeviceCommand : ErrorAwareDeviceCommand<byte>
    {
        public GetSleepModeCodeDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.GET_SLEEPMODE_CODE;
        }

        protected override byte OnSuccess(MemoryStream data)
        {
            var val = new byte[1];
            // On an empty reply Read copies nothing, so the zeroed buffer gives 0, matching the
            // error result.
            data.Read(val, 0, 1);
            return val[0];
        }

        protected override byte OnError(MemoryStream data)
        {
            return 0;
        }

    }
}
