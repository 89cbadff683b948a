// Stand-in for the AndroidX bindings (Xamarin.AndroidX.AppCompat, .Core): AppCompatActivity, the permission helpers and FileProvider.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.AppCompat.App
{
    /// <summary>An activity with the compatibility action bar.</summary>
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.Core.App
{
    /// <summary>Activity helpers of older API levels.</summary>
    public static class ActivityCompat
    {
        /// <summary>Asks for the permissions; the answer comes to the activity's OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            activity.ShouldShowRequestPermissionRationale(permission);
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Context helpers of older API levels.</summary>
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    /// <summary>
    /// Shares app files by content URIs of the form content://authority/path.
    /// </summary>
    public class FileProvider : ContentProvider
    {
        /// <summary>The content URI of the file; throws when the authority is not the app's provider.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (authority != Android.Host.AndroidSystem.PackageName + ".provider")
            {
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            }
            return Android.Net.Uri.Parse("content://" + authority + "/" + file.AbsolutePath.TrimStart('/'));
        }
    }
}

namespace Android.Content
{
    /// <summary>Provides content to other apps.</summary>
    public abstract class ContentProvider : Java.Lang.Object
    {
    }
}
