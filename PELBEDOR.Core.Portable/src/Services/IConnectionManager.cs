/*
 * Contract for supervising the device connection. Through events it reports reconnects, aborted
 * reconnects, lost connections, entering and leaving safety mode, and mode change requests. It
 * tracks the last read mode and the current page key, and exposes reconnect frequency and timeout
 * settings alongside calls that start and stop the manager.
 */
using System;
using PELBEDOR.Core.Portable.Models;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IConnectionManager
    {
        event EventHandler Reconnected;

        event EventHandler ReconnectingAborted;

        event EventHandler<ConnectionlostInfo> ConnectionLost;

        event EventHandler EnteredSafetyMode;

        event EventHandler ExitedSafetyMode;

        event EventHandler<int> ModeChangeRequested;

        bool Reconnecting { get; set; }

        bool IsInSafetyMode { get; }

        int LastReadMode { get; set; }

        string CurrentPageKey { get; set; }

        int ReconnectFrequence { get; set; }

        int ReconnectAttemptTimeOut { get; set; }

        void StartConnectionAliveLoop();

        void StartConnectionManager();

        void StopConnectionManager();

        void StartFromDisconnected();
    }
}
