using System;

namespace MELTAZA.LANLEBEX.Core.Services
{
    /// <summary>
    /// Runs work on the UI thread.
    /// </summary>
    public interface IDispatcherService
    {
        void InvokeOnUiThread(Action action);
    }
}
