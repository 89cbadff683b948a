/*
 * Hides the soft keyboard and clears input focus in the activity held as this service's context.
 * The work runs synchronously and returns an already-completed task.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using PELBEDOR.Core.Portable.Services;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace PELBEDOR.Droid.Services
{
    public class KeyboardServiceDroid : IKeyboardService
    {
        #region ~ Constructor

        public KeyboardServiceDroid(Context context)
        {
            this.context = context;
        }

        #endregion


        #region ~ Fields

        private readonly Context context;

        #endregion

        #region ~ Interface implementation

        public Task HideKeyboard()
        {
            InputMethodManager inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // The context must be an Activity, because the focused view's window token and the
            // decor view come from it. Otherwise, or when no input method manager exists,
            // ActivityNotFoundException is thrown.
            if (inputMethodManager == null || !(context is Activity activity))
            {
                throw new ActivityNotFoundException();
            }
            
            var token = activity.CurrentFocus?.WindowToken;
            inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
            // Clearing focus on the decor view removes focus from the focused field as well, so it
            // does not keep keyboard focus after the keyboard is hidden.
            activity.Window.DecorView.ClearFocus();

            return Task.CompletedTask;
        }

        #endregion
    }
}
