// Stand-in for Android's input method manager (Mono.Android: Android.Views.InputMethods): the soft keyboard, which the host does not show.
using System;

namespace Android.Views.InputMethods
{
    /// <summary>
    /// Shows and hides the soft keyboard.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Whether the soft keyboard is up.</summary>
        public bool IsAcceptingText { get; private set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            IsAcceptingText = false;
            return true;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsAcceptingText = true;
            return true;
        }
    }

    /// <summary>Flags of HideSoftInputFromWindow.</summary>
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    /// <summary>Flags of ShowSoftInput.</summary>
    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    /// <summary>The action key of the soft keyboard.</summary>
    [Flags]
    public enum ImeAction
    {
        ImeNull = 0,
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
        Previous = 7
    }
}
