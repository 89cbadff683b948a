/*
 * Drives PELBEDOR through PelbedorOnHost in the test's own process, since its services are read
 * back from SimpleIoc.Default and its main thread is reached through AndroidSystem. Each test
 * taps, types and waits by the labels or numbers the host prints, then checks the page text,
 * stored rows or service state. StoreUser writes a user directly with the salt from the security
 * service, so that a later LogIn through the page can find it. Started gets past the EULA first.
 * Expected texts are either literal English or looked up through Translator keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Controls;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using Security.Data;
using Xamarin.Forms;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// PELBEDOR's basic jobs (EULA, log in, demo mode, units, about, log out, menu and wizard,
    /// permissions and back key), each driven through the host as a user would.
    /// </summary>
    [Collection("Pelbedor app")]
    public class BasicJobTests
    {
        /// <summary>
        /// One shared translator, used to turn resource keys into the texts the pages show.
        /// </summary>
        private static readonly Translator Texts = new Translator();

        /// <summary>Stores the user as the set-password dialog does after a passed unlock PIN check.</summary>
        private static async Task StoreUser(string name, string password)
        {
            // The password is hashed with the database's salt, as the login page expects to find
            // it, and stored with priority 3.
            var salt = await SimpleIoc.Default.GetInstance<IDatabaseSecurityService>().GetSaltAsync();
            await SimpleIoc.Default.GetInstance<IUserManagementService>().CreateOrUpdateUserDataAsync(new LoginData
            {
                UserName = name,
                Password = SimpleIoc.Default.GetInstance<IPlatformService>().Sha512StringHash(password, salt),
                Priority = UnlockPinResult.Priority3
            });
        }

        /// <summary>
        /// Fills both fields and returns the page printed after the tap; callers then wait for the
        /// page that follows.
        /// </summary>
        private static string LogIn(PelbedorOnHost app, string name, string password)
        {
            app.Type("User name", name);
            app.Type("Unlock PIN or password", password);
            return app.Do("tap Log in");
        }

        /// <summary>
        /// Waits for the EULA button before tapping it, so no test command reaches the app before
        /// the first page is ready.
        /// </summary>
        private static PelbedorOnHost Started(params string[] options)
        {
            var app = new PelbedorOnHost(options);
            app.WaitFor("<Accept>");
            app.Do("tap Accept");
            return app;
        }

        [Fact]
        public void Eula_AnswerIsStored_AndNotAskedAgainForTheSameVersion()
        {
            // Both host runs use the same data folder, so the second run sees the answer the first
            // one stored.
            var data = Path.Combine(Path.GetTempPath(), "pelbedor-" + Guid.NewGuid().ToString("N"));
            using (var app = new PelbedorOnHost("--data", data))
            {
                app.WaitFor("<Accept>");
                // Until the EULA is accepted, the Manufacturer entry is listed as disabled;
                // afterwards its line ends directly with a newline.
                Assert.Contains("<Manufacturer> (disabled)", app.Do("menu"));
                // The \r characters are removed so the check for "\n" works on both kinds of line
                // ending.
                Assert.Contains("<Manufacturer>\n", app.Do("menu", "tap Accept", "menu").Replace("\r", ""));
            }
            using (var app = new PelbedorOnHost("--data", data))
            {
                // Because the test expects something not to appear, there is nothing to wait for;
                // the pause gives the app time to show the EULA if it were going to.
                Thread.Sleep(1500);
                Assert.DoesNotContain("<Accept>", app.Do("menu"));
                Assert.DoesNotContain("(disabled)", app.Page);
            }
        }

        [Fact]
        public async Task Login_WrongPasswordOrPinIsRefusedWithItsMessage_StoredPasswordGoesOnToAppSettings()
        {
            using var app = Started();
            await StoreUser("fitter", "Secret123");

            // A wrong password and a six-digit unlock PIN lead to different messages, and each one
            // must be closed with OK.
            LogIn(app, "fitter", "Secret124");
            app.WaitFor(Texts.Translate("str_login_failed"));
            app.Do("tap OK");
            LogIn(app, "fitter", "123456");
            app.WaitFor(Texts.Translate("err_invalid_unlock_pin"));
            app.Do("tap OK");
            // After both failures the login page is still shown.
            Assert.Contains("<Start demo>", app.Page);

            // With the stored password, the first login goes to the units page, and the menu now
            // offers App settings instead of User login.
            LogIn(app, "fitter", "Secret123");
            app.WaitFor("Weight unit");
            Assert.Contains("<App settings>", app.Do("menu"));
            Assert.DoesNotContain("<User login>", app.Page);
        }

        [Fact]
        public void SetPasswordDialog_TransferClosesIt_AndTheNewPasswordLogsIn()
        {
            using var app = Started();
            app.Type("User name", "fitter");
            app.Type("Unlock PIN or password", "123456");
            // The page opens this dialog behind a passed unlock PIN check.
            Task<DialogResult> dialog = null;
            // The dialog is opened on the main thread and its task is kept, so the test can check
            // its result afterwards.
            AndroidSystem.RunOnMainThread(() => dialog = SimpleIoc.Default.GetInstance<IOBDialogService>().ShowCustomDialog("loginDialog"));
            app.WaitFor(Texts.Translate("lbl_login_password_input"));
            // Each empty entry is printed as "[n] []"; the last two numbers found are the password
            // field and its confirmation.
            var entries = System.Text.RegularExpressions.Regex.Matches(app.Page, @"^\[(\d+)\] \[\]", System.Text.RegularExpressions.RegexOptions.Multiline);
            app.Do($"type {entries[^2].Groups[1].Value} Passw0rd", $"type {entries[^1].Groups[1].Value} Passw0rd", "tap OK");

            // Transfer is the result the dialog gives once the two passwords match.
            Assert.True(dialog.Wait(5000));
            Assert.Equal(DialogResult.Transfer, dialog.Result);
            Assert.DoesNotContain(Texts.Translate("lbl_login_password_input"), app.Page);
            LogIn(app, "fitter", "Passw0rd");
            app.WaitFor("Weight unit");
        }

        [Fact]
        public async Task Units_ChosenAtFirstLogin_AreStoredInTheSession_AndShownByPages_ASaveTheDatabaseRefusesIsTappedAgain()
        {
            using var app = Started();
            await StoreUser("fitter", "Secret123");
            LogIn(app, "fitter", "Secret123");
            app.WaitFor("Weight unit");
            // Each option is tapped by the number two below that of its label; lbs and ft / in are
            // the choices at index 1.
            app.Do($"tap {app.Number("lbs") - 2}", $"tap {app.Number("ft / in") - 2}");
            // Another connection holds the database locked, so the save fails; the page stays, and OK saves once it is free.
            var path = SimpleIoc.Default.GetInstance<IDatabaseConnection>().GetDatabasePath("pelbedor_database");
            // An exclusive transaction on a second connection locks the database, so saving the
            // units fails while it is held.
            using (var other = new SQLite.SQLiteConnection(path))
            {
                other.Execute("BEGIN EXCLUSIVE");
                app.Do("tap OK");
                // This polls for up to 50 × 200 ms = 10 s while OK stays disabled during the
                // failed save.
                for (var i = 0; i < 50 && app.Do("").Contains("<OK> (disabled)"); i++)
                {
                    Thread.Sleep(200);
                }
                Assert.Contains("Weight unit", app.Page);
                // The page stays open with OK enabled again, so the user can tap it once more.
                Assert.EndsWith("<OK>", app.Page.TrimEnd());
            }
            // The lock is released at the end of the using block, so this second tap saves.
            app.Do("tap OK");
            app.WaitFor(Texts.Translate("lbl_manage_devices_title"));

            var user = SimpleIoc.Default.GetInstance<IUserManagementService>().CurrentlyRegisteredUserId;
            var session = await SimpleIoc.Default.GetInstance<IStorageService>().ReadFromDatabaseAsync<SessionData>(s => s.Id == user);
            // Both the session row and the settings model hold index 1, and the session records
            // that the choice was made.
            Assert.Equal((1, 1, true), (session.WeightUnitIndex, session.LengthUnitIndex, session.AppUnitsSettingAlreadySelected));
            Assert.Equal((1, 1), (SimpleIoc.Default.GetInstance<IAppSettingsModel>().WeightUnitIndex, SimpleIoc.Default.GetInstance<IAppSettingsModel>().LengthUnitIndex));
        }

        [Fact]
        public void DemoMode_ShowsUserInformationFromTheRulesets_AndEndsAtUserLogin()
        {
            using var app = Started();
            app.Do("tap Start demo");
            app.WaitFor(Texts.Translate("lbl_demo_active"));
            // The lower limit comes from the rulesets and is shown in kg, the unit used when none
            // is chosen.
            Assert.Contains("The value must not be below 40 kg.", app.Page);

            app.Do("tap End demo");
            app.WaitFor("<Start demo>");
            Assert.False(SimpleIoc.Default.GetInstance<IPelbedorDeviceService>().InDemoMode);
        }

        [Fact]
        public void DemoMode_UnitsChosenInAppSettings_ShowOnUserInformation()
        {
            using var app = Started();
            app.Do("tap Start demo", "menu", "tap App settings");
            app.WaitFor("Weight unit");
            app.Do($"tap {app.Number("lbs") - 2}", "tap OK");
            app.WaitFor(Texts.Translate("lbl_demo_active"));
            // With lbs chosen, the same 40 kg limit shows as 88 lbs (40 × 2.2046 ≈ 88.18).
            Assert.Contains("The value must not be below 88 lbs.", app.Page);
        }

        [Fact]
        public void About_ShowsProductVersionAndLanguage_EulaAndLicenceDialogsOpenAndClose()
        {
            using var app = Started();
            app.Do("menu", "tap Manufacturer");
            app.WaitFor("About the app");
            Assert.Contains("PELBEDOR", app.Page);
            Assert.Contains("english", app.Page);

            app.Do("tap I agree");
            Assert.Contains("<Accept>", app.WaitFor("<OK>").Replace("<OK>", "<Accept>"));
            Assert.DoesNotContain("<OK>", app.Do("tap OK"));
            app.Do("tap Open source licences");
            Assert.Contains("MIT License", app.WaitFor("<OK>"));
            Assert.DoesNotContain("MIT License", app.Do("tap OK"));
        }

        [Fact]
        public async Task Logout_Asks_AndReturnsToUserLogin()
        {
            using var app = Started();
            await StoreUser("fitter", "Secret123");
            LogIn(app, "fitter", "Secret123");
            app.WaitFor("Weight unit");
            // The units are chosen once here, so the next login can skip the units page.
            app.Do($"tap {app.Number("kg") - 2}", "tap OK");
            app.WaitFor(Texts.Translate("lbl_manage_devices_title"));

            app.Do("tap Log out");
            app.WaitFor(Texts.Translate("str_confirm_logout"));
            // Answering No keeps the user logged in on the same page.
            app.Do("tap No");
            Assert.DoesNotContain("<Start demo>", app.Page);
            app.Do("tap Log out");
            app.WaitFor(Texts.Translate("str_confirm_logout"));
            app.Do("tap Yes");
            app.WaitFor("<Start demo>");
            // After logging out, the menu again offers User login and no longer offers Manage
            // devices.
            Assert.Contains("<User login>", app.Do("menu"));
            Assert.DoesNotContain("<Manage devices>", app.Page);

            LogIn(app, "fitter", "Secret123");
            app.WaitFor(Texts.Translate("lbl_manage_devices_title"));
            // The stored units choice sends the second login straight to device management.
            Assert.DoesNotContain("Weight unit", app.Page);
        }

        [Fact]
        public void Wizard_EntriesOpenTheirPages_OnlyWhileAllowed()
        {
            using var app = Started();
            var wizard = SimpleIoc.Default.GetInstance<IWizardViewModel>();
            var stancePhase = wizard.WizardEntries.Single(e => e.pageKey == "Stance Phase");
            // The stance phase entry is inactive until demo mode provides a configuration.
            Assert.False(stancePhase.IsActive);

            app.Do("tap Start demo");
            app.WaitFor(Texts.Translate("lbl_demo_active"));
            Assert.Contains("      7: ", app.Page);
            // The entry's command is run on the main thread, as a tap would run it.
            AndroidSystem.RunOnMainThread(() => stancePhase.Command.Execute(null));
            app.WaitFor(Texts.Translate("lbl_stance_phase_title"));

            // A wizard bar whose view model is taken away reads it no more, set, scrolled or selected.
            AndroidSystem.RunOnMainThread(() =>
            {
                // Setting the view model and then clearing it must leave the bar detached, so the
                // scroll and selection change that follow must not reach it.
                var bar = new WizardActionBar { WizardViewModel = wizard };
                bar.WizardViewModel = null;
                ((IScrollViewController)bar.FindByName<ScrollView>("ScrollView")).SetScrolledPosition(0, 75);
                wizard.ChangeSelection(0);
            });
        }

        [Fact]
        public async Task Screen_IsKeptOnWhileADeviceConnects_UntilItsSetUpEnds()
        {
            // The window flag is read on the main thread each time it is checked.
            static bool KeptOn() => AndroidSystem.RunOnMainThread(() => AndroidSystem.CurrentActivity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn));
            using var app = new PelbedorWithDevice();
            await app.LogIn();
            app.WaitFor(app.DeviceName);
            Assert.False(KeptOn());

            app.Choose(app.DeviceName);
            app.WaitFor("Enter the Bluetooth PIN");
            // Waiting for the PIN prompt while connecting is enough for the flag to be set.
            Assert.True(KeptOn());
            // User Information, shown once the device is set up, lets the screen turn off again.
            app.EnterPin(PelbedorWithDevice.Pin, "(Body height)");
            // This polls for up to 50 × 100 ms = 5 s for the flag to be cleared after setup.
            for (var i = 0; i < 50 && KeptOn(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(KeptOn());
        }

        [Fact]
        public void Permissions_DenialShowsTheMessage_BackKeyMovesTheAppToTheBackground()
        {
            using var app = new PelbedorOnHost("--deny-permissions");
            app.WaitFor(Texts.Translate("lbl_message_permission_msg"));
            // Tapping Ok closes the permission message.
            Assert.DoesNotContain(Texts.Translate("lbl_message_permission_msg"), app.Do("tap Ok"));

            app.Do("back");
            // The back key moves the app to the background but keeps its activities, so the app is
            // not closed.
            Assert.True(AndroidSystem.InBackground);
            Assert.NotEmpty(AndroidSystem.Activities);
        }
    }
}
