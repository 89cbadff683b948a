/*
 * Exposes the device commands of the functions pages, each routed through RunAsync, which disables
 * the view, logs any exception, shows a generic failure dialog and re-enables the view. The
 * Supported flags gate the functions on the driver: all three need a driver with a loaded
 * DriverConfig, and muting and deep sleep also depend on the currently selected mode index.
 * Results come back as observable text: MuteState after reading or toggling, HeelHeight after a
 * measurement. ReadMuteStateAsync is public so the mute page can fill MuteState when it appears.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// The device's functions: switching its Bluetooth off, muting it, sending it to deep sleep
    /// and measuring the heel height, each on a page of its own; all but muting are confirmed
    /// first.
    /// </summary>
    public class FunctionsViewModel : CockpitViewModelBase
    {
        private readonly ICockpitDeviceService deviceService;
        private readonly IViennaBluetoothService bluetoothService;
        private readonly IDialogServiceAdapter dialogService;
        private readonly ITranslationService translationService;
        private string muteState;
        private string heelHeight;
        private bool measuring;

        public FunctionsViewModel(ICockpitDeviceService deviceService, IViennaBluetoothService bluetoothService, IDialogServiceAdapter dialogService,
            ITranslationService translationService, IOBNavigationService navigationService)
        {
            this.deviceService = deviceService;
            this.bluetoothService = bluetoothService;
            this.dialogService = dialogService;
            this.translationService = translationService;

            // The navigation service is only captured by this lambda; the page key comes from the
            // view as the command parameter.
            OpenCommand = new RelayCommand<string>(async page => await navigationService.NavigateTo(page));
            // These commands are fire-and-forget; RunAsync catches exceptions, so none escape the
            // async lambdas.
            BluetoothOffCommand = new RelayCommand(async () => await RunAsync(BluetoothOffAsync));
            ToggleMuteCommand = new RelayCommand(async () => await RunAsync(ToggleMuteAsync));
            DeepSleepCommand = new RelayCommand(async () => await RunAsync(DeepSleepAsync));
            HeelHeightCommand = new RelayCommand(async () => await RunAsync(MeasureHeelHeightAsync));
        }

        /// <summary>
        /// The Supported flags are computed on each read and raise no change notification, so the
        /// view sees new values only when it reads them again.
        /// </summary>
        public bool BluetoothOffSupported => bluetoothService.Driver?.DriverConfig != null && bluetoothService.Driver.BluetoothEnabledSupportedByDevice;

        public bool MuteSupported => bluetoothService.Driver?.DriverConfig != null && bluetoothService.Driver.MuteStateSupportedByMode(deviceService.CurrentlySelectedModeIndex);

        public bool DeepSleepSupported => bluetoothService.Driver?.DriverConfig != null && bluetoothService.Driver.SleepModeSupportedByMode(deviceService.CurrentlySelectedModeIndex);

        /// <summary>
        /// The device's mute state as text, read when the mute page appears.
        /// </summary>
        public string MuteState
        {
            get { return muteState; }
            private set { Set(ref muteState, value); }
        }

        /// <summary>
        /// Opens the page of a function by its key.
        /// </summary>
        public RelayCommand<string> OpenCommand { get; }

        public RelayCommand BluetoothOffCommand { get; }

        public RelayCommand ToggleMuteCommand { get; }

        public RelayCommand DeepSleepCommand { get; }

        public RelayCommand HeelHeightCommand { get; }

        /// <summary>
        /// True while the device measures the heel height.
        /// </summary>
        public bool Measuring
        {
            get { return measuring; }
            private set { Set(ref measuring, value); }
        }

        /// <summary>
        /// The heel-height state the device reports after measuring.
        /// </summary>
        public string HeelHeight
        {
            get { return heelHeight; }
            private set { Set(ref heelHeight, value); }
        }

        public async Task ReadMuteStateAsync()
        {
            // Going through RunAsync means a failed read also shows the failure dialog and briefly
            // disables the view.
            await RunAsync(async () => ShowMuteState(await bluetoothService.Driver.GetMuteStateAsync()));
        }

        private void ShowMuteState(bool muted)
        {
            // The bool is turned into translated text through the app database keys for on and
            // off.
            MuteState = translationService.TranslateFromAppDb(muted ? "mute_on" : "mute_off");
        }

        private async Task ToggleMuteAsync()
        {
            await bluetoothService.Driver.ToggleMuteStateAsync();
            // The state is read back from the device after toggling rather than flipped locally,
            // so MuteState shows what the device reports.
            ShowMuteState(await bluetoothService.Driver.GetMuteStateAsync());
        }

        private async Task BluetoothOffAsync()
        {
            if (!await dialogService.ShowConfirmation("msg_confirm_bluetooth_deactivate", "title_dialog_bluetooth_deactivate"))
            {
                return;
            }

            // ToggleBluetoothEnabledAsync reports success as a bool; false shows the generic
            // failure message, while an exception reaches RunAsync.
            if (await bluetoothService.Driver.ToggleBluetoothEnabledAsync())
            {
                await dialogService.ShowMessage("msg_bluetooth_deactivated", "title_dialog_bluetooth_deactivated");
            }
            else
            {
                await dialogService.ShowMessage("lbl_command_failed", "lbl_error");
            }
        }

        private async Task DeepSleepAsync()
        {
            if (!await dialogService.ShowConfirmation("msg_confirm_deepsleep", "title_dialog_deepsleep"))
            {
                return;
            }

            // The sleep mode code is read from the device and passed straight back to activate it;
            // success shows nothing.
            if (!await bluetoothService.Driver.ActivateSleepModeAsync(await bluetoothService.Driver.GetSleepModeCodeAsync()))
            {
                await dialogService.ShowMessage("lbl_command_failed", "lbl_error");
            }
        }

        private async Task MeasureHeelHeightAsync()
        {
            if (!await dialogService.ShowConfirmation("msg_confirm_heelheight", "title_dialog_heelheight"))
            {
                return;
            }

            // Measuring is set only after the confirmation, and the finally block clears it even
            // when a device call throws, before RunAsync reports the error.
            Measuring = true;
            try
            {
                await bluetoothService.Driver.ToggleHeelheightStateAsync();
                // HeelHeight is taken from ToString of this same config state object after
                // GetStatusValueAsync has been awaited with it.
                var state = bluetoothService.Driver.DriverConfig.HeelheightState;
                await bluetoothService.Driver.GetStatusValueAsync(state);
                HeelHeight = state.ToString();
            }
            finally
            {
                Measuring = false;
            }
        }

        /// <summary>
        /// Runs a device call with the view disabled; a failed call is said.
        /// </summary>
        private async Task RunAsync(Func<Task> call)
        {
            ViewEnabled = false;
            try
            {
                await call();
            }
            catch (Exception e)
            {
                OBTrace.LogException(e, nameof(FunctionsViewModel));
                await dialogService.ShowMessage("lbl_command_failed", "lbl_error");
            }
            finally
            {
                // The view is re-enabled after success, and after a failure only once the dialog
                // has been awaited.
                ViewEnabled = true;
            }
        }
    }
}
