/*
 * Drives the status bar from the Bluetooth connection state. When the device connects, the bar
 * shows the trimmed device name and a background loop starts. Every PollingInterval milliseconds
 * the loop reads battery level, charging state and mode from the device. A disconnect cancels the
 * loop through the shared CancellationTokenSource, and the pollingServiceIsRunning flag stops a
 * second loop from starting. When the device reports safety mode, a translated suffix is added in
 * orange bold. StateChanged events and the constructor both queue UpdateStatusBar on the main
 * thread.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Models;
using GalaSoft.MvvmLight;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class StatusBarViewModel : ViewModelBase
    {
        private CancellationTokenSource cancellationTokenSourcePollingService;
        /// <summary>
        /// True while a polling loop is running. StartStatusPollingServiceAsync and
        /// StopPollingService both use it as a guard.
        /// </summary>
        private bool pollingServiceIsRunning;
        /// <summary>
        /// Separator placed between the device name and the safe-mode label.
        /// </summary>
        private const string PELBEDOR_STATUSBAR_SAFEMODE_PREFIX = " − ";

        private PelbedorBluetoothService.ConnectionState connectionState;
        private bool isDeviceCharging;
        private string statusText;
        private Xamarin.Forms.Color statusTextColor;
        private Xamarin.Forms.FontAttributes statusBarTextFontAttributes;
        private int batteryPercentage;
        private bool safeModeIsActive;


        private readonly IPelbedorBluetoothService pelbedorBluetoothService;
        private readonly IUneDeviceDriverFull uneAdminDeviceDriverAdapter;
        private readonly ITranslator translator;
        private readonly IPelbedorDeviceService service;
        private readonly IDelayService delayService;
        private readonly IFormsDevice formsDevice;

        public PelbedorBluetoothService.ConnectionState ConnectionState
        {
            get => connectionState;
            set
            {
                connectionState = value;
                RaisePropertyChanged(() => ConnectionState);
            }
        }


        public bool IsDeviceCharging
        {
            get => isDeviceCharging;
            set
            {
                isDeviceCharging = value;
                RaisePropertyChanged(() => IsDeviceCharging);
            }
        }


        public string StatusText
        {
            get => statusText;
            set
            {
                statusText = value;
                RaisePropertyChanged(() => StatusText);
            }
        }


        public Xamarin.Forms.Color StatusTextColor
        {
            get => statusTextColor;
            set
            {
                statusTextColor = value;
                RaisePropertyChanged(() => StatusTextColor);
            }
        }

        public Xamarin.Forms.FontAttributes StatusBarTextFontAttributes
        {
            get => statusBarTextFontAttributes;
            set
            {
                statusBarTextFontAttributes = value;
                RaisePropertyChanged(() => StatusBarTextFontAttributes);
            }
        }


        public int BatteryPercentage
        {
            get => batteryPercentage;
            set
            {
                batteryPercentage = value;
                RaisePropertyChanged(() => BatteryPercentage);
            }
        }


        /// <summary>
        /// Delay in milliseconds between polls. It is read on every pass, so a change takes effect
        /// at the next wait.
        /// </summary>
        public int PollingInterval { get; set; } = 2000;


        /// <summary>
        /// The text is rebuilt only when the value actually changes. The polling loop sets this on
        /// the main thread.
        /// </summary>
        public bool SafeModeIsActive
        {
            get => safeModeIsActive;
            set
            {
                if (safeModeIsActive == value)
                {
                    return;
                }

                safeModeIsActive = value;
                UpdateStatusBarText();
            }
        }

        /// <summary>
        /// Reads and writes the same backing flag as SafeModeIsActive, but rebuilds the text
        /// through the main thread.
        /// </summary>
        public bool DemoModeIsActive
        {
            get => safeModeIsActive;
            set
            {
                if (safeModeIsActive == value)
                {
                    return;
                }

                safeModeIsActive = value;

                formsDevice.BeginInvokeOnMainThread(UpdateStatusBarText);
            }
        }

        /// <summary>
        /// Nothing is shown until the Bluetooth service reports a device name. The colour and font
        /// are reset to grey and normal on every call, so leaving safe mode restores the normal
        /// look.
        /// </summary>
        private void UpdateStatusBarText()
        {
            if (pelbedorBluetoothService?.DeviceName == null)
            {
                return;
            }

            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
            {
                // On phones the 8-character OB_17KO1 prefix is removed, and then a leading '=' is
                // removed. For example, OB_17KO1=Knee becomes Knee.
                var name = pelbedorBluetoothService.DeviceName.StartsWith("OB_17KO1") ? pelbedorBluetoothService.DeviceName.Remove(0, 8) : pelbedorBluetoothService.DeviceName;
                StatusText = name.StartsWith("=") ? name.Remove(0, 1) : name;
                StatusTextColor = OBCorporateStandards.OboGrey;
                StatusBarTextFontAttributes = OBCorporateStandards.OboFontAttributeNone;
            }
            else
            {
                // Other idioms only strip OB_, so OB_17KO1=Knee is shown as 17KO1=Knee.
                StatusText = pelbedorBluetoothService.DeviceName.StartsWith("OB_")
                    ? pelbedorBluetoothService.DeviceName.Remove(0, 3)
                    : pelbedorBluetoothService.DeviceName;
                StatusTextColor = OBCorporateStandards.OboGrey;
                StatusBarTextFontAttributes = OBCorporateStandards.OboFontAttributeNone;
            }

            if (safeModeIsActive)
            {
                StatusText +=
                    PELBEDOR_STATUSBAR_SAFEMODE_PREFIX + translator.Translate("str_secure_mode_isactive");
                StatusTextColor = OBCorporateStandards.OboOrange;
                StatusBarTextFontAttributes = OBCorporateStandards.OboFontAttributeBold;
            }
        }

        /// <summary>
        /// In demo mode the bar is overwritten with a translated demo label, 50 % battery, the
        /// disconnected state, and orange bold text.
        /// </summary>
        public void CheckForDemo()
        {
            if (!service.InDemoMode)
            {
                return;
            }

            this.StatusText = translator.Translate("lbl_demo_active");
            this.BatteryPercentage = 50;
            this.ConnectionState = PelbedorBluetoothService.ConnectionState.Disconnected;
            this.StatusTextColor = OBCorporateStandards.OboOrange;
            this.StatusBarTextFontAttributes = OBCorporateStandards.OboFontAttributeBold;
        }

        public StatusBarViewModel(IPelbedorBluetoothService pelbedorBluetoothService, IUneDeviceDriverFull uneAdminDeviceDriverAdapter, ITranslator translator, IPelbedorDeviceService service, IDelayService delayService, IFormsDevice formsDevice)
        {
            this.pelbedorBluetoothService = pelbedorBluetoothService;
            this.uneAdminDeviceDriverAdapter = uneAdminDeviceDriverAdapter;
            this.translator = translator;
            this.service = service;
            this.delayService = delayService;
            this.formsDevice = formsDevice;

            // The handler only queues UpdateStatusBar on the main thread, so state changes can
            // come from any thread.
            pelbedorBluetoothService.StateChanged += this.BluetoothModelOnStateChanged;

            this.formsDevice.BeginInvokeOnMainThread(UpdateStatusBar);
        }

        private void BluetoothModelOnStateChanged(object sender, EventArgs eventArgs)
        {
            this.formsDevice.BeginInvokeOnMainThread(UpdateStatusBar);
        }

        /// <summary>
        /// Disconnected stops polling. Connected rebuilds the name text and starts polling, which
        /// does nothing if a loop is already running. Every other state only updates
        /// ConnectionState.
        /// </summary>
        private void UpdateStatusBar()
        {
            var btState = pelbedorBluetoothService.State;
            switch (btState)
            {
                case PelbedorBluetoothService.ConnectionState.Disconnected:
                    StopPollingService();
                    break;

                case PelbedorBluetoothService.ConnectionState.Connected:
                    this.UpdateStatusBarText();
                    this.StartStatusPollingServiceAsync();
                    break;

                default:
                    break;
            }

            ConnectionState = pelbedorBluetoothService.State;
        }

        /// <summary>
        /// The method is async void, so UpdateStatusBar gets control back at the first await while
        /// the loop keeps running in the background. Each run gets a fresh token source.
        /// </summary>
        private async void StartStatusPollingServiceAsync()
        {
            if (pollingServiceIsRunning)
            {
                return;
            }

            pollingServiceIsRunning = true;

            cancellationTokenSourcePollingService =
                new CancellationTokenSource();

            try
            {
                await this.StatusPollingServiceAsync(cancellationTokenSourcePollingService.Token);
            }
            catch (TaskCanceledException ex)
            {
                Analytics.TrackEvent("StartStatusPollingServiceAsync " + ex.Message);
                Crashes.TrackError(ex);
            }
            // Any other error of a device query (a command that times out or that the device
            // refuses, for example) ends this loop, and the next connect starts a new one; the
            // connection manager's watchdog takes the link over.
            catch (Exception ex)
            {
                Analytics.TrackEvent("StartStatusPollingServiceAsync " + ex.Message);
                pollingServiceIsRunning = false;
            }
        }

        /// <summary>
        /// Cancelling the token ends the loop at its next check or at an awaited device call or
        /// delay.
        /// </summary>
        private void StopPollingService()
        {
            if (!pollingServiceIsRunning)
            {
                return;
            }

            cancellationTokenSourcePollingService.Cancel();
            pollingServiceIsRunning = false;
        }

        /// <summary>
        /// The loop runs on the thread pool. It sends device queries only while connected and while
        /// the device service accepts commands; otherwise it just waits for the next interval.
        /// </summary>
        public Task StatusPollingServiceAsync(CancellationToken token)
        {
            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    if (pelbedorBluetoothService.State == PelbedorBluetoothService.ConnectionState.Connected
                        && service.CanSendCommands)
                    {
                        // The token is passed to each query so that a disconnect can interrupt a
                        // query that is still pending.
                        this.BatteryPercentage = await this.uneAdminDeviceDriverAdapter.GetBatteryPercentageAsync(default, token);

                        DeviceChargingCommandResult isDeviceCharging = await this.uneAdminDeviceDriverAdapter.GetDeviceChargingAsync(default, token);
                        this.IsDeviceCharging = isDeviceCharging.IsCharging;

                        // The raw mode is checked against safety mode and the result is applied on
                        // the main thread, because SafeModeIsActive rebuilds the bar text.
                        int mode = await service.GetModeAsync();
                        formsDevice.BeginInvokeOnMainThread(() => 
                            SafeModeIsActive = service.IsModeSafetyMode(mode));
                    }

                    await delayService.Delay(PollingInterval, token);
                }
            }, token);
        }
    }
}
