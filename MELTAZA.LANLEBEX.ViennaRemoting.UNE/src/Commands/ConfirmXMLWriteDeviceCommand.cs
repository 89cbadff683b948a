/*
 * Waits for a reply that echoes the command text and resolves to true when the byte after the echo
 * is zero; a read error faults the task instead.
 */
using System;
using System.Linq;
using System.Threading;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class ConfirmXMLWriteDeviceCommand : DeviceCommand<bool>
    {

        public ConfirmXMLWriteDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken): base(timeout, cancellationToken)
        {
            Command = CommandCodes.CONFIRM_WXML_WRITE;
            Parameter = new byte[1];
            Parameter[0] = 0;
        }

        public override bool OnProtocolEventReceived(ProtocolEvent ev)
        {
            if (Finished)
                return false;

            try
            {
                // All stops at the first mismatch. A reply shorter than the echo reads -1, which
                // no byte equals, so the task stays pending.
                if (DataConverter.TextToBytes(Command).All(t => t == ev.Data.ReadByte()))
                {
                    var errorCode = ev.Data.ReadByte();
                    // A missing error byte reads -1 and gives false.
                    TaskCompletionSource.TrySetResult(errorCode == 0);
                }
            }
            catch (Exception e)
            {
                TaskCompletionSource.TrySetException(e);
            }


            return false;
        }

    }
}
