// Stand-in for Android's Intent, IntentFilter, BroadcastReceiver and ComponentName (Mono.Android: Android.Content).
using System;
using System.Collections.Generic;

namespace Android.Content
{
    /// <summary>
    /// A message that starts an activity or is broadcast: an action, data, flags, extras and
    /// optionally the component (activity type) it is meant for.
    /// </summary>
    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        /// <summary>
        /// This stub records only the type; Android's constructor also sets Component from the
        /// context's package and the class, so here Component stays null.
        /// </summary>
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ComponentName Component { get; set; }

        /// <summary>The activity type the intent names directly (stand-in: what the component resolves to).</summary>
        public Type ComponentType { get; set; }

        public ICollection<string> Categories { get; } = new List<string>();

        public Intent SetAction(string action) { Action = action; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        /// <summary>
        /// Categories is a list that keeps a category added twice; Android keeps categories as a
        /// set and ignores duplicates.
        /// </summary>
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent SetComponent(ComponentName component) { Component = component; return this; }

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }

        /// <summary>
        /// SetData and SetType here set only their own field; Android's SetData clears any type and
        /// SetType clears any data, so there only SetDataAndType keeps both.
        /// </summary>
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent SetType(string type) { Type = type; return this; }

        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, Android.OS.IParcelable value) { extras[name] = value; return this; }

        public bool HasExtra(string name) => extras.ContainsKey(name);

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;

        public override string ToString() => $"Intent {{ act={Action} cmp={ComponentType?.FullName ?? Component?.ClassName} dat={Data} typ={Type} flg={Flags} }}";
    }

    /// <summary>
    /// The actions a broadcast receiver is registered for.
    /// </summary>
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) { AddAction(action); }

        /// <summary>
        /// Android's addAction skips an action the filter already has; this stub adds it again, so
        /// CountActions counts duplicates.
        /// </summary>
        public void AddAction(string action) => actions.Add(action);

        public bool HasAction(string action) => actions.Contains(action);

        public int CountActions() => actions.Count;

        public string GetAction(int index) => actions[index];
    }

    /// <summary>
    /// Receives the broadcasts of the actions it is registered for.
    /// </summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>
    /// Names an activity by package and class.
    /// </summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }

        public ComponentName(Context pkg, Type cls) : this(pkg?.PackageName, cls.FullName) { }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    /// <summary>Intent flags.</summary>
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        ClearTop = 0x04000000,
        ForwardResult = 0x02000000,
        ClearWhenTaskReset = 0x00080000,
        NewDocument = 0x00080000,
        NoAnimation = 0x00010000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000
    }

    /// <summary>Thrown when no activity handles an intent.</summary>
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }

        public ActivityNotFoundException(string message) : base(message) { }
    }

    /// <summary>A preferences file: key/value pairs kept for the app.</summary>
    public interface ISharedPreferences
    {
        bool Contains(string key);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    /// <summary>Changes a preferences file.</summary>
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    /// <summary>
    /// The stand-in's preferences: kept in memory for the process, by file name.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> files = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static SharedPreferences Get(string name)
        {
            lock (files)
            {
                if (!files.TryGetValue(name ?? "", out var prefs))
                {
                    files[name ?? ""] = prefs = new SharedPreferences();
                }
                return prefs;
            }
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public string GetString(string key, string defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private T Get<T>(string key, T defValue)
        {
            // A stored value of another type gives the default here; Android throws
            // ClassCastException instead.
            lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defValue;
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences prefs;
            private readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) { changes.Add(v => v.Remove(key)); return this; }

            public ISharedPreferencesEditor Clear() { changes.Add(v => v.Clear()); return this; }

            public bool Commit()
            {
                // Changes apply in call order, so a Clear after a Put drops that Put; Android
                // applies Clear first whatever the order, keeping puts made in the same edit.
                lock (prefs.values) changes.ForEach(c => c(prefs.values));
                changes.Clear();
                return true;
            }

            public void Apply() => Commit();

            /// <summary>
            /// A null string is stored as a key with a null value, so Contains is true and
            /// GetString gives the default; in Android, putting null removes the key.
            /// </summary>
            private ISharedPreferencesEditor Put(string key, object value) { changes.Add(v => v[key] = value); return this; }
        }
    }
}

namespace Android.Preferences
{
    /// <summary>The app's default preferences file.</summary>
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
    }
}
