// Stand-in for Android's Activity (Mono.Android: Android.App.Activity): its lifecycle, started and finished by the stand-in's AndroidSystem on the main thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// One screen of the app. The system calls its lifecycle methods; starts, results, permission
    /// requests and the back key go through <see cref="Android.Host.AndroidSystem"/>.
    /// </summary>
    public class Activity : Context
    {
        private Window window;

        /// <summary>The intent the activity was started with.</summary>
        public Intent Intent { get; set; }

        public virtual string Title { get; set; }

        public Window Window => window ??= new Window(this);

        public IWindowManager WindowManager => Android.Host.AndroidSystem.WindowManager;

        /// <summary>The focused view; the stand-in focuses none.</summary>
        public View CurrentFocus => null;

        /// <summary>The content set by SetContentView.</summary>
        public View ContentView { get; private set; }

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed { get; internal set; }

        /// <summary>The activity that started this one for a result, and its request code.</summary>
        internal Activity ResultTarget { get; set; }

        internal int ResultRequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Android.Host.AndroidSystem.Lifecycle State { get; set; }

        internal Intent ResultData { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }

        protected internal virtual void OnStart() { }

        protected internal virtual void OnRestart() { }

        protected internal virtual void OnResume() { }

        protected internal virtual void OnPause() { }

        protected internal virtual void OnStop() { }

        protected internal virtual void OnDestroy() { }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>The back key: finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => Android.Host.AndroidSystem.Finish(this);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Android.Host.AndroidSystem.StartActivity(this, intent, requestCode);

        public virtual void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

        /// <summary>Asks for the permissions; the answer comes to <see cref="OnRequestPermissionsResult"/>.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Android.Host.AndroidSystem.RequestPermissions(this, permissions, requestCode);

        public virtual bool ShouldShowRequestPermissionRationale(string permission) => Android.Host.AndroidSystem.WasDenied(permission);

        /// <summary>Sends the app to the background (paused and stopped, not finished).</summary>
        public virtual bool MoveTaskToBack(bool nonRoot) => Android.Host.AndroidSystem.MoveTaskToBack(this, nonRoot);

        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        public virtual void SetContentView(View view) => ContentView = view;

        /// <summary>Sets the content from a layout resource, inflated by the stand-in's layout inflater.</summary>
        public virtual void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(this).Inflate(layoutResID, null);

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public View FindViewById(int id) => FindViewById<View>(id);

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public override string ToString() => GetType().FullName;
    }

    /// <summary>An activity's result.</summary>
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    /// <summary>
    /// Declares an activity in the manifest; the system starts the one with MainLauncher.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public string Name { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public bool Exported { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    /// <summary>How an activity is launched.</summary>
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    /// <summary>
    /// The app's process-wide context and main thread.
    /// </summary>
    public class Application : Context
    {
        private static readonly Application instance = new Application();

        /// <summary>The application context.</summary>
        public static Context Context => instance;

        /// <summary>Posts to the main thread.</summary>
        public static System.Threading.SynchronizationContext SynchronizationContext => Looper.MainLooper.SynchronizationContext;
    }

    /// <summary>
    /// The lock screen's state; the stand-in's setting says whether the device is secured.
    /// </summary>
    public class KeyguardManager : Java.Lang.Object
    {
        public bool IsDeviceSecure => Android.Host.AndroidSystem.DeviceSecure;

        public bool IsKeyguardSecure => Android.Host.AndroidSystem.DeviceSecure;

        public bool IsKeyguardLocked => false;
    }
}
