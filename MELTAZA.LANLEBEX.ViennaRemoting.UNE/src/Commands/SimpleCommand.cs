using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    /// <summary>
    /// Simple device command that will finish upon the receival of the first event (can handle ACK and NACKs and
    /// other types of answers/events).
    /// </summary>
    public abstract class SimpleCommand<T> :
        DeviceCommand<T>
    {
        /// <summary>Handles the protocol event received.</summary>
        /// <param name="data">The answer.</param>
        /// <returns>The result</returns>
        protected abstract T OnProtocolEventReceived(MemoryStream data);

        protected SimpleCommand(TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
        }

        /// <summary>
        /// Checks if there is some kind of answer on the protocol event and handles it correspondingly.
        /// </summary>
        /// <param name="ev">The ev.</param>
        /// <returns>If the event was handled successfully</returns>
        public sealed override bool OnProtocolEventReceived(ProtocolEvent ev)
        {
            // A null event or an already finished command is not consumed, so it can pass to
            // another command.
            if (Finished || ev == null) return false;

            try
            {
                // The first event of any kind completes the command, including ACK, NACK or an
                // unrelated reply.
                TaskCompletionSource.TrySetResult(OnProtocolEventReceived(ev.Data));
            }
            catch (Exception exception)
            {
                // Exceptions from the subclass parser fault the task instead of escaping to the
                // protocol loop.
                TaskCompletionSource.TrySetException(exception);
            }
            // Returns true even when the parser threw, because the event was still used to finish
            // this command.
            return true;
        }
    }
}
