/*
 * Manages the signed-in user: it stores or updates credentials in the local database, checks
 * unlock PINs, logs in by matching the stored name and password, and logs out. CheckUnlockPin
 * records its result in UnlockPinResult, and ProcessLoginResult later reads it to pick the error
 * message, so the PIN check must run before a failed login is processed for the PIN message to
 * appear. CurrentlyRegisteredUser and CurrentlyRegisteredUserId are shared state that login sets
 * and logout clears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PELBEDOR.Core.Portable.Models.Entities;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Security;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Models;
using Security.Data;

namespace PELBEDOR.Core.Portable.Services {
    public class UserManagementService : IUserManagementService {
        #region private fields

        private readonly IPelbedorBluetoothService pelbedorBluetoothService;
        private readonly IStorageService storageService;
        private readonly IUnlockPinService unlockPinService;
        private readonly ITranslator translator;
        private readonly IOBDialogService dialogService;
        private readonly IConnectionManager connectionManager;
        private readonly IAppSettingsModel appSettingsModel;

        #endregion

        #region public fields

        /// <summary>
        /// Set only by ProcessLoginResult and reset to 0 by Logout.
        /// </summary>
        public int CurrentlyRegisteredUserId { get; set; }
        public LoginData CurrentlyRegisteredUser { get; set; }
        public UnlockPinResult UnlockPinResult { get; set; }
        public UserLoginState LoginState { get; set; }

        #endregion

        #region constructor

        public UserManagementService(IUnlockPinService unlockPinService, IStorageService storageService, IPelbedorBluetoothService pelbedorBluetoothService, ITranslator translator, IOBDialogService dialogService, IConnectionManager connectionManager, IAppSettingsModel appSettingsModel) {
            this.storageService = storageService;
            this.pelbedorBluetoothService = pelbedorBluetoothService;
            this.translator = translator;
            this.dialogService = dialogService;
            this.unlockPinService = unlockPinService;
            this.connectionManager = connectionManager;
            this.appSettingsModel = appSettingsModel;

            LoginState = UserLoginState.None;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Throws ArgumentException unless both name and password are non-empty. Looks the user up
        /// by name: a new name is written together with a session record carrying its Id, while an
        /// existing one has its password and priority overwritten and keeps its stored Id.
        /// </summary>
        public async Task CreateOrUpdateUserDataAsync(LoginData currentUser) {
            if (string.IsNullOrEmpty(currentUser.UserName) || string.IsNullOrEmpty(currentUser.Password)) {
                throw new ArgumentException("currentUser");
            }

            var databaseUser = await storageService.ReadFromDatabaseAsync<LoginData>(_ => _.UserName == currentUser.UserName);
            if (databaseUser == null) {
                await storageService.WriteToDatabaseAsync(currentUser);
                CurrentlyRegisteredUser = currentUser;
                await storageService.WriteToDatabaseAsync(new SessionData { Id = currentUser.Id });
            } else {
                databaseUser.UserName = currentUser.UserName;
                databaseUser.Password = currentUser.Password;
                databaseUser.Priority = currentUser.Priority;
                // The stored object becomes the current user instead of the argument, so callers
                // see the database Id.
                CurrentlyRegisteredUser = databaseUser;
                await storageService.WriteToDatabaseAsync(databaseUser);
            }
        }

        public bool CheckUnlockPin(string userName, string unlockPinOrPassword) {
            try {
                // The result is stored even when the PIN is rejected, for ProcessLoginResult to
                // read. An exception is logged to analytics and crash reporting, leaves the
                // previous result in place and returns false.
                UnlockPinResult = unlockPinService.CheckUnlockPin("AOSA", userName, unlockPinOrPassword);
                // Priority0 to Priority15 are the priorities of an accepted PIN; WrongPin and
                // WrongFormat reject it.
                if (UnlockPinResult <= UnlockPinResult.Priority15) {
                    return true;
                }
            } catch (Exception ex) {
                Analytics.TrackEvent("CheckUnlockPin " + ex.Message);
                Crashes.TrackError(ex);
            }

            return false;
        }

        public async Task<UserLoginState> Login(LoginData currentUser) {
            // If the stored collection is null or not a List, the cast yields null and the login
            // fails without an error dialog.
            var allUsers = await storageService.ReadAllFromDatabaseAsync<LoginData>() as List<LoginData>;

            if (allUsers == null) {
                return UserLoginState.Failed;
            }

            // Needs an exact match on both name and password; with no match the current user is
            // null, which ProcessLoginResult turns into a failure dialog.
            CurrentlyRegisteredUser = allUsers.Find(user => currentUser.UserName == user.UserName && currentUser.Password == user.Password);

            return await ProcessLoginResult(CurrentlyRegisteredUser);
        }

        public async Task<UserLoginState> Logout() {
            // The connection manager is stopped before the Bluetooth disconnect is awaited; after
            // that the unit choices return to meter and kilograms and the user is cleared.
            // LoginState is left as it was, and only the returned value is None.
            connectionManager.StopConnectionManager();

            await pelbedorBluetoothService.DisconnectAsync(false);
            appSettingsModel.LengthUnitIndex = (int)LengthUnit.Meter;
            appSettingsModel.WeightUnitIndex = (int)WeightUnit.Kilograms;

            CurrentlyRegisteredUser = null;
            CurrentlyRegisteredUserId = 0;

            return UserLoginState.None;
        }

        public async Task<UserLoginState> ProcessLoginResult(LoginData registeredUser) {
            if (registeredUser != null) {
                CurrentlyRegisteredUserId = registeredUser.Id;
                LoginState = UserLoginState.LoggedIn;
                return UserLoginState.LoggedIn;
            }

            // A PIN of the right form that is rejected gets the invalid-PIN message; any other
            // input was taken as a password, and its login failed.
            var errorMessagetranslationKey = UnlockPinResult == UnlockPinResult.WrongPin ?
                "err_invalid_unlock_pin" : "str_login_failed";

            await dialogService.ShowError(translator.Translate(errorMessagetranslationKey), translator.Translate("str_login_failed_title"), translator.Translate("str_ok"), null);
            LoginState = UserLoginState.Failed;
            return UserLoginState.Failed;
        }

        #endregion
    }
}
