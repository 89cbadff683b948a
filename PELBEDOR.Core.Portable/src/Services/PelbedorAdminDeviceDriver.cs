/*
 * Extends the admin device driver with simple authentication switched on and one extra command.
 * WriteServiceStrategy sends "uM" with a single rule byte through the synced path and returns that
 * command's pending boolean result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands;

namespace PELBEDOR.Core.Portable.Services
{
    public class PelbedorAdminDeviceDriver : UneAdminDeviceDriver, IUneDeviceDriverFull
    {
        public PelbedorAdminDeviceDriver() => SupportsSimpleAuthentication = true;

        public Task<bool> WriteServiceStrategy(byte rule, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            var cmd = new StandardBooleanDeviceCommand("uM", new[] { rule }, timeout, cancellationToken);
            SendSynced(cmd);
            return cmd.Task;
        }
    }
}
