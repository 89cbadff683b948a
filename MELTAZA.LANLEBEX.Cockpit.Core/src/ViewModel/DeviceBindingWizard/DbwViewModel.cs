/*
 * Runs the device binding wizard as a state machine over DbwStep. OnAppearing resets everything to
 * Preparation, the Next command with key DeviceList starts the Bluetooth scan, and discovery
 * events fill ListViewItems. Choosing a device moves to PinCode, Connect links to it and sends the
 * PIN, and Register loads the configuration and stores the device. Step is the shared state that
 * gates discovery and selection: devices are only listed, and can only be chosen, while it is
 * DeviceList. Bluetooth events are re-dispatched to the UI thread, and the async void Connect and
 * Register catch their own exceptions, turning them into a dialog or the RegistrationFailed step.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Messages;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel.DeviceBindingWizard
{
    /// <summary>
    /// The device binding wizard: preparation, the found devices (while the scan runs a progress
    /// row ends the list), the device's Bluetooth PIN, consent, loading the device's data, then
    /// finished (the device is stored and selected) or failed with a retry. Cancelling leaves it.
    /// </summary>
    public class DbwViewModel : CockpitViewModelBase
    {
        private readonly ITranslationService translationService;
        private readonly ICockpitDeviceService deviceService;
        private readonly IViennaBluetoothService bluetoothService;
        private readonly IDeviceDatabaseService deviceDatabaseService;
        private readonly IDialogServiceAdapter dialogService;
        private readonly IOBNavigationService navigationService;
        private readonly IDispatcherService dispatcherService;
        private readonly ICockpitDevicePollingService pollingService;
        /// <summary>
        /// A single instance, so DeviceDiscoveryFinished removes exactly the row Next added, and
        /// DeviceFound can count the devices ahead of it.
        /// </summary>
        private readonly DbwListViewProgressIndicator progressIndicator = new DbwListViewProgressIndicator();
        private string title;
        private DbwStep step;
        private OBDevice selectedDevice;
        private string pinCode;
        private bool userHasAgreed;
        private double loadingProgress;

        public event EventHandler NavigationBarTitleChanged;

        public DbwViewModel(ITranslationService translationService, ICockpitDeviceService deviceService, IViennaBluetoothService bluetoothService,
            IDeviceDatabaseService deviceDatabaseService, IDialogServiceAdapter dialogService, IOBNavigationService navigationService,
            IDispatcherService dispatcherService, ICockpitDevicePollingService pollingService)
        {
            this.translationService = translationService;
            this.deviceService = deviceService;
            this.bluetoothService = bluetoothService;
            this.deviceDatabaseService = deviceDatabaseService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
            this.dispatcherService = dispatcherService;
            this.pollingService = pollingService;

            CancelWizardCommand = new RelayCommand(CancelWizard);
            NextCommand = new RelayCommand<string>(Next);
            ConnectCommand = new RelayCommand(Connect);
            // Register is only enabled once UserHasAgreed is true; the UserHasAgreed setter makes
            // the command query this predicate again.
            RegisterCommand = new RelayCommand(Register, () => UserHasAgreed);
            // Completing the wizard does not navigate directly; it asks, through the MvvmLight
            // messenger, for the master-detail page to be rebuilt.
            WizardCompleteCommand = new RelayCommand(() => Messenger.Default.Send(new CreateMasterDetailMessage()));

            // Discovery callbacks are marshalled to the UI thread because they change
            // ListViewItems, which the view is bound to.
            bluetoothService.DeviceDiscovered += (sender, source) => dispatcherService.InvokeOnUiThread(() => DeviceFound(source));
            // When the scan ends the progress row is removed, so the list then holds only devices.
            bluetoothService.DeviceDiscoveryFinished += (sender, e) => dispatcherService.InvokeOnUiThread(() => ListViewItems.Remove(progressIndicator));
        }

        public string Title
        {
            get { return title; }
            private set
            {
                title = value;
                // Raised on every assignment, even when the text is unchanged, so the host can
                // refresh its navigation bar.
                NavigationBarTitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The step shown.
        /// </summary>
        public DbwStep Step
        {
            get { return step; }
            private set { Set(ref step, value); }
        }

        /// <summary>
        /// The found devices, and the progress row while the scan runs.
        /// </summary>
        public ObservableCollection<object> ListViewItems { get; } = new ObservableCollection<object>();

        /// <summary>
        /// The device chosen in the list; choosing one leads to its PIN.
        /// </summary>
        public OBDevice SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                // Null and any selection outside the DeviceList step are ignored, so clearing the
                // list selection or a late tap after moving on cannot change the chosen device.
                if (value == null || Step != DbwStep.DeviceList)
                {
                    return;
                }

                Set(ref selectedDevice, value);
                // The scan stops before the step changes; DeviceFound would drop further results
                // anyway, since Step is no longer DeviceList.
                bluetoothService.StopScan();
                Step = DbwStep.PinCode;
            }
        }

        public string PinCode
        {
            get { return pinCode; }
            set { Set(ref pinCode, value); }
        }

        /// <summary>
        /// The consent; registering waits for it.
        /// </summary>
        public bool UserHasAgreed
        {
            get { return userHasAgreed; }
            set
            {
                Set(ref userHasAgreed, value);
                RegisterCommand.RaiseCanExecuteChanged();
            }
        }

        public double LoadingProgress
        {
            get { return loadingProgress; }
            private set { Set(ref loadingProgress, value); }
        }

        public RelayCommand CancelWizardCommand { get; }

        public RelayCommand<string> NextCommand { get; }

        public RelayCommand ConnectCommand { get; }

        public RelayCommand RegisterCommand { get; }

        public RelayCommand WizardCompleteCommand { get; }

        public void OnAppearing()
        {
            Title = translationService.TranslateFromAppDb("title_dbw_device_setup");
            ListViewItems.Clear();
            // Assigned to the field because the SelectedDevice setter ignores null; no change
            // notification is raised for it.
            selectedDevice = null;
            PinCode = null;
            UserHasAgreed = false;
            LoadingProgress = 0;
            // Re-enables the view and returns to the first step, so each visit starts the wizard
            // afresh.
            ViewEnabled = true;
            Step = DbwStep.Preparation;
        }

        public void OnDisappearing()
        {
            // Leaving the page stops the scan but keeps any Bluetooth link.
            bluetoothService.StopScan();
        }

        private void Next(string nextStep)
        {
            // Only the keys DeviceList and SerialNumber are handled; any other key from the view
            // does nothing.
            switch (nextStep)
            {
                case "DeviceList":
                    ListViewItems.Clear();
                    // The progress row goes in first so it ends the list while results arrive, and
                    // Step is set before StartScan so DeviceFound accepts devices reported right
                    // away.
                    ListViewItems.Add(progressIndicator);
                    Step = DbwStep.DeviceList;
                    bluetoothService.StartScan();
                    break;
                case "SerialNumber":
                    Step = DbwStep.SerialNumber;
                    break;
            }
        }

        /// <summary>
        /// Lists each device of the family once, before the progress row.
        /// </summary>
        private void DeviceFound(IBluetoothDataSource source)
        {
            // A device is skipped when the wizard is no longer on the list step, when
            // ParseBluetoothName returns null for its name, or when its address is already listed.
            if (Step != DbwStep.DeviceList || BluetoothNameParser.ParseBluetoothName(source.Name) == null
                || ListViewItems.OfType<OBDevice>().Any(device => device.Address == source.Address))
            {
                return;
            }

            // The Bluetooth address serves as both DeviceId and Address, and the advertised name
            // as the initial CustomName.
            var found = new OBDevice { DeviceId = source.Address, Address = source.Address, Name = source.Name, CustomName = source.Name };
            // Inserting at the number of devices already listed keeps the progress row last: with
            // [A, B, progress] the count is 2, giving [A, B, C, progress]; once the row is gone
            // the same index appends.
            ListViewItems.Insert(ListViewItems.OfType<OBDevice>().Count(), found);
        }

        /// <summary>
        /// Links to the chosen device (once, letting go of another one) and sends the PIN; a refused
        /// PIN is said and can be entered again.
        /// </summary>
        private async void Connect()
        {
            // The view stays disabled while connecting and sending the PIN, and is re-enabled on
            // every exit path below.
            ViewEnabled = false;
            try
            {
                // A link to a different device is closed first, with polling stopped before
                // disconnecting.
                if (bluetoothService.State != ViennaBluetoothService.ConnectionState.Disconnected && bluetoothService.DeviceAddress != SelectedDevice.Address)
                {
                    pollingService.Stop();
                    await bluetoothService.DisconnectAsync();
                }

                // Connecting is skipped only when already connected, which after the block above
                // means connected to the chosen device; a false result from ConnectAsync ends here
                // with a dialog.
                if (bluetoothService.State != ViennaBluetoothService.ConnectionState.Connected
                    && !await bluetoothService.ConnectAsync(SelectedDevice.Address))
                {
                    ViewEnabled = true;
                    await dialogService.ShowMessage("msg_device_connection_failed", "title_dialog_connect");
                    return;
                }

                // A missing PIN is sent as an empty string rather than null.
                var result = await bluetoothService.SendPinAsync(PinCode ?? string.Empty);
                ViewEnabled = true;
                // Only an explicit Failed result keeps the user on the PIN step, with the entry
                // cleared for another try; any other result moves on.
                if (result.Result == AuthenticationResultType.Failed)
                {
                    PinCode = null;
                    await dialogService.ShowMessage("msg_invalid_pin_code", "lbl_error");
                    return;
                }

                Step = DbwStep.SerialNumber;
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(DbwViewModel));
                ViewEnabled = true;
                // After an exception the link is closed, so the next attempt starts from a
                // disconnected state.
                await bluetoothService.DisconnectAsync();
                await dialogService.ShowMessage("msg_device_connection_failed", "title_dialog_connect");
            }
        }

        /// <summary>
        /// Loads the device's data and stores it as the selected device; a failure leads to the
        /// retry step.
        /// </summary>
        private async void Register()
        {
            // The loading step is shown before anything is awaited.
            Step = DbwStep.LoadingData;
            try
            {
                // Progress values are marshalled to the UI thread and divided by 100 before being
                // stored in LoadingProgress; a false result leads to RegistrationFailed, as does
                // any exception below.
                if (!await bluetoothService.AuthenticateAndLoadConfigAsync(progress => dispatcherService.InvokeOnUiThread(() => LoadingProgress = progress / 100)))
                {
                    Step = DbwStep.RegistrationFailed;
                    return;
                }

                // Every stored device is saved as not selected first, so SelectedDevice, saved
                // afterwards with IsSelected set, is the one marked selected.
                foreach (var stored in await deviceDatabaseService.GetDevicesAsync())
                {
                    stored.IsSelected = false;
                    await deviceDatabaseService.SaveDeviceAsync(stored);
                }

                SelectedDevice.IsSelected = true;
                // The token obtained during authentication is stored with the device.
                SelectedDevice.Token = bluetoothService.Token;
                await deviceDatabaseService.SaveDeviceAsync(SelectedDevice);

                // After saving, the device service is asked for the selected device with true;
                // when it is the concrete CockpitDeviceService it is also refreshed and its online
                // state updated.
                await deviceService.GetSelectedDevice(true);
                if (deviceService is CockpitDeviceService cockpitDeviceService)
                {
                    await cockpitDeviceService.RefreshSelectedDeviceAsync();
                    cockpitDeviceService.UpdateOnlineState();
                }

                // Polling starts only after the device is stored, and Finished is the only step in
                // which CancelWizard keeps the link.
                pollingService.Start();
                Step = DbwStep.Finished;
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(DbwViewModel));
                Step = DbwStep.RegistrationFailed;
            }
        }

        /// <summary>
        /// Leaves the wizard; a device linked but not bound is let go.
        /// </summary>
        private async void CancelWizard()
        {
            bluetoothService.StopScan();
            // The link is closed only if it belongs to the device chosen in this wizard and
            // binding did not finish, so an already bound device stays connected.
            if (SelectedDevice != null && bluetoothService.DeviceAddress == SelectedDevice.Address && Step != DbwStep.Finished)
            {
                await bluetoothService.DisconnectAsync();
            }

            // Navigates home when no device is selected afterwards, otherwise to the device
            // management page.
            await navigationService.NavigateTo(await deviceService.GetSelectedDevice(false) == null ? "HOME_PAGE" : "MANAGE_COMPONENTS");
        }
    }
}
