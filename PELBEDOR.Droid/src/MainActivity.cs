/*
 * Hosts the Xamarin.Forms app on Android and acts as the activity other platform code reaches
 * through a static reference. OnCreate first registers the platform service implementations in the
 * SimpleIoc container, then initializes Forms and Essentials, loads the shared App, and finally
 * holds the splash screen until it has shown for at least 1.5 seconds. Runtime permission results
 * are handed to the registered permission manager. RequestLocationAsync opens the system location
 * settings and returns a task that OnActivityResult completes, joined by ENABLE_LOCATION_ID and
 * the locationTcs field.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;

using CommonServiceLocator;

using GalaSoft.MvvmLight.Ioc;

using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.Bluetooth.Droid;
using MELTAZA.LANLEBEX.Bluetooth.Droid.Classic;
using MELTAZA.LANLEBEX.Core.Droid.Timer;
using MELTAZA.LANLEBEX.Core.Droid.Trace;
using MELTAZA.LANLEBEX.Core.Timer;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.StandardControls.Droid;
using MELTAZA.LANLEBEX.StandardControls.Localization;

using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Droid.Helper;
using PELBEDOR.Droid.Services;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PELBEDOR.Droid
{
    /// <summary>
    ///     Haupt-/Einstiegpunkt für Xamarin.Android.
    /// </summary>
    [Android.App.Activity(Label = "C-Brace® Setup", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Name = "com.evvodor.prosthetics.ll.cbracesetup.MainActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        #region Attributes

        /// <summary>
        /// Assigned only when the export service is registered during this activity's OnCreate, and
        /// passed into that service's factory; otherwise it stays null.
        /// </summary>
        private IExportHelperService exportHelperService;

        #endregion

        #region Getter and Setter

        /// <summary>
        /// Set on every OnCreate, so it points at the newest activity; assigned after services and
        /// Main.Init but before Forms.Init and LoadApplication.
        /// </summary>
        internal static MainActivity Instance;

        #endregion

        #region App Life cycle

        /// <summary>
        ///     Just called at the start of the App.
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // Services are registered before Main.Init and before the shared App is constructed,
            // so every registration is already in the container when those run.
            this.InitializeServices();
            Main.Init();

            Instance = this;

            Forms.Init(this, bundle);
            Forms.SetTitleBarVisibility(this, AndroidTitleBarVisibility.Never);
            Xamarin.Essentials.Platform.Init(this, bundle);

            this.LoadApplication(new App());

            // Example: if the splash started 0.4 s ago, the thread sleeps 1.1 s; after 1.5 s or
            // more, there is no wait. The sleep blocks the UI thread.
            if (SplashscreenBaseActivity.StartupTime.AddSeconds(1.5) > DateTime.Now)
            {
                Thread.Sleep(TimeSpan.FromSeconds(1.5) - (DateTime.Now - SplashscreenBaseActivity.StartupTime));
            }
        }

        private void InitializeServices()
        {
            // Makes ServiceLocator lookups resolve through SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // These type mappings are not guarded, so a repeated OnCreate registers the same
            // mapping again.
            SimpleIoc.Default.Register<IMetronomeFactory, OBMetronomeFactory>();
            SimpleIoc.Default.Register<IDatabaseConnection, DatabaseConnectionService_Droid>();
            SimpleIoc.Default.Register<IBluetoothManager, BluetoothClassicManager_Droid>();
            SimpleIoc.Default.Register<ITrace, OBTrace_Droid>();
            SimpleIoc.Default.Register<ILocalize, Localizer>();
            SimpleIoc.Default.Register<ISystemService, SystemServiceDroid>();

            // Factory registrations are guarded. A later OnCreate keeps the first factory, which
            // still captured the activity from the first call.
            if (!SimpleIoc.Default.IsRegistered<IBluetoothAdapterService>())
            {
            #pragma warning disable CS0618 
                // The factory captures this activity instance, not the application context.
                SimpleIoc.Default.Register<IBluetoothAdapterService>(() => new BluetoothAdapterService_Droid(this));
                #pragma warning restore CS0618 
            }

            SimpleIoc.Default.Register<IPermissionManager, PermissionManagerDroid>();

            if (!SimpleIoc.Default.IsRegistered<IKeyboardService>())
            {
                // Built once here; the lambda returns this same object each time the factory runs.
                var keyboardService = new KeyboardServiceDroid(this);
                SimpleIoc.Default.Register<IKeyboardService>(() => keyboardService);
            }

            if (!SimpleIoc.Default.IsRegistered<IDataOverviewExportService>())
            {
                this.exportHelperService = new ExportHelperService();
                SimpleIoc.Default.Register<IDataOverviewExportService>(() => new DataOverviewExportServiceDroid(ApplicationContext, exportHelperService));
            }

            if (!SimpleIoc.Default.IsRegistered<IDeviceSecurityService>())
            {
                // Uses the application context, so the service is not tied to this activity's
                // lifetime.
                SimpleIoc.Default.Register<IDeviceSecurityService>(() => new DeviceSecurityServiceDroid(ApplicationContext));
            }
        }

        /// <summary>
        ///     Just called to temporally pause the App.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        ///     Just called at destroying the App.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion

        #region Permission

        /// <summary>
        ///     Just called after giving the permissions.
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            (SimpleIoc.Default.GetInstance<IPermissionManager>() as PermissionManagerDroid)?.ValidatePermissionsResult(requestCode, permissions, grantResults);
        }

        #endregion

        #region Bluetooth & location

        /// <summary>
        /// Request code that OnActivityResult matches to complete the location task.
        /// </summary>
        private const int ENABLE_LOCATION_ID = 4568;
        /// <summary>
        /// Replaced by each RequestLocationAsync call on Android 10 and later; completed in
        /// OnActivityResult.
        /// </summary>
        private TaskCompletionSource<bool> locationTcs;

        /// <summary>
        /// Return, if the location service is currently available
        /// </summary>
        /// <returns>Return, if the location service is currently available</returns>
        public bool IsLocationEnabled()
        {
            // Only the GPS provider counts. If the system service is missing or not a
            // LocationManager, the result is false.
            return (GetSystemService(LocationService) as LocationManager)?.IsProviderEnabled(LocationManager.GpsProvider) ?? false;
        }

        /// <summary>
        /// Request the location service
        /// </summary>
        /// <returns>True if the location manager is enabled</returns>
        public Task<bool> RequestLocationAsync()
        {
            // Above Android 9 (API 28), the settings screen opens and a pending task is returned.
            // On API 28 and below, the result is true at once, with no check.
            if (Build.VERSION.SdkInt > BuildVersionCodes.P)
            {
                // Each call creates a new source; this code never completes a source it replaces.
                locationTcs = new TaskCompletionSource<bool>();
                StartActivityForResult(new Intent(Android.Provider.Settings.ActionLocationSourceSettings), ENABLE_LOCATION_ID);
                return locationTcs.Task;
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// On a user-triggered result, identified by the request code
        /// </summary>
        /// <param name="requestCode">Identifier of the request</param>
        /// <param name="resultCode">Result of the request</param>
        /// <param name="data">Data related to the request</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == ENABLE_LOCATION_ID)
            {
                // The result is the GPS state after the user returns, not resultCode. TrySetResult
                // ignores a second completion of the same source.
                locationTcs.TrySetResult(IsLocationEnabled());
            }

            // Every request code, including the location one, still reaches the base handler.
            base.OnActivityResult(requestCode, resultCode, data);
        }
        #endregion
    }
}
