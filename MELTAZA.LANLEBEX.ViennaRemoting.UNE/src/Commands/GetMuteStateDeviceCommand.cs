/*
 * Reads the mute state with a caller-supplied command and parameter. It returns true only when
 * bytes 1 and 2 of a five-byte window match fixed values.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetMuteStateDeviceCommand : ErrorAwareDeviceCommand<bool>
    {
        public GetMuteStateDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = command;
            Parameter = parameter;
        }

        protected override bool OnSuccess(MemoryStream data)
        {
            // The check uses the whole stream length, not what remains after Position. Bytes that
            // Read cannot fill stay zero, and the result is then false.
            if (data.Length < 5)
                return false;

            var mute = new byte[5];
            data.Read(mute, 0, 5);

            return mute[1] == 0x4F && mute[2] == 0x4E;
        }

        protected override bool OnError(MemoryStream data)
        {
            return false;
        }
    }
}
