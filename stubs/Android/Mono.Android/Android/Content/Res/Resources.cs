// Stand-in for Android's resources (Mono.Android: Android.Content.Res): the configuration and display metrics of a portrait phone at density 1, and the running app's assets (the files its assembly embeds under "Assets/").
using System.IO;
using System.Reflection;

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>Thrown for an unknown resource id.</summary>
        public class NotFoundException : Android.Util.AndroidException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    /// <summary>The device configuration.</summary>
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>Screen orientation.</summary>
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    /// <summary>
    /// The app's assets: the files the running app's assembly embeds under "Assets/".
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The running app's assembly; the system sets it when the app's launcher starts.</summary>
        public static Assembly App { get; set; }

        /// <summary>Opens the asset; throws <see cref="Java.IO.FileNotFoundException"/> when it is missing.</summary>
        public Stream Open(string fileName) =>
            App?.GetManifestResourceStream("Assets/" + fileName) ?? throw new Java.IO.FileNotFoundException(fileName);
    }
}

namespace Java.IO
{
    /// <summary>java.io.FileNotFoundException.</summary>
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
