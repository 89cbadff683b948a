/*
 * Android launch activity. It initialises the control library, Xamarin.Forms with the title bar
 * hidden, and Xamarin.Essentials, then loads the shared App and hands it RegisterPlatformServices
 * as a callback. That callback points the libraries' DIProvider at a container. It then registers
 * the Android trace, database, Bluetooth, migration, device information and dispatcher services in
 * SimpleIoc.Default.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.Bluetooth.Droid.Classic;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Droid.Services;
using MELTAZA.LANLEBEX.Cockpit.Services.Database;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.Core.Droid.Trace;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.Cockpit.Droid
{
    /// <summary>
    /// Cockpit's start on Android: starts Forms and loads the app, which registers the platform
    /// services below once its container has been reset.
    /// </summary>
    [Activity(Label = "Cockpit", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Loads StandardControls' renderers (the mode tiles are clickable through theirs), as PELBEDOR's start does.
            MELTAZA.LANLEBEX.StandardControls.Droid.Main.Init();

            // Forms.Init comes before SetTitleBarVisibility and LoadApplication, which both need
            // an initialised Forms platform.
            Forms.Init(this, bundle);
            Forms.SetTitleBarVisibility(this, AndroidTitleBarVisibility.Never);
            Xamarin.Essentials.Platform.Init(this, bundle);

            LoadApplication(new App(RegisterPlatformServices));
        }

        private void RegisterPlatformServices()
        {
            // DIProvider is set before the registrations. Library code resolving through it then
            // reaches the same SimpleIoc.Default these lines fill.
            DIProvider.Init(new DependencyRegistrationContainer());
            SimpleIoc.Default.Register<ITrace, OBTrace_Droid>();
            SimpleIoc.Default.Register<IDatabaseSecurityService, DatabaseSecurityService>();
            SimpleIoc.Default.Register<IDatabaseConnection, DatabaseConnectionService_Droid>();
            SimpleIoc.Default.Register<IBluetoothManager, BluetoothClassicManager_Droid>();
            // The migration and device information services need this activity as their Android
            // Context, so they are registered through factories instead of by type.
            SimpleIoc.Default.Register<IDatabaseMigrationService>(() => new DatabaseMigrationService_Droid(this));
            SimpleIoc.Default.Register<IDeviceInformationService>(() => new DeviceInformationService_Droid(this));
            SimpleIoc.Default.Register<IDispatcherService, DispatcherService_Droid>();
        }
    }
}
