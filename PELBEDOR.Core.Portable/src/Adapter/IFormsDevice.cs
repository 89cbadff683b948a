/*
 * Abstraction for queuing an action onto the UI main thread, with a replaceable implementation.
 */
using System;

namespace PELBEDOR.Core.Portable.Adapter
{
    public interface IFormsDevice
    {
        void BeginInvokeOnMainThread(Action action);

    }
}
