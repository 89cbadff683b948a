/*
 * Drives device selection: it scans for Bluetooth devices, lists unstored ones whose names start
 * with an allowed prefix, shows up to two recently connected devices from storage, and connects to
 * the one picked. OnAppearing awaits the storage read before scanning, since the static
 * storedDevices list it fills lets IsStoredDevice hide known devices. ConnectToDevice blocks
 * parallel attempts with isConnectionInProgress, races the connection task against a cancellable
 * dialog, and on failure picks its message from lastConnectionError, which is set inside that
 * task. Known devices reconnect with their stored token and go on to setup, while new devices
 * connect plainly and go to PIN input.
 */
using System;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.Storage.Core;
using System.Collections.Generic;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Exceptions;
using PELBEDOR.Core.Portable.Adapter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Security.Data;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class ManageDevicesViewModel : WizardControlTemplateViewModel
    {
        /// <summary>
        /// Reason the last attempt failed. StartConnectionTask or ConnectToKnownDevice sets it, and
        /// ConnectToDevice reads it to pick the error dialog; NoError leads to the generic message.
        /// </summary>
        private enum ConnectionError
        {
            NoError,
            Xmlread,
            CompatibilityError
        }

        private readonly IStorageService storageService;
        /// <summary>
        /// Static, so it is shared by all instances and by the static IsStoredDevice. It is null
        /// until the first successful storage read and keeps its earlier value if a later read
        /// throws SQLiteException.
        /// </summary>
        private static List<LastConnectedDevices> storedDevices;
        private readonly IPelbedorBluetoothService btService;
        private readonly IModelManager modelManager;
        private readonly IUserManagementService userManager;
        private readonly IFormsDevice formsDevice;
        private RelayCommand<PelbedorBluetoothManagement> connectCommand;
        private readonly IDirectPageNavigationPermissionService directPageNavigationService;
        private readonly ISystemService systemService;
        private readonly IBluetoothAdapterService bluetoothAdapterService;
        private readonly IAppLifecycleService appLifeCycleService;        
        /// <summary>
        /// Reset to NoError at the start of every attempt, so an earlier attempt's reason is never
        /// reported again.
        /// </summary>
        private ConnectionError lastConnectionError;
        /// <summary>
        /// Set for the whole attempt in ConnectToDevice and cleared on each exit path there and in
        /// OnDisappearing; taps arriving while it is true return at once.
        /// </summary>
        private bool isConnectionInProgress;

        /// <summary>
        /// Devices holds the current scan's results and is cleared before each scan;
        /// LastTwoConnectedDevices holds at most two stored entries, is rebuilt by InitDatabase and
        /// is cleared when the page is left.
        /// </summary>
        public ObservableCollection<PelbedorBluetoothManagement> Devices { get; set; } = new ObservableCollection<PelbedorBluetoothManagement>();
        public ObservableCollection<PelbedorBluetoothManagement> LastTwoConnectedDevices { get; set; } = new ObservableCollection<PelbedorBluetoothManagement>();

        public ManageDevicesViewModel(IStorageService storageService, IOBNavigationService navService,
                                      IPelbedorBluetoothService btService, IPelbedorDeviceService service,
                                      IOBDialogService dialogService, ITranslator translator,
                                      IConnectionManager connectionManager, IModelManager modelManager,
                                      IValidationService validationService, IWizardViewModel wizardViewModel,
                                      IUIStateModel iuiStateModel, IUserManagementService userManager,
                                      IDirectPageNavigationPermissionService directPageNavigationService,
                                      IFormsDevice formsDevice, ISystemService systemService,
                                      IBluetoothAdapterService bluetoothAdapterService,
                                      IBurgerMenuStatesService burgerMenuStates,
                                      IKeyboardService keyboardService,
                                      IUserManagementService userManagement,
                                      IAppLifecycleService appLifeCycleService) : base(connectionManager,
                                                                              dialogService,
                                                                              validationService,
                                                                              translator, navService,
                                                                              wizardViewModel,
                                                                              service,
                                                                              iuiStateModel,
                                                                              burgerMenuStates,
                                                                              keyboardService,
                                                                              userManagement)
        {
            this.btService = btService;
            this.storageService = storageService;
            this.modelManager = modelManager;
            this.userManager = userManager;
            this.formsDevice = formsDevice;
            this.systemService = systemService;
            this.bluetoothAdapterService = bluetoothAdapterService;
            this.appLifeCycleService = appLifeCycleService;
            this.directPageNavigationService = directPageNavigationService;

            // Subscribed once in the constructor, not per page visit; the discovery handler posts
            // its list changes to the main thread.
            btService.DeviceDiscovered += BtModel_DeviceDiscovered;
            btService.DeviceDiscoveryFinished += BtModel_DeviceDiscoveryFinished;
            btService.StateChanged += BtModel_StateChanged;
            isConnectionInProgress = false;

            OnAppearing = async () =>
            {
                // IdleSettings(true) is applied on each appearing; ConnectToDevice passes false
                // during an attempt and true again when the attempt fails.
                systemService.IdleSettings(true);
                // Awaited, so the scan below reports devices only once the stored list is loaded
                // and IsStoredDevice filters them.
                await InitPage();
                this.wizardViewModel.ChangeSelection(navService.CurrentPageKey);

                // If no connection is established on the page, set the device status to inactive.
                if (!this.service.CanSendCommands && !this.connectionManager.Reconnecting)
                {
                    this.wizardViewModel.SetActiveStates();
                }
                // Added on each appearing and removed in OnDisappearing, so the handler is
                // attached only once while the page is shown.
                this.wizardViewModel.PageChangeRequested += WizardViewModel_PageChangeRequested;
                // IsDemo is computed from the service and raises no notification of its own, so it
                // is raised here on each appearing.
                RaisePropertyChanged(nameof(IsDemo));
                try
                {
                    // Asks to enable location only when it is off, and shows the explanation only
                    // if that request returns false. Any exception is logged and the page goes on
                    // to the Bluetooth check.
                    if (!this.systemService.IsLocationEnabled && !await this.systemService.RequestEnableLocationAsync())
                    {
                        await this.dialogService.ShowError(translator.Translate("explain_location_permission_message"), translator.Translate("explain_location_permission_title"), translator.Translate("str_ok"));
                    }
                }
                catch (Exception ex)
                {
                    Analytics.TrackEvent("ManageDevicesViewModel " + ex.Message);
                    Crashes.TrackError(ex);
                }

                try
                {
                    // A failing Bluetooth enable dialog never stops the scan below. Only on iOS,
                    // when the exception message contains the given text, is a translated hint
                    // about enabling Bluetooth shown.
                    await this.bluetoothAdapterService.ShowBluetoothEnableDialog();
                }
                catch (Exception ex)
                {
                    Analytics.TrackEvent("ManageDevicesViewModel " + ex.Message);
                    Crashes.TrackError(ex);
                    if (appLifeCycleService.OperatingSystem == Services.OperatingSystem.OsiOS && ex.Message.Contains("This feature is not available on iOS"))
                    {
                        await this.dialogService.ShowError(translator.Translate("msg_show_enable_bluetooth"), translator.Translate("msg_show_enable_bluetooth_title"), translator.Translate("str_ok"), null);
                    }
                }

                // Runs last, after storedDevices is loaded and location and Bluetooth were asked
                // for.
                StartScanForDevices();
            };

            OnDisappearing = () =>
            {
                // Resets the guard, so taps on the next visit are accepted even if an earlier
                // attempt is still running.
                isConnectionInProgress = false;
                btService.StopScan();
                this.wizardViewModel.PageChangeRequested -= WizardViewModel_PageChangeRequested;

                // InitDatabase refills this list on the next appearing.
                LastTwoConnectedDevices.Clear();
            };
        }

        private async Task InitPage()
        {
            await InitDatabase();
        }

        private void StartScanForDevices()
        {
            // Clearing first keeps only devices found by this scan in the list.
            Devices.Clear();
            btService.StartScan();
        }

        /// <summary>
        /// Reads all <see cref="LastConnectedDevices"/> from <see cref="IStorageService"/>.
        /// </summary>
        private async Task InitDatabase()
        {
            try
            {
                // Highest Id first, and only the first two entries with both address and name are
                // shown. Example: stored Ids 7, 6, 5 where 6 has no name shows 7 and 5.
                storedDevices = (await storageService.ReadAllFromDatabaseAsync<LastConnectedDevices>()).OrderByDescending(devices => devices.Id).ToList();
                var counter = 0;
                if (storedDevices != null)
                {
                    // Cleared on the calling thread, while the adds below are posted to the main
                    // thread and run later.
                    LastTwoConnectedDevices.Clear();
                    foreach (LastConnectedDevices item in storedDevices)
                    {
                        // Counts devices added, so entries without address or name are skipped.
                        if (counter > 1)
                        {
                            // Reached once two entries were added, since counter is 2 then.
                            break;
                        }
                        if (!string.IsNullOrEmpty(item.Address) && !string.IsNullOrEmpty(item.Name))
                        {
                            // Posted to the main thread, as is the change of
                            // LastTwoConnectedDevicesListIsNotEmpty below, which follows the adds.
                            formsDevice.BeginInvokeOnMainThread(() => LastTwoConnectedDevices.Add(new PelbedorBluetoothManagement(item)));
                            counter++;
                        }
                    }
                    formsDevice.BeginInvokeOnMainThread(() => RaisePropertyChanged(() => LastTwoConnectedDevicesListIsNotEmpty));
                }
            }
            catch (SQLite.SQLiteException ex)
            {
                // Only SQLiteException is caught; storedDevices then keeps the value from an
                // earlier read.
                Analytics.TrackEvent("InitDatabase ManageDevicesViewModel SQLiteException " + ex.Message);
                Crashes.TrackError(ex);
            }
        }
        //Called when page will be show.  
        public Action OnAppearing { get; set; }
        //Called when page will be left.  
        public Action OnDisappearing { get; set; }

        private void BtModel_StateChanged(object sender, EventArgs e)
        {
            // Example: a device named X in state Connected yields "X Connected". Set on whatever
            // thread raises the event, without posting to the main thread.
            Status = btService.DeviceName + " " + btService.State;
        }

        /// <summary>
        /// Empty handler; the end of discovery changes nothing on this page.
        /// </summary>
        private static void BtModel_DeviceDiscoveryFinished(object sender, EventArgs e)
        {
        }

        private void BtModel_DeviceDiscovered(object sender, IBluetoothDataSource device)
        {
            try
            {
                // All list work runs on the main thread. The try covers only the posting; an
                // exception inside the lambda is raised later, outside this handler.
                formsDevice.BeginInvokeOnMainThread(() =>
                {
                    // A device reported again with the same address and name is ignored, so each
                    // appears once per scan.
                    if (Devices.FirstOrDefault(deviceInList => deviceInList.Address == device.Address && deviceInList.Name == device.Name) != null)
                    {
                        return;
                    }
                    // Stored devices, matched by address only, are left out of the list, including
                    // stored ones not among the two shown in LastTwoConnectedDevices.
                    if (IsPelbedorDevice(device) && !IsStoredDevice(device))
                    {
                        Devices.Add(new PelbedorBluetoothManagement(device));
                    }
                });
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("BtModel_DeviceDiscovered " + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        private string status = "";
        public string Status
        {
            get => status;
            private set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public bool IsDemo => this.service.InDemoMode;

        /// <summary>
        /// Computed from Count; InitDatabase raises its change after posting the adds.
        /// </summary>
        public bool LastTwoConnectedDevicesListIsNotEmpty => LastTwoConnectedDevices.Count > 0;

        /// <summary>
        /// Created on first read. CanConnect always returns true, so repeated taps are filtered by
        /// isConnectionInProgress inside ConnectToDevice instead.
        /// </summary>
        public RelayCommand<PelbedorBluetoothManagement> ConnectCommand => connectCommand ?? (connectCommand = new RelayCommand<PelbedorBluetoothManagement>(async management => await ConnectToDevice(management), CanConnect));
        /// <summary>
        /// Matched with StartsWith as literal text; the brackets are not a pattern.
        /// </summary>
        private readonly List<string> allowedPelbedorDeviceIdentificationNamePrefixes = new List<string> 
        {
            "OB_17KO1[3]", 
            "OB_17KO1=L[3]",
            "OB_17KO1=R[3]"
        }; 

        /// <summary>
        /// Returns true at the first prefix the name starts with; a null name never matches, so the
        /// result stays false.
        /// </summary>
        private bool IsPelbedorDevice(IVirtualDataSource device)
        {
            var res = false;
            foreach (var allowedPrefix in allowedPelbedorDeviceIdentificationNamePrefixes)
            {
                if (device.Name != null)
                {
                    res = device.Name.StartsWith(allowedPrefix);
                    if (res)
                    {
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Matches by address only, unlike the name-and-address checks in the scan handler and
        /// StartConnectionTask. While storedDevices is null, every allowed device counts as new. An
        /// analytics event is sent on each call.
        /// </summary>
        private static bool IsStoredDevice(IBluetoothDataSource device)
        {

            if (storedDevices != null)
            {
                Analytics.TrackEvent("IsStoredDevice true");
                return storedDevices.FirstOrDefault(storedDevice =>
                                                        // The device can be filtered by the Address, since this is uniquely assigned to a device.
                                                        storedDevice.Address == device.Address) != null;
            }

            Analytics.TrackEvent("IsStoredDevice false");
            return false;

        }

        private static bool CanConnect(PelbedorBluetoothManagement arg) => true;

        /// <summary>
        /// Runs one connection attempt from start to finish. The three early returns happen before
        /// menu entries are disabled, so they leave the menu as it was; every later path, success,
        /// failure or exception, reaches SetEnableAllEntries(true) at the end.
        /// </summary>
        public async Task ConnectToDevice(PelbedorBluetoothManagement pelbedorBluetoothManagement)
        {
            try
            {
                // Ignores taps while another attempt is running, including its Bluetooth check.
                if (isConnectionInProgress)
                {
                    return;
                }

                isConnectionInProgress = true;
                // Scanning stops for the attempt and is restarted only when the attempt fails.
                btService.StopScan();
                try
                {
                    await bluetoothAdapterService.ShowBluetoothEnableDialog();
                }
                catch (Exception ex)
                {
                    Analytics.TrackEvent("ConnectToDevice " + ex.Message);
                    Crashes.TrackError(ex);
                    if (appLifeCycleService.OperatingSystem == Services.OperatingSystem.OsiOS && ex.Message.Contains("This feature is not available on iOS"))
                    {
                        await dialogService.ShowError(translator.Translate("msg_show_enable_bluetooth"), translator.Translate("msg_show_enable_bluetooth_title"), translator.Translate("str_ok"), null);
                    }
                    // Guard cleared before returning, since no connection was started.
                    isConnectionInProgress = false;
                    return;
                }

                // Connecting state of the picked list item, reset on every path below.
                pelbedorBluetoothManagement.IsConnecting = true;

                // The old connection and connection manager are shut down first, so the new
                // attempt starts from a disconnected link.
                systemService.IdleSettings(false);
                connectionManager.StopConnectionManager();
                await btService.DisconnectAsync(false);
                // If the old link is still up after the disconnect, the attempt ends here.
                if (btService.State == PelbedorBluetoothService.ConnectionState.Connected)
                {
                    systemService.IdleSettings(true);
                    pelbedorBluetoothManagement.IsConnecting = false;
                    isConnectionInProgress = false;
                    return;
                }

                burgerMenuStates.SetEnableAllEntries(false);
                // Prevents possible duplicate navigation
                this.directPageNavigationService.IsCalibrated = false;
                this.directPageNavigationService.ValidUserParametersAreSet = false;
                lastConnectionError = ConnectionError.NoError;

                // Cancel calls the registered callback synchronously, which starts
                // DisconnectHardAndSafe without waiting for it; StartConnectionTask and its
                // helpers also check the token themselves.
                var connectCancelationSource = new CancellationTokenSource();

                // Dirty but necessary because exceptions can not be returned between threads without them being wrapped in an AggregateException
                connectCancelationSource.Token.Register(async () =>
                {
                    await btService.DisconnectHardAndSafe();
                });

                await Task.Delay(150);
                // Start connection task
                var connectTask = StartConnectionTask(pelbedorBluetoothManagement, connectCancelationSource.Token);

                // Dialog task
                var dialogTask = dialogService.ShowCustomDialog("connectToDeviceDialog");

                // Stays Positive unless the dialog closes first with another result; Negative
                // means the user cancelled.
                var dialogWasCanceled = DialogResult.Positive;

                // Let both run and await until one of the two is done
                if (await Task.WhenAny(connectTask, DialogWrapper(dialogTask)) != connectTask)
                {
                    // The dialog closed first. DialogWrapper only turns the dialog task into a
                    // Task<bool> so both fit one WhenAny call. On Negative the token is cancelled,
                    // and either way the code below still waits for connectTask to end.
                    dialogWasCanceled = await dialogTask;
                    if (dialogWasCanceled == DialogResult.Negative)
                    {
                        connectCancelationSource.Cancel(false);
                    }
                }
                else
                {
                    // The connection finished first, so the still-open dialog is closed and its
                    // result is never read, which leaves dialogWasCanceled Positive.
                    dialogService.CloseDialog();
                }

                // Awaited in every case, so the result and the cleanup below come only after the
                // connection task has ended.
                var result = await connectTask;

                // connect was not sucessful abort plundgin procedure, let user know something went wrong and clean up
                if (!result && dialogWasCanceled == DialogResult.Positive)
                {
                    // Example: an XmlReadtimeoutException in StartConnectionTask sets Xmlread and
                    // brings up the XML read dialog; a user cancel (Negative) shows no dialog at
                    // all.
                    if (lastConnectionError == ConnectionError.Xmlread)
                    {
                        await dialogService.ShowDialog(translator.Translate("message_bt_connection_failed"), translator.Translate("err_xml_read"), null, translator.Translate("str_ok"), null, false, false, false);
                    }
                    else if (lastConnectionError == ConnectionError.CompatibilityError)
                    {
                        await dialogService.ShowError(translator.Translate("err_ruleset_emb_incompatibility"), translator.Translate("btn_close_connection"), translator.Translate("str_ok"), null);
                    }
                    else
                    {
                        await dialogService.ShowError("", translator.Translate("message_bt_connection_failed"), translator.Translate("str_ok"), null);
                    }
                }
                // Cleanup covers both failure and user cancel: stop the connection manager,
                // disconnect, scan again and restore IdleSettings(true).
                if (!result)
                {
                    Analytics.TrackEvent("Connect was Canceled or went wrong, disconnecting...");

                    connectionManager.StopConnectionManager();
                    await btService.DisconnectAsync(false);
                    btService.StartScan();
                    systemService.IdleSettings(true);
                }

                pelbedorBluetoothManagement.IsConnecting = false;

                isConnectionInProgress = false;
            }
            catch (Exception ex)
            {
                // Same cleanup as a failed attempt, plus the generic failure dialog; the guard and
                // item flag are cleared before that dialog is awaited.
                Analytics.TrackEvent("Exception: Connect was Canceled or went wrong " + ex.Message);
                Crashes.TrackError(ex);
                connectionManager.StopConnectionManager();
                await btService.DisconnectAsync(false);
                btService.StartScan();
                systemService.IdleSettings(true);
                pelbedorBluetoothManagement.IsConnecting = false;
                isConnectionInProgress = false;
                await dialogService.ShowError("", translator.Translate("message_bt_connection_failed"), translator.Translate("str_ok"), null);
            }
            // Reached after a finished attempt or the catch block, and re-enables the menu entries
            // disabled above.
            burgerMenuStates.SetEnableAllEntries(true);
        }

        /// <summary>
        /// Always yields true and only marks completion; the dialog's own result is read from
        /// dialogTask.
        /// </summary>
        private static async Task<bool> DialogWrapper(Task<DialogResult> dialogTask)
        {
            await dialogTask;
            return true;
        }

        private async Task<bool> Connect(PelbedorBluetoothManagement pelbedorBluetoothManagement)
        {
            // Connects through the discovered Source when there is one, otherwise by address. No
            // token is passed, so a cancel is noticed only after the call returns.
            if (pelbedorBluetoothManagement.Source != null)
            {
                return await btService.ConnectAsync(pelbedorBluetoothManagement.Source);
            }

            return await btService.ConnectAsync(pelbedorBluetoothManagement.Address);
        }

        private async Task<bool> StartConnectionTask(PelbedorBluetoothManagement pelbedorBluetoothManagement, CancellationToken ct)
        {
            try
            {
                // A device is known only when a stored record matches both name and address;
                // otherwise the new-device path runs.
                var storedDevice = await storageService.ReadFromDatabaseAsync<LastConnectedDevices>(e => e.Name == pelbedorBluetoothManagement.Name && e.Address == pelbedorBluetoothManagement.Address);

                // Cancelled during the lookup, so no connect is started.
                if (ct.IsCancellationRequested)
                {
                    return false;
                }

                if (storedDevice == null)
                {
                    return await ConnectToNewDevice(pelbedorBluetoothManagement, ct);
                }
                return await ConnectToKnownDevice(storedDevice, pelbedorBluetoothManagement, ct);
            }
            catch (Exception ex)
            {
                // Every exception ends as false, including the cancellation thrown by Task.Delay
                // in ConnectToKnownDevice. Only an XML read timeout or a message containing "Root
                // element is missing" sets Xmlread; other errors leave NoError and the generic
                // message.
                Analytics.TrackEvent("Exception: StartConnectionTask failed " + ex.Message);
                Crashes.TrackError(ex);
                if (ex.Message.Contains("Root element is missing") || ex is XmlReadtimeoutException)
                {
                    lastConnectionError = ConnectionError.Xmlread;
                }
                return false;
            }
        }

        private async Task<bool> ConnectToKnownDevice(LastConnectedDevices knownDevice, PelbedorBluetoothManagement pelbedorBluetoothManagement, CancellationToken ct)
        {
            // When the picked address equals the one btService reports as its device, the attempt
            // waits 4 s first; a cancel during the wait throws, and StartConnectionTask returns
            // false.
            if (pelbedorBluetoothManagement.Address == btService.DeviceAddress)
            {
                await Task.Delay(4000, ct);
            }
            // Connects with the token stored for the known device, passing the cancellation token
            // along.
            var connected = await btService.ConnectAsync(knownDevice.Address, knownDevice.Token, ct);

            if (ct.IsCancellationRequested)
            {
                return false;
            }

            if (!connected)
            {
                return false;
            }

            // Authentication gets 5000 ms. The callback deletes the stored record unless
            // cancellation was requested; when it runs is decided by the service.
            await service.AuthenticateAndLoadConfig(TimeSpan.FromMilliseconds(5000), ct,
                async () =>
                {
                    if (!ct.IsCancellationRequested)
                    {
                        await storageService.DeleteFromDatabaseAsync(knownDevice);
                    }
                });

            // An incompatible device ends the attempt with CompatibilityError, which gets its own
            // dialog in ConnectToDevice.
            if (!await service.CheckCiCompatibility())
            {
                lastConnectionError = ConnectionError.CompatibilityError;
                Analytics.TrackEvent("ConnectionError CompatibilityError");
                return false;
            }

            // Strategy and user name are written only when login data exists for the current user
            // id; otherwise both writes are skipped.
            var loginData = await storageService.ReadFromDatabaseAsync<LoginData>(e => e.Id == userManager.CurrentlyRegisteredUserId);
            if (loginData != null)
            {
                // Instructors, whose unlock PIN gave the highest priority (Priority0), get
                // strategy 1, everyone else 0.
                var userprio = loginData.Priority == UnlockPinResult.Priority0 ? (byte)1 : (byte)0;
                await service.WriteServiceStrategy(userprio, TimeSpan.FromMilliseconds(5000), ct);
                await service.SetUserDataAsync(loginData.UserName, TimeSpan.FromMilliseconds(5000), ct);
            }

            if (ct.IsCancellationRequested)
            {
                return false;
            }
            // update ProductName in database:
            knownDevice.ProductName = service.GetProductName();
            // Writes the record back with the product name just read from the device.
            await storageService.WriteToDatabaseAsync(knownDevice);

            // Models are filled from the device's driver config before the connection manager
            // starts.
            modelManager.DriverConfigToModels(service.DriverConfig);
            await modelManager.NonSliderInfoToModels(service);

            connectionManager.StartConnectionManager();

            wizardViewModel.ChangeSelection(0);

            // A cancel this late still returns false, and ConnectToDevice then stops the
            // connection manager that was just started.
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            pelbedorBluetoothManagement.IsConnecting = false;
            // Posted to the main thread and not awaited, so true is returned before the beep and
            // the page change finish.
            formsDevice.BeginInvokeOnMainThread(async () =>
            {
                await service.BeepForSetup();
                await navService.NavigateTo("User Information");
            });
            return true;
        }

        private async Task<bool> ConnectToNewDevice(PelbedorBluetoothManagement pelbedorBluetoothManagement, CancellationToken ct)
        {
            var connected = await Connect(pelbedorBluetoothManagement);
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            if (!connected)
            {
                return false;
            }

            if (ct.IsCancellationRequested)
            {
                return false;
            }

            pelbedorBluetoothManagement.IsConnecting = false;
            // New devices go on to the PIN input page; nothing is written to storage on this path.
            formsDevice.BeginInvokeOnMainThread(async () => await navService.NavigateTo("Bluetooth Pin Input"));
            return true;
        }
    }
}
