/*
 * Requests password bytes from the device and returns every reply byte from the current position
 * onward. An error reply yields null rather than an empty array, so callers must tell the two
 * apart.
 */
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class RequestPasswordDeviceCommand : ErrorAwareDeviceCommand<byte[]>
    {
        public RequestPasswordDeviceCommand(System.TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = CommandCodes.PASSWORD;
        }

        protected override byte[] OnSuccess(MemoryStream data)
        {
            var parameter = new byte[data.Length - data.Position];

            data.Read(parameter, 0, parameter.Length);

            return parameter;
        }

        protected override byte[] OnError(MemoryStream data)
        {
            return null;
        }
    }
}
