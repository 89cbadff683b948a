using System;
using System.IO;
using System.Threading;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Standard Command for formatted Data witch two ascii charaters for the command and 3 bytes for signaling its end
    /// In contrary to the other classes directly derived from <see cref="DeviceCommand{T}"/> this one will be complete
    /// in both cases: when an ACK is received <see cref="OnSuccess"/> will be called and when an error is signaled
    /// (by the device via NACK) <see cref="OnError"/> will be called.
    /// You may ise this calls when there are no other means of finishing the command except using a timeout.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    public class StandardBooleanDeviceCommand :
        ErrorAwareDeviceCommand<bool>
    {
        /// <summary>
        /// Intializes a new instance of the <see cref="StandardBooleanDeviceCommand"/> class.
        /// </summary>
        /// <param name="command">The Name of the Command (should be exactly two charaters).</param>
        /// <param name="parameter">Parameter/Data for the Command.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will
        /// be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        // ReSharper disable once MemberCanBeProtected.Global
        public StandardBooleanDeviceCommand(string command, byte[] parameter, TimeSpan? timeout,
            CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            // The command name must encode to at least one byte, because the NACK match in the
            // base class reads its first byte.
            Command = command;
            Parameter = parameter;
        }

        /// <summary>
        /// Will be called when an ACK is received. Can be used to check the parameters.
        /// </summary>
        /// <param name="data">The received data.</param>
        /// <returns>
        ///   <c>true</c> if the ACK was accepted by <see cref="OnSuccess" />, otherwise, <c>false</c>.
        /// </returns>
        protected override bool OnSuccess(MemoryStream data)
        {
            // Any reply that starts with the command bytes counts as acceptance; the payload is
            // not inspected.
            return true;
        }

        /// <summary>
        /// Will be called when an NACK referencing that command was received.
        /// </summary>
        /// <param name="data">The received data.</param>
        /// <returns>
        ///   Always <c>false</c>.
        /// </returns>
        protected override bool OnError(MemoryStream data)
        {
            // A NACK still completes the task, with false, so callers need not rely on the
            // timeout.
            return false;
        }
    }
}
