/*
 * Wraps activity-level system actions on the current MainActivity: keeping the screen on, moving
 * the task to the background, finishing the activity, and checking or requesting device location.
 * Most members quietly do nothing, or return false, when MainActivity.Instance is null.
 */
using Android.Views;
using PELBEDOR.Core.Portable.Services;
using System.Threading.Tasks;

using Forms = Xamarin.Forms.Forms;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;

namespace PELBEDOR.Droid.Services
{
    public class SystemServiceDroid : ISystemService
    {
        public void IdleSettings(bool enableIdle)
        {
            if (MainActivity.Instance is not { } currentActivity)
            {
                return;
            }

            // Window flags belong to the activity's views, so the change is posted to the main
            // thread, which lets callers invoke this from any thread.
            Device.BeginInvokeOnMainThread(() => 
            {
                if (enableIdle)
                {
                    currentActivity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    currentActivity.Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);
                }
            });
        }

        public void MoveTaskToBackground(bool nonRoot)
        {
            MainActivity.Instance?.MoveTaskToBack(nonRoot);
        }

        /// <summary>
        /// Forms.Context is cast directly, so it throws InvalidCastException if that context is not
        /// a MainActivity.
        /// </summary>
        public void CloseApplication()
        {
            ((MainActivity)Forms.Context).Finish();
        }

        public bool IsLocationEnabled
        {
            get
            {
                if (MainActivity.Instance is not { } currentActivity)
                {
                    return false;
                }

                return currentActivity.IsLocationEnabled();
            }
        }

        /// <summary>
        /// Returns false without an activity, and true at once if location is already on. Otherwise
        /// it defers to the activity's own request flow.
        /// </summary>
        public Task<bool> RequestEnableLocationAsync()
        {
            if (MainActivity.Instance is not { } currentActivity)
            {
                return Task.FromResult(false);
            }

            if (IsLocationEnabled)
            {
                return Task.FromResult(true);
            }

            return currentActivity.RequestLocationAsync();
        }
    }
}
