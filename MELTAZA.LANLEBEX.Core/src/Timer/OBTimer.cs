/*
 * Wraps a System.Threading.Timer so that setting Interval or IsEnabled reschedules it at once
 * through Reset. When enabled, the first tick comes one interval later and then one per interval;
 * when disabled, the timer is parked at infinite. The default interval is one second.
 */
using System;
using System.Threading;

namespace MELTAZA.LANLEBEX.Core.Timer
{
    /// <summary>
    /// An <see cref="ITimer"/> on a thread-pool timer; <see cref="Elapsed"/> is raised on a pool thread.
    /// </summary>
    public class OBTimer : ITimer
    {
        private readonly System.Threading.Timer timer;
        private TimeSpan interval = TimeSpan.FromSeconds(1);
        private bool isEnabled;

        public OBTimer()
        {
            // A timer built with only a callback has an infinite due time and period, so it stays
            // silent until Reset calls Change.
            timer = new System.Threading.Timer(_ => Elapsed?.Invoke(this, new ElapsedEventArgs(DateTime.Now)));
        }

        public event EventHandler<ElapsedEventArgs> Elapsed;

        public TimeSpan Interval
        {
            get => interval;
            set
            {
                interval = value;
                Reset();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                Reset();
            }
        }

        public void Reset()
        {
            // Example: enabled with a 2 s interval gives Change(2 s, 2 s), so the first Elapsed
            // comes 2 s after this call, and calling Reset again restarts that countdown.
            if (isEnabled) timer.Change(interval, interval);
            else timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            isEnabled = false;
            timer.Dispose();
        }
    }
}
