/*
 * Drives the login page. It suggests user names while they are typed and checks the user name and
 * the unlock pin or password. It then logs in with a salted hash and moves on to app settings or
 * device management; a separate command starts a demo mode. OnAppearing resets the burger menu,
 * handles the EULA prompt, starts a device security check and loads the stored users and session
 * data that later steps read. NextCommand starts the login; when the entry is the user's unlock
 * pin, a custom login dialog opens, and ExecuteLoginTask, run by LoginCommand, saves the user with
 * a new password. Busy and can-execute flags bracket each command so it cannot run twice at once.
 */
using PELBEDOR.Core.Portable.Helper;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;
using GalaSoft.MvvmLight.Command;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Security;
using MELTAZA.LANLEBEX.StandardControls.Services;
using MELTAZA.LANLEBEX.Storage.Core;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class UserLoginViewModel : ControlTemplateViewModel, IPageLifeCycleListener
    {
        private readonly IOBNavigationService navService;
        private readonly IUserManagementService userManagement;

        private readonly IStorageService storageService;
        private readonly ITextParsingService textParsingService;

        /// <summary>
        /// Which user initializes the programm and when he wants to log out, this is the starting point
        /// Steps of user login page:
        ///    1. User Name
        ///    2. Unlock Pin or Password
        ///    3. (Password / Confirm Password)
        /// </summary>
        private readonly IOBDialogService dialogService;
        private readonly IDeviceSecurityService deviceSecurityService;
        private readonly IPelbedorDeviceService service;
        private readonly IModelManager modelManager;
        private readonly IWizardViewModel wizardViewModel;
        private readonly ISettingsService settings;
        private RelayCommand nextCommand;
        private RelayCommand demoModeCommand;
        private readonly IUnlockPinService unlockPinService;
        private readonly IPlatformService platformService;
        private readonly IDatabaseSecurityService securityService;

        /// <summary>
        /// Filled by OnAppearing and sorted by Id; it stays null if loading failed or has not run
        /// yet, and a null or empty list turns suggestions off.
        /// </summary>
        private List<LoginData> allUsers;
        /// <summary>
        /// Null when the storage result is not a List&lt;SessionData&gt; or loading failed, which
        /// is why it is read with ?. after login.
        /// </summary>
        private List<SessionData> allSessionData;
        /// <summary>
        /// Session record of the user who has just logged in; it decides whether unit settings were
        /// already chosen.
        /// </summary>
        private SessionData currentSession;

        public UserLoginViewModel(IOBNavigationService navService,
                                  IUserManagementService userManagement,
                                  IStorageService storageService,
                                  ITextParsingService textParsingService,
                                  IOBDialogService dialogService,
                                  IDeviceSecurityService deviceSecurityService,
                                  ITranslator translator,
                                  IPelbedorDeviceService service,
                                  IModelManager modelManager,
                                  IWizardViewModel wizardViewModel,
                                  ISettingsService settings,
                                  IBurgerMenuStatesService burgerMenuStates,
                                  IUnlockPinService unlockPinService,
                                  IPlatformService platformService,
                                  IDatabaseSecurityService securityService) : base(translator, burgerMenuStates)
        {
            this.navService = navService;
            this.userManagement = userManagement;
            this.storageService = storageService;
            this.textParsingService = textParsingService;
            this.dialogService = dialogService;
            this.deviceSecurityService = deviceSecurityService;
            this.service = service;
            this.modelManager = modelManager;
            this.wizardViewModel = wizardViewModel;
            this.settings = settings;
            this.unlockPinService = unlockPinService;
            this.platformService = platformService;
            this.securityService = securityService;
        }

        /// <summary>
        /// Called from OnAppearing without being awaited: it waits one second, then shows a
        /// translated notification if the device security service reports the device as not secure.
        /// </summary>
        private async void CheckSystemSecurityState()
        {
            await Task.Delay(1000);

            if (!deviceSecurityService.IsDeviceSecure())
            {
                await dialogService.ShowDialog(translator.Translate("lbl_screen_lock"), null, null, translator.Translate("str_ok"), null, false, false, true, DialogMessageType.Notification);
            }
        }

        /// <summary>
        /// The same collection is cleared and refilled on each user name change, so a bound list
        /// receives clear and add notifications rather than a new instance.
        /// </summary>
        private ObservableCollection<string> userNameSuggestions = new ObservableCollection<string>();
        public ObservableCollection<string> UserNameSuggestions
        {
            get
            {
                return userNameSuggestions;
            }
            set
            {
                if (userNameSuggestions == value)
                {
                    return;
                }
                userNameSuggestions = value;
                RaisePropertyChanged(nameof(UserNameSuggestions));
            }
        }

        private string userName;
        /// <summary>
        /// Getter and Setter for userName Entry property of the page
        /// 
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                if (userName == value)
                {
                    return;
                }
                userName = value;
                // Validation and the suggestion refresh run before PropertyChanged, so
                // UserNameIsValid and UserNameSuggestions are already current when the view reacts
                // to the new name.
                CheckIfUserNameIsValid();
                UserNameInputChanged();
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public string UserNameError
        {
            get
            {
                // Built on every read from the validator's minimum and maximum user name lengths,
                // so the message follows the current limits.
                return textParsingService.BuildInvalidStringInputError(LoginValidator.GetMinimumUsernameLength().ToString(),
                                                                       LoginValidator.GetMaximumUsernameLength().ToString());
            }
        }

        private string unlockPin;
        /// <summary>
        /// Getter and Setter for Unlock Pin Entry property of the page
        /// 
        /// </summary>
        public string UnlockPin
        {
            get
            {
                return unlockPin;
            }
            set
            {
                if (unlockPin == value)
                {
                    return;
                }
                unlockPin = value;
                RaisePropertyChanged(nameof(UnlockPin));
            }
        }

        private string password;
        /// <summary>
        /// Getter and Setter for Password Entry property of the page
        /// 
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password == value)
                {
                    return;
                }
                password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        private string confirmedPassword;
        /// <summary>
        /// Getter and Setter for confirmed password Entry property of the page
        /// 
        /// </summary>
        public string ConfirmedPassword
        {
            get
            {
                return confirmedPassword;
            }
            set
            {
                if (confirmedPassword == value)
                {
                    return;
                }
                confirmedPassword = value;
                RaisePropertyChanged(nameof(ConfirmedPassword));
            }
        }

        /// <summary>
        /// Single entry of the first login stage; ExecuteNextStageTask decides whether it is
        /// treated as an unlock pin or as the password.
        /// </summary>
        private string unlockPinOrPassword;
        public string UnlockPinOrPassword {
            get {
                return unlockPinOrPassword;
            }
            set {
                if (unlockPinOrPassword == value)
                {
                    return;
                }
                unlockPinOrPassword = value;
                RaisePropertyChanged(nameof(UnlockPinOrPassword));
            }
        }

        private DialogResult? customDialogResult;
        /// <summary>
        /// Set to null before the login dialog opens, and set to Transfer by ExecuteLoginTask once
        /// a new password has been saved.
        /// </summary>
        public DialogResult? CustomDialogResult
        {
            get
            {
                return customDialogResult;
            }
            set
            {
                if (customDialogResult == value)
                {
                    return;
                }
                customDialogResult = value;
                RaisePropertyChanged(nameof(CustomDialogResult));
            }
        }

        /// <summary>
        /// Starts true, so nothing reads as invalid before the first check has run; the other
        /// validity flags, apart from the unlock pin flag, start the same way.
        /// </summary>
        private bool userNameIsValid = true;
        public bool UserNameIsValid
        {
            get
            {
                return userNameIsValid;
            }
            set
            {
                if (userNameIsValid == value)
                {
                    return;
                }
                userNameIsValid = value;
                RaisePropertyChanged(nameof(UserNameIsValid));
            }
        }

        private bool unlockPinOrPasswordIsValid = true;
        public bool UnlockPinOrPasswordIsValid
        {
            get
            {
                return unlockPinOrPasswordIsValid;
            }
            set
            {
                if (unlockPinOrPasswordIsValid == value)
                {
                    return;
                }
                unlockPinOrPasswordIsValid = value;
                RaisePropertyChanged(nameof(UnlockPinOrPasswordIsValid));
            }
        }

        /// <summary>
        /// Set only in ExecuteNextStageTask, from the user management service's check of the entry
        /// against the user's unlock pin.
        /// </summary>
        private bool unlockPinIsValid;
        public bool UnlockPinIsValid {
            get {
                return unlockPinIsValid;
            }
            set {
                if (unlockPinIsValid == value)
                {
                    return;
                }
                unlockPinIsValid = value;
                RaisePropertyChanged(nameof(UnlockPinIsValid));
            }
        }

        private bool isPasswordValid = true;
        public bool IsPasswordValid
        {
            get
            {
                return isPasswordValid;
            }
            set
            {
                if (isPasswordValid == value)
                {
                    return;
                }
                isPasswordValid = value;
                RaisePropertyChanged(nameof(IsPasswordValid));
            }
        }

        /// <summary>
        /// The minimum password length, which the login dialog puts into the password policy text.
        /// </summary>
        public int ValidPasswordLength => LoginValidator.GetMinimumLength();

        private bool isConfirmedPasswordValid = true;
        public bool IsConfirmedPasswordValid
        {
            get
            {
                return isConfirmedPasswordValid;
            }
            set
            {
                if (isConfirmedPasswordValid == value)
                {
                    return;
                }
                isConfirmedPasswordValid = value;
                RaisePropertyChanged(nameof(IsConfirmedPasswordValid));
            }
        }

        /// <summary>
        /// Relay command to check the unlock pin or password for login
        /// 
        /// If you change the inputs of the UserName or Unlock Pin or password, the Unlock Pin or password and other infos if necessary are checked
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                // The button's enabled state follows CanExecuteNextStage, which
                // ExecuteNextStageTask clears while it runs.
                return nextCommand ?? (nextCommand = new RelayCommand(ExecuteNextStage, () => CanExecuteNextStage));
            }
        }

        private RelayCommand loginCommand;
        public RelayCommand LoginCommand
        {
            get
            {
                return loginCommand ?? (loginCommand = new RelayCommand(ExecuteLogin, () => CanExecuteLogin));
            }
        }

        public RelayCommand DemoModeCommand
        {
            get
            {
                // The can-execute delegate always returns true, so the demo mode command never
                // disables itself.
                return demoModeCommand ?? (demoModeCommand = new RelayCommand(ExecuteDemoMode, () => true));
            }
        }

        /// <summary>
        /// async void, so the page life cycle does not wait for it; the user and session lists may
        /// still be loading when the first input arrives.
        /// </summary>
        public async void OnAppearing()
        {
            burgerMenuStates.OnStartupOrLoggedOut();

            // Settings must be read from the database before EulaAccepted and AppVersion are
            // checked.
            await settings.SynchronizeWithDb();

            // The block runs when the EULA is not yet accepted or the stored app version differs
            // from the marker string. If it is accepted but the version differs, the dialog is
            // shown again. If it is not accepted but the version is equal, only the burger menu is
            // told and no dialog appears.
            if ((!this.settings.EulaAccepted) || (settings.AppVersion != "cbracesetup_v1.2"))
            {
                burgerMenuStates.OnCheckIfEulaAccepted(this.settings.EulaAccepted);

                if (settings.AppVersion != "cbracesetup_v1.2")
                {
                    // A Yes result means accepted and any other result means not accepted; the
                    // flag and the new version marker are both saved, so the dialog does not
                    // reappear until the marker differs.
                    this.settings.EulaAccepted = await dialogService.ShowCustomDialog("eulaDialog", false) == DialogResult.Yes ? true : false;
                    await this.settings.SaveChangesAsync("eula_accepted", this.settings.EulaAccepted.ToString());

                    settings.AppVersion = "cbracesetup_v1.2";
                    await settings.SaveChangesAsync("app_version", settings.AppVersion);
                }

                // The second notification reports a fresh acceptance to the burger menu; the first
                // one reported the state from before the dialog.
                if (this.settings.EulaAccepted)
                {
                    burgerMenuStates.OnCheckIfEulaAccepted(this.settings.EulaAccepted);
                }
            }

            // Not awaited, so the security warning runs alongside the data loading below.
            CheckSystemSecurityState();

            try
            {
                IEnumerable<LoginData> users = await this.storageService.ReadAllFromDatabaseAsync<LoginData>();

                // Sorted by Id, which is the order in which suggestions are offered.
                allUsers = users.OrderBy(a => a.Id).ToList();

                IEnumerable<SessionData> sessionData = await this.storageService.ReadAllFromDatabaseAsync<SessionData>();
                allSessionData = sessionData as List<SessionData>;
            }
            catch (SQLiteException e)
            {
                // SQLite errors are sent to App Center analytics and crash tracking and then
                // swallowed, which leaves the lists at their earlier values.
                Analytics.TrackEvent("OnAppearing" + " " + nameof(UserLoginViewModel) + " " + e.Message);
                Crashes.TrackError(e);
            }
        }

        public void OnDisappearing()
        {

        }

        private bool canExecuteNextStage = true;
        public bool CanExecuteNextStage
        {
            get
            {
                return canExecuteNextStage;
            }
            set
            {
                if (canExecuteNextStage == value)
                {
                    return;
                }

                // Setting the flag notifies NextCommand, so the bound button updates its enabled
                // state.
                canExecuteNextStage = value;
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private void UserNameInputChanged()
        {
            // Cleared first so that a longer or non-matching input does not keep old entries.
            if (UserNameSuggestions != null)
            {
                UserNameSuggestions.Clear();
            }

            if (allUsers == null || allUsers.Count == 0)
            {
                return;
            }

            var index = 0;
            foreach (var user in allUsers)
            {
                // Case-insensitive prefix match. The input is escaped, so characters such as '.'
                // or '*' match literally. A null name becomes an empty prefix that matches every
                // user.
                Regex checkForSubString = new Regex("^" + Regex.Escape(userName ?? string.Empty), RegexOptions.IgnoreCase);
                if (checkForSubString.Match(user.UserName).Success)
                {
                    // At most five names are listed: with seven matches, the first five are added
                    // and the sixth match ends the loop.
                    index++;

                    if(index > 5)
                    {
                        return;
                    }

                    UserNameSuggestions.Add(user.UserName);
                }
            }
        }

        /// <summary>
        /// Executes validation for input strings UserName and unlock pin / password
        /// </summary>
        private async void ExecuteNextStage()
        {
            // async void wrapper that fits RelayCommand's Action; the awaitable
            // ExecuteNextStageTask holds the logic.
            await ExecuteNextStageTask();
        }

        public async Task ExecuteNextStageTask()
        {
            IsBusy = true;
            CanExecuteNextStage = false;

            CheckIfUserNameIsValid();
            // At this stage the entry only has to be non-empty and at least the minimum unlock pin
            // length; with a minimum of 4, "123" fails and "1234" passes.
            UnlockPinOrPasswordIsValid = !string.IsNullOrEmpty(UnlockPinOrPassword) && UnlockPinOrPassword.Length >= LoginValidator.GetMinimumUnlockPinLength();

            if (UserNameIsValid && UnlockPinOrPasswordIsValid)
            {
                // If the entry is this user's unlock pin, a password is set through the login
                // dialog; otherwise the entry itself is used as the password.
                UnlockPinIsValid = userManagement.CheckUnlockPin(UserName, UnlockPinOrPassword);

                if (UnlockPinIsValid)
                {
                    // Cleared so the dialog does not keep values from an earlier attempt.
                    CustomDialogResult = null;
                    Password = "";
                    ConfirmedPassword = "";

                    // Cancel stops the flow and re-enables Next; any other result continues with
                    // Password as it stands after the dialog.
                    if (await dialogService.ShowCustomDialog("loginDialog") == DialogResult.Cancel)
                    {
                        IsBusy = false;
                        CanExecuteNextStage = true;
                        return;
                    }
                }
                else
                {
                    Password = UnlockPinOrPassword;
                }

                // Password is hashed with the security service's salt through Sha512StringHash,
                // the same hashing ExecuteLoginTask uses when it saves the user.
                var salt = await securityService.GetSaltAsync();

                // Any result other than LoggedIn leaves the user on this page, with only the busy
                // flags reset below.
                if (await userManagement.Login(new LoginData() { UserName = UserName, Password = platformService.Sha512StringHash(Password, salt) }) == UserLoginState.LoggedIn)
                {
                    this.burgerMenuStates.OnLoggedInOrInDemoMode();
                    // The session record is looked up by the id the user management service now
                    // reports; no match leaves currentSession null.
                    currentSession = allSessionData?.FirstOrDefault(a => a.Id == userManagement.CurrentlyRegisteredUserId);

                    var settingsAreSelected = false;

                    if (currentSession != null)
                        settingsAreSelected = currentSession.AppUnitsSettingAlreadySelected;

                    // Goes to App Settings when a user is registered and units have not been
                    // chosen, which includes the case of no session record. Otherwise it goes to
                    // Manage Devices, which includes a null CurrentlyRegisteredUser.
                    if(userManagement.CurrentlyRegisteredUser != null
                        && settingsAreSelected == false)
                    {
                        await navService.NavigateTo("App Settings");
                    }
                    else
                    {
                        await navService.NavigateTo("Manage Devices");
                    }
                }
            }

            IsBusy = false;
            CanExecuteNextStage = true;
        }

        private async void ExecuteLogin()
        {
            await ExecuteLoginTask();
        }

        /// <summary>
        /// Run by LoginCommand. It checks the new password and its confirmation, saves the user
        /// with the hashed password and sets CustomDialogResult to Transfer.
        /// </summary>
        public async Task ExecuteLoginTask()
        {
            IsBusy = true;
            CanExecuteLogin = false;

            // The password must pass LoginValidator's rules; the confirmation must equal it
            // exactly, because string == compares ordinally and is case-sensitive.
            IsPasswordValid = !string.IsNullOrEmpty(Password) && LoginValidator.IsValidPassword(Password);
            IsConfirmedPasswordValid = ConfirmedPassword != null && ConfirmedPassword == Password;

            if (IsPasswordValid && IsConfirmedPasswordValid)
            {
                var salt = await securityService.GetSaltAsync();

                // Only the salted hash is stored as the password; Priority is the unlock pin
                // service's result for this user name and the entered pin.
                await userManagement.CreateOrUpdateUserDataAsync(new LoginData()
                {
                    UserName = UserName,
                    Password = platformService.Sha512StringHash(Password, salt),
                    Priority = unlockPinService.CheckUnlockPin("AOSA", UserName, UnlockPinOrPassword)
                });

                CustomDialogResult = DialogResult.Transfer;
            }

            // Raised again because the setters skip notification when the value is unchanged, so
            // the view re-evaluates both errors even after a repeated failure.
            RaisePropertyChanged(nameof(IsPasswordValid));
            RaisePropertyChanged(nameof(IsConfirmedPasswordValid));

            IsBusy = false;
            CanExecuteLogin = true;
        }

        private bool canExecuteLogin = true;
        public bool CanExecuteLogin
        {
            get
            {
                return canExecuteLogin;
            }
            set
            {
                if (canExecuteLogin == value)
                {
                    return;
                }

                canExecuteLogin = value;
                // The login button's enabled state follows this flag through the command's
                // can-execute delegate.
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        private void CheckIfUserNameIsValid()
        {
            // An empty or null name is invalid before the validator is asked.
            UserNameIsValid = !string.IsNullOrEmpty(UserName) && LoginValidator.IsValidUsername(UserName);
        }

        /// <summary>
        /// The steps run in sequence. Demo mode is flagged first, and the models are filled from
        /// service.DriverConfig only after AuthenticateAndLoadConfig has finished. Then the wizard
        /// is prepared and User Information is shown.
        /// </summary>
        protected async void ExecuteDemoMode()
        {
            service.InDemoMode = true;
            await service.AuthenticateAndLoadConfig();
            this.burgerMenuStates.OnLoggedInOrInDemoMode();

            modelManager.DriverConfigToModels(service.DriverConfig);
            await modelManager.NonSliderInfoToModels(service);
            // Wizard button states are refreshed from the permissions before User Information is
            // marked as selected, so that entry ends up selected.
            wizardViewModel.SetActiveStates();
            wizardViewModel.ChangeSelection("User Information");

            await navService.NavigateTo("User Information");
        }
    }
}
