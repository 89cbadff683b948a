/*
 * Asks the user, in turn, for location, Bluetooth and external storage runtime permissions, and
 * reports success only if each one is granted. Each request awaits a TaskCompletionSource that
 * completes only when the activity's permission-result callback passes its results into
 * ValidatePermissionsResult. Without that call, the awaiting task never finishes. The request code
 * is what links each callback to its source.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using PELBEDOR.Core.Portable.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Platform.Android;
using System.Threading.Tasks;
using System;

namespace PELBEDOR.Droid.Helper
{
    public sealed class PermissionManagerDroid : IPermissionManager
    {
        #region Requests id

        /// <summary>
        /// Request codes are passed to RequestPermissions and compared in
        /// ValidatePermissionsResult, so each one must stay unique.
        /// </summary>
        private const int LOCATION_REQUEST_ID = 0;
        private const int BLUETOOTH_REQUEST_ID = 1;
        private const int EXTERNAL_STORAGE_REQUEST_ID = 2;

        #endregion

        #region Permissions

        /// <summary>
        /// GetPermission checks only element 0 of each array, and ValidatePermissionsResult reads
        /// only grantResults[0]. For Bluetooth, that element is Bluetooth, not BluetoothAdmin.
        /// </summary>
        private static readonly string[] locationPermissions = { Manifest.Permission.AccessFineLocation };
        private static readonly string[] bluetoothPermissions = { Manifest.Permission.Bluetooth, Manifest.Permission.BluetoothAdmin };
        private static readonly string[] externalStoragePermissions = { Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
        #endregion
        public PermissionManagerDroid()
        {
            // The activity is read once, at construction. MainActivity.Instance must already be
            // set, and a later activity instance is not picked up.
            Activity = MainActivity.Instance;
        }

        #region OnRequestPermissionsResult

        /// <summary>
        /// One source per permission group. GetPermission awaits the instance held in the field at
        /// the time of the call, so swapping the field affects only later requests.
        /// </summary>
        TaskCompletionSource<bool> locationTaskCompletionSource
             = new TaskCompletionSource<bool>();
        TaskCompletionSource<bool> bluetoothTaskCompletionSource
             = new TaskCompletionSource<bool>();

        TaskCompletionSource<bool> externalStorageTaskCompletionSource
             = new TaskCompletionSource<bool>();


        /// <summary>
        /// The request code picks the source, and the first grant result decides true or false. An
        /// empty grantResults array, as on a cancelled dialog, counts as a refusal.
        /// </summary>
        public void ValidatePermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            try
            {
                if (requestCode == LOCATION_REQUEST_ID)
                {
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        locationTaskCompletionSource.SetResult(true);
                    }
                    else
                    {
                        // After a refusal, the completed source is replaced so that the next
                        // request has an uncompleted task to await.
                        locationTaskCompletionSource.SetResult(false);
                        locationTaskCompletionSource
                            = new TaskCompletionSource<bool>();
                    }
                }
                else if (requestCode == BLUETOOTH_REQUEST_ID)
                {
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        bluetoothTaskCompletionSource.SetResult(true);
                    }
                    else
                    {
                        bluetoothTaskCompletionSource.SetResult(false);
                        bluetoothTaskCompletionSource
                            = new TaskCompletionSource<bool>();
                    }
                }
                else if (requestCode == EXTERNAL_STORAGE_REQUEST_ID)
                {
                    if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                    {
                        externalStorageTaskCompletionSource.SetResult(true);
                    }
                    else
                    {
                        externalStorageTaskCompletionSource.SetResult(false);
                        externalStorageTaskCompletionSource
                            = new TaskCompletionSource<bool>();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as SetResult on a source that already holds a result, is
                // reported to App Center analytics and crash tracking instead of reaching the
                // activity callback.
                Analytics.TrackEvent($"{nameof(PermissionManagerDroid)} {e.Message}");
                Crashes.TrackError(e);
            }
        }
        #endregion

        #region IPermissionManager implementation
        /// <summary>
        /// The requests run one after another, and the first refusal skips the rest. For example,
        /// denying location returns false without asking for Bluetooth or storage.
        /// </summary>
        public async Task<bool> CheckPermission()
        {
            bool permissionGranted = await GetLocationPermission();

            if (permissionGranted)
            {
                permissionGranted = await GetBluetoothPermission();
            }

            if (permissionGranted)
            {
                permissionGranted = await GetExternalStoragePermission();
            }

            return permissionGranted;
        }

        private async Task<bool> GetLocationPermission()
        {
            return await GetPermission(locationPermissions, LOCATION_REQUEST_ID, locationTaskCompletionSource);
        }

        private async Task<bool> GetBluetoothPermission()
        {
            return await GetPermission(bluetoothPermissions, BLUETOOTH_REQUEST_ID, bluetoothTaskCompletionSource);
        }

        public async Task<bool> GetExternalStoragePermission()
        {
            return await GetPermission(externalStoragePermissions, EXTERNAL_STORAGE_REQUEST_ID, externalStorageTaskCompletionSource);
        }

        /// <summary>
        /// When the first permission is already granted, it returns at once without a dialog.
        /// Otherwise it shows the system request and waits for ValidatePermissionsResult to
        /// complete the source.
        /// </summary>
        private async Task<bool> GetPermission(string[] permissions, int permissionId, TaskCompletionSource<bool> taskCompletionSource)
        {
            if (ContextCompat.CheckSelfPermission(Activity, permissions[0]) == Permission.Granted)
            {
                return true;
            }

            ActivityCompat.RequestPermissions(Activity, permissions, permissionId);
            return await taskCompletionSource.Task;
        }

        private FormsAppCompatActivity Activity
        {
            get;
            set;
        }
        #endregion
    }
}
