using System;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Polls the connected device so that a lost connection is noticed.
    /// </summary>
    public interface ICockpitDevicePollingService
    {
        /// <summary>
        /// Raised after each read of the battery and the mode.
        /// </summary>
        event EventHandler Polled;

        /// <summary>
        /// Raised when a failed read has ended the connection.
        /// </summary>
        event EventHandler ConnectionLost;

        int BatteryPercentage { get; }

        bool IsCharging { get; }

        void Start();

        void Stop();
    }
}
