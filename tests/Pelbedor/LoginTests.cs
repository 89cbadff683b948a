using System;
using System.Linq;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Security;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Helper;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.Droid.Services;
using Security.Data;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// The login rules behind the unlock PIN check, through PELBEDOR's user management.
    /// </summary>
    [Collection("Database")]
    public class LoginTests : IAsyncLifetime
    {
        /// <summary>
        /// The hashes the tests build and the ones the services build must use the same salt, or no
        /// password would ever match.
        /// </summary>
        private const string Salt = "salt";

        private class FixedKeySecurityService : IDatabaseSecurityService
        {
            public Task<string> GetEncryptionKey() => Task.FromResult("key");
            public Task<string> GenerateEncryptionKey() => Task.FromResult("key");
            public Task<string> GetSaltAsync() => Task.FromResult(Salt);
        }

        /// <summary>
        /// The database is opened through the fixed-key security service, so no device keystore is
        /// needed.
        /// </summary>
        private readonly OBDatabaseService database = new OBDatabaseService(new DatabaseConnectionService_Droid(new FixedKeySecurityService()));
        private readonly PlatformService platform = new PlatformService();
        private readonly Translator translator = new Translator();
        private readonly (IOBDialogService Instance, Recorder<IOBDialogService> Recorder) dialogs = Recorder<IOBDialogService>.Create();
        private OBStorageService storage;
        private UserManagementService userManagement;

        public async Task InitializeAsync()
        {
            // A fresh random name gives each test an empty database of its own.
            storage = new OBStorageService(database) { DatabaseName = "test_" + Guid.NewGuid().ToString("N") };
            await storage.Initialize();
            userManagement = new UserManagementService(new UnlockPinService(), storage, null, translator, dialogs.Instance, null, null);
        }

        public async Task DisposeAsync() => await database.DeleteDatabaseAsync(storage.DatabaseName);

        /// <summary>
        /// Takes the first argument of the most recent ShowError call; Last throws if no error was
        /// shown at all.
        /// </summary>
        private string ShownError => (string)dialogs.Recorder.Calls.Last(c => c.Method == nameof(IOBDialogService.ShowError)).Args[0];

        [Fact]
        public async Task LoginPage_StoredUserWithPassword_GoesOnToTheAppSettings()
        {
            // Stored as the login dialog stores a user after a passed PIN check: the salted hash
            // and the priority the PIN gave.
            await userManagement.CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = platform.Sha512StringHash("Secret123", Salt), Priority = UnlockPinResult.Priority3 });
            // Read back so the logged-in user's Id can be compared with the stored row.
            var stored = await storage.ReadFromDatabaseAsync<LoginData>(u => u.UserName == "fitter");
            var navigation = Recorder<IOBNavigationService>.Create();
            var page = new UserLoginViewModel(navigation.Instance, userManagement, storage, new TextParsingService(translator), dialogs.Instance, null, translator,
                null, null, null, null, Recorder<IBurgerMenuStatesService>.Create().Instance, new UnlockPinService(), platform, new FixedKeySecurityService());

            page.UserName = "fitter";
            page.UnlockPinOrPassword = "Secret124";
            // A wrong password must neither navigate nor pass silently; it shows the login-failed
            // error.
            await page.ExecuteNextStageTask();
            Assert.Empty(navigation.Recorder.Calls);
            Assert.Equal(translator.Translate("str_login_failed"), ShownError);

            page.UserName = "other";
            page.UnlockPinOrPassword = "Secret123";
            // The right password under an unknown name must not log in either.
            await page.ExecuteNextStageTask();
            Assert.Empty(navigation.Recorder.Calls);

            page.UserName = "fitter";
            await page.ExecuteNextStageTask();
            // With matching name and password, the page must navigate to the app settings exactly
            // once.
            Assert.Equal("App Settings", navigation.Recorder.Calls.Single(c => c.Method == nameof(IOBNavigationService.NavigateTo)).Args[0]);
            Assert.Equal(UserLoginState.LoggedIn, userManagement.LoginState);
            Assert.Equal(stored.Id, userManagement.CurrentlyRegisteredUserId);
            // The priority comes from the stored user, not from the password check.
            Assert.Equal(UnlockPinResult.Priority3, userManagement.CurrentlyRegisteredUser.Priority);
        }

        [Fact]
        public async Task StoredUser_NewPasswordReplacesTheOldOne()
        {
            await userManagement.CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = platform.Sha512StringHash("Secret123", Salt), Priority = UnlockPinResult.Priority3 });
            // Writing the same user name again updates the row, so only one row may remain.
            await userManagement.CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = platform.Sha512StringHash("Other456x", Salt), Priority = UnlockPinResult.Priority0 });

            Assert.Single(await storage.ReadAllFromDatabaseAsync<LoginData>());
            // The old password stops working, and the new one logs in with the new priority.
            Assert.Equal(UserLoginState.Failed, await userManagement.Login(new LoginData { UserName = "fitter", Password = platform.Sha512StringHash("Secret123", Salt) }));
            Assert.Equal(UserLoginState.LoggedIn, await userManagement.Login(new LoginData { UserName = "fitter", Password = platform.Sha512StringHash("Other456x", Salt) }));
            Assert.Equal(UnlockPinResult.Priority0, userManagement.CurrentlyRegisteredUser.Priority);
        }

        [Theory]
        [InlineData("123456", UnlockPinResult.WrongPin, "err_invalid_unlock_pin")]
        [InlineData("Secret123", UnlockPinResult.WrongFormat, "str_login_failed")]
        public async Task RejectedPin_IsNotAccepted_AndGetsTheMessageForItsReason(string input, UnlockPinResult reason, string messageKey)
        {
            Assert.False(userManagement.CheckUnlockPin("fitter", input));
            Assert.Equal(reason, userManagement.UnlockPinResult);

            // The stored reason from the PIN check picks the message, so passing no login data
            // still shows the right error.
            Assert.Equal(UserLoginState.Failed, await userManagement.ProcessLoginResult(null));
            Assert.Equal(translator.Translate(messageKey), ShownError);
            // The shown text must be the translation, not the raw key.
            Assert.NotEqual(messageKey, ShownError);
        }

        [Theory]
        [InlineData("Passw0rd", true)]
        [InlineData("Pa55w0r", false)]
        [InlineData("passw0rd", false)]
        [InlineData("PASSW0RD", false)]
        [InlineData("Password", false)]
        public void LoginValidator_Password_NeedsEightCharactersWithUpperLowerAndDigit(string password, bool valid)
        {
            Assert.Equal(valid, LoginValidator.IsValidPassword(password));
        }

        [Fact]
        public void LoginValidator_UserName_HasOneToTwentyFiveCharacters()
        {
            Assert.False(LoginValidator.IsValidUsername(""));
            // 25 characters is the longest accepted name, so 26 must fail.
            Assert.True(LoginValidator.IsValidUsername(new string('a', 25)));
            Assert.False(LoginValidator.IsValidUsername(new string('a', 26)));
        }
    }
}
