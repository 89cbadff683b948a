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

        public int CurrentlyRegisteredUserId { get; set; }
        public LoginData CurrentlyRegisteredUser { get; set; }
        public MELTAZA.LANLEBEX.Security.Data.UnlockPinResult UnlockPinResult { get; set; }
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
                CurrentlyRegisteredUser = databaseUser;
                await storageService.WriteToDatabaseAsync(databaseUser);
            }
        }

        public bool CheckUnlockPin(string userName, string unlockPinOrPassword) {
            try {
                UnlockPinResult = unlockPinService.CheckUnlockPin("AOSA", userName, unlockPinOrPassword);
                if (UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.Ok || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.LockedButUnlockPinSuccess ||
                    (UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.UserLocked && UnlockPinResult != MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.NotAllowed && UnlockPinResult != MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.GroupLocked)) {
                    return true;
                }
            } catch (Exception ex) {
                Analytics.TrackEvent("CheckUnlockPin " + ex.Message);
                Crashes.TrackError(ex);
            }

            return false;
        }

        public async Task<UserLoginState> Login(LoginData currentUser) {
            var allUsers = await storageService.ReadAllFromDatabaseAsync<LoginData>() as List<LoginData>;

            if (allUsers == null) {
                return UserLoginState.Failed;
            }

            CurrentlyRegisteredUser = allUsers.Find(user => currentUser.UserName == user.UserName && currentUser.Password == user.Password);

            return await ProcessLoginResult(CurrentlyRegisteredUser);
        }

        public async Task<UserLoginState> Logout() {
            connectionManager.StopConnectionManager();

            await pelbedorBluetoothService.DisconnectAsync(false);
            appSettingsModel.LengthUnitIndex = 0;
            appSettingsModel.WeightUnitIndex = 0;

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

            var errorMessagetranslationKey = UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.OtherErrors || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.ConfigIdNotFound
                || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.ConfigLoadError || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.ConfigNotReady
                || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.FileNotFound || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.InternalError
                || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.InvalidPin || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.KeyPairAreEqual || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.NoGroupId
                || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.NoPublicGroupKeyFound || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.NoUserId || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.ReadFromFileFailed
                || UnlockPinResult == MELTAZA.LANLEBEX.Security.Data.UnlockPinResult.ReadOnlyOrDataCorrupt ?
                "err_invalid_unlock_pin" : "str_login_failed";

            await dialogService.ShowError(translator.Translate(errorMessagetranslationKey), translator.Translate("str_login_failed_title"), translator.Translate("str_ok"), null);
            LoginState = UserLoginState.Failed;
            return UserLoginState.Failed;
        }

        #endregion
    }
}
