/*
 * Drives the Cockpit app through the host rig, checking what it shows from start to menu to
 * several function pages. Each test opens its own CockpitRig in a using block and may seed the
 * rig's database first, so the app reads that state when it starts. StoreDevice and
 * StoreSelectedDevice write that seed, and Menu toggles the side menu and returns its text. Pages
 * appear asynchronously, so most checks wait with CockpitRig.WaitFor before reading the host's
 * page text. Line endings are stripped wherever a label must end a line, because "\n" right after
 * a label means no "(disabled)" suffix follows.
 */
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using SQLite;
using Tests.Device;
using Xamarin.Forms;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// Cockpit's start through the host: first page, menu by device state, EULA, about and the
    /// migration of the legacy store.
    /// </summary>
    [Collection("Cockpit")]
    public class CockpitStartTests
    {
        internal static void StoreDevice(CockpitRig rig, OBDevice device)
        {
            // SQLite creates the database file but not its folder, so the folder must exist before
            // the connection opens.
            Directory.CreateDirectory(Path.GetDirectoryName(rig.Database));
            // The connection is disposed before the test starts the app, so the app opens the file
            // itself.
            using (var db = new SQLiteConnection(rig.Database))
            {
                // The table is created from the OBDevice mapping so the insert has somewhere to
                // go.
                db.CreateTable<OBDevice>();
                db.Insert(device);
            }
        }

        /// <summary>Stores the simulated device as the bound and selected one, with its token.</summary>
        internal static void StoreSelectedDevice(CockpitRig rig, UneDeviceStandIn.SimulatedUneDevice device) =>
            StoreDevice(rig, new OBDevice
            {
                DeviceId = device.Settings.Address, Address = device.Settings.Address, Name = device.Settings.Name, CustomName = "Right knee",
                IsSelected = true, Token = System.Convert.FromHexString(device.Settings.Token)
            });

        /// <summary>
        /// Opens the menu (closing it first, so that it reports opening) and returns the page.
        /// </summary>
        internal static string Menu(CockpitRig rig)
        {
            // The menu is a toggle, so an open menu is closed first; the cast throws if the main
            // page is not a MasterDetailPage.
            if (((MasterDetailPage)rig.App.MainPage).IsPresented)
            {
                // Only the closing toggle runs here, and its page text is not needed.
                rig.Host.Execute("menu");
            }

            return rig.Do("menu");
        }

        [Fact]
        public void WithoutDeviceStartsOnHomePageWithOfflineMenu()
        {
            using (var rig = new CockpitRig())
            {
                // With nothing seeded, the first page is the welcome page offering to add a
                // component.
                var page = rig.Start();
                Assert.Contains("Welcome", page);
                Assert.Contains("<Add component>", page);

                page = Menu(rig);
                Assert.Contains("Component", page);
                // Without a device, device-bound entries are shown but disabled, and the heel
                // height entry is absent.
                Assert.Contains("<My modes> (disabled)", page);
                Assert.DoesNotContain("<Heel height>", page);
                Assert.Contains("<Settings> (disabled)", page);
                // The line break right after the label shows that no "(disabled)" suffix follows
                // it.
                Assert.Contains("<Manage components>\n", page.Replace("\r", ""));
                Assert.Contains("<About>\n", page.Replace("\r", ""));
            }
        }

        [Fact]
        public void WithSelectedDeviceStartsOnMyModesUnderItsName()
        {
            using (var rig = new CockpitRig())
            {
                // This address is not one DeviceRig gives a simulated device, so the app knows the
                // device but is not shown connecting to it.
                StoreDevice(rig, new OBDevice { DeviceId = "00:11:22:33:44:55", Address = "00:11:22:33:44:55", Name = "OB_17KO1[3]7001234", CustomName = "Left knee", IsSelected = true });

                rig.Start();
                // A selected device makes My modes the start page even before any connection.
                Assert.IsType<MELTAZA.LANLEBEX.Cockpit.Views.MyModes.MyModes>(AndroidSystemShownPage(rig));
                var page = Menu(rig);
                Assert.Contains("Left knee", page);
                Assert.Contains("<My modes>\n", page.Replace("\r", ""));
                // Settings stays disabled because the app has not come online with this device.
                Assert.Contains("<Settings> (disabled)", page);
            }
        }

        [Fact]
        public void EulaIsAskedAtFirstStartUntilAccepted()
        {
            using (var rig = new CockpitRig())
            {
                rig.Start();
                // The EULA prompt appears asynchronously after start, so the test waits for its
                // Accept button.
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Accept>"));
                var page = rig.Do("tap Accept");
                Assert.DoesNotContain("<Accept>", page);
                // Acceptance is written through the settings service in the background, so the
                // test waits until it reads back as accepted.
                CockpitRig.WaitFor(() => SimpleIoc.Default.GetInstance<ISettingsService>().GetEulaAcceptedAsync());

                rig.Do("back");
                // Going back from the first page ends the app, which lets the restart below read
                // the stored acceptance.
                Assert.False(rig.Host.IsRunning);
                rig.Start();
                Assert.DoesNotContain("<Accept>", rig.Show());
            }
        }

        [Fact]
        public void AboutShowsVersionsAndLicences()
        {
            using (var rig = new CockpitRig())
            {
                rig.Start();
                Menu(rig);
                var page = rig.Do("tap About");
                Assert.Contains("1.0 (1)", page);

                page = rig.Do("tap Open source licences");
                Assert.Contains("MVVM Light Toolkit", page);
            }
        }

        [Fact]
        public void LegacyComponentBecomesADeviceAtStart()
        {
            using (var rig = new CockpitRig())
            {
                // The legacy store sits in the app's files folder under its old name, apart from
                // rig.Database.
                var legacyStore = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "cockpit.db");
                Directory.CreateDirectory(Path.GetDirectoryName(legacyStore));
                using (var db = new SQLiteConnection(legacyStore))
                {
                    // The old Component table is built by hand because the app's current entities
                    // no longer map it.
                    db.Execute("CREATE TABLE Component (Id INTEGER PRIMARY KEY, DeviceName TEXT, DeviceAddress TEXT, Password BLOB, Model TEXT, Name TEXT)");
                    db.Execute("INSERT INTO Component (DeviceName, DeviceAddress, Password, Model, Name) VALUES (?, ?, ?, ?, ?)",
                        "OB_17KO1[3]7004711", "AA:BB:CC:DD:EE:FF", new byte[] { 1, 2 }, "UNE", "My knee");
                }

                rig.Start();
                Menu(rig);
                var page = rig.Do("tap Manage components");

                // The legacy row appears in the component list as entry 0 under its name, and the
                // old store file is deleted after migration.
                Assert.Contains("0: My knee | ", page);
                Assert.False(File.Exists(legacyStore));
            }
        }

        [Fact]
        public void MenuFollowsTheConnectedDeviceIntoSafetyMode()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                StoreSelectedDevice(rig, device);

                rig.Start();
                var deviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();
                // Settings and Status are only enabled once the device service reports the app
                // online.
                CockpitRig.WaitFor(() => deviceService.AppIsOnline);
                var page = Menu(rig);
                Assert.Contains("<Settings>\n", page.Replace("\r", ""));
                Assert.Contains("<Status>\n", page.Replace("\r", ""));

                // The device goes into its safety mode; the app's polling reads the mode.
                SimpleIoc.Default.GetInstance<IViennaBluetoothService>().Driver.SetModeAsync(6).GetAwaiter().GetResult();
                // The menu only changes after the app's polling has seen the new mode.
                CockpitRig.WaitFor(() => deviceService.CurrentModeIsSafetyMode());
                page = Menu(rig);
                // In safety mode Settings and Status are disabled again while My modes stays
                // enabled.
                Assert.Contains("<Settings> (disabled)", page);
                Assert.Contains("<Status> (disabled)", page);
                Assert.Contains("<My modes>\n", page.Replace("\r", ""));
            }
        }

        [Fact]
        public void StatusShowsTheStatesOfTheCurrentModeAndResetsOne()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                StoreSelectedDevice(rig, device);

                rig.StartOnline();
                Menu(rig);
                rig.Do("tap Status");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Reset>"));
                var page = rig.Host.Show().Replace("\r", "");
                // Each value line starts with a bracketed number, matched loosely by the pattern,
                // and then the value.
                Assert.Matches(@"Steps overall\n\[\d+\] 125400\n", page);
                Assert.Matches(@"Daily steps\n\[\d+\] 312\n", page);

                rig.Do("tap Reset");
                CockpitRig.WaitFor(() => System.Text.RegularExpressions.Regex.IsMatch(rig.Host.Show().Replace("\r", ""), @"Daily steps\n\[\d+\] 0\n"));
                // Only the daily steps are reset, and the overall count keeps its value.
                Assert.Matches(@"Steps overall\n\[\d+\] 125400\n", rig.Host.Show().Replace("\r", ""));
            }
        }

        [Fact]
        public void FunctionsMuteTheDeviceSwitchItsBluetoothOffAndMeasureTheHeelHeight()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                StoreSelectedDevice(rig, device);

                rig.StartOnline();
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("4. My mode"));
                // The control tapped is numbered one past the number CockpitComponentTests.Number
                // finds for the "4. My mode" line.
                rig.Do("tap " + (int.Parse(CockpitComponentTests.Number(rig.Show(), "4. My mode")) + 1));
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Yes>"));
                rig.Do("tap Yes");
                // The test goes on only once the device service reports mode index 3 as selected.
                CockpitRig.WaitFor(() => SimpleIoc.Default.GetInstance<ICockpitDeviceService>().CurrentlySelectedModeIndex == 3);
                Menu(rig);
                rig.Do("tap Functions");
                rig.Do("tap Mute");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Sound on"));
                rig.Do("tap Toggle");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Muted"));

                // A refusal of the device is said.
                rig.Do("back");
                // The simulated device's Fail setting is changed while the app runs, so it applies
                // to the commands that follow.
                device.Settings.Fail = "nack:bh";
                rig.Do("tap Deep sleep");
                rig.Do("tap Activate deep sleep");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Yes>"));
                rig.Do("tap Yes");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("The command failed."));
                rig.Do("tap OK");

                rig.Do("back");
                device.Settings.Fail = "nack:bj";
                // The first tap opens the page, and the taps inside the loop hit its button of the
                // same label.
                rig.Do("tap Switch Bluetooth off");
                // The loop runs twice, with refused as 1 and then 0. Fail is still set on the
                // first pass, so the command fails, and it is cleared at the end of that pass, so
                // the second pass succeeds.
                for (var refused = 1; refused >= 0; refused--)
                {
                    rig.Do("tap Switch Bluetooth off");
                    CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Yes>"));
                    rig.Do("tap Yes");
                    CockpitRig.WaitFor(() => rig.Host.Show().Contains(refused == 1 ? "The command failed." : "Bluetooth of the component has been switched off."));
                    rig.Do("tap OK");
                    device.Settings.Fail = null;
                }

                Menu(rig);
                rig.Do("tap Heel height");
                rig.Do("tap Set heel height");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Yes>"));
                rig.Do("tap Yes");
                // The heel height measurement has finished once a state line reads ON.
                CockpitRig.WaitFor(() => rig.Host.Show().Replace("\r", "").Contains("] ON\n"));
                Assert.DoesNotContain("The command failed.", rig.Host.Show());
            }
        }

        /// <summary>
        /// The page tree is read on the main thread through RunOnMainThread, which returns the
        /// detail navigation's current page.
        /// </summary>
        private static Page AndroidSystemShownPage(CockpitRig rig) =>
            Android.Host.AndroidSystem.RunOnMainThread(() => ((NavigationPage)((MasterDetailPage)rig.App.MainPage).Detail).CurrentPage);
    }
}
