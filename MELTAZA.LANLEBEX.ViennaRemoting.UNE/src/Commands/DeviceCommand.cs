/*
 * Base for a device request that holds its command code, its parameter bytes and a task for a
 * reply handler to complete. The task instead faults with TimeoutException once the timeout
 * passes, or is cancelled when the caller's token fires.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting.Commands;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    public abstract class DeviceCommand<T> : IDeviceCommand
    {
        public abstract bool OnProtocolEventReceived(ProtocolEvent ev);

        protected CancellationTokenSource CancellationTokenSource { get; }
        protected TaskCompletionSource<T> TaskCompletionSource { get; }

        protected DeviceCommand(TimeSpan? timeout, CancellationToken cancellationToken)
        {
            TaskCompletionSource = new TaskCompletionSource<T>();
            CancellationTokenSource = new CancellationTokenSource();
            // A null timeout waits without limit, while a zero timeout cancels at once, so the
            // task faults before any reply. The Try* calls let the first of reply, timeout or
            // cancellation win.
            CancellationTokenSource.CancelAfter(timeout ?? Timeout.InfiniteTimeSpan);
            CancellationTokenSource.Token.Register(() => { TaskCompletionSource.TrySetException(new TimeoutException()); });
            cancellationToken.Register(() => { TaskCompletionSource.TrySetCanceled(); });
        }

        public Task<T> Task => TaskCompletionSource.Task;

        public string Command { get; set; }

        public byte[] Parameter { get; set; }

        public bool Finished => Task.IsCanceled || Task.IsCompleted || Task.IsFaulted;
    }
}
