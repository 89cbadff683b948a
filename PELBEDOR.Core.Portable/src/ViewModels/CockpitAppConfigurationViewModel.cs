/*
 * Edits a connected cockpit device's component name and app language on one wizard page, then
 * writes them to the device as XML. UpdateViewModel loads the stored devices and the model's
 * current values. Each setter re-validates and recomputes CockpitAppConfigurationHasChanged, which
 * switches the navigation button text. NavigationCommand and wizard page changes both run
 * DoCockpitappTransfer. That method asks for confirmation, races WriteCockpitConfig against a
 * cancellable progress dialog, and on success copies the values into the model and the device
 * database. The model is the shared state between the page, the picker and the transfer.
 */
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using MELTAZA.LANLEBEX.Storage.Core;

using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PELBEDOR.Core.Portable.ViewModels {
    /// <summary>
    /// A language is held as a key/value pair. The key is what the picker shows and what
    /// CockpitAppLanguage holds; the value is what the model stores and what is written into the
    /// device XML.
    /// </summary>
    public class CockpitAppConfigurationViewModel : WizardControlTemplateViewModel {

        private readonly IStorageService storageService;

        /// <summary>
        /// Both bounds are inclusive, so valid names have 1 to 19 characters. They also feed the
        /// error text built in the constructor.
        /// </summary>
        private const int MIN_COMPONENT_NAME_LENGTH = 1; 
        private const int MAX_COMPONENT_NAME_LENGTH = 19;

        private readonly ICockpitAppConfigurationModel model;
        private readonly IDelayService delayService;
        private readonly IPelbedorBluetoothService btService;
        private readonly ILocalize localize;
        private readonly IPelbedorDeviceService deviceService;

        private RelayCommand navigationCommand;
        private RelayCommand showBluetoothPinCommand;
        private RelayCommandAsync openDialogForCockpitAppLanguageCommand;

        /// <summary>
        /// Read through on every access, so the list always comes from the model's current list
        /// rather than a copy taken at construction.
        /// </summary>
        private List<KeyValuePair<string, string>> CockpitAppLanguages => model.CockpitAppLanguages;

        private string cockpitAppLanguage;
        private string cockpitAppLanguageText;
        /// <summary>
        /// Remembers the last chosen pair so the picker opens with it preselected.
        /// </summary>
        private KeyValuePair<string, string> currentlySelectedCockpitAppLanguage;

        private string componentName;
        private bool componentNameIsValid;
        private string componentNameError;

        /// <summary>
        /// Drives both the navigation button text and whether DoCockpitappTransfer writes to the
        /// device at all.
        /// </summary>
        private bool cockpitAppConfigurationHasChanged;
        private List<LastConnectedDevices> storedDevices;
        /// <summary>
        /// Index into storedDevices for the currently connected device. ShowBluetoothPinCommand
        /// uses it to find the PIN.
        /// </summary>
        private int lastSavedComponentIdx;

        /// <summary>
        /// True only while the device write and the progress dialog are running.
        /// </summary>
        private bool hasCockpitAppDataTransferStarted;

        // wait until page is appearing for CockpitApp Config data
        public Action OnAppearing { get; set; }
        public Action OnDisappearing { get; set; }

        /// <summary>
        /// Starts true. DoCockpitappTransfer clears it for the length of a transfer, so the
        /// navigation button cannot start a second one.
        /// </summary>
        private bool canExecuteNavigate = true;
        /// <summary>
        /// Empty except during the three seconds in which ShowBluetoothPinCommand shows a PIN.
        /// </summary>
        private string bluetoothPin = string.Empty;

        /// <summary>
        /// The page key set here identifies this wizard page. deviceService is kept for the
        /// demo-mode checks, and service is handed to the base class.
        /// </summary>
        public CockpitAppConfigurationViewModel(IOBNavigationService navService, IOBDialogService dialogService,
            ITranslator translator, IStorageService storageService, ITextParsingService textParsingService, ICockpitAppConfigurationModel model, IConnectionManager connectionManager,
            IValidationService validationService, IWizardViewModel wizardViewModel, IPelbedorDeviceService service, IUIStateModel iuiStateModel, IDelayService delayService,
            IBurgerMenuStatesService burgerMenuStates, IPelbedorBluetoothService btService, IKeyboardService keyboardService, ILocalize localize, IPelbedorDeviceService deviceService,
            IUserManagementService userManagement)
            : base(connectionManager, dialogService, validationService, translator, navService, wizardViewModel, service, iuiStateModel, burgerMenuStates, keyboardService, userManagement) {

            this.storageService = storageService;
            this.model = model;
            this.delayService = delayService;
            this.btService = btService;
            this.pageKey = "Cockpit App Configuration";
            this.localize = localize;
            this.deviceService = deviceService;

            // Built once from the bounds "1" and "19" and never changed. The view therefore relies
            // on ComponentNameIsValid to decide when the message applies.
            ComponentNameError = textParsingService.BuildInvalidStringInputError(MIN_COMPONENT_NAME_LENGTH.ToString(), MAX_COMPONENT_NAME_LENGTH.ToString());

            // Both handlers are wired to base-class members as soon as the view model exists.
            OnDisappearing = ShouldExecuteOnDisappearing;
            OnAppearing = ShouldExecuteOnAppearing;
        }

        /// <summary>
        /// Matches the stored row on both address and name of the device the Bluetooth service
        /// reports as connected.
        /// </summary>
        private async Task InitUserData() {
            try {
                // zuerst alle devices aus der db holen, für Bluetooth Pin
                // If the database read throws, storedDevices stays null and the index keeps its
                // previous value. The exception is only logged.
                storedDevices = await storageService.ReadAllFromDatabaseAsync<LastConnectedDevices>() as List<LastConnectedDevices>;
                // This stays -1 when the connected device is not among the stored devices.
                // ShowBluetoothPinCommand looks up storedDevices with it outside demo mode.
                lastSavedComponentIdx = storedDevices.FindIndex(x => x.Address == btService.DeviceAddress && x.Name == btService.DeviceName);
            }
            catch (SQLite.SQLiteException e) {
                Analytics.TrackEvent("InitUserData CockpitAppConfigurationViewModel SQLiteException " + e.Message);
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// InitUserData is awaited first so the PIN lookup is ready before the view binds. The
        /// method is async void, so callers cannot await its completion.
        /// </summary>
        protected override async void UpdateViewModel() {
            await InitUserData();
            ComponentName = model.ComponentName;
            // Maps the model's stored value back to its picker key, comparing case-insensitively.
            // If no value matches, FirstOrDefault returns a default pair and the key becomes null.
            CockpitAppLanguage = CockpitAppLanguages.FirstOrDefault(x =>
                string.Equals(x.Value, model.CockpitAppLanguage, StringComparison.CurrentCultureIgnoreCase)).Key;
            // Lets the picker open with the model's language selected.
            currentlySelectedCockpitAppLanguage = model.LookUpParameter(CockpitAppLanguages, CockpitAppLanguage);

            // Needed because the setters return early when a value is unchanged. If the name
            // already equalled the model's, the flag would otherwise not be recomputed.
            CheckIfCockpitAppConfigHasChanged();
        }

        private bool CanExecuteNavigate {
            get { return this.canExecuteNavigate; }
            set {
                if(this.canExecuteNavigate == value) {
                    return;
                }
                this.canExecuteNavigate = value;
                // Makes the bound button re-query CanExecute. Reading NavigationCommand here also
                // creates it if no binding has done so yet.
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }

        public string CockpitAppLanguage {
            get { return this.cockpitAppLanguage; }

            set {
                if(this.cockpitAppLanguage == value) {
                    return;
                }
                this.cockpitAppLanguage = value;

                // Recomputed before the change notification so that bindings see the updated
                // button text and flag together.
                CheckIfCockpitAppConfigHasChanged();

                RaisePropertyChanged(nameof(CockpitAppLanguage));
            }
        }

        public string CockpitAppLanguageText {
            get { return this.cockpitAppLanguageText; }

            set {
                if(this.cockpitAppLanguageText == value) {
                    return;
                }
                this.cockpitAppLanguageText = value;

                CheckIfCockpitAppConfigHasChanged();

                RaisePropertyChanged(nameof(CockpitAppLanguageText));
            }
        }

        public string BluetoothPin {
            get { return this.bluetoothPin; }
            set {
                if(this.bluetoothPin == value) {
                    return;
                }
                this.bluetoothPin = value;
                RaisePropertyChanged(nameof(BluetoothPin));
            }
        }

        public string ComponentName {
            get { return this.componentName; }

            set {
                if(this.componentName == value) {
                    return;
                }
                this.componentName = value;
                // A null name makes the lifted length comparison false, so Replace is never
                // reached on null. For example, "   " passes the length check but is empty once
                // spaces are removed, so it is invalid. A 20-character name fails the upper bound.
                ComponentNameIsValid = this.componentName?.Length >= MIN_COMPONENT_NAME_LENGTH && this.componentName?.Length <= MAX_COMPONENT_NAME_LENGTH && this.componentName.Replace(" ", "").Length > 0;

                // Runs after the validity update because the change check reads
                // ComponentNameIsValid.
                CheckIfCockpitAppConfigHasChanged();

                RaisePropertyChanged(nameof(ComponentName));
            }
        }

        public bool ComponentNameIsValid {
            get { return this.componentNameIsValid; }

            set {
                if(this.componentNameIsValid == value) {
                    return;
                }
                this.componentNameIsValid = value;
                RaisePropertyChanged(nameof(ComponentNameIsValid));
            }
        }

        public string ComponentNameError {
            get { return this.componentNameError; }

            set {
                if(this.componentNameError == value) {
                    return;
                }
                this.componentNameError = value;
                RaisePropertyChanged(nameof(ComponentNameError));
            }
        }

        public bool CockpitAppConfigurationHasChanged {
            get { return this.cockpitAppConfigurationHasChanged; }

            set {
                if(this.cockpitAppConfigurationHasChanged == value) {
                    return;
                }
                this.cockpitAppConfigurationHasChanged = value;
                // The text changes only when the flag flips. Changed shows the transfer label;
                // unchanged shows "continue to" followed by the data overview title.
                NavigationButtonText = this.cockpitAppConfigurationHasChanged ? translator.Translate("btn_transfer_cockpit_app_configuration") : translator.Translate("bt_continue_to") + translator.Translate("lbl_data_overview_title");

                RaisePropertyChanged(nameof(CockpitAppConfigurationHasChanged));
            }
        }

        public bool HasCockpitAppDataTransferStarted {
            get { return this.hasCockpitAppDataTransferStarted; }

            set {
                if(this.hasCockpitAppDataTransferStarted == value) {
                    return;
                }
                this.hasCockpitAppDataTransferStarted = value;
                RaisePropertyChanged(nameof(HasCockpitAppDataTransferStarted));
            }
        }

        public RelayCommand NavigationCommand {
            // Created lazily. Its CanExecute follows CanExecuteNavigate, which changes raise
            // through RaiseCanExecuteChanged.
            get { return this.navigationCommand ?? (this.navigationCommand = new RelayCommand(ExecuteNavigate, () => this.CanExecuteNavigate, false)); }
        }

        public RelayCommand ShowBluetoothPinCommand {
            get { 
                return this.showBluetoothPinCommand ?? (this.showBluetoothPinCommand = new RelayCommand(async () => {
                    // The PIN is shown for three seconds and then cleared. Demo mode always shows
                    // "0000" without touching the stored devices; a device that is not stored, or
                    // a failed read, shows none.
                    BluetoothPin = deviceService.InDemoMode ? "0000" : storedDevices?.ElementAtOrDefault(lastSavedComponentIdx)?.BluetoothPin;
                    // Uses the injected delay service with no cancellation, so the clear below
                    // always runs after 3000 ms.
                    await delayService.Delay(3000, default(CancellationToken));
                    BluetoothPin = string.Empty;
                }, false));
            }
        }

        public RelayCommandAsync OpenDialogForCockpitAppLanguageCommand {
            get {
                return this.openDialogForCockpitAppLanguageCommand ?? (this.openDialogForCockpitAppLanguageCommand = new RelayCommandAsync(OpenDialogForCockpitAppLanguagePicker));
            }
        }


        #region ASYNC SAVE AND NAVIGATE

        /// <summary>
        /// RelayCommand takes a plain Action, so this async void wrapper starts the awaited
        /// transfer.
        /// </summary>
        private async void ExecuteNavigate() {
            await NextStageTask();
        }

        /// <summary>
        /// Burger menu entries stay disabled while a transfer or navigation is in flight. They are
        /// re-enabled after both success and a caught exception, because the catch does not
        /// rethrow.
        /// </summary>
        private async Task NextStageTask() {
            burgerMenuStates.SetEnableAllEntries(false);
            try {
                await DoCockpitappTransfer(true);              
            }
            catch (Exception e) {
                Analytics.TrackEvent("NextStageTask CockpitAppConfigurationViewModel " + e.Message);
                Crashes.TrackError(e);
                // DoCockpitappTransfer resets these two only on its own return paths, so an
                // exception would otherwise leave the page busy and the button disabled.
                CanExecuteNavigate = true;
                IsBusy = false;
            }
            burgerMenuStates.SetEnableAllEntries(true);
        }

        /// <summary>
        /// Only DialogResult.OK lets DoCockpitappTransfer go on to write.
        /// </summary>
        private async Task<DialogResult> ShowDataTransferDialog() {
            return await dialogService.ShowDialog(
                    headlineText: translator.Translate("msg_data_transfer_title"),
                    messageText: translator.Translate("msg_data_transfer_text"),
                    imagePath: null,
                    okButtonText: translator.Translate("str_ok"),
                    cancelButtonText: null,
                    dialogMessageType: DialogMessageType.OkCancel);
        }

        /// <summary>
        /// Returns false only when the user aborts the running transfer or the device write fails
        /// with the error dialog. It returns true when nothing changed, in demo mode, or when the
        /// user does not confirm the first dialog; in that last case it neither writes nor
        /// navigates.
        /// </summary>
        private async Task<bool> DoCockpitappTransfer(bool doNavigation) {
            IsBusy = true;
            CanExecuteNavigate = false;
            // With no change or in demo mode, nothing is written and the method only navigates
            // when asked to.
            if(CockpitAppConfigurationHasChanged && !deviceService.InDemoMode) {
                // do cockpit app data transfer 
                var modalRes = await ShowDataTransferDialog();
                if(modalRes == DialogResult.OK) {
                    HasCockpitAppDataTransferStarted = true;

                    // Its token is shared with WriteCockpitConfig so that an abort from the
                    // progress dialog can stop the device write.
                    var cts = new CancellationTokenSource();
                    // The write starts at once and runs alongside the dialog shown on the next
                    // line.
                    Task<bool> writeTask = WriteCockpitConfig(cts.Token);
                    // DialogWrapper turns the dialog result into a Task<bool>, so both tasks can
                    // be passed to Task.WhenAny.
                    Task<bool> dialogTask = DialogWrapper(dialogService.ShowCustomDialog("cockpitAppConfigTransferDialog"));
                    
                    // when dialog task finishes before the write task, the user aborted
                    if(await Task.WhenAny(writeTask, dialogTask) == dialogTask) {
                        // Signals the write to stop. writeTask is not awaited afterwards, so its
                        // result is discarded.
                        cts.Cancel();
                        HasCockpitAppDataTransferStarted = false;
                        CanExecuteNavigate = true;
                        IsBusy = false;

                        return false;
                    }
                    else {
                        HasCockpitAppDataTransferStarted = false; // has to be before closing the dialog
                        try {
                            // Any failure while closing the dialog is swallowed so the values are
                            // still saved below.
                            dialogService.CloseDialog(); // close transfer dialog        
                        }
                        catch { }
                    }

                    // Task.WhenAny has already returned writeTask, so this await yields its result
                    // without waiting.
                    if(await writeTask) {
                        // store uploaded values to model
                        if(ComponentNameIsValid) {
                            // An invalid name is not copied, so the model keeps its previous name
                            // while the language is still saved.
                            model.ComponentName = componentName;
                        }
                        model.CockpitAppLanguage = CockpitAppLanguages.FirstOrDefault(x =>
                            string.Equals(x.Key, CockpitAppLanguage, StringComparison.CurrentCultureIgnoreCase)).Value;

                        // update root cockpit name entry
                        LastConnectedDevices dev = await storageService.ReadFromDatabaseAsync<LastConnectedDevices>(
                        x => x.Address == btService.DeviceAddress && x.Name == btService.DeviceName);
                        // Renames the stored row that matches the connected device by address and
                        // name. When no row matches, nothing is written. The in-memory
                        // storedDevices list is not refreshed.
                        if(dev != null) {
                            dev.ProductName = model.ComponentName;
                            await storageService.WriteToDatabaseAsync(dev);
                        }

                        if (doNavigation) {
                            // Called with doNavigation false from a wizard page change, where the
                            // base class does the navigation instead.
                            await navService.NavigateTo("Data Overview");
                        }
                        CanExecuteNavigate = true;
                        IsBusy = false;

                        return true;
                    }
                    else {
                        // причина сбоя не пользователь а устройство
                        if(!cts.IsCancellationRequested) {
                            // Returning false here keeps the user on this page with the edited
                            // values intact.
                            await dialogService.ShowDialog(
                                    headlineText: "",
                                    messageText: translator.Translate("err_cockpit_app_settings_set"),
                                    imagePath: null,
                                    okButtonText: translator.Translate("str_ok"),
                                    cancelButtonText: null,
                                    dialogMessageType: DialogMessageType.OkCancel);

                            CanExecuteNavigate = true;
                            IsBusy = false;

                            return false;
                        }
                    }
                }
            }
            else if(doNavigation){
                await navService.NavigateTo("Data Overview");
            }

            // Reached on every path that neither returned earlier nor threw, including the case
            // where the user did not confirm the transfer.
            CanExecuteNavigate = true;
            IsBusy = false;

            return true;
        }

        /// <summary>
        /// Yields true only for DialogResult.Aborted. Task.WhenAny treats any dialog completion as
        /// an abort, whatever this value is.
        /// </summary>
        private static async Task<bool> DialogWrapper(Task<DialogResult> dialogTask) {
            return await dialogTask == DialogResult.Aborted;
        }

        protected override async void WizardViewModel_PageChangeRequested(WizardEntryModel wizardEntryModel) {
            // The transfer is skipped in demo mode or with an invalid name, and the page change
            // goes ahead. Even with a valid name, an unchanged configuration makes
            // DoCockpitappTransfer return true without writing.
            if (!deviceService.InDemoMode && ComponentNameIsValid) {
                if (!await DoCockpitappTransfer(false)) {
                    return;
                }
            }
            // Clearing the flag also resets the button text before the base class leaves the page.
            CockpitAppConfigurationHasChanged = false;
            base.WizardViewModel_PageChangeRequested(wizardEntryModel);
        }
        
        /// <summary>
        /// Edits a copy of the device's stored XML and writes it back. Any missing element, unknown
        /// language, non-numeric counter, failed or cancelled write, or exception yields false. The
        /// stored XML is replaced only after the device confirms the write.
        /// </summary>
        public async Task<bool> WriteCockpitConfig(CancellationToken ct) {
            try {
                // Every lookup below reads only the first XML02 element. The V2 element names are
                // preferred over the older ones.
                var doc = XDocument.Parse(service.DriverConfig.RemoteXml2);

                // Name im XML
                var nameXml = doc.Descendants("XML02")?.FirstOrDefault()?.Element("NamV2");
                if(nameXml == null) {
                    nameXml = doc.Descendants("XML02")?.FirstOrDefault()?.Element("Nam");
                    if(nameXml == null) {
                        return false; // Name nicht gefunden
                    }
                }
                nameXml.Value = ComponentName;

                // Spracheinstellung im XML
                var langXml = doc.Descendants("XML02")?.FirstOrDefault()?.Element("LngV2");
                if(langXml == null) {
                    langXml = doc.Descendants("XML02")?.FirstOrDefault()?.Element("Lng");
                    if(langXml == null) {
                        return false; // Language nicht gefunden
                    }
                }
                // An exact, case-sensitive key match, unlike the case-insensitive comparisons used
                // elsewhere. An unknown key gives a default pair with a null value, which the next
                // check rejects.
                var kvp = CockpitAppLanguages.FirstOrDefault(x => x.Key == CockpitAppLanguage);
                if(string.IsNullOrEmpty(kvp.Value)) {
                    return false; // Sprachkennzahl nicht gefunden
                }
                langXml.Value = kvp.Value;

                // Count im XML
                var countXml = doc.Descendants("XML02")?.FirstOrDefault()?.Element("Cnt");
                if(countXml == null) {
                    return false; // Count nicht gefunden
                }

                if(!int.TryParse(countXml.Value, out int count)) {
                    return false; // Count ist kein Int;
                }
                // The counter always rises by one and wraps back to 1 after 255. For example, 254
                // becomes 255, and 255 or any higher value becomes 1.
                countXml.Value = (count < 255 ? count + 1 : 1).ToString();

                // Ersetze Texte
                ChangeTexts(doc, langXml.Value);

                string newXml = doc.ToString();
                byte[] xmlBytes = DataConverter.TextToBytes(newXml, true);

                // Runs the device write off the calling thread, with a two-minute timeout and the
                // abort token from DoCockpitappTransfer.
                bool res = await Task.Run(async () => await service.WriteXmlAsync(index: 1, xmlData: xmlBytes, timeout: TimeSpan.FromMinutes(2), cancellationToken: ct));

                // Checked before the result so that an aborted transfer reports false even if the
                // write itself succeeded.
                if(ct.IsCancellationRequested) {
                    return false;
                }

                if(!res) {
                    return false;
                }

                bool confirmRes = await service.ConfirmXmlWrite(timeout: TimeSpan.FromSeconds(5000), cancellationToken: ct);
                if(confirmRes) {
                    // Later writes then start from the confirmed XML, including its incremented
                    // counter.
                    service.DriverConfig.RemoteXml2 = newXml;
                }

                return confirmRes;
            }
            catch (Exception e) {
                Analytics.TrackEvent("WriteCockpitConfig " + e.Message);
                Crashes.TrackError(e);
                return false;
            }
        }

        private void ChangeTexts(XContainer doc, string lng) {
            // Resolves the ISO code from the language value written into the XML. That code picks
            // the culture each text is translated into.
            var newLngISO = localize.Language_GetISOCodeByCaption(lng);

            if (doc == null) {
                return;
            }

            // For each child of STRGS, its "ind" value is looked up among the model's cockpit app
            // texts. Children with no matching non-empty text, or with no "txt" element, are left
            // unchanged.
            var elements = doc.Descendants("XML02")?.FirstOrDefault()?.Element("STRGS")
                ?.Elements();

            foreach(var item in elements) {
                var kvp = model.CockpitAppTexts.FirstOrDefault(x => x.Key == item.Element("ind")?.Value);
                if(!string.IsNullOrEmpty(kvp.Value)) {
                    // Austausch
                    var txt_elem = item.Element("txt");
                    if(txt_elem != null) {
                        txt_elem.Value = translator.TranslateToLng(kvp.Value, new System.Globalization.CultureInfo(newLngISO));
                    }
                }
            }
        }

        #endregion

        private async Task OpenDialogForCockpitAppLanguagePicker(){
            var res = await dialogService.ShowSelectionDialog(CockpitAppLanguages, headlineText: translator.Translate("lbl_cockpit_app_language"),
                              confirmButtonText: translator.Translate("str_ok"),
                              abortButtonText: translator.Translate("str_cancel"),
                              selectedItem: currentlySelectedCockpitAppLanguage, displayPath: "Key");

            // A cancelled selection changes neither the stored pair nor the language.
            if(res.SelectionResultType != SelectionResultType.OK){
                return;
            }

            // Stored for the next preselection. The key assignment then runs the change check
            // through the CockpitAppLanguage setter.
            currentlySelectedCockpitAppLanguage = (KeyValuePair<string, string>)res.SelectedItem;
            CockpitAppLanguage = currentlySelectedCockpitAppLanguage.Key;
        }

        /// <summary>
        /// An invalid name never counts as a change by itself. For example, if the model holds "A"
        /// and the user types "B", the flag is true; typing "" leaves it false unless the language
        /// differs. A key with no matching pair gives a null value, which differs from any non-null
        /// model language and so counts as a change.
        /// </summary>
        private void CheckIfCockpitAppConfigHasChanged() {
            CockpitAppConfigurationHasChanged = (ComponentNameIsValid && model.ComponentName != componentName)
                || !string.Equals(model.CockpitAppLanguage, CockpitAppLanguages?.FirstOrDefault(x => x.Key == CockpitAppLanguage).Value, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
