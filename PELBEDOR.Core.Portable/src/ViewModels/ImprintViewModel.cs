/*
 * Fills a page with the app's build version and language, the device's product name and serial
 * number, and its ruleset and firmware versions, and offers two commands that open the dialogs
 * keyed "oslDialog" and "eulaDialog". The constructor reads the build version once and wires
 * OnAppearing to InitPage, so device data is read again each time the page appears. A value that
 * can't be read is shown as a dash. That happens when no device is configured, in demo mode, when
 * Bluetooth isn't connected, or when reading the versions throws.
 */
using System;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Security.Data;
using SQLite;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;

namespace PELBEDOR.Core.Portable.ViewModels
{
    /// <summary>
    /// Display-only view model. Of its properties, only ProductName, SerialNumber, RulesetVersion
    /// and FwVersion raise change notifications; BuildVersion and AppLanguage raise none.
    /// </summary>
    public class ImprintViewModel : ControlTemplateViewModel
    {
        private readonly IOBNavigationService navService;
        private readonly IPelbedorDeviceService service;
        private readonly ILocalize localizer;
        private readonly IPelbedorBluetoothService btService;
        private readonly IOBDialogService dialogService;
        private readonly IDeviceSecurityService deviceInfoService;
        private RelayCommand showDisclaimerCommand;
        private RelayCommand showOslCommand;

        //Called when page will be show.
        public Action OnAppearing { get; set; }

        //Called when page will be left.  
        public Action OnDisappearing { get; set; }

        public ImprintViewModel(IOBNavigationService navService,
            ILocalize localizer, IPelbedorDeviceService service,
            IPelbedorBluetoothService btService,
            IOBDialogService dialogService, ITranslator translator,
            IBurgerMenuStatesService burgerMenuStates,
            IDeviceSecurityService deviceInfoService) : base(translator, burgerMenuStates)
        {
            this.navService = navService;
            this.localizer = localizer;
            this.service = service;
            this.btService = btService;
            this.dialogService = dialogService;
            this.deviceInfoService = deviceInfoService;
            // Read once here; BuildVersion is a plain auto-property, so a later assignment would
            // not notify bindings.
            BuildVersion = this.deviceInfoService.BuildVersion;

            // Only appearing is hooked; OnDisappearing stays null unless a caller assigns it.
            OnAppearing = InitPage;
        }

        /// <summary>
        /// async void so it fits the Action type of OnAppearing; the caller can't await it and
        /// regains control at the first await that doesn't complete synchronously.
        /// </summary>
        private async void InitPage()
        {
            await InitUserData();
        }

        /// <summary>
        /// Reads the device information shown on the page.
        /// </summary>
        private async Task InitUserData()
        {
            try
            {
                // Real values need both a configured device and non-demo mode; otherwise, for
                // example in demo mode, product name and serial both become dashes.
                if (service.IsConfigured && !service.InDemoMode)
                {
                    ProductName = service.GetProductName();

                    var device = BluetoothNameParser.ParseBluetoothName(btService.DeviceName);
                    // The serial is taken from the Bluetooth device name through the parser, not
                    // queried from the device; a null parse result gives a dash.
                    SerialNumber = device is null ? "—": device.SerialNumber;
                }
                else
                {
                    ProductName = "—";
                    SerialNumber = "—";
                }
                // A separate try, so a failed version read resets only the two version fields and
                // keeps the product name and serial set above.
                try
                {
                    // Versions are read over the link only while connected, and the ruleset read
                    // finishes before the firmware read starts.
                    if (btService.State.Equals(PelbedorBluetoothService.ConnectionState.Connected))
                    {
                        //Read Embedded versions              
                        RulesetVersion = await service.GetRulesetVersionAsync();

                        // Firmware-Version
                        FwVersion = await service.GetFwVersionAsync();
                    }
                    else
                    {
                        RulesetVersion = "—";
                        FwVersion = "—";
                    }
                }
                catch (Exception ex)
                {

                    Analytics.TrackEvent("InitUserData ImprintViewModel " + ex.Message);
                    Crashes.TrackError(ex);
                    // To default if an exception is thrown.
                    RulesetVersion = "—";
                    FwVersion = "—";
                }
            }
            catch (SQLiteException ex)
            {
                // Only SQLiteException is caught here. Fields keep whatever they held before the
                // throw; for example, if GetProductName throws, ProductName keeps the value from
                // an earlier visit.
                Analytics.TrackEvent("InitUserData ImprintViewModel SQLiteException " + ex.Message);
                Crashes.TrackError(ex);
            }
        }

        public string AppLanguage
        {
            get
            {
                // Recomputed on each read by mapping the localizer's current Language to its
                // caption; no notification is raised when the language changes.
                return localizer.Language_GetCaptionByISOCode(localizer.Language);
            }
        }

        private string productName;
        public string ProductName
        {
            get
            {
                return productName;
            }
            set
            {
                // Equal values return early, so a repeated visit with unchanged data raises no
                // PropertyChanged; the other three setters follow the same pattern.
                if (productName == value)
                {
                    return;
                }
                productName = value;
                RaisePropertyChanged();
            }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                if (serialNumber == value)
                {
                    return;
                }
                serialNumber = value;
                RaisePropertyChanged();
            }
        }

        private string rulesetVersion;
        public string RulesetVersion
        {
            get
            {
                return rulesetVersion;
            }
            set
            {
                if (rulesetVersion == value)
                {
                    return;
                }
                rulesetVersion = value;
                RaisePropertyChanged();
            }
        }

        private string fwVersion;
        public string FwVersion
        {
            get
            {
                return fwVersion;
            }
            set
            {
                if (fwVersion == value)
                {
                    return;
                }
                fwVersion = value;
                RaisePropertyChanged();
            }
        }
        public string BuildVersion { get; set; }
        private bool canExecuteShowDisclaimer = true;
        /// <summary>
        /// Private flag read by the command's CanExecute lambda. Changing it calls
        /// RaiseCanExecuteChanged so bound controls query again, and reading ShowDisclaimerCommand
        /// here creates the command if it doesn't exist yet.
        /// </summary>
        private bool CanExecuteShowDisclaimer
        {
            get
            {
                return canExecuteShowDisclaimer;
            }
            set
            {
                if (canExecuteShowDisclaimer == value)
                {
                    return;
                }
                canExecuteShowDisclaimer = value;
                ShowDisclaimerCommand.RaiseCanExecuteChanged();
            }
        }

        private bool canExecuteShowOsl = true;
        private bool CanExecuteShowOsl
        {
            get
            {
                return canExecuteShowOsl;
            }
            set
            {
                if (canExecuteShowOsl == value)
                {
                    return;
                }
                canExecuteShowOsl = value;
                ShowOslCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Created on first read and cached in the field; CanExecute reads the flag each time it is
        /// queried.
        /// </summary>
        public RelayCommand ShowDisclaimerCommand => showDisclaimerCommand 
            ?? (showDisclaimerCommand = new RelayCommand(ExecuteShowDisclaimer, () => CanExecuteShowDisclaimer));

        public RelayCommand ShowOslCommand => showOslCommand
            ?? (showOslCommand = new RelayCommand(ExecuteShowOsl, () => CanExecuteShowOsl));

        private void ExecuteShowOsl()
        {
            IsBusy = true;
            CanExecuteShowOsl = false;
            // The task returned by ShowCustomDialog isn't awaited, so the flag and IsBusy are
            // restored as soon as the call returns, not when the dialog closes.
            dialogService.ShowCustomDialog("oslDialog");
            CanExecuteShowOsl = true;
            IsBusy = false;
        }

        private void ExecuteShowDisclaimer()
        {
            IsBusy = true;
            CanExecuteShowDisclaimer = false;
            // Same sequence as ExecuteShowOsl, with an extra true argument passed to the dialog
            // service.
            dialogService.ShowCustomDialog("eulaDialog", true);
            CanExecuteShowDisclaimer = true;
            IsBusy = false;
        }
    }
}
