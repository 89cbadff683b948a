using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using System.Linq;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    /// <summary>
    /// Device Command base class for commands that may result in a device error that needs to be handled properly.
    /// </summary>
    public abstract class ErrorAwareDeviceCommand<T> :
        DeviceCommand<T>
    {
        /// <summary>
        /// Will be called when an ACK is received. Can be used to check the parameters.
        /// </summary>
        /// <param name="data">The received data.</param>
        /// <returns>
        ///   <c>true</c> if the ACK was accepted by <see cref="OnSuccess"/>, otherwise, <c>false</c>.
        ///   May be subject to change...
        /// </returns>
        protected abstract T OnSuccess(MemoryStream data);


        /// <summary>
        /// Will be called when an NACK referencing that command was received.
        /// </summary>
        /// <param name="data">The received data.</param>
        /// <returns>
        ///   The result to report for the rejected command.
        ///   May be subject to change...
        /// </returns>
        protected abstract T OnError(MemoryStream data);

        protected ErrorAwareDeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
        }

        /// <summary>
        /// Checks if there is some kind of answer on the protocol event and handles it correspondingly.
        /// </summary>
        /// <param name="ev">The ev.</param>
        /// <returns>If the event was handled successfully</returns>
        public override bool OnProtocolEventReceived(ProtocolEvent ev)
        {
            // Once finished, this command ignores all later events so a duplicate reply cannot
            // overwrite the result.
            if (Finished) return false;
            try
            {
                // ACK is checked before NACK; a reply matching both prefixes would be treated as
                // success.
                if (IsCommand(ev))
                {
                    TaskCompletionSource.TrySetResult(OnSuccess(ev.Data));
                    return true;
                }
                if (IsErrorCommand(ev))
                {
                    TaskCompletionSource.TrySetResult(OnError(ev.Data));
                    return true;
                }
            }
            catch (Exception exception)
            {
                // A parse failure faults the task, but false is returned so the event stays
                // available to other commands.
                TaskCompletionSource.TrySetException(exception);
            }
            // Replies that match neither form leave the command running until its timeout or
            // cancellation.
            return false;
        }

        private bool IsErrorCommand(ProtocolEvent ev)
        {
            var cmd = DataConverter.TextToBytes(Command, false);

            // The error reply keeps the first command byte and replaces the second with 0x78.
            return IsCommand(new byte[] {cmd[0], 0x78}, ev);
        }

        private bool IsCommand(ProtocolEvent ev)
        {
            return IsCommand(DataConverter.TextToBytes(Command, false), ev);
        }

        private static bool IsCommand(IReadOnlyCollection<byte> cmd, ProtocolEvent ev)
        {
            // Replies shorter than the command prefix are rejected before any bytes are read.
            if (ev.Data == null || ev.Data.Length < cmd.Count) return false;
            // The stream is rewound here, so the handlers receive the data positioned just past
            // the matched prefix.
            ev.Data.Position = 0;
            // All compares each byte in order and stops at the first mismatch, leaving the
            // position within the prefix.
            return cmd.All(t => t == ev.Data.ReadByte());
        }
    }
}
