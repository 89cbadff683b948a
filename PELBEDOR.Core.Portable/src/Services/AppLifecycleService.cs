/*
 * Reacts to app lifecycle events for the Bluetooth device link. Going to sleep stops the
 * connection manager and then disconnects. Resuming restarts the connection manager from the
 * disconnected state, but only when a device is configured and demo mode is off. The injected
 * services are stored once and shared by the sleep and resume handlers. A failure while resuming
 * is logged to App Center and sends the user to the device management page. The class also maps
 * the Xamarin.Forms runtime platform to the app's own operating system enum.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Services
{
    /// <inheritdoc />
    /// <summary>
    /// Lifecycle service e.g. disconnects when going to background and reconnects on resume
    /// </summary>
    public class AppLifecycleService : IAppLifecycleService
    {
        private readonly IPelbedorBluetoothService _pelbedorBluetoothService;
        private readonly IPelbedorDeviceService _deviceService;
        private readonly IConnectionManager _connectionManager;
        private readonly IUIStateModel _iuiStateModel;

        public AppLifecycleService(IPelbedorBluetoothService pelbedorBluetoothService, IPelbedorDeviceService deviceService, IConnectionManager connectionManager, IUIStateModel iuiStateModel)
        {
            _pelbedorBluetoothService = pelbedorBluetoothService;
            _deviceService = deviceService;
            _connectionManager = connectionManager;
            _iuiStateModel = iuiStateModel;
        }

        /// <summary>
        /// Nothing is needed on start, so an already completed task is returned and callers can
        /// still await it.
        /// </summary>
        public Task OnStart()
        {
            return Task.FromResult(0);
        }

        public OperatingSystem OperatingSystem
        {
            get
            {
                // Compares the Xamarin.Forms platform string; any platform string other than the
                // four listed yields OsUnkown.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        return OperatingSystem.OsAndroid;
                    case Device.iOS:
                        return OperatingSystem.OsiOS;
                    case Device.UWP:
                        return OperatingSystem.OsUwp;
                    case Device.macOS:
                        return OperatingSystem.OsmacOS;
                    default:
                        return OperatingSystem.OsUnkown;
                }
            }
        }

        public async Task OnSleep()
        {
            // A connection attempt in progress is left untouched; otherwise the manager is stopped
            // before the disconnect is awaited.
            if (_pelbedorBluetoothService.State != PelbedorBluetoothService.ConnectionState.Connecting)
            {
                _connectionManager.StopConnectionManager();
                await _pelbedorBluetoothService.DisconnectAsync(true);
            }
        }

        public async Task OnResume()
        {
            try
            {
                // Only reconnect if a device is configured and the app is not in demo mode
                if (_deviceService.IsConfigured && !_deviceService.InDemoMode)
                {
                    // The UI is disabled before the connection manager starts over from the
                    // disconnected state.
                    _iuiStateModel.IsUIEnabled = false;
                    _connectionManager.StartFromDisconnected();
                }
            }
            catch (Exception e)
            {
                // Any exception from the checks or the restart is tracked as an event and as an
                // error, then the user is routed to the device management page through the service
                // locator.
                Analytics.TrackEvent("AppLifecycleService OnResume " + e.Message);
                Crashes.TrackError(e);
                await CommonServiceLocator.ServiceLocator.Current.GetInstance<IOBNavigationService>()
                    .NavigateTo("Manage Devices");
            }
        }
    }
}
