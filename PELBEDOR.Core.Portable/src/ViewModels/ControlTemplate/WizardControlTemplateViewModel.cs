/*
 * Base view model for wizard pages that keeps the page's UI enable state in step with the device
 * connection. ShouldExecuteOnAppearing attaches handlers to the connection manager and wizard view
 * model, and ShouldExecuteOnDisappearing must remove them. In between, the handlers disable the UI
 * on connection loss or safety mode, close the loss dialog on reconnection, log out after an
 * aborted reconnection and ask before switching device modes. The class also drives logout,
 * including leaving demo mode, and turns slider failures into dialogs or connection loss handling.
 * Subclasses hook in through UpdateViewModel, OnResetPropertyAfterBtFailure and the page change
 * handler.
 */
using System;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Exceptions;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.Services.ValidationValues;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.ViewModels.ControlTemplate
{
    public class WizardControlTemplateViewModel : ControlTemplateViewModel
    {
        protected readonly IWizardViewModel wizardViewModel; 
        protected readonly IConnectionManager connectionManager;
        protected readonly IOBDialogService dialogService;
        protected readonly IValidationService validationService;
        protected readonly IOBNavigationService navService;
        protected readonly IPelbedorDeviceService service;
        protected readonly IKeyboardService keyboardService;
        protected readonly IUserManagementService userManagement;
        /// <summary>
        /// True while a connection loss dialog is open, so ConnectionManager_Reconnected knows to
        /// close it.
        /// </summary>
        private bool connectionLossDialogVisible;
        /// <summary>
        /// Stops a second mode change dialog from opening while one is already shown.
        /// </summary>
        private bool isModeSwitchDialogVisible;

        public IUIStateModel IuiStateModel { get; }

        public override bool WizardIsVisible => true;

       private static MasterDetailApplication App => Application.Current as MasterDetailApplication;
        
        /// <summary>
        /// Key of this page, set by subclasses; ShouldExecuteOnAppearing passes it to the wizard to
        /// select the matching entry.
        /// </summary>
        protected string pageKey = "";
        /// <summary>
        /// Translation key of the connection loss message; ConnectionManager_ConnectionLost chooses
        /// it and HandleConnectionLoss reads it.
        /// </summary>
        private string connectionLossMessageKey = "warn_reconnect";

        public WizardControlTemplateViewModel(IConnectionManager connectionManager, IOBDialogService dialogService,
            IValidationService validationService, ITranslator translator, IOBNavigationService navService, IWizardViewModel wizardViewModel,
            IPelbedorDeviceService service, IUIStateModel iuiStateModel, IBurgerMenuStatesService burgerMenuStates,
            IKeyboardService keyboardService, IUserManagementService userManagement)
            : base(translator, burgerMenuStates)
        {
            this.connectionManager = connectionManager;
            this.dialogService = dialogService;
            this.validationService = validationService;
            this.navService = navService;
            this.wizardViewModel = wizardViewModel;
            this.service = service;
            this.IuiStateModel = iuiStateModel;
            this.keyboardService = keyboardService;
            this.userManagement = userManagement;
        }

        /// <summary>
        /// Override point for restoring a slider's value after a failed transfer; it runs before
        /// any dialog is shown.
        /// </summary>
        protected virtual void OnResetPropertyAfterBtFailure(string sliderId, int? oldValue) { }


        /// <summary>
        /// Evaluated on every read, so the text follows the service's current demo flag.
        /// </summary>
        public string LogoutButtonText => translator.Translate(service.InDemoMode ? "lbl_demo_end" : "str_logout");

        /// <summary>
        /// The value is reset first. A timeout is handled as a lost connection with null info, so
        /// the error dialog shows. Exceptions other than SliderException stop after the reset.
        /// Slider errors get one of two dialogs, depending on whether the error is NotCompatible.
        /// </summary>
        protected async void OnSliderFailure(string sliderId, int? oldValue, Exception ex)
        {
            OnResetPropertyAfterBtFailure(sliderId, oldValue);

            if (ex is TimeoutException) //Some devices will not answer Get Parameter calls...
            {
                await this.HandleConnectionLoss(null);
                return;
            }

            var transferException = ex as SliderException;

            if (transferException == null)
            {
                return;
            }

            if ((SliderErrorType)transferException.SliderError == SliderErrorType.NotCompatible)
            {
                await this.dialogService.ShowDialog(this.translator.Translate("message_bt_connection_failed"),
                    this.translator.Translate("err_xml_read"), null, this.translator.Translate("str_ok"), null);
            }
            else
            {
                await this.dialogService.ShowDialog(this.translator.Translate("btn_close_connection"),
                    this.translator.Translate("err_slider_failure"), null, this.translator.Translate("str_ok"), null);
            }


        }

        public void Initialize()
        {

        }

        protected virtual void UpdateViewModel()
        {

        }

        /// <summary>
        /// Returns Neutral without showing anything if a mode dialog is already open; the caller
        /// treats that like a refusal.
        /// </summary>
        private async Task<DialogResult> ShowChangeModeDialog()
        {
            if (isModeSwitchDialogVisible)
            {
                return DialogResult.Neutral;
            }
            isModeSwitchDialogVisible = true;
            var result = await this.dialogService.ShowDialog(this.translator.Translate("str_mode_change"), null, null, this.translator.Translate("str_ok"), this.translator.Translate("str_cancel"), false, false, true, DialogMessageType.Warning);
            isModeSwitchDialogVisible = false;

            return result;
        }

        /// <summary>
        /// Disables the logout command and marks busy while logout runs, so a second tap cannot
        /// start another logout; both are restored afterwards.
        /// </summary>
        protected override async void ExecuteLogout()
        {
            this.IsBusy = true;
            CanExecuteLogout = false;
            await ExecuteLogoutTaskWizard();
            this.IsBusy = false;
            CanExecuteLogout = true;

        }

        /// <summary>
        /// In demo mode nothing is confirmed: the login page is opened first, and demo flag,
        /// permissions and login state are reset only if that navigation succeeds. Otherwise the
        /// user must confirm, the UI is disabled, and the device is put back into basic mode if
        /// authenticated and not reconnecting. The user is then logged out and sent home.
        /// </summary>
        protected async Task ExecuteLogoutTaskWizard()
        {
            if (service.InDemoMode)
            {


                if (App?.MasterDetailNavigation == null)
                {
                    return;
                }

                if (await SimpleIoc.Default.GetInstance<PelbedorNavigationService>().NavigateToAndCheckResult("User Login", null)) //Navigate to LoginPage
                {
                    service.InDemoMode = false;

                    wizardViewModel.PermissionService.ValidUserParametersAreSet = false;
                    wizardViewModel.PermissionService.IsCalibrated = false;

                    this.wizardViewModel.SetActiveStates();
                    this.userManagement.LoginState = await userManagement.Logout(); //Needed in order to start pulling data on next login
                    await App?.NavigateToHomePage();
                }

                return;
            }

            if (await dialogService.ShowDialog(translator.Translate("str_confirm_logout"), null, null,
                    translator.Translate("str_yes"), translator.Translate("str_no"), false, false, true) != DialogResult.Positive)
            {
                return;
            }

            IuiStateModel.IsUIEnabled = false;

            if (!connectionManager.Reconnecting && service.IsAuthenticated)
            {
                // The empty callback means a failure of this mode change gets no handling here;
                // 1000 ms is the timeout given to the service.
                await service.SetModeAsync(ModeIds.basicMode, 0, TimeSpan.FromMilliseconds(1000), (a, b, ex) => { });
            }

            this.userManagement.LoginState = await userManagement.Logout();

            if (App?.MasterDetailNavigation == null)
            {
                return;
            }

            await App?.NavigateToHomePage();
        }

        /// <summary>
        /// Re-enables the UI and, if the connection loss dialog is still open, closes it on the
        /// main thread. Errors while closing are only logged.
        /// </summary>
        private void ConnectionManager_Reconnected(object sender, EventArgs e)
        {
            IuiStateModel.IsUIEnabled = true;

            if (connectionLossDialogVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        this.dialogService.CloseDialog();
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent("ConnectionManager_Reconnected " + ex.Message);
                        Crashes.TrackError(ex);
                    }

                });

            }
            connectionLossDialogVisible = false;
            UpdateViewModel();
        }



        /// <summary>
        /// Returns as soon as the work is queued on the main thread, so callers do not wait for the
        /// dialog. Null info counts as ShowError true. The visible flag stays set while the dialog
        /// is open, so a reconnection can close it, and is cleared once ShowDialog returns.
        /// </summary>
        protected async Task HandleConnectionLoss(ConnectionlostInfo info)
        {
            Device.BeginInvokeOnMainThread((async () =>
            {
                IuiStateModel.IsUIEnabled = false;
                wizardViewModel.SetActiveStates();

                if (info?.ShowError ?? true)
                {
                    connectionLossDialogVisible = true;
                    await dialogService.ShowDialog(
                        translator.Translate("str_info"),
                    translator.Translate(connectionLossMessageKey),
                    null, translator.Translate("str_ok"));
                }

                connectionLossDialogVisible = false;
            }));

        }

        /// <summary>
        /// On the main thread: closes any open dialog, reports the timeout, clears the user
        /// parameter and calibration flags, re-enables the UI, logs out and opens the login page.
        /// </summary>
        private void OnReconnectionAborted()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {

                try
                {
                    this.dialogService.CloseDialog();
                }
                catch (Exception e)
                {
                    Analytics.TrackEvent("OnReconnectionAborted " + e.Message);
                    Crashes.TrackError(e);
                }

                await dialogService.ShowDialog(translator.Translate("message_bt_connection_failed"),
                    translator.Translate("message_timeout_reached"), null, translator.Translate("str_ok"));
                wizardViewModel.PermissionService.ValidUserParametersAreSet = false;
                wizardViewModel.PermissionService.IsCalibrated = false;
                IuiStateModel.IsUIEnabled = true;
                this.userManagement.LoginState = await userManagement.Logout(); //Needed in order to start pulling data on next login
                await this.navService.NavigateTo("User Login");
            });

        }

        private void ConnectionManager_ReconnectingAborted(object sender, EventArgs e)
        {
            this.OnReconnectionAborted();
        }

        /// <summary>
        /// The message key is reset to the default on every loss. On the Calibration page, the
        /// queued work switches the key to the calibration error and navigates to Manage Devices.
        /// That work is queued before HandleConnectionLoss queues its own, so the dialog shows the
        /// calibration message.
        /// </summary>
        private async void ConnectionManager_ConnectionLost(object sender, ConnectionlostInfo e)
        {
            connectionLossMessageKey = "warn_reconnect";
            if (navService.CurrentPageKey == "Calibration")
            {
                Device.BeginInvokeOnMainThread((async () =>
                {
                    connectionLossMessageKey = "err_calibration";
                    IuiStateModel.IsUIEnabled = false;   // Hack for preventing crash after Connection was lost during - Calibration      
                    wizardViewModel.SetActiveStates();
                    await App.NavigateTo("Manage Devices");
                }));

            }

            await this.HandleConnectionLoss(e);
        }

        /// <summary>
        /// Must be paired with ShouldExecuteOnDisappearing, because each call adds another set of
        /// handlers and two calls without removal would handle every event twice. The UI starts
        /// enabled unless the device is in safety mode. Wizard entries are refreshed when the
        /// service cannot send commands and no reconnection is running.
        /// </summary>
        protected void ShouldExecuteOnAppearing()
        {
            this.connectionManager.ReconnectingAborted += ConnectionManager_ReconnectingAborted;
            this.connectionManager.ConnectionLost += ConnectionManager_ConnectionLost;
            this.connectionManager.Reconnected += ConnectionManager_Reconnected;
            this.connectionManager.EnteredSafetyMode += ConnectionManagerEnteredSafetyMode;
            this.connectionManager.ExitedSafetyMode += ConnectionManagerExitedSafetyMode;
            this.connectionManager.ModeChangeRequested += ConnectionManager_ModeChangeRequested;

            this.wizardViewModel.PageChangeRequested += WizardViewModel_PageChangeRequested;

            this.IuiStateModel.IsUIEnabled = !this.connectionManager.IsInSafetyMode;

            this.UpdateViewModel();

            wizardViewModel.ChangeSelection(pageKey);

            if (!service.CanSendCommands && !connectionManager.Reconnecting)
            {
                wizardViewModel.SetActiveStates();
            }
        }

        /// <summary>
        /// Subclasses can override this to run their own logic before navigating to the requested
        /// entry's page.
        /// </summary>
        protected virtual async void WizardViewModel_PageChangeRequested(WizardEntryModel wizardEntryModel)
        {
            await navService.NavigateTo(wizardEntryModel.pageKey);
        }

        /// <summary>
        /// Compares e with the mode this page expects: 5 on General Settings, 4 on Calibration and
        /// basicMode elsewhere, while MyModes accepts any mode. For example, on Calibration with e
        /// = 5 the values differ, so the user is asked. Confirming sets mode 4 and enables the UI.
        /// Cancelling, or a second request while the dialog is open, disables the UI.
        /// </summary>
        private void ConnectionManager_ModeChangeRequested(object sender, int e)
        {
            if (navService.CurrentPageKey == "MyModes")
            {
                return;
            }

            var modeToSet = ModeIds.basicMode;
            switch (navService.CurrentPageKey)
            {
                case "General Settings":
                    modeToSet = 5;
                    break;
                case "Calibration":
                    modeToSet = 4;
                    break;
            }

            if (modeToSet == e)
            {
                return;
            }



            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await ShowChangeModeDialog();
                if (result == DialogResult.Positive)
                {
                    await service.SetModeAsync(modeToSet, 0, TimeSpan.FromMilliseconds(1000), null);
                    IuiStateModel.IsUIEnabled = true;
                }
                else
                {
                    IuiStateModel.IsUIEnabled = false;
                }
            });

            
        }

        private void ConnectionManagerExitedSafetyMode(object sender, EventArgs e)
        {
            IuiStateModel.IsUIEnabled = true;

        }

        /// <summary>
        /// Disables input and hides the keyboard on the main thread;
        /// ConnectionManagerExitedSafetyMode turns input back on.
        /// </summary>
        private void ConnectionManagerEnteredSafetyMode(object sender, EventArgs e)
        {
            IuiStateModel.IsUIEnabled = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                keyboardService.HideKeyboard();
            });


        }

        /// <summary>
        /// Removes the handlers that ShouldExecuteOnAppearing attached.
        /// </summary>
        protected void ShouldExecuteOnDisappearing()
        {
            this.connectionManager.ReconnectingAborted -= ConnectionManager_ReconnectingAborted;
            this.connectionManager.ConnectionLost -= ConnectionManager_ConnectionLost;
            this.connectionManager.Reconnected -= ConnectionManager_Reconnected;
            this.connectionManager.EnteredSafetyMode -= ConnectionManagerEnteredSafetyMode;
            this.connectionManager.ExitedSafetyMode -= ConnectionManagerExitedSafetyMode;
            this.connectionManager.ModeChangeRequested -= ConnectionManager_ModeChangeRequested;

            this.wizardViewModel.PageChangeRequested -= WizardViewModel_PageChangeRequested;
        }
    }
}
