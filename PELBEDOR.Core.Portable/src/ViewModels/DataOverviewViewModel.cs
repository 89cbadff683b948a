/*
 * Turns the attached brace's settings and the user's body data into display strings for a data
 * overview page. It also runs a PDF export and a navigation step that disconnects the device. Most
 * getters read the injected models when asked and return "—" when their model is null; the getters
 * that depend on units pick metric or imperial text from the app settings. When the page appears,
 * InitPage loads the current user's session record from the database, runs the base class's
 * appearing logic, then re-raises change notifications for the three unit-dependent properties.
 * UpdateViewModel fills the serial number, the product name and the PDF step-count text, and
 * ExportPdf passes this view model itself to the export service.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;
using SQLite;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class DataOverviewViewModel : WizardControlTemplateViewModel
    {
        /// <summary>
        /// Used only by GetProductNameFromFullName: the Bluetooth full name is cut at the first '['
        /// and any OB_ in the kept text is replaced by this product name.
        /// </summary>
        private const string PRODUCT_NAME_REPLACEMENT = "C-Brace ";
        private const string BT_NAME_PREFIX = "OB_";
        private const char DEVICE_TYPE_STRING_POSTFIX = '[';

        /// <summary>
        /// Handed to the CancellationTokenSource constructor in ExportPdf, so each export token
        /// cancels on its own after this many milliseconds.
        /// </summary>
        private const int EXPORT_PDF_TIMEOUT_MILLISECONDS = 10000;

        private readonly IUserInformationModel userInformationModel;
        private readonly IStancePhaseModel stancePhaseModel;
        private readonly IOptimizationOfLevelWalkingModel optimizationOfLevelWalkingModel;
        private readonly IGeneralSettingsModel generalSettingsModel;
        private readonly IPelbedorBluetoothService btService;
        private readonly IDataOverviewExportService dataOverviewExportService;
        private readonly ICockpitAppConfigurationModel cockpitAppConfigurationModel;
        private readonly ILocalize localize;
        private readonly ITextParsingService textParsingService;
        private readonly IPelbedorDeviceService deviceService;
        private readonly IAppSettingsModel appSettingsModel;
        private readonly IStorageService storageService;
        private readonly IUserManagementService userManagementService;
        private readonly IPermissionManager permissionManager;

        /// <summary>
        /// Filled by InitDatabaseAndUserData only outside demo mode; if the read throws, the field
        /// keeps its previous value, which is null at first.
        /// </summary>
        private SessionData currentSessionData;

        private RelayCommand navigationCommand;
        private RelayCommand exportPdfCommand;

        private bool canExecuteNavigate;
        private string serialNumber;
        private string productName;
        /// <summary>
        /// Refreshed by the OverallStepCount getter and by UpdateViewModel; LastServiceDate formats
        /// with whatever value was last stored, and a null culture makes ToString fall back to the
        /// current thread culture.
        /// </summary>
        private CultureInfo currentCultureInfo;
        /// <summary>
        /// A new source is created for every export and disposed when that export ends.
        /// </summary>
        private CancellationTokenSource exportPdfCancellationTokenSource;

        /*
         * name of the attached C-Brace
         * e.g. C-Brace 9062-1-Right via DemoMode, else via Bt deviceName
         */
        public string DeviceName
        {
            get
            {
                if (cockpitAppConfigurationModel == null) {
                    return "—";
                }

                return cockpitAppConfigurationModel.ComponentName;
            }
        }

        /*
         * current language of the cockpit app
         * e.g. English (UK)
         */
        public string CockpitLanguage
        {
            get
            {
                if (cockpitAppConfigurationModel == null) {
                    return "—";
                }

                return cockpitAppConfigurationModel.CockpitAppLanguage;
            }
        }

        /*
         * overall step count for the attached C-Brace
         * the value is formatted e.g. 1399 %1$d since %2$s
         */
        public string OverallStepCount
        {
            get
            {
                if (generalSettingsModel == null) {
                    return "—";
                }
                
                // Also stores the culture in the field that LastServiceDate reads without
                // refreshing it.
                currentCultureInfo = localize.GetCurrentCultureInfo();

                return textParsingService.BuildOverallStepCountString(
                    generalSettingsModel.OverallStepCount.ToString(),
                    generalSettingsModel.InitialOpertionDate.ToString("d", currentCultureInfo));
            }
        }

        /*
         * last service date for the attached C-Brace
         * e.g. 03/09/2018 or - if the value is 0
         */
        public string LastServiceDate
        {
            get
            {
                if (generalSettingsModel == null) {
                    return "—";
                }

                // DateTime.MinValue counts as "no service recorded"; any other date uses the short
                // date pattern "d" of the stored culture.
                return generalSettingsModel.LastServiceDate != DateTime.MinValue
                    ? generalSettingsModel.LastServiceDate.ToString("d", currentCultureInfo)
                    : "—";
            }
        }

        /*
         * body height for the user e.g. 172 cm or 5 ft 8 in
         */
        public string BodyHeight
        {
            get
            {
                // Unlike most neighbouring getters there is no null check, so
                // userInformationModel, appSettingsModel and translator must be set before this is
                // read.
                string bodyHeightInCm = string.Empty;
                string bodyHeightInFt = string.Empty;
                string bodyHeightInIn = string.Empty;
                
                // Both texts are built and only one is returned; e.g. feet part 5 and inch part 8
                // give "5" plus the translated feet word, then " 8" plus the translated inch word.
                bodyHeightInCm = userInformationModel.BodyHeight.Act.ToString() + " " + translator.Translate("str_length_metric");
                bodyHeightInFt = userInformationModel.BodyHeightFeetPart.ToString() + " " + translator.Translate("str_length_imperial_ft");
                bodyHeightInIn = " " + userInformationModel.BodyHeightInchPart.ToString() + " " + translator.Translate("str_length_imperial_in");

                // Any LengthUnitIndex other than Meter falls through to the imperial text.
                if (appSettingsModel.LengthUnitIndex == (int)LengthUnit.Meter) {
                    // SELECTED: Metric values
                    return bodyHeightInCm;
                }
                else {
                    // SELECTED: US/Imperial values
                    return bodyHeightInFt + bodyHeightInIn;
                }
            }
        }

        /*
         * body weight for the user e.g. 70.00kg or 154.34lbs
         */
        public string BodyWeight
        {
            get
            {
                // Kilograms come straight from the Act value; pounds are rounded with Math.Round's
                // default to-even rule before the int cast, so 154.34 gives 154 and 154.5 also
                // gives 154.
                string bodyWeightInKg = string.Empty;
                string bodyWeightInLbs = string.Empty;

                // var In kg
                bodyWeightInKg = userInformationModel.BodyWeight.Act.ToString() + " " + translator.Translate("str_kg");

                // var in lbs
                bodyWeightInLbs = ((int)Math.Round(userInformationModel.BodyWeightLbs)).ToString()
                                  + " " + translator.Translate("str_lbs");
                
                // Any WeightUnitIndex other than Kilograms shows pounds.
                if (appSettingsModel.WeightUnitIndex == (int)WeightUnit.Kilograms) {
                    // SELECTED: Metric values
                    return bodyWeightInKg;
                }
                else {
                    // SELECTED: US/Imperial values
                    return bodyWeightInLbs;
                }
            }
        }

        /*
         * knee extension angle value for the user
         * e.g. -6°
         */
        public PhysicalUnit KneeExtensionAngle
        {
            get
            {
                if (userInformationModel == null) {
                    return new PhysicalUnit
                    {
                        UnitString = "—"
                    };
                }
                
                return CreateAngleUnit(userInformationModel.KneeExtensionAngle.Act);
            }
        }

        /*
         * thigh angle value for the user
         * e.g. 5°
         */
        public string FrontAngle
        {
            get
            {
                if (userInformationModel == null) {
                    return "—";
                }
                
                // The shown text is the Key of the entry that LookUpParameter returns for the
                // stored Act value from the FrontAngles list.
                return userInformationModel.LookUpParameter(
                        userInformationModel.FrontAngles, 
                        userInformationModel.FrontAngle.Act).Key;
            }
        }

        /* knee to ground distance value for the user
         * e.g. 97 cm or 2 7/8 in
         *      97 cm -> Metric
         *      2 7/8 in -> Imperial values
         */
        public string KneeToGroundDistance
        {
            get
            {
                // The metric path scales the stored Act value by 0.1 and rounds, e.g. Act 970
                // gives 97.
                if (appSettingsModel.LengthUnitIndex == (int)LengthUnit.Meter) {
                    // SELECTED: Metric values

                    // value is formatted e.g. 88 cm
                    var kneeToGroundInCm = (int)Math.Round(userInformationModel.KneeToGroundDistance.Act * 0.1);
                    return kneeToGroundInCm + " " + translator.Translate("str_length_metric");
                }

                // we assume to have a selection of imperial values
                var kneeToGroundFractionPartValues =
                    userInformationModel.GetSelectedValues(null,
                        userInformationModel.KneeToGroundDistanceFractionPartEntries,
                        userInformationModel.KneeToGroundDistanceFractionPart);

                string fractionPartString = string.Empty;
                // Fraction text is added only for a non-zero fraction part, so inch part 2 with
                // fraction key "7/8" gives "2 7/8 " plus the inch word, and fraction 0 gives "2 "
                // plus the inch word.
                if (userInformationModel.KneeToGroundDistanceFractionPart != 0) {
                    fractionPartString = kneeToGroundFractionPartValues.Item2.Key + " ";
                }
                
                var kneeToGroundInInch = userInformationModel.KneeToGroundDistanceInchPart;
                
                // value is formatted e.g. 1 1/2 in Like Vienna
                return kneeToGroundInInch + " " + fractionPartString + translator.Translate("str_length_imperial_in");
            }
        }

        /*
         * bilateral function value for the user
         * e.g. Yes = activated / No = inactivated
         */
        public string BilateralFunction
        {
            get
            {
                if (userInformationModel == null) {
                    return "—";
                }

                // The translated "no" text is returned for false and "yes" for true.
                if (!userInformationModel.Bilateral) {
                    // INACTIVATED
                    return translator.Translate("str_no");
                }

                // ACTIVATED
                return translator.Translate("str_yes");
            }
        }

        /*
         * stance phase flex resistance value for the user
         * e.g. 2
         */
        public string StancePhaseFlexResistance
        {
            get
            {
                if (stancePhaseModel != null) {
                    return stancePhaseModel.StancePhaseFlexResistance.Act.ToString();
                }

                return "—";
            }
        }

        /*
         * sitting function value for the user
         * e.g. normal, extended, curved or sensitive
         */
        public string SittingFunction
        {
            get
            {
                if (stancePhaseModel != null) {
                    return stancePhaseModel.SittingFunctionDisplayString;
                }

                return "—";
            }
        }

        /*
         * standing function value for the user
         * e.g. normal, extended, curved or sensitive
         */
        public string StandingFunction
        {
            get
            {
                if (stancePhaseModel != null) {
                    return stancePhaseModel.StandingFunctionDisplayString;
                }

                return "—";
            }
        }

        /*
         * yielding flex resistance value for the user
         * e.g. 4
         */
        public string YieldingFlexionResistance
        {
            get
            {
                if (stancePhaseModel != null) {
                    return optimizationOfLevelWalkingModel.YieldingFlexionResistance.Act.ToString();
                }

                return "—";
            }
        }

        /*
        * extension resistance value for the user
        * e.g. 900 mm/s²
        */
        public string ExtensionResistance
        {
            get
            {
                if (stancePhaseModel != null) {
                    return optimizationOfLevelWalkingModel.ExtensionResistance.Act.ToString();
                }

                return "—";
            }
        }

        /*
        * max swing flexion angle value for the user
        * e.g. 48 °
        */
        public PhysicalUnit MaxSwingFlexionAngle
        {
            get
            {
                if (optimizationOfLevelWalkingModel != null) {
                    return CreateAngleUnit(optimizationOfLevelWalkingModel.MaxSwingFunctionAngle.Act);
                }

                return new PhysicalUnit
                {
                    UnitString = "—"
                };
            }
        }

        /*
         * feedback swp enabled boolean for the attached C-Brace
         * value is e.g. "On" or "Off"
         */
        public string FeedbackSwpEnabled
        {
            get
            {
                if (stancePhaseModel == null) {
                    return "—";
                }

                return stancePhaseModel.FeedbackSwpEnabled 
                    ? translator.Translate("str_on") : translator.Translate("str_off");
            }
        }

        /*
         * feedback volume for the attached C-Brace
         * e.g. 1 = min to 7 = max
         */
        public string FeedbackVolume
        {
            get
            {
                if (generalSettingsModel != null) {
                    return generalSettingsModel.FeedbackVolume.Act.ToString();
                }

                return "—";
            }
        }

        /*
         * feedback pitch for the attached C-Brace
         * e.g. 1 = min to 7 = max
         */
        public PhysicalUnit FeedbackPitch
        {
            get
            {
                if (generalSettingsModel == null) {
                    return new PhysicalUnit { UnitString = "—" };
                }

                // Returned as a value with the unit "Hz" and the default spacing, not as finished
                // text, so the view decides how to render it.
                return new PhysicalUnit { Value = generalSettingsModel.FeedbackPitch.Act, UnitString = "Hz" };
            }
        }

        /*
         * flexion resistance in security mode for the attached C-Brace
         * e.g. 100 mm/s²
         */
        public string FlexionResistanceInSecurityMode
        {
            get
            {
                if (generalSettingsModel != null) {
                    return generalSettingsModel.FlexionResistanceInSecurityMode.Act.ToString();
                }

                return "—";
            }
        }

        public string SerialNumber
        {
            get => serialNumber;
            // Both setters raise a change notification on every assignment, even when the value is
            // unchanged.
            set
            {
                serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        public string ProductName
        {
            get => productName;
            set
            {
                productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }

        /*
         * overall step count value for the attached C-Brace
         * the value is formatted e.g. 1399  since 01/01/2019
         */
        public string OverallStepCountDisplayStringForPdf { get; set; }

        /// <summary>
        /// The constructor points these at InitPage and at the base class's
        /// ShouldExecuteOnDisappearing; their public setters let callers replace them.
        /// </summary>
        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }
        
        private bool isCreatingPdf;

        /// <summary>
        /// Two IUserManagementService arguments arrive: userManagement goes to the base class and
        /// userManagementService is kept for the session lookup.
        /// </summary>
        public DataOverviewViewModel(
            IOBNavigationService navService,
            ITranslator translator,
            IUserInformationModel userInformationModel,
            IStancePhaseModel stancePhaseModel,
            IOptimizationOfLevelWalkingModel optimizationOfLevelWalkingModel,
            IGeneralSettingsModel generalSettingsModel,
            IPelbedorBluetoothService btService,
            IDataOverviewExportService dataOverviewExportService,
            ICockpitAppConfigurationModel cockpitAppConfigurationModel,
            IConnectionManager connectionManager,
            IOBDialogService dialogService,
            IValidationService validationService,
            IWizardViewModel wizardViewModel,
            IUIStateModel iuiStateModel,
            ILocalize localize,
            ITextParsingService textParsingService,
            IBurgerMenuStatesService burgerMenuStates,
            IKeyboardService keyboardService,
            IUserManagementService userManagement,
            IPelbedorDeviceService deviceService,
            IAppSettingsModel appSettingsModel,
            IStorageService storageService,
            IUserManagementService userManagementService,
            IPermissionManager permissionManager)
            : base(connectionManager, dialogService, validationService, translator,
                   navService, wizardViewModel, deviceService, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.userInformationModel = userInformationModel;
            this.stancePhaseModel = stancePhaseModel;
            this.optimizationOfLevelWalkingModel = optimizationOfLevelWalkingModel;
            this.generalSettingsModel = generalSettingsModel;
            this.btService = btService;
            this.dataOverviewExportService = dataOverviewExportService;
            this.cockpitAppConfigurationModel = cockpitAppConfigurationModel;
            this.localize = localize;
            this.textParsingService = textParsingService;
            this.deviceService = deviceService;
            this.appSettingsModel = appSettingsModel;
            this.storageService = storageService;
            this.userManagementService = userManagementService;
            this.permissionManager = permissionManager;            

            pageKey = "Data Overview";

            OnAppearing = InitPage;
            OnDisappearing = ShouldExecuteOnDisappearing;

            // Demo mode disables navigation from the start; ExecuteNavigate sets the gate back to
            // true once it finishes, whatever the mode.
            canExecuteNavigate = !this.deviceService.InDemoMode;
        }

        /// <summary>
        /// async void, so callers can't await it or observe its failures; InitDatabaseAndUserData
        /// catches its own exceptions, so the later steps still run after a failed read.
        /// </summary>
        private async void InitPage()
        {
            await InitDatabaseAndUserData();
            // Runs only after the database read has completed or failed, because the await above
            // resumes here in either case.
            ShouldExecuteOnAppearing();

            // force to update after subscribing (needed for UI)
            RaisePropertyChanged(() => BodyHeight);
            RaisePropertyChanged(() => BodyWeight);
            RaisePropertyChanged(() => KneeToGroundDistance);
        }

        private async Task InitDatabaseAndUserData()
        {
            try 
            {
                // The base-class service's demo flag decides whether the read happens; outside
                // demo mode SessionData is queried by an Id equal to the currently registered user
                // id.
                if (!service.InDemoMode) 
                {
                    // try read user session from database
                    // user must be logged in => no default case
                    // prefs were reseted => no possibility to load user name order id...
                    currentSessionData = await storageService.ReadFromDatabaseAsync<SessionData>(e => e.Id == userManagementService.CurrentlyRegisteredUserId);
                }
            }
            catch (SQLiteException sqlException) {
                // SQLite failures get their own analytics event name; both handlers report to App
                // Center and swallow the exception, so page setup carries on.
                Analytics.TrackEvent("InitDatabaseAndUserData SQLiteException " + sqlException.Message);
                Crashes.TrackError(sqlException);
            }
            catch (Exception exception) {
                Analytics.TrackEvent("InitDatabaseAndUserData " + exception.Message);
                Crashes.TrackError(exception);
            }
        }

        public bool IsCreatingPdf
        {
            get => isCreatingPdf;
            private set
            {
                // The equality guard skips redundant notifications; a real change also makes
                // ExportPdfCommand re-query CanExecute, which is false while an export runs.
                if (isCreatingPdf == value)
                    return;

                isCreatingPdf = value;
                RaisePropertyChanged(() => IsCreatingPdf);
                ExportPdfCommand.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Both commands are created on first access and cached; CanExecute reads the gate at the
        /// moment it is queried, so later changes take effect once RaiseCanExecuteChanged fires.
        /// </summary>
        public RelayCommand NavigationCommand => navigationCommand ?? (navigationCommand = new RelayCommand(async () => await ExecuteNavigate(), () => CanExecuteNavigate));

        /// <summary>
        /// Blocks a second export while IsCreatingPdf is true.
        /// </summary>
        public RelayCommand ExportPdfCommand => exportPdfCommand ?? (exportPdfCommand = new RelayCommand(ExportPdf, () => !IsCreatingPdf));

        private bool CanExecuteNavigate
        {
            get => canExecuteNavigate;
            set
            {
                if (canExecuteNavigate == value)
                    return;

                canExecuteNavigate = value;
                // Notifies the command so the bound control re-enables or disables itself at once.
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }

        public async Task ExecuteNavigate()
        {
            // Busy state and the navigation gate are set first, so the command is disabled while
            // the device disconnects.
            IsBusy = true;
            CanExecuteNavigate = false;

            try {
                // The connection manager is stopped before the Bluetooth disconnect, and
                // navigation waits for the disconnect to finish; a failure at any step is logged
                // and skips the remaining steps but not the restore below.
                connectionManager.StopConnectionManager();
                await btService.DisconnectAsync(false);

                // Unconfigured when navigating to "Manage Devices" app itself via closing the app
                await navService.NavigateTo("Manage Devices");
            } catch (Exception exception) {
                Analytics.TrackEvent("ExecuteNavigate " + exception.Message);
                Crashes.TrackError(exception);
            }

            // Reached after the try or the catch, so the gate and IsBusy come back even after a
            // failed disconnect or navigation.
            CanExecuteNavigate = true;
            IsBusy = false;
        }

        private async void ExportPdf()
        {
            // A denied storage permission returns before IsCreatingPdf is set, so the command
            // stays enabled and no token is created.
            if (!await permissionManager.GetExternalStoragePermission()) {
                return;
            }

            IsCreatingPdf = true;

            // The token cancels itself after 10 s. A cancelled or failed export is logged, and
            // IsCreatingPdf is reset after it.
            exportPdfCancellationTokenSource = new CancellationTokenSource(EXPORT_PDF_TIMEOUT_MILLISECONDS);

            try {
                // The view model itself is passed to the export service together with the timed
                // token.
                await dataOverviewExportService.ExportPdf(this, exportPdfCancellationTokenSource.Token);
            } catch (TaskCanceledException taskCanceledException) {
                Analytics.TrackEvent("ExportPdf " + taskCanceledException.Message);
                Crashes.TrackError(taskCanceledException);
            } catch (Exception exception) {
                Analytics.TrackEvent("ExportPdf " + exception.Message);
                Crashes.TrackError(exception);
            }

            // Disposal and the flag reset run after either handler, because both swallow the
            // exception.
            exportPdfCancellationTokenSource.Dispose();
            IsCreatingPdf = false;
        }

        /// <summary>
        /// The degree sign follows the number with no space, e.g. -6 becomes -6°;
        /// KneeExtensionAngle and MaxSwingFlexionAngle both use this.
        /// </summary>
        private static PhysicalUnit CreateAngleUnit(double value)
        {
            return new PhysicalUnit { Value = value, UnitString = "°", HasSpacingBeforeUnitString = false };
        }

        protected override void UpdateViewModel()
        {
            // Outside demo mode the parsed Bluetooth name supplies SerialNumber and ProductName; a
            // null parse result leaves both unchanged.
            if (btService != null && !service.InDemoMode) {                
                var deviceName = BluetoothNameParser.ParseBluetoothName(btService.DeviceName);

                // might be null in demo mode
                if (deviceName != null) {
                    SerialNumber = deviceName.SerialNumber;
                    ProductName = GetProductNameFromFullName(deviceName.FullName);
                }
            }

            if (generalSettingsModel != null) {
                // The culture is refreshed before the PDF step-count text is built from the same
                // two inputs that the OverallStepCount getter uses.
                currentCultureInfo = localize.GetCurrentCultureInfo();

                OverallStepCountDisplayStringForPdf = textParsingService.BuildOverallStepCountStringInPdf(
                    generalSettingsModel.OverallStepCount.ToString(),
                    generalSettingsModel.InitialOpertionDate.ToString("d", currentCultureInfo));
            }
        }

        /// <summary>
        /// Keeps the text before the first '[' and replaces every OB_ in it, e.g. "OB_X[Y]" becomes
        /// "C-Brace X"; a name without '[' is used whole, and fullName must not be null.
        /// </summary>
        private static string GetProductNameFromFullName(string fullName)
        {                            
            return fullName.Split(DEVICE_TYPE_STRING_POSTFIX)[0].Replace(BT_NAME_PREFIX, PRODUCT_NAME_REPLACEMENT);
        }
    }
}
