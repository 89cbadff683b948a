/*
 * Starts the Xamarin.Forms app. A background task fills the SimpleIoc container, loads
 * localization, subscribes to device-service events, builds the master-detail menu on the main
 * thread, and sets up dialogs, and OnStart waits for that task before resolving services. Menu
 * lines are added by page key, and those keys must match the ones registered in
 * CreateNavigationEntries. AppNavigationStateMachine then shows or enables each line from the
 * online state, safety mode and the features the device supports. Device, language and slide-menu
 * events re-run that state machine or refresh titles, and sleep and resume are forwarded to the
 * lifecycle service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Manager;
using MELTAZA.LANLEBEX.Cockpit.Core.Messages;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Services;
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using MELTAZA.LANLEBEX.StandardControls.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit
{

    public partial class App : MasterDetailApplication
    {
        /// <summary>
        /// Platform-specific registration callback passed in by the host; InitializeIocContainer
        /// calls it right after resetting the container, so its registrations come before the
        /// shared ones and are not wiped by the reset.
        /// </summary>
        private readonly Action initializePlatformIoc;

        /// <summary>
        /// Assigned in InitializeLocalization; until then it is null, which is why
        /// DeviceServiceOnSelectedDeviceChanged checks it before changing the language.
        /// </summary>
        private ILocalize localizer;

        /// <summary>
        /// Setup task started in the constructor; OnStart awaits it so services are resolved only
        /// after they are registered.
        /// </summary>
        private readonly Task initialization;


        public App(Action initializePlatformIoc)
        {

            InitializeComponent();
            // Assigned before the setup task starts, because that task calls it through
            // InitializeIocContainer.
            this.initializePlatformIoc = initializePlatformIoc;

            // StartNew with an async lambda yields a nested task, unwrapped for OnStart to await;
            // exceptions inside it are not observed here.
            initialization = Task.Factory.StartNew(async () =>
                {
                    // Must run first, since localization, the messenger handler and the
                    // device-service subscriptions below all resolve their services from the
                    // container.
                    await InitializeIocContainer();

                    // initialize localized Strings
                    InitializeLocalization();
                    
                    //register reset function
                    Messenger.Reset();
                    // After the reset, any CreateMasterDetailMessage rebuilds the whole menu and
                    // navigation from scratch through CreateMasterDetail.
                    Messenger.Default.Register<CreateMasterDetailMessage>(this, message => CreateMasterDetail());
                    

                    // due to page navigation optimization. This is necessary. otherwise null ref exception is thrown
                    // when no device is connected
                    Device.BeginInvokeOnMainThread(CreateMasterDetail);
                    // This is a potential source of memory leaks, but they are not important as the objects involved are never released 
                    var deviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();
                    // Online-state and mode changes re-run the menu state machine, while device
                    // changes update the language and section titles.
                    deviceService.AppIsOnlineStateChanged += DeviceServiceOnAppIsOnlineStateChanged;
                    deviceService.SelectedDeviceChanged += DeviceServiceOnSelectedDeviceChanged;
                    deviceService.CurrentlySelectedModeIndexChanged += DeviceServiceOnCurrentlySelectedModeIndexChanged;

                    // Runs last, after all services are registered and the menu build has been
                    // queued.
                    DialogConfiguration.InitializeDialogs();

                }).Unwrap();

        }

        /// <summary>
        /// Subscribes before setting the language list, so any programmatic language change from
        /// then on refreshes the menu titles; the list holds the twelve language codes the app
        /// offers.
        /// </summary>
        private void InitializeLocalization()
        {
            localizer = SimpleIoc.Default.GetInstance<ILocalize>();
            localizer.LanguageChangedProgrammatically += LocalizerOnLanguageChangedProgrammatically;
            localizer.LanguageListSet(new[] { "en", "de", "es", "fr", "it", "nl", "sv", "tr", "ja", "pt", "ru", "zh" });
        }

        /// <summary>
        /// Acts only when the app is online and the new mode is the safety mode, re-running the
        /// state machine with online = true so functions, settings and status get disabled. Leaving
        /// safety mode is not handled here; the menu is recomputed on the next online change or
        /// when the slide menu opens.
        /// </summary>
        private void DeviceServiceOnCurrentlySelectedModeIndexChanged(object sender, EventArgs e)
        {
            var deviceService = sender as ICockpitDeviceService;
            if (deviceService != null && deviceService.AppIsOnline)
            {
                if (deviceService.CurrentModeIsSafetyMode())
                {
                    Device.BeginInvokeOnMainThread(() => AppNavigationStateMachine(deviceService, true));
                }
            }
        }

        /// <summary>
        /// Retitles the section headers, then each menu line by its page key; lines with other keys
        /// keep their title. Last, it navigates again to the current page key so the visible page
        /// is opened anew.
        /// </summary>
        private async void LocalizerOnLanguageChangedProgrammatically(object sender, EventArgs e)
        {
            await UpdateSectionTitles();
            // Null until the menu has been built, so a language change before that only updates
            // what UpdateSectionTitles can reach.
            if (SelectionLines!=null)
                foreach (var selectionLine in SelectionLines)
                {
                    switch (selectionLine.PageKey)
                    {
                        case "HEEL_HEIGHT":
                            selectionLine.Title = AppTranslate.Translate("nav_heelheight");
                            break;
                        case "FUNCTIONS_PAGE":
                            selectionLine.Title = AppTranslate.Translate("nav_functions");
                            break;
                        case "SETTINGS":
                            selectionLine.Title = AppTranslate.Translate("nav_settings");
                            break;
                        case "STATUS":
                            selectionLine.Title = AppTranslate.Translate("nav_status");
                            break;
                        case "MANAGE_COMPONENTS":
                            selectionLine.Title = AppTranslate.Translate("nav_manage");
                            break;
                        case "IMPRINT_INFO":
                            selectionLine.Title = AppTranslate.Translate("nav_about");
                            break;
                        case "MYMODES_PAGE":
                            selectionLine.Title = AppTranslate.Translate("nav_modes");
                            break;
                    }
                }
 
           
            var navService = ServiceLocator.Current.GetInstance<IOBNavigationService>();
            await navService.NavigateTo(navService.CurrentPageKey);
        }

        /// <summary>
        /// The sender is cast to the concrete DeviceService, so other senders skip both the
        /// language switch and the title update. The device's language caption is turned into an
        /// ISO code only for a selected device with a non-empty language; titles are refreshed even
        /// when no device is selected, which shows the generic device header.
        /// </summary>
        private async void DeviceServiceOnSelectedDeviceChanged(object sender, EventArgs e)
        {

            // So that the app wide locale gets the ISO language codes
            var deviceService = sender as DeviceService;
            if (deviceService != null)
            {
                var selectedDevice = deviceService.SelectedDevice;
                if (selectedDevice != null 
                    && selectedDevice.IsSelected 
                    && !string.IsNullOrEmpty(selectedDevice.Language) 
                    && localizer!=null)
                {
                    localizer.Language = localizer.Language_GetISOCodeByCaption(selectedDevice.Language);
                }
                await UpdateSectionTitles();
           }
        }

        private void DeviceServiceOnAppIsOnlineStateChanged(object sender, bool appIsOnline)
        {
            // The event may be raised off the UI thread, so the menu update is dispatched to it.
            SimpleIoc.Default.GetInstance<IDispatcherService>().InvokeOnUiThread(() =>
            {
                var deviceService = (ICockpitDeviceService)sender;
                AppNavigationStateMachine(deviceService, appIsOnline);
            });


        }

        public override void SlideMenuHasMoved(bool menuIsShown)
        {
            // Each time the menu slides open, its lines are recomputed from the current online
            // flag; closing it changes nothing.
            if (menuIsShown)
            {
                var deviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();
                AppNavigationStateMachine(deviceService, deviceService.AppIsOnline);
            }
        }

        /// <summary>
        /// With a selected device, the app opens straight on MYMODES_PAGE and has no home page;
        /// without one, HOME_PAGE becomes the home page and there is no startup key.
        /// </summary>
        private async Task InitialPage(MasterDetailNavigation navigation)
        {
            var selectedDevice = await SimpleIoc.Default.GetInstance<ICockpitDeviceService>().GetSelectedDevice(true);
            if (selectedDevice != null)
            {
                navigation.StartupPageKey = "MYMODES_PAGE";
                navigation.HomePageKey = null;
            }
            else
            {
                navigation.StartupPageKey = null;
                navigation.HomePageKey = "HOME_PAGE";
            }
        }
        /// <summary>
        /// Sets the visibility and enabled state of the device section's menu lines;
        /// MANAGE_COMPONENTS and IMPRINT_INFO are only ever enabled, and their visibility is left
        /// alone. Being async void, it returns to callers at the first await, and they cannot
        /// observe its exceptions.
        /// </summary>
        private async void AppNavigationStateMachine(ICockpitDeviceService deviceService, bool appIsOnline)
        {
            var selectedDevice = await deviceService.GetSelectedDevice(false);
            var settingsSupportedByDevice = deviceService.SettingsSupportedByDevice();
            // With no selected device, the three support flags are forced to true, so those lines
            // stay visible (disabled when offline) instead of hidden.
            if (selectedDevice == null) settingsSupportedByDevice = true;
            var functionsSupportedByDevice = deviceService.FunctionsSupportedByDevice();
            if (selectedDevice == null) functionsSupportedByDevice = true;
            var stateSupportedByDevice = deviceService.StatesSupportedByDevice;
            if (selectedDevice == null) stateSupportedByDevice = true;

            if (appIsOnline)
            {
                var safetyModeIsSet = deviceService.CurrentModeIsSafetyMode();

                MasterPageSelectionLineIsVisible("MYMODES_PAGE", true);
                MasterPageSelectionLineEnable("MYMODES_PAGE", true);

                MasterPageSelectionLineIsVisible("FUNCTIONS_PAGE", functionsSupportedByDevice);
              
                MasterPageSelectionLineEnable("FUNCTIONS_PAGE",
                    deviceService.FunctionsSupportedByMode(deviceService.CurrentlySelectedModeIndex) && !safetyModeIsSet);

                MasterPageSelectionLineIsVisible("HEEL_HEIGHT", deviceService.HeelheightStateSupportedByDevice);

                // Mode index 5 enables heel height even in safety mode; for example, in safety
                // mode at index 5, HEEL_HEIGHT is enabled while FUNCTIONS_PAGE, SETTINGS and
                // STATUS are disabled.
                MasterPageSelectionLineEnable("HEEL_HEIGHT",
                    (deviceService.HeelheightStateSupportedByDevice && !safetyModeIsSet) || (deviceService.CurrentlySelectedModeIndex == 5));

                MasterPageSelectionLineIsVisible("SETTINGS", settingsSupportedByDevice);
            
                MasterPageSelectionLineEnable("SETTINGS", !safetyModeIsSet);

                MasterPageSelectionLineIsVisible("STATUS", stateSupportedByDevice);
                MasterPageSelectionLineEnable("STATUS", !safetyModeIsSet);
            }

            else
            {

                MasterPageSelectionLineIsVisible("MYMODES_PAGE", true);
                // Offline, MYMODES_PAGE is the only enabled line of the device section, and only
                // while a device is selected; heel height is hidden entirely.
                MasterPageSelectionLineEnable("MYMODES_PAGE", selectedDevice != null);

                MasterPageSelectionLineIsVisible("FUNCTIONS_PAGE", functionsSupportedByDevice);
                MasterPageSelectionLineEnable("FUNCTIONS_PAGE", false);

                MasterPageSelectionLineIsVisible("HEEL_HEIGHT", false);
                MasterPageSelectionLineEnable("HEEL_HEIGHT", false);

                MasterPageSelectionLineIsVisible("SETTINGS", settingsSupportedByDevice);
                MasterPageSelectionLineEnable("SETTINGS", false);

                MasterPageSelectionLineIsVisible("STATUS", stateSupportedByDevice);
                MasterPageSelectionLineEnable("STATUS", false);

            }

            MasterPageSelectionLineEnable("MANAGE_COMPONENTS", true);
            MasterPageSelectionLineEnable("IMPRINT_INFO", true);
        }

        /// <summary>
        /// Builds a fresh navigation object each time it runs, either from setup or from a
        /// CreateMasterDetailMessage. It picks the startup page, fills the two menu sections,
        /// applies the offline menu state, signals the lifecycle start and then hands everything to
        /// the base class.
        /// </summary>
        private async void CreateMasterDetail()
        {
            // Create navigation and display startup page
            var navigation = new MasterDetailNavigation
            {
                HideMenuAfterItemSelection = true
            };
            await InitialPage(navigation);
            
            var sections = new List<NavigationSection>();
            navigation.NavigationSections = sections;
            // Generic header for the first section, replaced below by the selected device's custom
            // name when it has one.
            var section1Name = AppTranslate.Translate("nav_device");

            var deviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();
            var activeDevice = await deviceService.GetSelectedDevice(false);
            if (activeDevice != null && !string.IsNullOrEmpty(activeDevice.CustomName))
            {
                // When a device is selected, the section header shows its custom name instead of
                // the generic device title; an empty custom name keeps the generic title.
                section1Name = activeDevice.CustomName;
            }
            var section1 = new NavigationSection(section1Name);
            
            
            // Lines appear in the order they are added, and the first section must be added before
            // the second, because UpdateSectionTitles writes the device header to SectionLabels[0]
            // and the general header to [1].
            section1.AddPage("MYMODES_PAGE", AppTranslate.Translate("nav_modes"));
            section1.AddPage("HEEL_HEIGHT", AppTranslate.Translate("nav_heelheight"));
            section1.AddPage("FUNCTIONS_PAGE", AppTranslate.Translate("nav_functions"));
            section1.AddPage("SETTINGS", AppTranslate.Translate("nav_settings"));
            section1.AddPage("STATUS", AppTranslate.Translate("nav_status"));

            sections.Add(section1);

            var section2 = new NavigationSection(AppTranslate.Translate("nav_general"));
            section2.AddPage("MANAGE_COMPONENTS", AppTranslate.Translate("nav_manage"));
            section2.AddPage("IMPRINT_INFO", AppTranslate.Translate("nav_about"));
            sections.Add(section2);


            var cockpitDeviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();
            // The menu starts in the offline state; the online-state event later switches it to
            // the online layout.
            AppNavigationStateMachine(cockpitDeviceService, false);



            // The `as` cast yields null if a different IAppLifeCycleService implementation is
            // registered, and the start signal is then skipped.
            var appLifeCycleManager = SimpleIoc.Default.GetInstance<IAppLifeCycleService>() as AppLifeCycleService;
            


            var navService = SimpleIoc.Default.GetInstance<IOBNavigationService>();


            if(appLifeCycleManager !=null) appLifeCycleManager.AppEnterModeStart();

            await InitializeMasterDetailNavigation(navigation, navService);

        }

        protected override async void OnStart()
        {
            // The services are registered by the setup task, which may still run when the app starts.
            await initialization;
            // UserMetrics is set up from the app version, build number and bundle identifier.
            var deviceInformation = SimpleIoc.Default.GetInstance<IDeviceInformationService>();
            // Initialize UserMetrics Service Once When App Starts
            UserMetrics.Init(deviceInformation.Version, deviceInformation.BuildNumber,deviceInformation.BundleIdentifier);
        }


        protected override void OnSleep()
        {
            // Forwards the sleep transition only when the registered lifecycle service is an
            // AppLifeCycleService.
            var appLifeCycleManager = SimpleIoc.Default.GetInstance<IAppLifeCycleService>() as AppLifeCycleService;
            if (appLifeCycleManager != null) appLifeCycleManager.AppEnterModeSleeping();
        }

        protected override void OnResume()
        {
            var appLifeCycleManager = SimpleIoc.Default.GetInstance<IAppLifeCycleService>() as AppLifeCycleService;
            if (appLifeCycleManager != null)  appLifeCycleManager.AppEnterModeResuming();
        }

        /// <summary>
        /// The order matters: point the service locator at SimpleIoc, reset the container, run the
        /// platform registrations, then register the shared services. Passing true to Register
        /// creates the lifecycle service and the connection manager at once instead of on first
        /// request.
        /// </summary>
        private async Task InitializeIocContainer()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Reset();

            initializePlatformIoc();

            // Register all Interfaces here
            SimpleIoc.Default.Register<ITranslationService, TranslationService>();

            SimpleIoc.Default.Register<IDialogService, OBDialogService>();
            SimpleIoc.Default.Register<IDialogServiceAdapter, DialogServiceAdapter>();

            // register services that need to be up on app initialization

            SimpleIoc.Default.Register<IDeviceDatabaseService, DeviceDatabaseService>();
            
            SimpleIoc.Default.Register<IDatabaseService, OBDatabaseService>();
            SimpleIoc.Default.Register<IAppLifeCycleService, AppLifeCycleService>(true);

            SimpleIoc.Default.Register<DatabaseConfiguration>();
            // Awaited, so the database is configured before the settings, Bluetooth and device
            // services are registered.
            await ServiceLocator.Current.GetInstance<DatabaseConfiguration>().ConfigureDatabase();

            SimpleIoc.Default.Register<ISettingsService, SettingsService>();

            // A single Bluetooth service is built here around a UneDeviceDriver, and the factory
            // returns this same instance on every resolve.
            var viennaBluetoothService =
                new ViennaBluetoothService(new UneDeviceDriver());
            SimpleIoc.Default.Register(() => (IViennaBluetoothService) viennaBluetoothService);
            SimpleIoc.Default.Register<ICockpitDeviceService, CockpitDeviceService>();
            SimpleIoc.Default.Register<ICockpitDevicePollingService, CockpitDevicePollingService>();

                     
            SimpleIoc.Default.Register<ILocalize, Localizer>();

            SimpleIoc.Default.Register<IConnectionManager, ConnectionManager>(true);

            // init navigationservice is already done by StandardControls.App 
            var ns = new OBNavigationService(CreateNavigationEntries());
            // Registers this instance only when no navigation service exists yet;
            // SingleInstanceNavigation is set only on the instance registered here.
            if (!SimpleIoc.Default.IsRegistered<IOBNavigationService>())
            {
                ns.SingleInstanceNavigation = true;
                SimpleIoc.Default.Register<IOBNavigationService>(() => ns);
            }
        }

      

        

        /// <summary>
        /// Maps each page key to its page type. Dictionary.Add throws on a duplicate key, and every
        /// key used by the menu, InitialPage or other navigation must appear here.
        /// </summary>
        private static Dictionary<string, Type> CreateNavigationEntries()
        {
            var entries = new Dictionary<string, Type>();
            entries.Add("DEVICEBINDING_PAGE", typeof(Views.DeviceBindingWizard.DeviceBindingWizardPage));
            entries.Add("HOME_PAGE", typeof(Views.Home.HomePage));
            entries.Add("MYMODES_PAGE", typeof(Views.MyModes.MyModes));
            entries.Add("HEEL_HEIGHT", typeof(Views.HeelHeight.HeelHeight));
            entries.Add("FUNCTIONS_PAGE", typeof(Views.Functions.Functions));
            entries.Add("SETTINGS", typeof(Views.Settings.Settings));
            entries.Add("STATUS", typeof(Views.Status.Status));
            entries.Add("BLUETOOTH_DEACTIVATE_PAGE", typeof(Views.Functions.BluetoothDeactivate.BluetoothDeactivate));
            entries.Add("MUTE_PAGE", typeof(Views.Functions.MuteState.MuteState));
            entries.Add("DEEP_SLEEP_PAGE", typeof(Views.Functions.SleepMode.SleepMode));
            entries.Add("MANAGE_COMPONENTS", typeof(Views.ManageComponents.ManageComponents));
            entries.Add("IMPRINT_INFO", typeof(Views.ImprintInfo.ImprintInfo));
            return entries;
        }

        /// <summary>
        /// Does nothing until at least two section labels exist, which is the case only after the
        /// menu has been built; it uses the same custom-name rule for the device header as
        /// CreateMasterDetail.
        /// </summary>
        private async Task UpdateSectionTitles()
        {
            var sectionLabels = SectionLabels;
            if (sectionLabels != null && sectionLabels.Count >=2)
            {

                var section1Name = AppTranslate.Translate("nav_device");

                var deviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();

                var activeDevice = await deviceService.GetSelectedDevice(false);
                if (activeDevice != null && !string.IsNullOrEmpty(activeDevice.CustomName))
                {
                    section1Name = activeDevice.CustomName;
                }
                sectionLabels[0].Text = section1Name;
                sectionLabels[1].Text = AppTranslate.Translate("nav_general");
            }

        }
    }
}
