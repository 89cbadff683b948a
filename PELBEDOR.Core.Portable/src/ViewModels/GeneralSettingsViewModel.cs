/*
 * View model for a settings page that shows three device sliders: feedback volume, feedback pitch
 * and flexion resistance in security mode, all held on a shared settings model. Setting an Act
 * value writes the model and sends a slider command by id (SL_VOL, SL_PITCH or SL_SFTYF) with a
 * 1500 ms timeout and OnSliderFailure as the failure callback. OnResetPropertyAfterBtFailure puts
 * the old value back without sending it again. Appearing and disappearing switch the device mode
 * when the UI is enabled, and the navigation command moves on to the cockpit app configuration
 * page.
 */
using System;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class GeneralSettingsViewModel : WizardControlTemplateViewModel
    {
        /// <summary>
        /// Holds the sliders. The FeedbackVolume, FeedbackPitch and FlexionResistanceInSecurityMode
        /// properties read and replace sliders on this model directly.
        /// </summary>
        private readonly IGeneralSettingsModel model;
        /// <summary>
        /// Local copies of the volume and pitch Act values. UpdateViewModel fills them from the
        /// model, and the Act setters compare against them, so setting an equal value sends
        /// nothing.
        /// </summary>
        private int feedbackVolumeAct;
        private int feedbackPitchAct;

        private RelayCommand navigationCommand;

        /// <summary>
        /// Starts true, so navigation is allowed before any navigation has run.
        /// </summary>
        private bool canExecuteNavigate = true;

        public GeneralSettingsViewModel(IOBNavigationService navService,
            IPelbedorDeviceService service,
            IGeneralSettingsModel model,
            IOBDialogService dialogService,
            IConnectionManager connectionManager,
            IValidationService validationService,
            IWizardViewModel wizardViewModel,
            ITranslator translator,
            IUIStateModel iuiStateModel,
            IBurgerMenuStatesService burgerMenuStates,
            IKeyboardService keyboardService,
            IUserManagementService userManagement)
            : base(connectionManager, dialogService, validationService, translator, 
                   navService, wizardViewModel, service, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.model = model;

            pageKey = "General Settings";
            // The device mode is only switched when the UI is enabled. On leaving, mode 0 is
            // requested before the base disappearing logic runs.
            OnDisappearing = async () => {
                if (IuiStateModel.IsUIEnabled) {
                    await service.SetModeAsync(ModeIds.basicMode, 0, TimeSpan.FromMilliseconds(1000), OnSliderFailure);
                }
                ShouldExecuteOnDisappearing();
            };
            // On appearing, the base logic runs first and then mode 5 is requested, with a 1000 ms
            // timeout.
            OnAppearing = async () => {     
                ShouldExecuteOnAppearing();
                if (IuiStateModel.IsUIEnabled) {
                    await service.SetModeAsync(5, 0, TimeSpan.FromMilliseconds(1000), OnSliderFailure);
                }
            };
        }

        /// <summary>
        /// Reads the model values into the view model through InitUserData.
        /// </summary>
        private void InitPage()
        {
            InitUserData();
        }


        /// <summary>
        /// Only SQLiteException is caught and logged. Any other exception from UpdateViewModel
        /// passes on to the caller.
        /// </summary>
        private void InitUserData()
        {
            try
            {
                UpdateViewModel();
            }
            catch(SQLite.SQLiteException sqlException)
            {
                Analytics.TrackEvent("InitUserData GeneralSettingsViewModel SQLiteException " + sqlException.Message);
                Crashes.TrackError(sqlException);
            }
        }

        protected override void UpdateViewModel()
        {
            // Volume and pitch are written to their fields, so no value is sent to the device.
            feedbackVolumeAct = FeedbackVolume.Act;
            feedbackPitchAct = FeedbackPitch.Act;

            // Raised so that bound controls show the values just copied from the model.
            RaisePropertyChanged(() => FeedbackVolumeAct);
            RaisePropertyChanged(() => FeedbackPitchAct);
        }

        /// <summary>
        /// A new value raises CanExecuteChanged on NavigationCommand, and setting the same value
        /// again does nothing.
        /// </summary>
        private bool CanExecuteNavigate
        {
            get => canExecuteNavigate;
            set
            {
                if (canExecuteNavigate == value)
                    return;

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Set in the constructor to the async lambdas above. Because they are Action, whoever
        /// invokes them does not await them.
        /// </summary>
        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }

        /// <summary>
        /// Replacing the slider object raises change only for FeedbackVolume. The cached
        /// feedbackVolumeAct is refreshed only by UpdateViewModel.
        /// </summary>
        public Slider FeedbackVolume
        {
            get => model.FeedbackVolume;
            set
            {
                if (model.FeedbackVolume == value)
                    return;
                                
                model.FeedbackVolume = value;
                RaisePropertyChanged(() => FeedbackVolume);
            }
        }

        public int FeedbackVolumeAct
        {
            get => feedbackVolumeAct;
            set
            {
                if (feedbackVolumeAct == value)
                    return;

                feedbackVolumeAct = value;
                // This is not awaited; OnSliderFailure is passed as the failure callback. The
                // model is updated right away, without waiting for the device.
                service.SetSliderValueAsync("SL_VOL", feedbackVolumeAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);

                // The model is written only when it differs. For example, moving volume from 3 to
                // 5 sends 5 once and writes 5 to the model.
                if (model.FeedbackVolume.Act != feedbackVolumeAct)
                    model.FeedbackVolume.Act = feedbackVolumeAct;

                RaisePropertyChanged(() => FeedbackVolumeAct);
            }
        }

        public Slider FeedbackPitch
        {
            get => model.FeedbackPitch;
            set
            {
                if (model.FeedbackPitch == value)
                    return;

                model.FeedbackPitch = value;
                RaisePropertyChanged(() => FeedbackPitch);
            }
        }

        /// <summary>
        /// Works like FeedbackVolumeAct, using slider id SL_PITCH and the model's pitch slider.
        /// </summary>
        public int FeedbackPitchAct
        {
            get => feedbackPitchAct;
            set
            {
                if (feedbackPitchAct == value)
                    return;

                feedbackPitchAct = value;
                service.SetSliderValueAsync("SL_PITCH", feedbackPitchAct, TimeSpan.FromMilliseconds(1500), OnSliderFailure);

                if (model.FeedbackPitch.Act != feedbackPitchAct)
                    model.FeedbackPitch.Act = feedbackPitchAct;

                RaisePropertyChanged(() => FeedbackPitchAct);
            }
        }

        /// <summary>
        /// Replacing this slider also raises FlexionResistanceInSecurityModeAct, because that
        /// property reads straight from it.
        /// </summary>
        public Slider FlexionResistanceInSecurityMode
        {
            get => model.FlexionResistanceInSecurityMode;
            set
            {
                if (model.FlexionResistanceInSecurityMode == value)
                    return;

                model.FlexionResistanceInSecurityMode = value; 
                RaisePropertyChanged(() => FlexionResistanceInSecurityMode);
                RaisePropertyChanged(() => FlexionResistanceInSecurityModeAct);
            }
        }

        public int FlexionResistanceInSecurityModeAct
        {
            // No backing field is kept; the value lives only on the model's slider.
            get => FlexionResistanceInSecurityMode.Act;
            set
            {
                if (FlexionResistanceInSecurityMode.Act == value)
                    return;

                FlexionResistanceInSecurityMode.Act = value; 
                // The value is sent after the model is changed, so the model already holds the new
                // value before the device confirms it.
                service.SetSliderValueAsync("SL_SFTYF", FlexionResistanceInSecurityMode.Act, TimeSpan.FromMilliseconds(1500), OnSliderFailure);
                RaisePropertyChanged(() => FlexionResistanceInSecurityModeAct);
            }
        }

        /// <summary>
        /// The command is disabled while CanExecuteNavigate is false.
        /// </summary>
        public RelayCommand NavigationCommand => navigationCommand ?? (navigationCommand = new RelayCommand(ExecuteNavigate, () => CanExecuteNavigate));
		
        /// <summary>
        /// NavigateTo is not awaited, so CanExecuteNavigate and IsBusy are reset as soon as the
        /// call returns, which may be before navigation ends.
        /// </summary>
        private void ExecuteNavigate()
        {
            IsBusy = true;
            CanExecuteNavigate = false;

            navService.NavigateTo("Cockpit App Configuration");

            CanExecuteNavigate = true;
            IsBusy = false;
        }

        /// <summary>
        /// Puts the slider named by sliderId back to oldValue, and any other id is ignored. For
        /// example, a failed SL_PITCH send with oldValue 4 sets both the field and the model's
        /// pitch to 4 and raises FeedbackPitchAct.
        /// </summary>
        protected override void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue)
        {
            switch (sliderId)
            {
                case "SL_VOL":
                    // The field is written directly so the setter does not send the old value to
                    // the device again. A null oldValue resets to 0.
                    feedbackVolumeAct = oldValue ?? default(int);
                    model.FeedbackVolume.Act = feedbackVolumeAct;
                    RaisePropertyChanged(() => FeedbackVolumeAct);
                    break;
                case "SL_PITCH":
                    feedbackPitchAct = oldValue ?? default(int);
                    model.FeedbackPitch.Act = feedbackPitchAct;
                    RaisePropertyChanged(() => FeedbackPitchAct);
                    break;
                case "SL_SFTYF":
                    // Writing Act directly bypasses the setter, so no SL_SFTYF command is sent for
                    // the reset.
                    FlexionResistanceInSecurityMode.Act = oldValue ?? default(int);
                    RaisePropertyChanged(() => FlexionResistanceInSecurityModeAct);
                    break;
            }
        }
    }
}
