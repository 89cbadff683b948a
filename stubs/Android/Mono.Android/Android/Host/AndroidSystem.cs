// Stand-in for the Android system around the app (the part of Android a host drives): its settings, main thread, activity stack and lifecycle, broadcasts, permission answers and system services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Host
{
    /// <summary>
    /// The Android system as the app sees it. The host sets the settings, starts the main thread
    /// and the launcher activity, and sends back presses; the app's calls on Context and Activity
    /// arrive here. Lifecycle calls, broadcasts and permission answers run on the main thread.
    /// </summary>
    public static class AndroidSystem
    {
        private static readonly object sync = new object();
        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        /// <summary>Receivers of an app that <see cref="Reset"/> ended; a thread of it that outlived the reset may still unregister them.</summary>
        private static readonly HashSet<BroadcastReceiver> forgotten = new HashSet<BroadcastReceiver>();
        private static readonly HashSet<string> granted = new HashSet<string>();
        private static readonly HashSet<string> denied = new HashSet<string>();
        private static readonly List<Intent> startedIntents = new List<Intent>();
        private static string dataFolder;

        #region Settings

        /// <summary>The app's data folder; by default the user's home folder, where the app's Environment.SpecialFolder paths lie.</summary>
        public static string DataFolder
        {
            get => dataFolder ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            set => dataFolder = value;
        }

        public static string PackageName { get; set; } = "com.standin.app";

        public static int VersionCode { get; set; } = 1;

        public static string VersionName { get; set; } = "1.0";

        /// <summary>Whether the user grants the permissions the app asks for.</summary>
        public static bool GrantPermissions { get; set; } = true;

        /// <summary>Whether location (GPS) is on.</summary>
        public static bool LocationEnabled { get; set; } = true;

        /// <summary>Whether the device has a screen lock.</summary>
        public static bool DeviceSecure { get; set; } = true;

        /// <summary>
        /// Activities of the system and other apps, by intent action: each answers an intent with a
        /// result (what the user did there). An action without one is only recorded.
        /// </summary>
        public static Dictionary<string, Func<Intent, Result>> SystemActivities { get; } = new Dictionary<string, Func<Intent, Result>>();

        /// <summary>System services by name, besides the ones the stand-in knows.</summary>
        public static Dictionary<string, Func<Context, Java.Lang.Object>> SystemServices { get; } = new Dictionary<string, Func<Context, Java.Lang.Object>>();

        #endregion

        /// <summary>The intents given to the system or other apps (no activity of the app took them).</summary>
        public static IReadOnlyList<Intent> StartedIntents { get { lock (sync) return startedIntents.ToList(); } }

        /// <summary>The app's activities, the front one last.</summary>
        public static IReadOnlyList<Activity> Activities { get { lock (sync) return activities.ToList(); } }

        /// <summary>The front activity, or null.</summary>
        public static Activity CurrentActivity { get { lock (sync) return activities.LastOrDefault(); } }

        /// <summary>Whether the app was moved to the background.</summary>
        public static bool InBackground { get; private set; }

        /// <summary>Raised on the main thread after the activities changed (started, finished, moved).</summary>
        public static event EventHandler ActivitiesChanged;

        /// <summary>The last exception that escaped on the main thread since the last reset (logged, as a crash would be); on Android it ends the app.</summary>
        public static System.Exception LastUncaughtException { get; private set; }

        public static IWindowManager WindowManager { get; } = new StandInWindowManager();

        #region Main thread

        /// <summary>Starts the main thread (a thread looping the main looper) unless it runs.</summary>
        public static void StartMainThread()
        {
            lock (sync)
            {
                if (Looper.MainLooper.Thread != null)
                {
                    return;
                }
                var thread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    Looper.Loop();
                }) { IsBackground = true, Name = "main" };
                Looper.MainLooper.UncaughtException = e =>
                {
                    LastUncaughtException = e;
                    Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main " + e);
                };
                Looper.MainLooper.Thread = thread;
                thread.Start();
            }
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void RunOnMainThread(Action action) => Looper.MainLooper.Send(action);

        public static T RunOnMainThread<T>(Func<T> func)
        {
            T result = default;
            Looper.MainLooper.Send(() => result = func());
            return result;
        }

        /// <summary>Waits until the main thread has run what was posted to it so far.</summary>
        public static void WaitForIdle() => Looper.MainLooper.Send(() => { });

        #endregion

        #region Activities

        /// <summary>The activity type the manifest marks as launcher ([Activity(MainLauncher = true)]) in the assembly.</summary>
        public static Type FindLauncher(Assembly assembly) =>
            assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>
        /// Starts the activity as the launcher does, on the main thread, and waits until it is shown.
        /// The package name and version come from the app's manifest (AndroidManifest.xml embedded in
        /// the activity's assembly), if it has one; the app's assets are the files embedded there under "Assets/".
        /// </summary>
        public static void Launch(Type activityType)
        {
            ReadManifest(activityType.Assembly);
            Android.Content.Res.AssetManager.App = activityType.Assembly;
            StartMainThread();
            InBackground = false;
            var intent = new Intent(Application.Context, activityType).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            StartActivity(Application.Context, intent, -1);
            WaitForIdle();
        }

        private static void ReadManifest(Assembly assembly)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml", StringComparison.Ordinal));
            if (name == null)
            {
                return;
            }
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                var manifest = System.Xml.Linq.XDocument.Load(stream).Root;
                System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";
                PackageName = (string)manifest.Attribute("package") ?? PackageName;
                VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? VersionCode;
                VersionName = (string)manifest.Attribute(android + "versionName") ?? VersionName;
            }
        }

        /// <summary>The back key.</summary>
        public static void Back() => Looper.MainLooper.Post(() => CurrentActivity?.OnBackPressed());

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var type = intent.ComponentType ?? Resolve(intent.Component);
            var caller = from as Activity;
            if (type == null)
            {
                lock (sync) startedIntents.Add(intent);
                var answer = intent.Action != null && SystemActivities.TryGetValue(intent.Action, out var handler) ? handler : null;
                if (requestCode >= 0 && caller != null)
                {
                    Looper.MainLooper.Post(() =>
                    {
                        MoveTo(caller, Lifecycle.Paused);
                        caller.OnActivityResult(requestCode, answer?.Invoke(intent) ?? Result.Canceled, null);
                        MoveTo(caller, Lifecycle.Resumed);
                    });
                }
                else if (answer != null)
                {
                    Looper.MainLooper.Post(() => answer(intent));
                }
                return;
            }
            Looper.MainLooper.Post(() =>
            {
                var previous = CurrentActivity;
                if (previous != null)
                {
                    MoveTo(previous, Lifecycle.Paused);
                }
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                if (requestCode >= 0)
                {
                    activity.ResultTarget = caller;
                    activity.ResultRequestCode = requestCode;
                }
                lock (sync) activities.Add(activity);
                MoveTo(activity, Lifecycle.Resumed);
                if (previous != null && !previous.IsFinishing)
                {
                    MoveTo(previous, Lifecycle.Stopped);
                    if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    {
                        Finish(previous);
                    }
                }
                ActivitiesChanged?.Invoke(null, EventArgs.Empty);
            });
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Looper.MainLooper.Post(() =>
            {
                bool wasFront;
                lock (sync)
                {
                    if (!activities.Contains(activity))
                    {
                        return;
                    }
                    wasFront = activities.Last() == activity;
                    activities.Remove(activity);
                }
                MoveTo(activity, Lifecycle.Paused);
                var target = activity.ResultTarget;
                if (target != null && Activities.Contains(target))
                {
                    target.OnActivityResult(activity.ResultRequestCode, activity.ResultCode, activity.ResultData);
                }
                var front = CurrentActivity;
                if (wasFront && front != null && !InBackground)
                {
                    MoveTo(front, Lifecycle.Resumed);
                }
                MoveTo(activity, Lifecycle.Destroyed);
                ActivitiesChanged?.Invoke(null, EventArgs.Empty);
            });
        }

        internal static bool MoveTaskToBack(Activity activity, bool nonRoot)
        {
            Looper.MainLooper.Post(() =>
            {
                InBackground = true;
                foreach (var a in Activities)
                {
                    MoveTo(a, Lifecycle.Stopped);
                }
                ActivitiesChanged?.Invoke(null, EventArgs.Empty);
            });
            return true;
        }

        /// <summary>Brings the app back from the background: the front activity restarts and resumes.</summary>
        public static void BringToFront() => Looper.MainLooper.Post(() =>
        {
            InBackground = false;
            var front = CurrentActivity;
            if (front != null)
            {
                MoveTo(front, Lifecycle.Resumed);
            }
            ActivitiesChanged?.Invoke(null, EventArgs.Empty);
        });

        /// <summary>Finishes every activity and forgets receivers, permission answers, started intents and the main thread's last exception.</summary>
        public static void Reset()
        {
            Looper.MainLooper.Send(() =>
            {
                foreach (var a in Activities.Reverse())
                {
                    a.IsFinishing = true;
                    MoveTo(a, Lifecycle.Destroyed);
                }
            });
            lock (sync)
            {
                activities.Clear();
                forgotten.UnionWith(receivers.Select(r => r.Receiver));
                receivers.Clear();
                granted.Clear();
                denied.Clear();
                startedIntents.Clear();
            }
            InBackground = false;
            LastUncaughtException = null;
        }

        private static Type Resolve(ComponentName component)
        {
            if (component == null)
            {
                return null;
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes)
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                    && (t.FullName == component.ClassName || t.GetCustomAttribute<ActivityAttribute>()?.Name == component.ClassName));
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        internal enum Lifecycle { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        /// <summary>Calls the lifecycle methods that take the activity to the state, in Android's order.</summary>
        private static void MoveTo(Activity a, Lifecycle target)
        {
            // A stopped activity is already past pause.
            while (a.State != target && a.State != Lifecycle.Destroyed && !(target == Lifecycle.Paused && a.State == Lifecycle.Stopped))
            {
                switch (a.State)
                {
                    case Lifecycle.Initialized:
                        a.State = Lifecycle.Created;
                        a.OnCreate(null);
                        break;
                    case Lifecycle.Created:
                        if (target == Lifecycle.Destroyed) { a.State = Lifecycle.Destroyed; a.OnDestroy(); a.IsDestroyed = true; break; }
                        a.State = Lifecycle.Started;
                        a.OnStart();
                        break;
                    case Lifecycle.Started:
                        if (target == Lifecycle.Resumed) { a.State = Lifecycle.Resumed; a.OnResume(); }
                        else { a.State = Lifecycle.Stopped; a.OnStop(); }
                        break;
                    case Lifecycle.Resumed:
                        a.State = Lifecycle.Paused;
                        a.OnPause();
                        break;
                    case Lifecycle.Paused:
                        if (target == Lifecycle.Resumed) { a.State = Lifecycle.Resumed; a.OnResume(); }
                        else { a.State = Lifecycle.Stopped; a.OnStop(); }
                        break;
                    case Lifecycle.Stopped:
                        if (target == Lifecycle.Destroyed) { a.State = Lifecycle.Destroyed; a.OnDestroy(); a.IsDestroyed = true; }
                        else { a.State = Lifecycle.Started; a.OnRestart(); a.OnStart(); }
                        break;
                }
            }
        }

        #endregion

        #region Broadcasts

        internal static void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (sync) receivers.Add((receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (sync)
            {
                if (receivers.RemoveAll(r => r.Receiver == receiver) == 0 && !forgotten.Remove(receiver))
                {
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        internal static void SendBroadcast(Context context, Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (sync) targets = receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var receiver in targets)
            {
                Looper.MainLooper.Post(() => receiver.OnReceive(Application.Context, intent));
            }
        }

        #endregion

        #region Permissions

        internal static Permission CheckPermission(string permission)
        {
            lock (sync) return granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        internal static bool WasDenied(string permission)
        {
            lock (sync) return denied.Contains(permission);
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Looper.MainLooper.Post(() =>
            {
                var answers = permissions.Select(p => GrantPermissions ? Permission.Granted : Permission.Denied).ToArray();
                lock (sync)
                {
                    foreach (var p in permissions)
                    {
                        (GrantPermissions ? granted : denied).Add(p);
                        (GrantPermissions ? denied : granted).Remove(p);
                    }
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, answers);
            });
        }

        #endregion

        #region Services and folders

        internal static Java.Lang.Object GetSystemService(Context context, string name)
        {
            if (SystemServices.TryGetValue(name, out var factory))
            {
                return factory(context);
            }
            switch (name)
            {
                case Context.LocationService: return new Android.Locations.LocationManager();
                case Context.KeyguardService: return new KeyguardManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.WindowService: return (Java.Lang.Object)WindowManager;
                case Context.CameraService: return new Android.Hardware.Camera2.CameraManager();
                default: return null;
            }
        }

        /// <summary>The folder under the data folder, created if missing.</summary>
        internal static Java.IO.File Folder(string relativePath)
        {
            var file = new Java.IO.File(DataFolder, relativePath);
            System.IO.Directory.CreateDirectory(file.Path);
            return file;
        }

        private sealed class StandInWindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }

        #endregion
    }
}
