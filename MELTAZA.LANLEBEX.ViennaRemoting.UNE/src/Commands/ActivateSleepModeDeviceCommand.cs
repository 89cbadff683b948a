/*
 * Asks the device to enter sleep mode, sending the caller's byte as the only parameter. The result
 * is true from OnSuccess and false from OnError, and neither reads the reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class ActivateSleepModeDeviceCommand : ErrorAwareDeviceCommand<bool>
    {
        public ActivateSleepModeDeviceCommand(byte parameter, TimeSpan? timeout, CancellationToken token) : base(timeout, token)
        {
            Command = CommandCodes.ACTIVATE_SLEEPMODE_CODE;
            Parameter = new[] { parameter };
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
