/*
 * Asks the device to switch Bluetooth off with no parameter. The result is true from OnSuccess and
 * false from OnError, and neither reads the reply.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class DeactivateBluetoothDeviceCommand : ErrorAwareDeviceCommand<bool>
    {
        public DeactivateBluetoothDeviceCommand( TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.DEACTIVATE_BLUETOOTH;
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
