/*
 * Wraps Task.Delay behind IDelayService; the millisecond overload converts to a TimeSpan and
 * forwards, and a cancelled token ends the wait with a TaskCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public class DelayService : IDelayService
    {
        public async Task Delay(double milliseconds, CancellationToken cancellationToken = default(CancellationToken))
        {
            await Delay(TimeSpan.FromMilliseconds(milliseconds), cancellationToken);
        }

        public async Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken = default(CancellationToken))
        {
            await Task.Delay(timeSpan, cancellationToken);
        }
    }
}
