using System;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;

namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// The selected device as the connected UNE driver reports it. Until a device configuration is
    /// loaded the support flags are true, so the menu shows the lines and only disables them.
    /// </summary>
    public class CockpitDeviceService : DeviceService, ICockpitDeviceService
    {
        private readonly IViennaBluetoothService bluetoothService;
        private bool appIsOnline;
        private int currentlySelectedModeIndex;

        public event EventHandler<bool> AppIsOnlineStateChanged;

        public event EventHandler CurrentlySelectedModeIndexChanged;

        public CockpitDeviceService(IViennaBluetoothService bluetoothService, IDeviceDatabaseService deviceDatabaseService)
            : base(deviceDatabaseService)
        {
            this.bluetoothService = bluetoothService;
            bluetoothService.StateChanged += (sender, e) => UpdateOnlineState();
        }

        private IUneDeviceDriver Driver => bluetoothService.Driver;

        /// <summary>
        /// Connected, authenticated and with a loaded device configuration.
        /// </summary>
        public bool AppIsOnline => appIsOnline;

        public int CurrentlySelectedModeIndex
        {
            get { return currentlySelectedModeIndex; }
            set
            {
                if (currentlySelectedModeIndex == value)
                {
                    return;
                }

                currentlySelectedModeIndex = value;
                CurrentlySelectedModeIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool StatesSupportedByDevice => Driver?.DriverConfig?.AllStates == null || Driver.DriverConfig.AllStates.Count > 0;

        public bool HeelheightStateSupportedByDevice => Driver?.DriverConfig != null && Driver.HeelheightStateSupportedByDevice;

        /// <summary>
        /// Mode indexes outside 0 to 5 are the device's safety modes.
        /// </summary>
        public bool CurrentModeIsSafetyMode()
        {
            return CurrentlySelectedModeIndex < 0 || CurrentlySelectedModeIndex > 5;
        }

        public bool SettingsSupportedByDevice()
        {
            return Driver?.DriverConfig?.AllSliders == null || Driver.DriverConfig.AllSliders.Count > 0;
        }

        public bool FunctionsSupportedByDevice()
        {
            var config = Driver?.DriverConfig;
            if (config?.Modes == null)
            {
                return true;
            }

            return Driver.MuteStateSupportedByDevice || Driver.BluetoothEnabledSupportedByDevice
                   || config.Modes.Values.Any(mode => mode.DeepSleep);
        }

        public bool FunctionsSupportedByMode(int modeIndex)
        {
            var config = Driver?.DriverConfig;
            if (config?.Modes == null || !config.Modes.TryGetValue(modeIndex, out var mode))
            {
                return false;
            }

            return Driver.MuteStateSupportedByMode(modeIndex) || Driver.SleepModeSupportedByMode(modeIndex) || mode.DeactivateBluetooth;
        }

        /// <summary>
        /// Copies what the connected device reports (language caption, versions, current mode)
        /// into the selected device, stores it and reports the changed device.
        /// </summary>
        public async Task RefreshSelectedDeviceAsync()
        {
            var device = await GetSelectedDevice(false);
            if (device == null || Driver?.DriverConfig == null)
            {
                return;
            }

            device.Language = Driver.DriverConfig.Language;
            device.FirmwareVersion = await Driver.FirmwareVersionReadAsync();
            device.RulesetVersion = await Driver.RulesetVersionReadAsync();
            await deviceDatabaseService.SaveDeviceAsync(device);
            CurrentlySelectedModeIndex = await Driver.GetModeAsync();
            OnSelectedDeviceChanged();
        }

        /// <summary>
        /// Reports a change of the online state; the device's configuration decides, as it is loaded
        /// only after authentication.
        /// </summary>
        public void UpdateOnlineState()
        {
            var online = bluetoothService.State == ViennaBluetoothService.ConnectionState.Connected
                         && Driver != null && Driver.IsAuthenticated && Driver.DriverConfig != null;
            if (online == appIsOnline)
            {
                return;
            }

            appIsOnline = online;
            AppIsOnlineStateChanged?.Invoke(this, online);
        }
    }
}
