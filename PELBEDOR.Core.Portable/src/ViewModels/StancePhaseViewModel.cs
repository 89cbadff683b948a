/*
 * Binds the stance-phase settings page to a prosthesis device's sliders, each held as an Act
 * (active) value and an Adj value. UpdateViewModel copies the model's sliders into cached fields
 * and reads each slider's Adj value from the device. It then raises change notifications on the
 * main thread. Each user-facing setter sends the new value to the device without awaiting it and
 * mirrors it into the shared model. Setting the flexion resistance also raises the lower limit of
 * two sliders held by other models. OnResetPropertyAfterBtFailure rolls the cached fields and the
 * model back to the slider's previous value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using Xamarin.Essentials;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class StancePhaseViewModel 
        : ViewModels.ControlTemplate.WizardControlTemplateViewModel
    {
        /// <summary>
        /// The model shared with the rest of the app. Act, Adj, the standing-function type and the
        /// deactivated flags are all written through to it.
        /// </summary>
        private readonly IStancePhaseModel stancePhaseModel;
        /// <summary>
        /// Held only so that a change to the stance flexion resistance can raise the minimum of its
        /// yielding flexion resistance slider.
        /// </summary>
        private readonly IOptimizationOfLevelWalkingModel optimizationOfLevelWalkingModel;
        private readonly IGeneralSettingsModel generalSettingsModel;
        private readonly IPelbedorBluetoothService btService;
        private readonly IFormsDevice formsDevice;

        private GalaSoft.MvvmLight.Command.RelayCommand navigationCommand;

        /// <summary>
        /// Cached copy of the last Act value. The setter compares against it to skip redundant
        /// device writes, and the rollback writes it directly so that no new device write is sent.
        /// </summary>
        private int stancePhaseFlexResistanceAct;
        /// <summary>
        /// Adj value read from the device in CheckAdjValuesAndUpdate. The rollback copies it back
        /// into the model.
        /// </summary>
        private int stancePhaseFlexResistanceAdj;
        private Slider stancePhaseFlexResistance;
        /// <summary>
        /// Boolean view of SittingFunction.Act, where 1 means on. Any other value, including 0,
        /// means off.
        /// </summary>
        private bool sittingFunctionAct;
        private bool standingFunctionAct;
        private Slider sittingFunction;
        private Slider standingFunction;
        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }

        public StancePhaseViewModel(IOBNavigationService navService, 
                                    IPelbedorDeviceService service, 
                                    ITranslator translator, 
                                    IStancePhaseModel stancePhaseModel,
                                    IConnectionManager connectionManager,
                                    IOBDialogService dialogService, 
                                    IValidationService validationService,  
                                    IWizardViewModel wizardViewModel,  
                                    IUIStateModel iuiStateModel,
                                    IOptimizationOfLevelWalkingModel optimizationOfLevelWalkingModel,
                                    IGeneralSettingsModel generalSettingsModel,
                                    IBurgerMenuStatesService burgerMenuStates,
                                    IKeyboardService keyboardService,
                                    IUserManagementService userManagement,
                                    IPelbedorBluetoothService btService,
                                    IFormsDevice formsDevice)
            : base(connectionManager, dialogService, validationService, translator, navService, wizardViewModel, service, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.stancePhaseModel = stancePhaseModel;
            this.optimizationOfLevelWalkingModel = optimizationOfLevelWalkingModel;
            this.generalSettingsModel = generalSettingsModel;
            this.btService = btService;
            this.formsDevice = formsDevice;

            // Key for this page in the wizard navigation.
            pageKey = "Stance Phase";

            // Points the public hooks at the base methods so that the page can call them directly.
            OnAppearing = this.ShouldExecuteOnAppearing;
            OnDisappearing = this.ShouldExecuteOnDisappearing;
        }


        /// <summary>
        /// Writes the cached Act fields directly instead of through the setters, so that loading a
        /// page sends nothing to the device. Because the method is async void, callers do not wait
        /// for the device reads to finish.
        /// </summary>
        protected override async void UpdateViewModel()
        {
            StancePhaseFlexResistance = stancePhaseModel.StancePhaseFlexResistance;
            stancePhaseFlexResistanceAct = StancePhaseFlexResistance.Act;

            SittingFunction = stancePhaseModel.SittingFunction;
            sittingFunctionAct = SittingFunction.Act == 1;

            StandingFunction = stancePhaseModel.StandingFunction;
            standingFunctionAct = StandingFunction.Act == 1;

            // Clears the standing-function type in the model when the function is off. The device
            // is not told here.
            if (!standingFunctionAct)
            {
                stancePhaseModel.StandingFunctionType = 0;
            }

            // Reads are sequential and each has a 3 second timeout, so this can wait up to about 9
            // seconds before the notifications below fire.
            await CheckAdjValuesAndUpdate();

            // The awaited device calls may resume off the UI thread, so the notifications are
            // marshalled to the main thread.
            formsDevice.BeginInvokeOnMainThread(() =>
            {
                RaisePropertyChanged(() => StancePhaseFlexResistance);
                RaisePropertyChanged(() => StancePhaseFlexResistanceAct);
                RaisePropertyChanged(() => StancePhaseFlexResistanceAdj);

                RaisePropertyChanged(() => SittingFunctionAct);
                RaisePropertyChanged(() => StandingFunctionAct);
                RaisePropertyChanged(() => StandingFunctionType);

                RaisePropertyChanged(() => SittingFuncWasDeactivatedByTheUser);
                RaisePropertyChanged(() => StandingFuncWasDeactivatedByTheUser);

                RaisePropertyChanged(() => FeedbackSwpEnabled);
            });
        }


        /// <summary>
        /// Refreshes the Adj value of the three sliders from the device, first into the model and
        /// then into the view-model's slider objects.
        /// </summary>
        private async Task CheckAdjValuesAndUpdate()
        {
            stancePhaseModel.StancePhaseFlexResistance.Adj 
                = await service.GetSliderAdjustAsync("SL_STF", TimeSpan.FromSeconds(3));
            StancePhaseFlexResistance.Adj = stancePhaseModel.StancePhaseFlexResistance.Adj;
            stancePhaseFlexResistanceAdj = StancePhaseFlexResistance.Adj;

            stancePhaseModel.SittingFunction.Adj 
                = await service.GetSliderAdjustAsync("SL_SITFUN", TimeSpan.FromSeconds(3));
            SittingFunction.Adj = stancePhaseModel.SittingFunction.Adj;
            // An Adj value of -1 from the device is stored as the user having deactivated the
            // sitting function. Any other value clears the flag.
            SittingFuncWasDeactivatedByTheUser = SittingFunction.Adj == -1;

            stancePhaseModel.StandingFunction.Adj 
                = await service.GetSliderAdjustAsync("SL_STNCFUN", TimeSpan.FromSeconds(3));
            StandingFunction.Adj = stancePhaseModel.StandingFunction.Adj;
            StandingFuncWasDeactivatedByTheUser = StandingFunction.Adj == -1;
        }


        #region properties

        public Slider StancePhaseFlexResistance
        {
            get => stancePhaseFlexResistance;
            set
            {
                if (stancePhaseFlexResistance == value) return;
                stancePhaseFlexResistance = value;
                RaisePropertyChanged(() => StancePhaseFlexResistance);
            }
        }


        /// <summary>
        /// Setting this sends SL_STF to the device with a 1.5 second timeout and OnSliderFailure as
        /// the failure callback. It also makes the new value the minimum of both dependent flexion
        /// resistance sliders.
        /// </summary>
        public int StancePhaseFlexResistanceAct
        {
            get => stancePhaseFlexResistanceAct;
            set
            {
                if (stancePhaseFlexResistanceAct == value) return;
                stancePhaseFlexResistanceAct = value;

                service.SetSliderValueAsync("SL_STF", stancePhaseFlexResistanceAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);

                if (stancePhaseModel.StancePhaseFlexResistance.Act != stancePhaseFlexResistanceAct)
                {
                    stancePhaseModel.StancePhaseFlexResistance.Act =
                        stancePhaseFlexResistanceAct;
                }

                // This keeps the yielding and safety-mode flexion resistance at or above the
                // stance value. For example, setting 40 while yielding Act is 30 raises yielding
                // to 40 and sends SL_STFPLUS = 40. If yielding Act were 50 it would be left alone.
                optimizationOfLevelWalkingModel.YieldingFlexionResistance.Min = stancePhaseFlexResistanceAct;
                generalSettingsModel.FlexionResistanceInSecurityMode.Min = stancePhaseFlexResistanceAct;

                if (optimizationOfLevelWalkingModel.YieldingFlexionResistance.Act < 
                        optimizationOfLevelWalkingModel.YieldingFlexionResistance.Min)
                {
                    optimizationOfLevelWalkingModel.YieldingFlexionResistance.Act =
                        optimizationOfLevelWalkingModel.YieldingFlexionResistance.Min;
                    service.SetSliderValueAsync("SL_STFPLUS",
                        optimizationOfLevelWalkingModel.YieldingFlexionResistance.Act, TimeSpan.FromMilliseconds(1500),
                        OnSliderFailure);
                }

                // The same clamp is applied to the safety-mode resistance, sent as SL_SFTYF.
                if (generalSettingsModel.FlexionResistanceInSecurityMode.Act <
                    generalSettingsModel.FlexionResistanceInSecurityMode.Min)
                {
                    generalSettingsModel.FlexionResistanceInSecurityMode.Act =
                        generalSettingsModel.FlexionResistanceInSecurityMode.Min;
                    service.SetSliderValueAsync("SL_SFTYF",
                        generalSettingsModel.FlexionResistanceInSecurityMode.Act, TimeSpan.FromMilliseconds(1500),
                        OnSliderFailure);
                }

                RaisePropertyChanged(() => this.StancePhaseFlexResistanceAct);
            }
        }


        public int StancePhaseFlexResistanceAdj
        {
            get => stancePhaseFlexResistanceAdj;
            set
            {
                if (stancePhaseFlexResistanceAdj == value) return;
                stancePhaseFlexResistanceAdj = value;
                RaisePropertyChanged(() => StancePhaseFlexResistanceAdj);
            }
        }


        public Slider SittingFunction
        {
            get => sittingFunction;
            set
            {
                if (sittingFunction == value) return;
                sittingFunction = value;
                RaisePropertyChanged(() => SittingFunction);
            }
        }


        /// <summary>
        /// The toggle maps to Act 1 or 0 in the model. Any change also resets Adj to 0 and clears
        /// the user-deactivated flag, because an explicit toggle replaces the device's -1 marker.
        /// </summary>
        public bool SittingFunctionAct 
        { 
            get => sittingFunctionAct;
            set
            {
                if (sittingFunctionAct == value) return;
                sittingFunctionAct = value;
                service.SetSliderValueAsync("SL_SITFUN", this.sittingFunctionAct, 
                    TimeSpan.FromMilliseconds(500), OnSliderFailure);

                var v = sittingFunctionAct ? 1 : 0;

                if (stancePhaseModel.SittingFunction.Act != v)
                {
                    stancePhaseModel.SittingFunction.Act = v;
                }

                // Adj is reset in both the model and the page's slider object so that a later read
                // of either shows 0.
                stancePhaseModel.SittingFunction.Adj = 0;
                SittingFunction.Adj = 0;

                if (SittingFuncWasDeactivatedByTheUser)
                {
                    SittingFuncWasDeactivatedByTheUser = false;
                }

                RaisePropertyChanged(() => SittingFunctionAct);
            }
        }

        /// <summary>
        /// Read straight from the model. The index into this list is StandingFunctionType.
        /// </summary>
        public List<string> StandingFunctionTypeNames => stancePhaseModel.StandingFunctionTypeNames;


        public Slider StandingFunction
        {
            get => standingFunction;
            set
            {
                if (standingFunction == value) return;
                standingFunction = value;
                RaisePropertyChanged(() => StandingFunction);
            }
        }


        /// <summary>
        /// Same handling as SittingFunctionAct. In addition, switching off resets the
        /// standing-function type to 0 in the model only.
        /// </summary>
        public bool StandingFunctionAct 
        { 
            get => standingFunctionAct;
            set
            {
                if (standingFunctionAct == value) return;
                standingFunctionAct = value;

                service.SetSliderValueAsync("SL_STNCFUN", this.standingFunctionAct,
                    TimeSpan.FromMilliseconds(500), OnSliderFailure);

                var v = standingFunctionAct ? 1 : 0;

                if (stancePhaseModel.StandingFunction.Act != v)
                {
                    stancePhaseModel.StandingFunction.Act = v;
                }

                if (!standingFunctionAct)
                {
                    stancePhaseModel.StandingFunctionType = 0;
                }

                stancePhaseModel.StandingFunction.Adj = 0;
                StandingFunction.Adj = 0;

                if (StandingFuncWasDeactivatedByTheUser)
                {
                    StandingFuncWasDeactivatedByTheUser = false;
                }

                RaisePropertyChanged(() => StandingFunctionAct);
            }
        }


        /// <summary>
        /// There is no equality guard, so every assignment sends a device write. The device value
        /// is the zero-based list index plus 1, so index 0 is sent as 1 and index 2 as 3.
        /// </summary>
        public int StandingFunctionType 
        {
            get => stancePhaseModel.StandingFunctionType; 
            set
            {
                stancePhaseModel.StandingFunctionType = value;
                service.SetSliderValueAsync("SL_STNCFUNTYPE", stancePhaseModel.StandingFunctionType + 1, 
                    TimeSpan.FromMilliseconds(1500), OnSliderFailure);
                RaisePropertyChanged(() => StandingFunctionType);
            }
        }


        /// <summary>
        /// Stored in the model, not in this view-model, so the flag is shared with everything that
        /// reads the same model.
        /// </summary>
        public bool SittingFuncWasDeactivatedByTheUser
        {
            get => stancePhaseModel.SittingFuncWasDeactivatedByTheUser;
            set
            {
                if (stancePhaseModel.SittingFuncWasDeactivatedByTheUser == value) return;
                stancePhaseModel.SittingFuncWasDeactivatedByTheUser = value;
                RaisePropertyChanged(() => SittingFuncWasDeactivatedByTheUser);
            }
        }

        public bool StandingFuncWasDeactivatedByTheUser
        {
            get => stancePhaseModel.StandingFuncWasDeactivatedByTheUser;
            set
            {
                if (stancePhaseModel.StandingFuncWasDeactivatedByTheUser == value) return;
                stancePhaseModel.StandingFuncWasDeactivatedByTheUser = value;
                RaisePropertyChanged(() => StandingFuncWasDeactivatedByTheUser);
            }
        }


        /// <summary>
        /// Two translated labels joined by a single space.
        /// </summary>
        public string AcousticFeedbackString => translator.Translate("lbl_acoustic_feedback_during_swing_phase") + " " +
                                                translator.Translate("lbl_acoustic_feedback_training");
        /// <summary>
        /// The guard compares against the model, so setting the value the model already holds sends
        /// nothing to the device.
        /// </summary>
        public bool FeedbackSwpEnabled
        {
            get => stancePhaseModel.FeedbackSwpEnabled;
            set
            {
                if (stancePhaseModel.FeedbackSwpEnabled == value) return;
                stancePhaseModel.FeedbackSwpEnabled = value;
                service.SetSliderValueAsync("SL_SWUFDBCK", stancePhaseModel.FeedbackSwpEnabled, TimeSpan.FromMilliseconds(500), OnSliderFailure);
                RaisePropertyChanged(() => FeedbackSwpEnabled);
            }
        }


        private bool canExecuteNavigate = true;

        /// <summary>
        /// Changing the value raises CanExecuteChanged so that controls bound to NavigationCommand
        /// enable or disable themselves.
        /// </summary>
        public bool CanExecuteNavigate
        {
            get => canExecuteNavigate;
            set
            {
                if (canExecuteNavigate == value)
                {
                    return;
                }

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Created lazily on first access. Its CanExecute reads CanExecuteNavigate each time it is
        /// asked.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand NavigationCommand =>
            navigationCommand ?? (navigationCommand =
                new GalaSoft.MvvmLight.Command.RelayCommand(ExecuteNavigate, () => CanExecuteNavigate));

        /// <summary>
        /// Disables the command around the navigation call so that a second tap cannot start
        /// another one. It is re-enabled once NavigateTo returns.
        /// </summary>
        private void ExecuteNavigate()
        {
            IsBusy = true;
            CanExecuteNavigate = false;

            navService.NavigateTo("Optimization of Level Walking");

            IsBusy = false;
            CanExecuteNavigate = true;
        }

        /// <summary>
        /// Rolls back one slider by writing the backing fields and the model directly. Going
        /// through the setters would send the failed value to the device again and repeat the
        /// dependent-slider clamping. A slider ID not listed here, such as SL_STFPLUS or SL_SFTYF,
        /// is left unchanged.
        /// </summary>
        protected override void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue)
        {
            switch (sliderId)
            {
                case "SL_STF":
                    // A null oldValue becomes 0.
                    stancePhaseFlexResistanceAct = oldValue.GetValueOrDefault();
                    stancePhaseModel.StancePhaseFlexResistance.Act = stancePhaseFlexResistanceAct;
                    // Restores the model's Adj value from the one cached when the page loaded.
                    stancePhaseModel.StancePhaseFlexResistance.Adj = this.stancePhaseFlexResistanceAdj;
                    RaisePropertyChanged(() => StancePhaseFlexResistanceAct);
                    RaisePropertyChanged(() => StancePhaseFlexResistanceAdj);
                    break;
                case "SL_SITFUN":
                    // Only a previous value of 1 counts as on. A null value or any other number
                    // restores the function as off.
                    sittingFunctionAct = oldValue == 1;
                    stancePhaseModel.SittingFunction.Act = oldValue.GetValueOrDefault();
                    RaisePropertyChanged(() => SittingFunctionAct);
                    break;
                case "SL_STNCFUN":
                    standingFunctionAct = oldValue == 1;
                    stancePhaseModel.StandingFunction.Act = oldValue.GetValueOrDefault();
                    RaisePropertyChanged(() => StandingFunctionAct);
                    break;
                case "SL_STNCFUNTYPE":
                    // This undoes the +1 offset used when writing. For example, an old device
                    // value of 3 restores index 2, and a null value restores index 0.
                    stancePhaseModel.StandingFunctionType = (oldValue - 1).GetValueOrDefault();
                    RaisePropertyChanged(() => StandingFunctionType);
                    break;
                case "SL_SWUFDBCK":
                    // A previous value of 1 means enabled. A null value or any other number
                    // restores it as disabled.
                    stancePhaseModel.FeedbackSwpEnabled = oldValue == 1;
                    RaisePropertyChanged(() => FeedbackSwpEnabled);
                    break;
            }
        }

        #endregion
    }
}
