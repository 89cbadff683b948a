/*
 * Builds the application at startup by licensing Syncfusion, switching off Android page appearing
 * and disappearing events on pause and resume, creating the dependency container, and registering
 * the services. Then it loads the XAML, gives the navigation service its page map, and starts a
 * background task that configures the database before building the master-detail menu on the main
 * thread. The container must be filled before anything is resolved, and the page map must be set
 * before the menu refers to pages by key. The lifecycle overrides hand off to IAppLifecycleService
 * and log each event; OnStart also sets up user metrics and checks permissions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.ConfigurationHelpers;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.Dialogs;
using PELBEDOR.Views;
using PELBEDOR.Views.AppSettings;
using PELBEDOR.Views.BluetoothPinInput;
using PELBEDOR.Views.Calibration;
using PELBEDOR.Views.CockpitAppConfiguration;
using PELBEDOR.Views.DataOverview;
using PELBEDOR.Views.GeneralSettings;
using PELBEDOR.Views.Imprint;
using PELBEDOR.Views.ManageDevices;
using PELBEDOR.Views.MyModes;
using PELBEDOR.Views.OptimizationOfLevelWalking;
using PELBEDOR.Views.StancePhase;
using PELBEDOR.Views.UserInformation;
using PELBEDOR.Views.UserLogin;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Core.Timer;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Security;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace PELBEDOR
{
    public partial class App : MasterDetailApplication
    {
        /// <summary>
        /// Backing field for ViewModelLocator. It stays null until the property is first read.
        /// </summary>
        static ViewModelLocator viewModelLocator;

        //Syncfusion license key for Syncfusion essential controls licensing
        public const string SYNCFUSION_LICENSE_KEY = "YOUR-SYNCFUSION-LICENSE-KEY";

        public App()
        {
            // Registered first, before any Syncfusion control can be created by
            // InitializeComponent or by a page.
            SyncfusionLicenseProvider.RegisterLicense(SYNCFUSION_LICENSE_KEY);
            // Passing false to both settings stops Android pause and resume from raising Appearing
            // and Disappearing on pages. App-wide pause and resume are then handled only through
            // OnSleep and OnResume.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat.Application.SendAppearingEventOnResume(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat.Application.SendDisappearingEventOnPause(Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), false), false);
            // The container must be created before InitializeServices, because every registration
            // below goes through SimpleIoc.Default.
            InitializeIocContainer();
            InitializeServices();
            InitializeComponent();
            // Runs after InitializeServices because IOBNavigationService is resolved from the
            // container. Through the factory below, it resolves to the shared
            // PelbedorNavigationService.
            var navigationService = InitializePageNavigation(SimpleIoc.Default.GetInstance<IOBNavigationService>());
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();
            InitApp(navigationService, translator);
        }

        /// <summary>
        /// Hands a new DependencyRegistrationContainer to DIProvider, which the rest of the app
        /// uses to resolve dependencies.
        /// </summary>
        private static void InitializeIocContainer()
        {
            DIProvider.Init(new DependencyRegistrationContainer());
        }

        /// <summary>
        /// Registers TClass as its own concrete type only when the container does not already know
        /// it, so a registration made earlier is kept.
        /// </summary>
        private void RegisterServiceIfNotRegistered<TClass>() where TClass : class
        {
            if (!SimpleIoc.Default.IsRegistered<TClass>())
            {
                SimpleIoc.Default.Register<TClass>();
            }
        }
        
        /// <summary>
        /// Registers each interface with its concrete type in SimpleIoc.Default. Resolution is
        /// lazy, so the order below matters only for the direct GetInstance calls in this method.
        /// </summary>
        private static void InitializeServices()
        {
            //Make sure that the dialog service is initialized before anything else, so that message boxes can be displayed)
            DialogConfiguration.InitializeDialogService();
            SimpleIoc.Default.Register<IDatabaseService, OBDatabaseService>();
            SimpleIoc.Default.Register<UneAdminDeviceDriver>();
            SimpleIoc.Default.Register<IAppLifecycleService, AppLifecycleService>();
            SimpleIoc.Default.Register<IUnlockPinService, UnlockPinService>();
            SimpleIoc.Default.Register<IPelbedorBluetoothService, PelbedorBluetoothService>();            
            SimpleIoc.Default
                .Register<IPelbedorDeviceService, PelbedorDeviceService>();
            SimpleIoc.Default.Register<IUneDeviceDriverFull, PelbedorAdminDeviceDriver>();
            SimpleIoc.Default.Register<ITextParsingService, TextParsingService>();
            SimpleIoc.Default.Register<IPlatformService, PlatformService>();
            // ITimer is registered only if nothing registered it before, so an earlier
            // registration takes precedence over this OBTimer factory.
            if (!SimpleIoc.Default.IsRegistered<ITimer>())
            {
                SimpleIoc.Default.Register<ITimer>(() =>
                {
                    return new OBTimer();
                });
            }
            SimpleIoc.Default.Register<IDatabaseSecurityService, DatabaseSecurityService>();
            SimpleIoc.Default.Register<IStorageService, OBStorageService>();
            SimpleIoc.Default.Register<IUserInformationModel, UserInformationModel>();
            SimpleIoc.Default.Register<IUserManagementService, UserManagementService>();
            SimpleIoc.Default.Register<IAppLifecycleService, AppLifecycleService>();
            SimpleIoc.Default.Register<IFormsDevice, FormsDevice>();
            SimpleIoc.Default.Register<IDirectPageNavigationPermissionService, DirectPageNavigationPermissionService>();
            SimpleIoc.Default.Register<IStancePhaseModel, StancePhaseModel>();
            SimpleIoc.Default.Register<IOptimizationOfLevelWalkingModel, OptimizationOfLevelWalkingModel>();
            SimpleIoc.Default.Register<IGeneralSettingsModel, GeneralSettingsModel>();
            SimpleIoc.Default.Register<ISettingsService, SettingsService>();
            SimpleIoc.Default.Register<ICalibrationParametersModel, CalibrationParametersModel>();
            SimpleIoc.Default.Register<ICockpitAppConfigurationModel, CockpitAppConfigurationModel>();
            SimpleIoc.Default.Register<IConnectionManager, PelbedorConnectionManager>();
            SimpleIoc.Default.Register<IModelManager, PelbedorModelManager>();
            SimpleIoc.Default.Register<IValidationService, PelbedorValidationService>();
            SimpleIoc.Default.Register<ICalibrationModel, CalibrationModel>();
            SimpleIoc.Default.Register<IMyModesModel, MyModesModel>();
            SimpleIoc.Default.Register<IWizardViewModel, WizardViewModel>();  
            SimpleIoc.Default.Register<IDelayService, DelayService>();
            SimpleIoc.Default.Register<IUIStateModel, PelbedorUiStateModel>();
            SimpleIoc.Default.Register<IBurgerMenuStatesService, BurgerMenuStatesService>();
            SimpleIoc.Default.Register<IAppSettingsModel, AppSettingsModel>();
            SimpleIoc.Default.Register<IUserMetrics, UserMetrics>();
            SimpleIoc.Default.Register<ITranslator, Translator>();

            // The concrete class is registered by itself so both interface factories below can
            // resolve the same instance from the container.
            SimpleIoc.Default.Register<PelbedorNavigationService>();
            // Both navigation interfaces resolve to the same PelbedorNavigationService instance, so
            // pages and menu share one navigation state. Both factories are registered again if
            // either one is missing.
            if (!SimpleIoc.Default.IsRegistered<IOBNavigationService>() || !SimpleIoc.Default.IsRegistered<IPelbedorNavigationService>())
            {
                SimpleIoc.Default.Register<IOBNavigationService>(() =>
                {
                    return SimpleIoc.Default.GetInstance<PelbedorNavigationService>();
                });
                SimpleIoc.Default.Register<IPelbedorNavigationService>(() =>
                {
                    return SimpleIoc.Default.GetInstance<PelbedorNavigationService>();
                });
            }

            // Resolved here, so ILocalize must already be registered by the time
            // InitializeServices runs.
            var localize = SimpleIoc.Default.GetInstance<ILocalize>();
            // Limits the offered UI languages to these twelve language codes.
            localize.LanguageListSet(new[] { "en", "de", "es", "fr", "it", "ja", "nl", "pt", "ru", "sv", "tr", "zh" });

        }

        /// <summary>
        /// Called last in the constructor, after the page map is set. Until the task completes, no
        /// master-detail menu exists.
        /// </summary>
        private void InitApp(IOBNavigationService navigationService, ITranslator translator)
        {

            // Runs on a background task so the constructor returns without waiting for the
            // database. The menu and pages are created only after the database is configured, and
            // on the main thread because they are UI objects. A failure is thrown again there.
            _ = Task.Run(async () =>
              {
                  // Firstly the database must be configured
                  // then we can initialize the pages and MasterDetail navigation
                  // which is then run on the main thread:
                  await DatabaseConfiguration.ConfigureDatabase(SimpleIoc.Default.GetInstance<IStorageService>());
                  // A UI change is needed here because the await above may resume on a worker
                  // thread.
                  Device.BeginInvokeOnMainThread(() => { CreateMasterDetail(navigationService, translator); });

              }).ContinueWith(task => Device.BeginInvokeOnMainThread(() => task.GetAwaiter().GetResult()), TaskContinuationOptions.OnlyOnFaulted);
        }


        /// <summary>
        /// Assigns the lookup from page key to page type. Navigation and the menu built in
        /// CreateMasterDetail refer to pages only by these keys, so the keys must match exactly,
        /// including spaces and case.
        /// </summary>
        private static IOBNavigationService InitializePageNavigation(IOBNavigationService navigationService)
        {
            // WARNING! IF THE APPLICATION RUNS IN ANDROID-DEVICEMOD DEBUG MODE, NEW VIEWS MUST BE ADDED ALSO
            // TO ANDROID MANIFEST FILE!

            navigationService.Pages = new Dictionary<string, Type>
            {
                { "Manage Devices", typeof(ManageDevicePage) },
                { "Bluetooth Pin Input", typeof(BluetoothPinInputPage) },
                { "Calibration", typeof(CalibrationPage) },
                { "General Settings", typeof(GeneralSettingsPage) },
                { "Stance Phase", typeof(StancePhasePage) },
                { "Optimization of Level Walking", typeof(OptimizationOfLevelWalkingPage) },
                { "User Information", typeof(UserInformationPage) },
                { "User Login", typeof(UserLoginPage) },
                { "MyModes", typeof(MyModesPage) },
                { "Cockpit App Configuration", typeof(CockpitAppConfigurationPage) },
                { "Data Overview", typeof(DataOverviewPage) },
                { "About", typeof(ImprintPage) },
                { "App Settings", typeof(AppSettingsPage) },
            };

            // Set on the same instance that is returned, so the constructor passes the configured
            // service on to InitApp.
            navigationService.SingleInstanceNavigation = true; 
            return navigationService;
        }

        /// <summary>
        /// Builds a single menu section titled with the translated app name. It holds four of the
        /// thirteen mapped pages, and the other pages are reached only by navigating to their keys.
        /// </summary>
        private async void CreateMasterDetail(IOBNavigationService navigationService, ITranslator translator)         {
            // StartupPageKey opens the login page first. The menu closes after a selection, and
            // HomePageKey is left null.
            var navigationSetup = new MasterDetailNavigation()
            {
                HideMenuAfterItemSelection = true,
                StartupPageKey = "User Login",
                HomePageKey = null,
                NavigationSections = new List<NavigationSection>()
            };

            var section = new NavigationSection(translator.Translate("str_app_name"));
            // The first argument is the page key from the map in InitializePageNavigation, and the
            // second is the translated label shown in the menu.
            section.AddPage("User Login", translator.Translate("lbl_user_login_title"));
            section.AddPage("Manage Devices", translator.Translate("lbl_manage_devices_title"));
            section.AddPage("About", translator.Translate("lbl_imprint_manufacturer"));
            section.AddPage("App Settings", translator.Translate("lbl_app_settings_title"));
            navigationSetup.NavigationSections.Add(section);

            // Passes the finished setup and the configured navigation service to the base
            // application, which builds the menu from them.
            await InitializeMasterDetailNavigation(navigationSetup, navigationService);
        }

        /// <summary>
        /// Creates the locator on first access and returns the same instance after that.
        /// </summary>
        public static ViewModelLocator ViewModelLocator => viewModelLocator ?? (viewModelLocator = new ViewModelLocator());

        /// <summary>
        /// Waits for the lifecycle service before sending analytics, then passes the build version,
        /// build number and bundle identifier to the user metrics.
        /// </summary>
        protected override async void OnStart()
        {
            await SimpleIoc.Default.GetInstance<IAppLifecycleService>().OnStart();
            Analytics.TrackEvent("App.OnStart()");
            
            SimpleIoc.Default.GetInstance<IUserMetrics>().Init(SimpleIoc.Default.GetInstance<IDeviceSecurityService>().BuildVersion, 
                                                                SimpleIoc.Default.GetInstance<IDeviceSecurityService>().BuildNumber, 
                                                                SimpleIoc.Default.GetInstance<IDeviceSecurityService>().BundleIdentifier
                                                                );
            var permissionManager = SimpleIoc.Default.GetInstance<IPermissionManager>();
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();

            // A false result leads to a dialog telling the user about the permissions. The
            // permission request itself is not repeated here.
            var permissionsGranted = await permissionManager.CheckPermission();

            if (!permissionsGranted)
            {
                // An exception thrown while showing the dialog is caught and logged, so it does
                // not escape this async void override.
                try
                {
                    await SimpleIoc.Default.GetInstance<IOBDialogService>().ShowDialog(translator.Translate("lbl_head_permissions_msg"), translator.Translate("lbl_message_permission_msg"), null, "Ok", null, false, false);
                }
                catch (System.Exception ex)
                {

                    Analytics.TrackEvent($"One or more permissions were denied by user" + ex.Message);
                    OBTrace.LogInfo("One or more permissions were denied by user",ex.Message);
                }
            }
        }
        /// <summary>
        /// The trace and analytics entries are written only after the lifecycle service finishes
        /// its sleep handling.
        /// </summary>
        protected override async void OnSleep()
        {
            await SimpleIoc.Default.GetInstance<IAppLifecycleService>().OnSleep();
            OBTrace.LogInfo("App.OnSleep()");
            Analytics.TrackEvent("App.OnSleep()");
        }

        /// <summary>
        /// The same order is kept as in OnSleep: resume handling first, then logging.
        /// </summary>
        protected override async void OnResume()
        {
            await SimpleIoc.Default.GetInstance<IAppLifecycleService>().OnResume();
            OBTrace.LogInfo("App.OnResume()");
            Analytics.TrackEvent("App.OnResume()");
        }
    }
}
