/*
 * Runs one request and answer over the device's basic protocol. It sends 'A', then 'P' for a PIN
 * or 'T' for a token, then the key, and waits for the first matching event from the device. An 'A'
 * plus command reply succeeds, carrying the issued token for a PIN or the sent key back for a
 * token; an 'A','x' reply fails. A channel without a basic protocol yields AddressingFailed.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.DeviceRemoting.Authentication
{
    /// <summary>
    /// Authenticates over the basic protocol: "AP" + PIN is answered by "AP" + a token, "AT" + token
    /// by "AT"; a refusal is "Ax" + an error byte.
    /// </summary>
    public class SimpleAuthenticator
    {
        private readonly AuthenticatingDevice device;

        public SimpleAuthenticator(AuthenticatingDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// A null PIN becomes an empty key, so the request is just 'A','P' or 'A','T'.
        /// </summary>
        public Task<AuthenticationResult> AuthenticateAsync(string pin, bool isToken, int timeoutMs) =>
            AuthenticateAsync(Encoding.ASCII.GetBytes(pin ?? string.Empty), isToken, timeoutMs);

        /// <summary>
        /// Faults with TimeoutException when the device does not answer within the timeout.
        /// </summary>
        public async Task<AuthenticationResult> AuthenticateAsync(byte[] key, bool isToken, int timeoutMs)
        {
            var protocol = device.Channel?.Protocols["BASICPROTOCOL"] as ProtocolHandling.BasicProtocol.BasicProtocol;
            if (protocol == null)
            {
                return new AuthenticationResult { Result = AuthenticationResultType.AddressingFailed };
            }

            var command = isToken ? (byte)'T' : (byte)'P';
            var tcs = new TaskCompletionSource<AuthenticationResult>();
            Action<ProtocolEvent> handler = ev =>
            {
                var data = ev.Data.ToArray();
                // Frames matching neither pattern are ignored and the wait goes on; TrySetResult
                // keeps only the first answer.
                if (data.Length >= 2 && data[0] == 'A' && data[1] == command)
                {
                    tcs.TrySetResult(new AuthenticationResult
                    {
                        Result = AuthenticationResultType.Success,
                        Token = isToken ? key : data.Skip(2).ToArray()
                    });
                }
                else if (data.Length >= 2 && data[0] == 'A' && data[1] == 'x')
                {
                    tcs.TrySetResult(new AuthenticationResult { Result = AuthenticationResultType.Failed });
                }
            };

            // Subscribing before sending means a fast reply cannot be missed, and the finally
            // block detaches the handler on every exit, timeout included.
            device.BasicProtocolReceived += handler;
            try
            {
                protocol.Send(new[] { (byte)'A', command }.Concat(key ?? new byte[0]).ToArray());
                // If the delay wins the race, the exchange ends with TimeoutException.
                if (await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs)) != tcs.Task)
                {
                    throw new TimeoutException();
                }

                return await tcs.Task;
            }
            finally
            {
                device.BasicProtocolReceived -= handler;
            }
        }
    }
}
