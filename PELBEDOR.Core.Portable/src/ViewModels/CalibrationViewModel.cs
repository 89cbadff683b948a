/*
 * Runs a calibration page that samples the device's calibration state every 500 ms while the page
 * is shown, and enables the calibrate command only while three posture checks pass. Each poll
 * replaces the calibration parameters in `model` from the device service. It then tests the roll
 * angle against limits taken from the calibration model, the joint angle magnitude, and the spread
 * of the last four roll angles. Each failing check puts its translated message into
 * CalibrationErrors, and the message is removed when the check clears. Calibrating writes the last
 * polled roll angle to a slider, records success on the device and in the calibration model, and
 * offers navigation to the stance phase page. OnAppearing must run before OnDisappearing, because
 * OnDisappearing stops and disposes the timer that OnAppearing creates.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.Adapter;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Core.Timer;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Threading;
using SQLite;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class CalibrationViewModel : WizardControlTemplateViewModel
    {
        /// <summary>
        /// Poll interval in milliseconds. Together with the four-slot buffer, the steadiness check
        /// covers four reads spanning about 1.5 seconds.
        /// </summary>
        private const int TIMER_STEP = 500;
        private const int rollAngleArrSize = 4;

        private readonly ICalibrationModel calibModel;
        /// <summary>
        /// Replaced on every poll with the latest state read from the device, so ExecuteCalibrate
        /// sends the roll angle of the most recent successful read.
        /// </summary>
        private ICalibrationParametersModel model;
        private ITimer dumpDataPollingTimer;
        private readonly IFormsDevice formsDevice;

        private string calibrateBtnText;
        private bool canExecuteNavigate;
        private RelayCommand navigationCommand;
        private RelayCommand calibrateCommand;
        private bool canExecuteCalibrate;
        /// <summary>
        /// Makes ConfigurateCalibrationDumpAsync run once per appearance. OnDisappearing clears it,
        /// so the next appearance configures the dump again.
        /// </summary>
        private bool configureCalibrationDumpIsConfigured;
        /// <summary>
        /// Counts roll angle samples; its value modulo the buffer size picks the ring buffer slot.
        /// ExecuteCalibrate resets it to 0, so four new samples are needed before steadiness is
        /// judged again.
        /// </summary>
        private int tempCounter;
        private readonly int[] rollAngleArr = new int[rollAngleArrSize];

        private bool isDisposedFarForwardOrBackwardInternal;
        private bool isNotSufficientlyStretchedInternal;
        private bool isSuccessfullyCalibrated;
        private bool isUserNotStandingStillInternal;
        private int lowerLegInclinationHighLimit;
        private int lowerLegInclinationLowLimit;
        private readonly string disposedFarForwardOrBackward;
        private readonly string notSufficientlyStretchedText;
        private readonly string userIsNotStandingStillText;
        private bool isDisposedFarForwardOrBackward
        {
            get { return isDisposedFarForwardOrBackwardInternal; }
            // Returns early when the value is unchanged, so each message enters CalibrationErrors
            // at most once and is removed only after it was added. The lock serializes these
            // collection changes with those of the other two flags.
            set
            {
                if (this.isDisposedFarForwardOrBackwardInternal == value)
                    return;

                this.isDisposedFarForwardOrBackwardInternal = value;

                lock (this.lockObj)
                {
                    if (this.isDisposedFarForwardOrBackwardInternal)
                    {
                        this.CalibrationErrors.Add(this.disposedFarForwardOrBackward);
                    }
                    else
                    {
                        this.CalibrationErrors.Remove(this.disposedFarForwardOrBackward);
                    }
                }
            }
        }

        private bool isNotSufficientlyStretched
        {
            get { return isNotSufficientlyStretchedInternal; }
            // Same add-on-true, remove-on-false pattern as above, for the joint angle check.
            set
            {
                if (this.isNotSufficientlyStretchedInternal == value)
                    return;

                this.isNotSufficientlyStretchedInternal = value;

                lock (this.lockObj)
                {
                    if (this.isNotSufficientlyStretchedInternal)
                    {
                        this.CalibrationErrors.Add(this.notSufficientlyStretchedText);
                    }
                    else
                    {
                        this.CalibrationErrors.Remove(this.notSufficientlyStretchedText);
                    }
                }
            }
        }

        public bool isUserNotStandingStill
        {
            get
            {
                return this.isUserNotStandingStillInternal;
            }
            set
            {
                //Catching false positives
                //set:    try to remove false --> counter = 3
                //        try to set true     --> counter = counter - 1 = 2
                //a few false positives again..
                //        try to remove true  --> counter = 3
                if (this.isUserNotStandingStillInternal == value)
                {
                    this.counterStandingStill = 3;
                    return;
                }
                if (this.counterStandingStill > 0)
                {
                    this.counterStandingStill--;
                    return;
                }

                this.counterStandingStill = 3;
                this.isUserNotStandingStillInternal = value;
                lock (this.lockObj)
                {
                    if (this.isUserNotStandingStillInternal)
                    {
                        this.CalibrationErrors.Add(this.userIsNotStandingStillText);
                    }
                    else
                    {
                        this.CalibrationErrors.Remove(this.userIsNotStandingStillText);
                    }
                }
            }
        }

        public ObservableCollection<string> CalibrationErrors { get; set; } = new ObservableCollection<string>();
        private object lockObj = new object();
        /// <summary>
        /// Debounce countdown for isUserNotStandingStill. Field initializers run before the
        /// constructor body, so it starts at 3.
        /// </summary>
        private int counterStandingStill = 3;
        
        public CalibrationViewModel(IOBNavigationService navService, IPelbedorDeviceService deviceService,
            ICalibrationParametersModel model, IOBDialogService dialogService, ITranslator translator, IFormsDevice formsDevice,
            IConnectionManager connectionManager, IValidationService validationService, ICalibrationModel calibModel, 
            IWizardViewModel wizardModel, IUIStateModel iuiStateModel, IBurgerMenuStatesService burgerMenuStates,
            IKeyboardService keyboardService, IUserManagementService userManagement)
            : base(connectionManager, dialogService, validationService, translator, navService, wizardModel, deviceService, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.model = model;
            this.formsDevice = formsDevice;
            this.calibModel = calibModel;

            this.pageKey = "Calibration";

            // A new timer is built on every appearance because OnDisappearing disposes the
            // previous one. InitPage runs after the mode switch has been awaited, so the roll
            // angle limits are loaded only then. Polls that run earlier compare against the zero
            // defaults.
            this.OnAppearing = async () =>
            {
                this.dumpDataPollingTimer = new OBTimer { Interval = TimeSpan.FromMilliseconds(TIMER_STEP) };
                this.dumpDataPollingTimer.Elapsed += this.OnObserveCalibrationStatus;
                this.dumpDataPollingTimer.IsEnabled = true;

                if (this.IuiStateModel.IsUIEnabled)
                {
                    await this.service.SetModeAsync(4, 0, TimeSpan.FromMilliseconds(1000), OnSliderFailure);
                }

                this.InitPage();
            };

            // Undoes OnAppearing in reverse: stops and unsubscribes the timer, disposes it, clears
            // the dump configuration flag and switches the device back to basicMode.
            this.OnDisappearing = async () =>
            {
                this.ShouldExecuteOnDisappearing();

                this.dumpDataPollingTimer.IsEnabled = false;
                this.dumpDataPollingTimer.Elapsed -= this.OnObserveCalibrationStatus;
                this.dumpDataPollingTimer.Dispose();
                this.configureCalibrationDumpIsConfigured = false;

                if (this.IuiStateModel.IsUIEnabled)
                {
                    await this.service.SetModeAsync(ModeIds.basicMode, 0, TimeSpan.FromMilliseconds(1000), OnSliderFailure);
                }
            };

            // Translated once. The same string instances serve as the CalibrationErrors items that
            // the flag setters add and remove.
            this.disposedFarForwardOrBackward = this.translator.Translate("lbl_orthosis_perpendicular_to_ground");
            this.notSufficientlyStretchedText = this.translator.Translate("lbl_joint_angle_invalid");
            this.userIsNotStandingStillText = this.translator.Translate("lbl_user_not_standing_still");
        }

        public bool IsSuccessfullyCalibrated
        {
            get { return isSuccessfullyCalibrated; }
            // Every real change writes 1 or 0 to SL_APPDATA2 with a 1500 ms timeout without
            // awaiting it, then mirrors the flag into the calibration model.
            // OnResetPropertyAfterBtFailure below restores the flag from the slider's old value.
            set
            {
                if (isSuccessfullyCalibrated == value)
                    return;

                isSuccessfullyCalibrated = value;
                var successfulCalibration = this.isSuccessfullyCalibrated ? 1 : 0;
                this.service.SetSliderValueAsync("SL_APPDATA2", successfulCalibration, TimeSpan.FromMilliseconds(1500), OnSliderFailure);

                this.formsDevice.BeginInvokeOnMainThread(() => this.NavigationButtonIsVisible = this.isSuccessfullyCalibrated);

                this.calibModel.IsSuccessfullyCalibrated = this.isSuccessfullyCalibrated;
                this.RaisePropertyChanged("IsSuccessfullyCalibrated");
            }
        }

        public string CalibrateBtnText
        {
            get { return calibrateBtnText; }

            private set
            {
                if (calibrateBtnText == value)
                    return;

                calibrateBtnText = value;
                RaisePropertyChanged("CalibrateBtnText");
            }
        }

        public RelayCommand NavigationCommand
        {
            get
            {
                // Created lazily on first read. The CanExecute delegate reads CanExecuteNavigate,
                // whose setter raises CanExecuteChanged so bound controls query it again.
                return navigationCommand ?? (navigationCommand = new RelayCommand(
                    async () => await ExecuteNavigate(),
                    () => CanExecuteNavigate));
            }
        }

        public RelayCommand CalibrateCommand
        {
            get
            {
                // Same lazy creation as NavigationCommand. CanExecuteCalibrate is driven by the
                // polling results.
                return calibrateCommand ?? (calibrateCommand = new RelayCommand(
                    async () => await ExecuteCalibrate(),
                    () => CanExecuteCalibrate));
            }
        }

        public bool CanExecuteNavigate
        {
            get { return canExecuteNavigate; }
            set
            {
                if (canExecuteNavigate == value)
                    return;

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanExecuteCalibrate
        {
            get { return canExecuteCalibrate; }

            set
            {
                if (canExecuteCalibrate == value)
                    return;

                canExecuteCalibrate = value;
                CalibrateCommand.RaiseCanExecuteChanged();
            }
        }

        public string NavigateToAfterCalibrateBtnString
        {
            get
            {
                // The two translations are joined with no separator, so any spacing must come from
                // the translated texts.
                return this.translator.Translate("bt_continue_to") +
                       this.translator.Translate("lbl_stance_phase_title");
            }
        }

        #region ctor передача

        public Action OnAppearing { get; set; }

        public Action OnDisappearing { get; set; }

        #endregion

        private void UpdateCalibrateButtonText()
        {
            // The text is chosen when the delegate runs on the main thread, using
            // IsSuccessfullyCalibrated as it is at that moment.
            this.formsDevice.BeginInvokeOnMainThread(() =>
            this.CalibrateBtnText = this.IsSuccessfullyCalibrated ? this.translator.Translate("bt_calibrate_again")
                                                            : this.translator.Translate("bt_calibrate"));
        }

        private void InitPage()
        {
            this.ShouldExecuteOnAppearing();
            // Only SQLiteException is logged and swallowed, so the page stays up with whatever
            // state UpdateViewModel had already set. Other exceptions propagate.
            try
            {
                this.UpdateViewModel();
            }
            catch (SQLiteException ex)
            {
                Analytics.TrackEvent("InitPage " + ex.Message);
                Crashes.TrackError(ex);
            }  
        }

        protected override void UpdateViewModel()
        {
            // Assigns the backing field instead of the property. Loading the stored state
            // therefore neither writes SL_APPDATA2 back to the device nor rewrites the calibration
            // model, and the change notification is raised by hand at the end.
            isSuccessfullyCalibrated = this.calibModel.IsSuccessfullyCalibrated;
            this.CanExecuteNavigate = isSuccessfullyCalibrated;
            this.UpdateCalibrateButtonText();
            this.UpdateWizard();
            var slider = this.calibModel.LowerLegInclinationWhileStanding;
            // The slider bounds become the allowed roll angle range. For example, Min −100 and Max
            // 100 make a roll angle of 120 count as disposed too far.
            this.lowerLegInclinationLowLimit = slider.Min;
            this.lowerLegInclinationHighLimit = slider.Max;

            this.NavigationButtonIsVisible = this.isSuccessfullyCalibrated;
            this.RaisePropertyChanged("IsSuccessfullyCalibrated");
        }

        /// <summary>
        /// Async void timer handler, so every exception is caught here, logged, and leaves
        /// calibration disabled. When the service cannot send commands, the tick does nothing and
        /// the flags and command state stay as they were.
        /// </summary>
        private async void OnObserveCalibrationStatus(object sender, EventArgs e)
        {
            try
            {
                if (!this.service.CanSendCommands)
                    return;

                if (!this.configureCalibrationDumpIsConfigured)
                {
                    await this.service.ConfigurateCalibrationDumpAsync();
                    this.configureCalibrationDumpIsConfigured = true;
                }

                this.model = await this.service.ReadCalibrationStateAsync();
                this.isDisposedFarForwardOrBackward = this.model.RollAngle < this.lowerLegInclinationLowLimit ||
                                                      this.model.RollAngle > this.lowerLegInclinationHighLimit;
                // The bound is inclusive: a joint angle of −10 passes, while −12 gives 12 > 10 and
                // flags the leg as not sufficiently stretched.
                this.isNotSufficientlyStretched = Math.Abs(this.model.JointAngle) > 10;

                this.EstimateIfTheUserIsStandingStill();

                // CanExecuteCalibrate raises CanExecuteChanged on a bound command, so it is set on
                // the main thread from the three current flags.
                this.formsDevice.BeginInvokeOnMainThread(() =>
                    this.CanExecuteCalibrate = !this.isDisposedFarForwardOrBackward &&
                                               !this.isNotSufficientlyStretched &&
                                               !this.isUserNotStandingStill);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("OnObserveCalibrationStatus " + ex.Message);
                Crashes.TrackError(ex);
                this.formsDevice.BeginInvokeOnMainThread(() => this.CanExecuteCalibrate = false);
            }
        }

        private void EstimateIfTheUserIsStandingStill()
        {
            // With a buffer size of 4, counter values 0, 1, 2, 3, 4 write to slots 0, 1, 2, 3, 0,
            // so the buffer always holds the latest four samples.
            var index = this.tempCounter % rollAngleArrSize;

            //fill in rollAngle to cyclic buffer rollAngleArr (size 4)
            this.rollAngleArr[index] = this.model.RollAngle;

            //we are going to start counting (compare) only if the Array is completely filled in
            if (this.tempCounter >= rollAngleArrSize - 1)
            {
                // All six pairs are compared. For example, samples 100, 120, 90, 160 give 160 − 90
                // = 70 > 50, so the user counts as moving. The result still passes through the
                // debounced setter.
                var isMoving = false;
                //we read the rollAngleArr twice:
                //1st time for the first value from the array
                for (var i = 0; i < this.rollAngleArr.Length - 1; i++)
                {
                    //2nd time for the second value from the array in order to compare both
                    for (var j = i + 1; j < this.rollAngleArr.Length; j++)
                    {
                        // any pair whose difference is > 50 counts as movement
                        isMoving = isMoving || Math.Abs(this.rollAngleArr[i] - this.rollAngleArr[j]) > 50;
                    }
                }
                this.isUserNotStandingStill = isMoving;
            }
            // Wraps before the increment so the counter never overflows. It then continues at 1,
            // so judging pauses for the next two samples while the buffer keeps its old values.
            if (this.tempCounter == Int32.MaxValue)
            {
                this.tempCounter = 0;
            }
            this.tempCounter++;
        }
        private void UpdateWizard()
        {
            // Copies the calibration flag into the wizard's permission service.
            this.wizardViewModel.PermissionService.IsCalibrated = this.IsSuccessfullyCalibrated;
        }

        private async Task ExecuteNavigate()
        {
            // Navigation is disabled while NavigateTo is awaited and enabled again afterwards.
            this.IsBusy = true;
            this.CanExecuteNavigate = false;
            await this.navService.NavigateTo("Stance Phase");
            this.IsBusy = false;
            this.CanExecuteNavigate = true;
        }

        public async Task ExecuteCalibrate()
        {
            this.IsBusy = true;
            this.CanExecuteNavigate = false;

            try
            {
                // A false result restores the busy and navigation state and leaves the calibration
                // flag untouched.
                if (!await service.SetSliderValueAsync("SL_RACALIB", this.model.RollAngle))
                {
                    this.IsBusy = false;
                    this.CanExecuteNavigate = true;
                    return;
                }
                // Forces the steadiness buffer to refill before the next judgement.
                this.tempCounter = 0;
                // The property setter, not the field, is used here so the success is written to
                // SL_APPDATA2 and the calibration model.
                this.IsSuccessfullyCalibrated = true;
                this.UpdateCalibrateButtonText();
                this.UpdateWizard();

                // The semaphore starts at zero, so this method waits until the success dialog
                // closes; only Yes navigates on, any other answer stays on this page.
                SemaphoreSlim semaphore = new SemaphoreSlim(0, 1);
                var succeesfullDialogResult = DialogResult.Aborted;
                // The dialog is shown on the main thread, and the result is captured in the
                // closure before the semaphore is released.
                formsDevice.BeginInvokeOnMainThread(async () =>
                {
                    succeesfullDialogResult = await dialogService.ShowCustomDialog("calibrationSucceededDialog");
                    semaphore.Release();
                });
                await semaphore.WaitAsync();
                if (succeesfullDialogResult == DialogResult.Yes)
                {
                    await this.navService.NavigateTo("Stance Phase");
                }
            }
            catch (SliderException ex)
            {
                Analytics.TrackEvent("ExecuteCalibrate SliderException " + ex.Message);
                Crashes.TrackError(ex);
                formsDevice.BeginInvokeOnMainThread(async () =>
                {
                    await this.dialogService.ShowMessage(null, this.translator.Translate("err_calibration"),
                        this.translator.Translate("str_ok"));
                });
            }

            // Reached after success, after a declined dialog and after a handled slider failure.
            this.IsBusy = false;
            this.CanExecuteNavigate = true;
        }

        protected override void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue)
        {
            // Only the slider written by the IsSuccessfullyCalibrated setter is handled here.
            if (sliderId != "SL_APPDATA2")
                return;

            // A null or non-1 old value restores false. The field is set directly so the setter
            // does not write SL_APPDATA2 again.
            this.calibModel.IsSuccessfullyCalibrated = oldValue == 1;
            this.isSuccessfullyCalibrated = oldValue == 1;
            this.RaisePropertyChanged("IsSuccessfullyCalibrated");
        }
    }
}
