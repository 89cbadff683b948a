/*
 * Backs a page where the user picks one of four numbered modes and tunes two sliders, a base
 * damping and a base damping gain, which are sent to the device through the injected device
 * service. A mode change goes from ModeChangeCommand through a confirmation dialog and a timed
 * device write, and ActiveModeId is updated only if that write reports success. Slider values flow
 * from the model into backing fields in UpdateViewModel without device writes, while the Act
 * setters send each change to the device and mirror it into the shared model. When a write fails,
 * OnResetPropertyAfterBtFailure restores the value it is given, keyed by the same slider id
 * strings.
 */
using System;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class MyModesViewModel : PELBEDOR.Core.Portable.ViewModels.ControlTemplate.WizardControlTemplateViewModel
    {
        /// <summary>
        /// Id of the mode shown as active; it changes only after a confirmed and successful device
        /// write, when the page appears or disappears while another page is current, or when a
        /// failed write is reset.
        /// </summary>
        int activeModeId;
        Slider baseDampingInMyMode;
        int baseDampingInMyModeAct;
        Slider baseDampingGainInMyMode;
        int baseDampingGainInMyModeAct;
        readonly IMyModesModel myModesModel;
        readonly IUserMetrics userMetrics;
        RelayCommand<int> modeChangeCommand;
        RelayCommand navigationCommand;

        public MyModesViewModel(IOBNavigationService navService, IPelbedorDeviceService service, ITranslator translator, IOBDialogService dialogService,
                                IConnectionManager connectionManager, IValidationService validationService, IMyModesModel myModesModel,
                                IWizardViewModel wizardViewModel, IUIStateModel iuiStateModel, IBurgerMenuStatesService burgerMenuStates, IKeyboardService keyboardService,
                                IUserManagementService userManagement, IUserMetrics userMetrics)
        : base(connectionManager, dialogService, validationService, translator, navService, wizardViewModel, service, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.myModesModel = myModesModel;
            this.userMetrics = userMetrics;
            pageKey = "MyModes";
            InitPage();
        }

        void InitPage()
        {
            OnAppearing = () =>
            {
                // Whenever the connection manager reports a current page other than this one, the
                // active mode falls back to basic mode before the base handling runs; the
                // disappearing handler below applies the same rule.
                if (connectionManager.CurrentPageKey != "MyModes")
                {
                    ActiveModeId = ModeIds.basicMode;
                }

                ShouldExecuteOnAppearing();
            };

            OnDisappearing = () =>
            {
                if (connectionManager.CurrentPageKey != "MyModes")
                {
                    ActiveModeId = ModeIds.basicMode;
                }

                ShouldExecuteOnDisappearing();
            };
        }

        void InitUserData()
        {
            try
            {
                UpdateViewModel();
            }
            catch (SQLite.SQLiteException exception)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"InitUserData {nameof(MyModesViewModel)} {exception.Message}");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        protected override void UpdateViewModel()
        {
            // The backing fields are filled directly instead of through the Act setters, so
            // loading values from the model sends nothing to the device; that is why the four
            // raises below are needed for bound controls to see the new values.
            this.baseDampingInMyMode = myModesModel.BaseDampingInMyMode;
            baseDampingInMyModeAct = baseDampingInMyMode.Act;

            this.baseDampingGainInMyMode = myModesModel.BaseDampingGainInMyMode;
            baseDampingGainInMyModeAct = baseDampingGainInMyMode.Act;

            RaisePropertyChanged(nameof(BaseDampingGainInMyMode));
            RaisePropertyChanged(nameof(BaseDampingGainInMyModeAct));
            RaisePropertyChanged(nameof(BaseDampingInMyMode));
            RaisePropertyChanged(nameof(BaseDampingInMyModeAct));
        }

        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }

        bool canExecuteNavigate = true;
        bool CanExecuteNavigate
        {
            set
            {
                if (canExecuteNavigate == value)
                {
                    return;
                }

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
            get => canExecuteNavigate;
        }

        bool canExecuteModeChange = true;
        bool CanExecuteModeChange
        {
            set
            {
                if (canExecuteModeChange == value)
                {
                    return;
                }

                canExecuteModeChange = value;
                ModeChangeCommand.RaiseCanExecuteChanged();
            }
            get => canExecuteModeChange;
        }

        public int ActiveModeId
        {
            set
            {
                if (activeModeId == value)
                {
                    return;
                }
                activeModeId = value;
                RaisePropertyChanged();
            }
            get => activeModeId;
        }

        /// <summary>
        /// Sends the mode switch with a one second timeout, passing the new id before the old one.
        /// Every exception is logged and swallowed, so a timeout or any other failure reaches the
        /// caller as false, the same as a write the service reports as unsuccessful.
        /// </summary>
        async Task<bool> WriteSelectedMode(int oldValue, int newValue)
        {
            try
            {
                return await service.SetModeAsync(newValue, oldValue, TimeSpan.FromMilliseconds(1000), OnSliderFailure);
            }
            catch (TimeoutException exception)
            {
                userMetrics.TrackException(exception);
                OBTrace.LogError(nameof(service.SetModeAsync) + " timed out.");
            }
            catch (Exception exception)
            {
                userMetrics.TrackException(exception);
                OBTrace.LogException(exception);
            }

            return false;
        }

        /// <summary>
        /// Base damping values for My Mode
        /// </summary>
        public Slider BaseDampingInMyMode
        {
            set
            {
                if (baseDampingInMyMode == value) {
                    return;
                }

                baseDampingInMyMode = value;
                RaisePropertyChanged();
            }
            get => baseDampingInMyMode;
        }

        public int BaseDampingInMyModeAct
        {
            set
            {
                if (baseDampingInMyModeAct == value)
                {
                    return;
                }

                // The field is set before the device call so the getter already returns the new
                // value; the send is not awaited, so the setter returns before the device answers,
                // and a failure is reported through the OnSliderFailure callback with the id
                // SL_MYBASE.
                baseDampingInMyModeAct = value;

                service.SetSliderValueAsync("SL_MYBASE", baseDampingInMyModeAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);

                // Copies the value into the shared model only when it differs, so the model and
                // this page agree once the write has been issued.
                if (myModesModel.BaseDampingInMyMode.Act != baseDampingInMyModeAct)
                {
                    myModesModel.BaseDampingInMyMode.Act = baseDampingInMyModeAct;
                }
                RaisePropertyChanged();
            }
            get => baseDampingInMyModeAct;
        }

        public Slider BaseDampingGainInMyMode
        {
            set
            {
                if (baseDampingGainInMyMode == value)
                {
                    return;
                }

                baseDampingGainInMyMode = value;
                RaisePropertyChanged();
            }
            get => baseDampingGainInMyMode;
        }

        /// <summary>
        /// Base damping gain values for My Mode
        /// </summary>
        public int BaseDampingGainInMyModeAct
        {
            set
            {
                if (baseDampingGainInMyModeAct == value)
                {
                    return;
                }

                baseDampingGainInMyModeAct = value;

                // Same pattern as the base damping setter, under the slider id SL_MYGAIN, which
                // OnResetPropertyAfterBtFailure matches to restore this value.
                service.SetSliderValueAsync("SL_MYGAIN", baseDampingGainInMyModeAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);

                if (myModesModel.BaseDampingGainInMyMode.Act != baseDampingGainInMyModeAct)
                {
                    myModesModel.BaseDampingGainInMyMode.Act = baseDampingGainInMyModeAct;
                }

                RaisePropertyChanged();
            }
            get => baseDampingGainInMyModeAct;
        }

        /// <summary>
        /// Each tile heading gets a fixed number in front of its translated text, so
        /// BasicModeString reads "1. " followed by the translation of its key.
        /// </summary>
        public string BasicModeString => "1. " + translator.Translate("lbl_my_modes_tile01_heading");
        public string TrainingModeString => "2. " + translator.Translate("lbl_my_modes_tile02_heading");
        public string FreezeModeString => "3. " + translator.Translate("lbl_my_modes_tile03_heading");
        public string MyModeString => "4. " + translator.Translate("lbl_my_modes_tile04_heading");

        /// <summary>
        /// Both commands are created lazily on first read and then reused; their can-execute checks
        /// read the flags above, which turn them off while an action runs.
        /// </summary>
        public RelayCommand<int> ModeChangeCommand => modeChangeCommand ??
               (modeChangeCommand = new RelayCommand<int>(ExecuteModeChange, (modeId) => CanExecuteModeChange));

        public RelayCommand NavigationCommand => navigationCommand ??
               (navigationCommand = new RelayCommand(ExecuteNavigate, () => CanExecuteNavigate));

        async void ExecuteModeChange(int modeId)
        {
            // Choosing the mode that is already active does nothing: no dialog opens and nothing
            // is written to the device.
            if (ActiveModeId == modeId)
            {
                return;
            }

            await ExecuteChangeModeTask(modeId);
        }

        async Task ExecuteChangeModeTask(int modeId)
        {
            // Marks the page busy and disables further mode changes so a second tap cannot start
            // another dialog or write while this one is pending.
            IsBusy = true;
            CanExecuteModeChange = false;

            // Any answer other than Yes skips the write and leaves the active mode unchanged. For
            // example, if the active id is 1 and 3 is chosen, a Yes and a successful write make 3
            // active, while a failed write keeps 1 and shows an error.
            if (await ShowChangeModeDialog() == DialogResult.Yes)
            {
                if (await WriteSelectedMode(activeModeId, modeId))
                {
                    ActiveModeId = modeId;
                }
                else
                {
                    // ShowModeSwitchError is async void and not awaited, so the flags below are
                    // restored while the error dialog may still be open.
                    ShowModeSwitchError();
                }
            }

            CanExecuteModeChange = true;
            IsBusy = false;
        }

        async Task<DialogResult> ShowChangeModeDialog()
        {
            return await dialogService.ShowDialog(translator.Translate("str_mode_change"),
                                                  positiveButtonText: translator.Translate("str_ok"),
                                                  negativeButtonText: translator.Translate("str_cancel"),
                                                  swapButtonColors: true,
                                                  messageType: DialogMessageType.Confirm
            );
        }

        void ExecuteNavigate()
        {
            // Everything here runs synchronously, so the command is disabled only for the duration
            // of the NavigateTo call.
            IsBusy = true;
            CanExecuteNavigate = false;

            navService.NavigateTo("General Settings");

            CanExecuteNavigate = true;
            IsBusy = false;
        }

        /// <summary>
        /// Restores a value after a failed device write; each case must use the same id string as
        /// the matching send. A null old value becomes 0, so an old value of 7 restores 7 in both
        /// field and model, while no old value restores 0.
        /// </summary>
        protected override void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue)
        {
            switch (sliderId)
            {
                case "SL_MYBASE":
                    baseDampingInMyModeAct = oldValue ?? default;
                    myModesModel.BaseDampingInMyMode.Act = baseDampingInMyModeAct;
                    RaisePropertyChanged(nameof(this.BaseDampingInMyModeAct));
                    break;

                case "SL_MYGAIN":
                    baseDampingGainInMyModeAct = oldValue ?? default;
                    myModesModel.BaseDampingGainInMyMode.Act = baseDampingGainInMyModeAct;
                    RaisePropertyChanged(nameof(this.BaseDampingGainInMyModeAct));
                    break;

                case "CHANGE_MODE":
                    // Writes the field directly, skipping the equality check in ActiveModeId, then
                    // raises the change so the view reverts its selection.
                    activeModeId = oldValue ?? default;
                    RaisePropertyChanged(nameof(ActiveModeId));
                    break;
            }
        }

        async void ShowModeSwitchError()
        {
            await dialogService.ShowError(translator.Translate("err_mode_change"),
                                          translator.Translate("err_mode_change_title"),
                                          translator.Translate("str_ok"));
        }
    }
}
