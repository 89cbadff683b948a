using System;
using System.IO;
using System.Threading;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    /// <summary>
    /// Command for PIN or Challenge Response Authentication
    /// It is implemented as a standard boolean command, which updates
    /// the authentication property after a successful result is received
    /// </summary>
    internal class AuthenticateDeviceCommand : StandardBooleanDeviceCommand
    {
        /// <summary>
        /// Invoked only on a successful reply, so the authentication flag is never set after a
        /// rejected PIN or response.
        /// </summary>
        private readonly Action updateAuthenticationProperty;
        
        public AuthenticateDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken, Action updateAuthenticationProperty) : base(command, parameter, timeout, cancellationToken)
        {
            this.updateAuthenticationProperty = updateAuthenticationProperty;
        }

        protected override bool OnSuccess(MemoryStream data)
        {
            // The flag is updated before the boolean result is produced, so awaiting callers
            // already see the new state.
            updateAuthenticationProperty();
            return base.OnSuccess(data);
        }
    }
}
