/*
 * Keeps the shared status bar in step with the Bluetooth link, the device service and the polling
 * service. Any event from these sources leads to Update, which rereads every value from the
 * services, so the order in which events arrive does not matter. Each property raises a change
 * notification through Set, which the bindings on the pages observe.
 */
using System;
using GalaSoft.MvvmLight;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// What the info bar of the pages shows: the battery level and charging the polling reads,
    /// and the connection state of the selected device. One instance serves every page.
    /// </summary>
    public class StatusBarViewModel : ViewModelBase
    {
        private readonly IViennaBluetoothService bluetoothService;
        private readonly ICockpitDeviceService deviceService;
        private readonly ICockpitDevicePollingService pollingService;
        private readonly ITranslationService translationService;
        private readonly IDispatcherService dispatcherService;
        private int batteryPercentage;
        private bool isCharging;
        private bool isOnline;
        private ViennaBluetoothService.ConnectionState connectionState;
        private string statusText;

        public StatusBarViewModel(IViennaBluetoothService bluetoothService, ICockpitDeviceService deviceService,
            ICockpitDevicePollingService pollingService, ITranslationService translationService, IDispatcherService dispatcherService)
        {
            this.bluetoothService = bluetoothService;
            this.deviceService = deviceService;
            this.pollingService = pollingService;
            this.translationService = translationService;
            this.dispatcherService = dispatcherService;

            // All four sources go through OnChanged. The online event's bool is dropped because
            // Update reads AppIsOnline itself.
            bluetoothService.StateChanged += OnChanged;
            deviceService.AppIsOnlineStateChanged += (sender, online) => OnChanged(sender, EventArgs.Empty);
            deviceService.SelectedDeviceChanged += OnChanged;
            pollingService.Polled += OnChanged;
            // This first call runs directly on the constructing thread, so the properties hold
            // real values before any event arrives.
            Update();
        }

        public int BatteryPercentage
        {
            get { return batteryPercentage; }
            private set { Set(ref batteryPercentage, value); }
        }

        public bool IsCharging
        {
            get { return isCharging; }
            private set { Set(ref isCharging, value); }
        }

        /// <summary>
        /// Connected, authenticated and with the device's configuration: the battery is known.
        /// </summary>
        public bool IsOnline
        {
            get { return isOnline; }
            private set { Set(ref isOnline, value); }
        }

        /// <summary>
        /// Connected only when online; connecting while the link is up but not yet authenticated.
        /// </summary>
        public ViennaBluetoothService.ConnectionState ConnectionState
        {
            get { return connectionState; }
            private set { Set(ref connectionState, value); }
        }

        /// <summary>
        /// The selected device's name while online, else what the connection is doing.
        /// </summary>
        public string StatusText
        {
            get { return statusText; }
            private set { Set(ref statusText, value); }
        }

        private void OnChanged(object sender, EventArgs e)
        {
            // Events can be raised off the UI thread. Posting Update to the UI thread keeps
            // property change notifications on the thread the bindings use.
            dispatcherService.InvokeOnUiThread(Update);
        }

        private void Update()
        {
            IsOnline = deviceService.AppIsOnline;
            // For example, offline with the link in Disconnected gives Disconnected, while offline
            // with the link in any other state gives Connecting. Online always gives Connected,
            // whatever the link reports.
            ConnectionState = IsOnline ? ViennaBluetoothService.ConnectionState.Connected
                : bluetoothService.State == ViennaBluetoothService.ConnectionState.Disconnected
                    ? ViennaBluetoothService.ConnectionState.Disconnected
                    : ViennaBluetoothService.ConnectionState.Connecting;
            // Battery values are copied even when offline, so they show whatever the polling last
            // read.
            BatteryPercentage = pollingService.BatteryPercentage;
            IsCharging = pollingService.IsCharging;

            // The selected device is read only from the concrete DeviceService. With any other
            // implementation, device is null and a Connected state gives a null StatusText.
            var device = (deviceService as DeviceService)?.SelectedDevice;
            switch (ConnectionState)
            {
                case ViennaBluetoothService.ConnectionState.Connected:
                    StatusText = device?.CustomName;
                    break;
                case ViennaBluetoothService.ConnectionState.Connecting:
                    StatusText = translationService.TranslateFromAppDb("lbl_connecting");
                    break;
                // ConnectionState is only ever one of three values, so this branch handles
                // Disconnected.
                default:
                    StatusText = translationService.TranslateFromAppDb("nav_device_not_connected");
                    break;
            }
        }
    }
}
