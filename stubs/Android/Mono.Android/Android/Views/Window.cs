// Stand-in for Android's window (Mono.Android: Android.Views.Window, WindowManagerFlags, IWindowManager, SoftInput): keeps its flags.
using System;

namespace Android.Views
{
    /// <summary>
    /// An activity's window: its flags and decor view.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private View decorView;

        internal Window(Android.Content.Context context) { Context = context; }

        public Android.Content.Context Context { get; }

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public View DecorView => decorView ??= new ViewGroup(Context);

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    /// <summary>Window flags.</summary>
    [Flags]
    public enum WindowManagerFlags
    {
        AllowLockWhileScreenOn = 0x1,
        DimBehind = 0x2,
        NotFocusable = 0x8,
        KeepScreenOn = 0x80,
        LayoutNoLimits = 0x200,
        Fullscreen = 0x400,
        ForceNotFullscreen = 0x800,
        Secure = 0x2000,
        TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    /// <summary>How the window adjusts to the soft keyboard.</summary>
    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32
    }

    /// <summary>The window manager: the default display.</summary>
    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>A display: its rotation.</summary>
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;
    }

    /// <summary>A display's rotation.</summary>
    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    /// <summary>
    /// Builds views from layout resources. The stand-in builds an empty view group unless a
    /// layout builder is registered for the id.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Android.Content.Context context;

        private LayoutInflater(Android.Content.Context context) { this.context = context; }

        /// <summary>Layout builders by resource id.</summary>
        public static System.Collections.Generic.Dictionary<int, Func<Android.Content.Context, View>> Layouts { get; } =
            new System.Collections.Generic.Dictionary<int, Func<Android.Content.Context, View>>();

        public static LayoutInflater From(Android.Content.Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root)
        {
            var view = Layouts.TryGetValue(resource, out var build) ? build(context) : new ViewGroup(context);
            root?.AddView(view);
            return view;
        }
    }
}
