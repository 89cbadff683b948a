// Stand-in for Android's Context (Mono.Android binding): system services, folders, package, broadcasts, activity starts and permissions, run by the stand-in's AndroidSystem.
using Android.Content.PM;
using Android.Host;

namespace Android.Content
{
    public abstract partial class Context
    {
        public const string LocationService = "location";
        public const string KeyguardService = "keyguard";
        public const string InputMethodService = "input_method";
        public const string CameraService = "camera";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";

        /// <summary>The system service of this name, or null when the stand-in has none.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidSystem.GetSystemService(this, name);

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => AndroidSystem.PackageName;

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public virtual Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        /// <summary>The app's private files folder.</summary>
        public virtual Java.IO.File FilesDir => AndroidSystem.Folder("files");

        public virtual Java.IO.File CacheDir => AndroidSystem.Folder("cache");

        /// <summary>The app's folder on shared storage (of the given type, when one is given).</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            AndroidSystem.Folder(System.IO.Path.Combine("sdcard", "Android", "data", PackageName, "files", type ?? ""));

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AndroidSystem.RegisterReceiver(receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidSystem.UnregisterReceiver(receiver);

        /// <summary>Delivers the intent on the main thread to each receiver registered for its action.</summary>
        public virtual void SendBroadcast(Intent intent) => AndroidSystem.SendBroadcast(this, intent);

        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(this, intent, -1);

        public virtual void StartActivity(System.Type type) => StartActivity(new Intent(this, type));

        public virtual Permission CheckSelfPermission(string permission) => AndroidSystem.CheckPermission(permission);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
    }

    /// <summary>How a preferences file is opened.</summary>
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768
    }
}
