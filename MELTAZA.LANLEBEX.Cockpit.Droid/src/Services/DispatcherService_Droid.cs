using System;
using MELTAZA.LANLEBEX.Core.Services;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Droid.Services
{
    /// <summary>
    /// Runs actions on the main thread.
    /// </summary>
    public class DispatcherService_Droid : IDispatcherService
    {
        public void InvokeOnUiThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
