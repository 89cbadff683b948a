// Stand-in for Android's storage folders (Mono.Android: Android.OS.Environment): they lie under the host's data folder.
namespace Android.OS
{
    /// <summary>
    /// The shared ("external") storage, emulated as the folder "sdcard" in the data folder.
    /// </summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryMovies = "Movies";

        public static bool IsExternalStorageEmulated => true;

        public static string ExternalStorageState => "mounted";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Android.Host.AndroidSystem.DataFolder, "sdcard");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }
}
