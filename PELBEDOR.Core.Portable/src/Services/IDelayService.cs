/*
 * Waits asynchronously for a time given in milliseconds or as a TimeSpan; the cancellation token
 * is optional and defaults to none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IDelayService
    {
        Task Delay(double milliseconds, CancellationToken cancellationToken = default(CancellationToken));

        Task Delay(TimeSpan timeSpan, CancellationToken cancellationToken = default(CancellationToken));
    }
}
