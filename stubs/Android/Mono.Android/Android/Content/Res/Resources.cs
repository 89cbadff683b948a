// Stand-in for Android's resources (Mono.Android: Android.Content.Res): the configuration and display metrics of a portrait phone at density 1, and assets read from the app's Assets folder.
using System.IO;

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
    /// The app's assets: files under the "Assets" folder beside the app's assemblies.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The assets folder.</summary>
        public static string Folder { get; set; } = Path.Combine(global::System.AppContext.BaseDirectory, "Assets");

        /// <summary>Opens the asset; throws <see cref="Java.IO.FileNotFoundException"/> when it is missing.</summary>
        public Stream Open(string fileName)
        {
            var path = Path.Combine(Folder, fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }

        public string[] List(string path) =>
            Directory.Exists(Path.Combine(Folder, path)) ? Directory.GetFiles(Path.Combine(Folder, path)) : new string[0];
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
