using System;

namespace MELTAZA.LANLEBEX.Core.Timer
{
    /// <summary>
    /// A timer that raises <see cref="Elapsed"/> every <see cref="Interval"/> while enabled.
    /// </summary>
    public interface ITimer : IDisposable
    {
        TimeSpan Interval { get; set; }

        bool IsEnabled { get; set; }

        /// <summary>
        /// Starts the current interval again from now.
        /// </summary>
        void Reset();

        event EventHandler<ElapsedEventArgs> Elapsed;
    }

    /// <summary>
    /// The time at which a timer elapsed.
    /// </summary>
    public class ElapsedEventArgs : EventArgs
    {
        public ElapsedEventArgs(DateTime signalTime)
        {
            SignalTime = signalTime;
        }

        public DateTime SignalTime { get; }
    }
}
