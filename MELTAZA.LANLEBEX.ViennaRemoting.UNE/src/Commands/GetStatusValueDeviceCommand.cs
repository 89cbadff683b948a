/*
 * Reads a status value described by a State. The state's get command supplies the command and
 * parameter, and the reply, minus its leading bytes, goes back to the state to parse.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetStatusValueDeviceCommand : ErrorAwareDeviceCommand<bool>
    {
        private readonly State state;

        public GetStatusValueDeviceCommand(State state, TimeSpan? timeout, CancellationToken cancellationToken)
            : base(timeout, cancellationToken)
        {
            this.state = state;
            Command = state.GetCmd.Cmd;
            Parameter = state.GetCmd.Parameter;
        }

        protected override bool OnSuccess(MemoryStream data)
        {
            data.Position = 0;
            // Rewinds, then skips as many bytes as the command has characters plus one and keeps
            // at most MAX_STATUSVALUE_LENGTH; for a two-letter command the values start at byte 3.
            var values = DataConverter.MemoryStreamToByteBuffer(data, state.GetCmd.Cmd.Length + 1, State.MAX_STATUSVALUE_LENGTH);
            if (values == null)
            {
                // Null means the reply held nothing past the skipped bytes.
                throw new InvalidDataException("Received no data from the device.");
            }
            return state.ParseStatusGetCommandFeedback(values);
        }

        protected override bool OnError(MemoryStream data)
        {
            return false;
        }
    }
}
