/*
 * Forwards main-thread dispatch to the Xamarin.Forms Device class, so callers can depend on
 * IFormsDevice instead of the static API.
 */
using System;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Adapter
{
    public class FormsDevice : IFormsDevice
    {
        public void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
