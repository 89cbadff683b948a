/*
 * Sends the entered Bluetooth PIN to a device and, once it is accepted, completes setup: protocol
 * authentication, config load, compatibility check, writing the stored user's strategy byte and
 * name, remembering the device, building models and starting the connection manager. The Next
 * command races this work against a cancelable dialog and passes the outcome to
 * HandleConnectionError, which shows the matching error or lets the flow go on to user
 * information. A token from an accepted PIN is kept so a repeat attempt skips the PIN exchange. A
 * two-minute timer armed on appearing disconnects and returns to device management when it fires,
 * and three wrong PINs block input behind a non-cancelable dialog for two minutes.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Exceptions;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.Storage.Core;
using MELTAZA.LANLEBEX.Core.Timer;
using Security.Data;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class BluetoothPinInputViewModel : WizardControlTemplateViewModel
    {
        private readonly IPelbedorBluetoothService btService;
        private readonly IStorageService storageService;
        private readonly IFormsDevice formsDevice;
        private readonly IModelManager modelManager;
        private readonly IDelayService delayService;
        private readonly IUserManagementService userManager;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even for an equal value.
        /// </summary>
        public string BtPin
        {
            get => bTPin;
            set
            {
                bTPin = value;
                RaisePropertyChanged(() => BtPin);
            }
        }

        /// <summary>
        /// Wrong-PIN attempts in the current round; reset to 0 after the third, on appearing and on
        /// timeout.
        /// </summary>
        private int failedRetries;
        private bool isFalseBtPinEnteredThreeTimes;
        /// <summary>
        /// Token from the last accepted PIN; while set, DoConnection goes straight to
        /// SetupAfterConnect. Cleared whenever the page appears or disappears.
        /// </summary>
        private byte[] receivedToken;

        public bool IsFalseBtPinEnteredThreeTimes
        {
            get => isFalseBtPinEnteredThreeTimes;
            set
            {
                if (isFalseBtPinEnteredThreeTimes == value)
                {
                    return;
                }
                isFalseBtPinEnteredThreeTimes = value;
                RaisePropertyChanged(nameof(IsFalseBtPinEnteredThreeTimes));
            }
        }
        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }
        private string bTPin = "";
        private bool canExecuteNavigate = true;

        public BluetoothPinInputViewModel(IOBNavigationService navService, IPelbedorBluetoothService btService, IOBDialogService dialogService, IPelbedorDeviceService service, ITranslator translator, IStorageService storageService, ITimer timer, IFormsDevice formsDevice, IConnectionManager connectionManager, IModelManager modelManager, IDelayService delayService, IUserManagementService userManager, IBurgerMenuStatesService burgerMenuStates, IValidationService validationService, IWizardViewModel wizardViewModel, IUIStateModel iuiStateModel, IKeyboardService keyboardService, IUserManagementService userManagement)
            : base(connectionManager, dialogService, validationService, translator, navService, wizardViewModel, service, iuiStateModel, burgerMenuStates, keyboardService, userManagement)
        {
            this.btService = btService;
            this.translator = translator;
            this.storageService = storageService;
            this.formsDevice = formsDevice;
            this.modelManager = modelManager;
            this.delayService = delayService;
            this.userManager = userManager;
            timer.Interval = new TimeSpan(0, 2, 0);
            receivedToken = null;

            OnAppearing = () =>
            {
                // Each appearance restarts the two-minute timer and clears the token, retry count
                // and PIN, so every visit starts from scratch.
                timer.Reset();
                timer.Interval = new TimeSpan(0, 2, 0);
                // Removed again in OnDisappearing; without that each visit would add another
                // handler and OnTimeout would run several times.
                timer.Elapsed += OnTimeout;
                timer.IsEnabled = true;
                receivedToken = null;
                failedRetries = 0;
                BtPin = string.Empty;
            };

            OnDisappearing = () =>
            {
                timer.Elapsed -= OnTimeout;
                timer.IsEnabled = false;
                receivedToken = null;
            };
        }

        private void OnTimeout(object sender, ElapsedEventArgs args)
        {
            // The body runs on the main thread because it changes bound properties, shows a dialog
            // and navigates.
            formsDevice.BeginInvokeOnMainThread(async () =>
            {
                IsFalseBtPinEnteredThreeTimes = false;
                IsBusy = false;
                CanExecuteNavigate = true;
                failedRetries = 0;
                await btService.DisconnectAsync(false);
                service.DriverConfig = null;
                await dialogService.ShowError("", translator.Translate("message_timeout_reached"), translator.Translate("str_ok"), null);
                await navService.NavigateTo("Manage Devices");
            });
        }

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
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private RelayCommand nextCommand;

        public RelayCommand NextCommand => nextCommand
                          ??= new RelayCommand(ExecuteNavigate, () => CanExecuteNavigate);

        private async void ExecuteNavigate()
        {
            try
            {
                // Menu entries stay disabled for the whole attempt and are re-enabled below even
                // after an exception, since the catch swallows it.
                burgerMenuStates.SetEnableAllEntries(false);
                await NextStageTask();
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("ExecuteNavigate " + e.Message);
                Crashes.TrackError(e);
            }
            burgerMenuStates.SetEnableAllEntries(true);
        }

        public async Task NextStageTask()
        {
            try
            {
                IsBusy = true;
                CanExecuteNavigate = false;
                // Cancelled only from the dialog; DoConnection checks it between setup steps.
                CancellationTokenSource cts = new CancellationTokenSource();

                var connectTask = DoConnection(cts.Token);
                var dialogTask = dialogService.ShowCustomDialog("connectToDeviceDialog");
                // DialogWrapper turns the dialog's completion into a PelbedorConnectionError so
                // both tasks share one type for Task.WhenAny.
                var dialogWrapper = DialogWrapper(dialogTask);
                var firstResult = await Task.WhenAny(connectTask, dialogWrapper);

                // If the dialog closed first and was cancelled, the token is cancelled and
                // controls re-enabled; the connection task is still awaited below and returns
                // Canceled if it reaches a later check, a result HandleConnectionError ignores.
                if (firstResult != connectTask)
                {
                    var dialogResult = await dialogTask;
                    if (dialogResult == DialogResult.Canceled)
                    {
                        cts.Cancel();
                        IsBusy = false;
                        CanExecuteNavigate = true;
                    }
                }
                else
                {
                    // The connection finished first, so the waiting dialog is closed from code.
                    dialogService.CloseDialog();
                }

                var result = await connectTask;

                // A PIN longer than four characters counts as wrong whatever the device answered;
                // e.g. "12345" goes to HandleIncorrectPin and uses one of the three attempts.
                if (BtPin.Length > 4)
                {
                    result = PelbedorConnectionError.AuthenticationError;
                }

                //42003/8/40005 tritt auf wenn alte werte zwischengespeichert werden
                //retry mit dem gleichem Pin führt zum erfolg
                if (result == PelbedorConnectionError.AddressNotResolvable && btService.DeviceDataSource != null)
                {
                    await btService.DisconnectAsync(false);
                    // neccessary delay, otherwise 42003 will also occur on retry
                    await Task.Delay(4000);
                    await btService.ConnectAsync(btService.DeviceDataSource);

                    // Retried only once; AddressNotResolvable is returned before a token is
                    // stored, so the retry sends the PIN again.
                    connectTask = DoConnection(cts.Token);
                    result = await connectTask;
                }

                // True only for NoError; other results show their own dialog or, for Canceled and
                // AddressNotResolvable, end silently.
                var wasSuccessful = await HandleConnectionError(result);

                if (wasSuccessful)
                {
                    await service.BeepForSetup();
                    await navService.NavigateTo("User Information");
                }

                IsBusy = false;
                CanExecuteNavigate = true;
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("NextStageTask BluetoothPinInputViewModel " + ex.Message);
                Crashes.TrackError(ex);
                IsBusy = false;
                CanExecuteNavigate = true;
                // Only XML read failures get a message, a disconnect and a return to device
                // management; other exceptions are just reported and leave the page open.
                if (ex.Message.Contains("Root element is missing")
                    || ex is XmlReadtimeoutException)
                {
                    await btService.DisconnectAsync(false);
                    await dialogService.ShowDialog(translator.Translate("message_bt_connection_failed"),
                    translator.Translate("err_xml_read"), null, translator.Translate("str_ok"));
                    await navService.NavigateTo("Manage Devices");
                }
            }
        }

        /// <summary>
        /// Completes once the dialog closes, whatever its result, so in the race a closed dialog
        /// always looks like Canceled; the real result is read from dialogTask afterwards.
        /// </summary>
        private static async Task<PelbedorConnectionError> DialogWrapper(Task<DialogResult> dialogTask)
        {
            await dialogTask;
            return PelbedorConnectionError.Canceled;
        }

        private async Task<bool> HandleConnectionError(PelbedorConnectionError error)
        {
            switch (error)
            {
                case PelbedorConnectionError.NoError:
                    return true;

                case PelbedorConnectionError.CompatibilityError:
                    await btService.DisconnectAsync(false);
                    await dialogService.ShowError(translator.Translate("err_ruleset_emb_incompatibility"),
                        translator.Translate("btn_close_connection"), 
                        translator.Translate("str_ok"), 
                        null);
                    await navService.NavigateTo("Manage Devices");
                    break;

                case PelbedorConnectionError.AuthenticationError:
                    await HandleIncorrectPin();
                    break;

                case PelbedorConnectionError.AuthTimeout:
                    // A timeout during the PIN exchange is handled like the page timer expiring;
                    // the event args are not used.
                    OnTimeout(this, null);
                    break;

                case PelbedorConnectionError.ProtocolAuthenticationError:
                    await dialogService.ShowError("", translator.Translate("message_wrong_pin"),
                        translator.Translate("str_ok"), null);
                    break;
            }

            return false;
        }

        private async Task<PelbedorConnectionError> DoConnection(CancellationToken ct)
        {
            // With a token from an earlier accepted PIN the PIN is not sent again; e.g. after a
            // protocol authentication failure the next tap starts directly at
            // DeviceProtocolAuthenticateAsync.
            if (receivedToken != null)
            {
                return await SetupAfterConnect(receivedToken, ct);
            }

            AuthenticationResult connectResult;

            try
            {
                connectResult = await btService.SendPinAsync(BtPin);
            }
            catch (TimeoutException)
            {
                // A timeout while sending the PIN becomes AuthTimeout, which HandleConnectionError
                // treats as the page timeout.
                return PelbedorConnectionError.AuthTimeout;
            }

            if (connectResult.Result == AuthenticationResultType.AddressingFailed)
            {
                return PelbedorConnectionError.AddressNotResolvable;
            }
            // Any other non-successful result counts as a wrong PIN.
            if (connectResult.Result != AuthenticationResultType.Successful)
            {
                return PelbedorConnectionError.AuthenticationError;
            }
            receivedToken = connectResult.Token;
            return await SetupAfterConnect(receivedToken, ct);
        }

        private async Task<PelbedorConnectionError> SetupAfterConnect(byte[] token, CancellationToken ct)
        {

            // At this point the connection was successful
            var connected = await service.DeviceProtocolAuthenticateAsync(TimeSpan.FromMilliseconds(5000), ct);
            if (!connected)
            {
                // Could not authenticate the device, the pin is wrong!
                return PelbedorConnectionError.ProtocolAuthenticationError;
            }

            // Cancellation is checked only between steps, so a running step finishes and steps
            // already done are not undone.
            if (ct.IsCancellationRequested)
                return PelbedorConnectionError.Canceled;

            await service.LoadConfig(TimeSpan.FromSeconds(120), ct);

            if (ct.IsCancellationRequested)
                return PelbedorConnectionError.Canceled;

            if (!await service.CheckCiCompatibility())
            {
                return PelbedorConnectionError.CompatibilityError;
            }

            // Without stored login data the strategy byte and user name are not written; setup
            // still goes on.
            var loginData =
                            await storageService.ReadFromDatabaseAsync<LoginData>(e => e.Id == userManager.CurrentlyRegisteredUserId);
            if (loginData != null)
            {
                // The strategy byte is 0x01 only when the stored login priority is the primary
                // user's (the highest, Priority0), otherwise 0x00.
                byte strat = loginData.Priority == UnlockPinResult.Priority0 ? (byte)0x01 : (byte)0x00;
                await service.WriteServiceStrategy(strat, TimeSpan.FromMilliseconds(5000), ct);
                await service.SetUserDataAsync(loginData.UserName, TimeSpan.FromMilliseconds(5000), ct);
            }

            if (ct.IsCancellationRequested)
                return PelbedorConnectionError.Canceled;

            // Save device details in local storage
            await PushToLastConnectedDevices(btService.DeviceName, btService.DeviceAddress, token, BtPin);

            // Models are built from the config loaded above, then the remaining non-slider values
            // are read from the device.
            modelManager.DriverConfigToModels(service.DriverConfig);

            await modelManager.NonSliderInfoToModels(service);

            if (ct.IsCancellationRequested)
                return PelbedorConnectionError.Canceled;

            // Started last, only once every step and cancellation check has passed.
            connectionManager.StartConnectionManager();

            return PelbedorConnectionError.NoError;
        }

        private async Task HandleIncorrectPin()
        {
            // E.g. the first and second wrong PIN show the wrong-PIN error and re-enable Next; the
            // third shows the non-cancelable dialog and resets the count to 0.
            failedRetries++;
            BtPin = string.Empty;

            if (failedRetries < 3)
            {
                CanExecuteNavigate = true;
                await dialogService.ShowError("", translator.Translate("message_wrong_pin"), translator.Translate("str_ok"), null);
            }
            else
            {
                // Not awaited: the wrapper closes the dialog two minutes later on its own while
                // this method returns at once.
                WaitAndCloseAfterDelayDialogWrapper(dialogService.ShowCustomDialog("progressNotCancelable"));
                IsFalseBtPinEnteredThreeTimes = false;
                CanExecuteNavigate = true;
                failedRetries = 0;
            }
        }

        private async void WaitAndCloseAfterDelayDialogWrapper(Task<DialogResult> dialogTask)
        {
            // A null dialog task means there is no dialog to close, so the flag is not set and no
            // delay runs.
            if (dialogTask == null)
            {
                return;
            }
            IsFalseBtPinEnteredThreeTimes = true;
            await delayService.Delay(120000); // Bugfix 3434 (should be 2 min)
            // Nothing awaits this async void method, so a failure to close the dialog is reported
            // here instead of propagating.
            try
            {
                dialogService.CloseDialog();
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("WaitAndCloseAfterDelayDialogWrapper " + e.Message);
                Crashes.TrackError(e);
            }
        }
        private async Task PushToLastConnectedDevices(string name, string address, byte[] token, string btPin)
        {
            // Exceptions thrown here pass up through SetupAfterConnect and DoConnection to the
            // catch in NextStageTask, where they are only reported.
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name");
            if (string.IsNullOrEmpty(address)) throw new ArgumentException("address");
            if (token == null) throw new ArgumentNullException("token");
            if (btPin == null) throw new ArgumentNullException("btPin");

            // Sorted by lowest Id first, so index 0 is the entry removed when the list is trimmed.
            var storedDevices =
                                (await storageService.ReadAllFromDatabaseAsync<LastConnectedDevices>()).OrderBy(
                                devices => devices.Id).ToList();

            // A device already stored with the same name and address is left as is; its token and
            // PIN are not updated.
            if (storedDevices.Count(devices => devices.Name == name && devices.Address == address) > 0) return;

            var productName = service.GetProductName();

            //store in new dataset and keep track on values
            LastConnectedDevices newDevice = new LastConnectedDevices
            {
                Address = address,
                Name = name,
                Token = token,
                ProductName = productName,
                BluetoothPin = btPin,
            };
            await storageService.WriteToDatabaseAsync(newDevice);

            // storedDevices is the list read before the write: with 3 stored the new one makes 4
            // and the lowest-Id entry is deleted, leaving 3; with 2 stored the new one makes 3 and
            // nothing is deleted.
            if (storedDevices.ToList().Count > 2)
            {
                await storageService.DeleteFromDatabaseAsync(storedDevices.ElementAt(0));
            }
        }
    }
}
