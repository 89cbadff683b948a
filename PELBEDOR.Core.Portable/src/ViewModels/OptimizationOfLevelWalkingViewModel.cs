/*
 * Backs a wizard page for level walking with three device-bound sliders: yielding flexion
 * resistance, extension resistance and the maximum swing function angle. The yielding flexion
 * value lives only in the model and is read and written there, while the other two keep local Act
 * copies that are mirrored into the model. Each Act setter sends its value to the device under its
 * own slider id, and OnResetPropertyAfterBtFailure uses those ids to restore the old value after a
 * failed write. The navigation command moves on to the MyModes page and keeps the wizard selection
 * in step.
 */
using System;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class OptimizationOfLevelWalkingViewModel : PELBEDOR.Core.Portable.ViewModels.ControlTemplate.WizardControlTemplateViewModel
    {
        readonly IOptimizationOfLevelWalkingModel model;

        RelayCommand navigationCommand;

        /// <summary>
        /// Local copies of the two sliders' Act values; UpdateViewModel fills them from the model
        /// and the setters push changes back into it.
        /// </summary>
        int extensionResistanceAct;
        int maxSwingFunctionAngleAct;

        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }

        Slider extensionResistance;
        Slider maxSwingFunctionAngle;

        public OptimizationOfLevelWalkingViewModel(IOBNavigationService navService, IPelbedorDeviceService service, IOptimizationOfLevelWalkingModel model,
                                                   IConnectionManager connectionManager, IOBDialogService dialogService, IValidationService validationService,
                                                   ITranslator translator, IWizardViewModel wizardViewModel, IUIStateModel iuiStateModel, IBurgerMenuStatesService burgerMenuStates,
                                                   IKeyboardService keyboardService, IUserManagementService userManagement)
                        : base(connectionManager, dialogService, validationService, translator, navService, wizardViewModel, service, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.model = model;
            pageKey = "Optimization of Level Walking";

            // The appearing and disappearing actions are bound straight to the base handlers, with
            // no page-specific step before them.
            OnDisappearing = ShouldExecuteOnDisappearing;
            OnAppearing = ShouldExecuteOnAppearing;
        }

        void InitPage()
        {
            InitUserData();
        }

        void InitUserData()
        {
            try
            {
                UpdateViewModel();
            }
            catch (SQLite.SQLiteException exception)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"InitUserData {nameof(OptimizationOfLevelWalkingViewModel)} {exception.Message}");
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// The Act backing fields are filled without their setters, so opening the page sends
        /// nothing to the device. The yielding flexion, read from the model, is announced too.
        /// </summary>
        protected override void UpdateViewModel()
        {
            // Going through the Slider property setters raises their change only when a different
            // instance comes from the model; the raises below are unconditional.
            ExtensionResistance = model.ExtensionResistance;
            extensionResistanceAct = ExtensionResistance.Act;

            MaxSwingFunctionAngle = model.MaxSwingFunctionAngle;
            maxSwingFunctionAngleAct = MaxSwingFunctionAngle.Act;

            RaisePropertyChanged(nameof(YieldingFlexionResistance));
            RaisePropertyChanged(nameof(YieldingFlexionResistanceAct));
            RaisePropertyChanged(nameof(ExtensionResistanceAct));
            RaisePropertyChanged(nameof(MaxSwingFunctionAngleAct));
        }

        public Slider YieldingFlexionResistance
        {
            set
            {
                // No backing field here: the Slider is kept in the model, and both the Slider and
                // its Act are announced, since the Act getter reads through this Slider.
                if (model.YieldingFlexionResistance == value)
                {
                    return;
                }

                model.YieldingFlexionResistance = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(YieldingFlexionResistanceAct));
            }
            get => model.YieldingFlexionResistance;
        }

        /// <summary>
        /// Current value of the yielding flexion resistance.
        /// The yielding flexion resistance when the knee angle is less than the threshold value.
        /// </summary>
        public int YieldingFlexionResistanceAct
        {
            set
            {
                if (YieldingFlexionResistance.Act == value)
                {
                    return;
                }
                // The Act is written into the model's Slider before the send, so the model holds
                // the new value before the device replies; the send is not awaited, and a failure
                // comes back through OnSliderFailure under SL_STFPLUS.
                YieldingFlexionResistance.Act = value;
                service.SetSliderValueAsync("SL_STFPLUS", YieldingFlexionResistance.Act, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
                RaisePropertyChanged();
            }
            get => YieldingFlexionResistance.Act;
        }

        public Slider ExtensionResistance
        {
            set
            {
                if (extensionResistance == value)
                {
                    return;
                }

                extensionResistance = value;
                RaisePropertyChanged();
            }
            get => extensionResistance;
        }

        /// <summary>
        /// Current value of the extension resistance.
        /// Extension resistance in early extension (TE)
        /// </summary>
        public int ExtensionResistanceAct
        {
            set
            {
                if (extensionResistanceAct == value)
                {
                    return;
                }

                // Field first, then a fire-and-forget send under SL_STE with a 1.5 second timeout,
                // then the model copy only when it differs, so a value of 12 ends up in the field,
                // the device request and the model.
                extensionResistanceAct = value;

                service.SetSliderValueAsync("SL_STE", extensionResistanceAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
                if (model.ExtensionResistance.Act != extensionResistanceAct)
                {
                    model.ExtensionResistance.Act = extensionResistanceAct;
                }

                RaisePropertyChanged();
            }
            get => extensionResistanceAct;
        }

        public Slider MaxSwingFunctionAngle
        {
            set
            {
                if (maxSwingFunctionAngle == value)
                {
                    return;
                }

                maxSwingFunctionAngle = value;
                RaisePropertyChanged();
            }
            get => maxSwingFunctionAngle;
        }

        /// <summary>
        /// Current value of the max swing function angle.
        /// </summary>
        public int MaxSwingFunctionAngleAct
        {
            set
            {
                if (maxSwingFunctionAngleAct == value)
                {
                    return;
                }

                maxSwingFunctionAngleAct = value;

                // Same order as ExtensionResistanceAct, under the slider id SL_SWFTA.
                service.SetSliderValueAsync("SL_SWFTA", maxSwingFunctionAngleAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
                if (model.MaxSwingFunctionAngle.Act != maxSwingFunctionAngleAct)
                {
                    model.MaxSwingFunctionAngle.Act = maxSwingFunctionAngleAct;
                }

                RaisePropertyChanged();
            }
            get => maxSwingFunctionAngleAct;
        }

        bool canExecuteNavigate = true;
        public bool CanExecuteNavigate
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

        public RelayCommand NavigationCommand => navigationCommand ?? (
               navigationCommand = new RelayCommand(ExecuteNavigate, () => CanExecuteNavigate));

        void ExecuteNavigate()
        {
            IsBusy = true;
            CanExecuteNavigate = false;

            // Navigation and wizard selection use the same MyModes key so the wizard highlights
            // the page that is shown; both calls are synchronous, so the command is disabled only
            // while they run.
            navService.NavigateTo("MyModes");
            wizardViewModel.ChangeSelection("MyModes");

            IsBusy = false;
            CanExecuteNavigate = true;
        }

        /// <summary>
        /// Each case must match the id used by the corresponding send; a null old value becomes 0,
        /// so a failed write with old value 20 puts 20 back and raises the matching Act so the
        /// slider redraws.
        /// </summary>
        protected override void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue)
        {
            switch (sliderId)
            {
                case "SL_STFPLUS":
                    // No local field exists for this slider, so the old value goes straight into
                    // the model's Slider.
                    YieldingFlexionResistance.Act = oldValue ?? default;
                    RaisePropertyChanged(nameof(this.YieldingFlexionResistanceAct));
                    break;

                case "SL_STE":
                    // Both the local copy and the model are restored, keeping them equal as the
                    // setter does.
                    extensionResistanceAct = oldValue ?? default;
                    model.ExtensionResistance.Act = extensionResistanceAct;
                    RaisePropertyChanged(nameof(this.ExtensionResistanceAct));
                    break;

                case "SL_SWFTA":
                    maxSwingFunctionAngleAct = oldValue ?? default;
                    model.MaxSwingFunctionAngle.Act = maxSwingFunctionAngleAct;
                    RaisePropertyChanged(nameof(this.MaxSwingFunctionAngleAct));
                    break;
            }
        }
    }
}
