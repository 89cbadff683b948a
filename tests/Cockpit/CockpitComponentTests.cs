/*
 * These tests drive Cockpit's Manage components and My modes screens through CockpitRig: typed
 * commands such as "tap 12" go in, and the shown page comes back as text. Each test stores its
 * devices before the rig starts the app. It then finds elements by the "[n] text" lines of that
 * page and checks the result in the device database through SimpleIoc's IDeviceDatabaseService, or
 * on the simulated device's driver. Conditions that settle later are polled with
 * CockpitRig.WaitFor, which reads them on the main thread.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using Tests.Device;
using Xamarin.Forms;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// Manage components and My modes through the host: the user's taps reach the buttons in the
    /// list rows and on the mode tiles.
    /// </summary>
    [Collection("Cockpit")]
    public class CockpitComponentTests
    {
        /// <summary>The number of the n-th shown element whose line starts with the text.</summary>
        internal static string Number(string page, string text, int nth = 0) =>
            Regex.Matches(page, @"^\[(\d+)\] " + Regex.Escape(text), RegexOptions.Multiline)[nth].Groups[1].Value;

        /// <summary>
        /// Blocks on the asynchronous database read, so the test can count or inspect the stored
        /// devices right after a UI step.
        /// </summary>
        private static OBDevice[] StoredDevices() =>
            SimpleIoc.Default.GetInstance<IDeviceDatabaseService>().GetDevicesAsync().GetAwaiter().GetResult().ToArray();

        /// <summary>Starts without a selected device, accepts the EULA and opens Manage components.</summary>
        private static string OpenManageComponents(CockpitRig rig)
        {
            rig.Start();
            // With no device selected, the EULA is shown first; Start only waits for the menu
            // lines, so the Accept button is awaited separately.
            CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Accept>"));
            rig.Do("tap Accept");
            rig.Do("menu");
            return rig.Do("tap Manage components");
        }

        [Fact]
        public void ManageComponentsDeletesAComponentInEditModeAfterAsking()
        {
            using (var rig = new CockpitRig())
            {
                CockpitStartTests.StoreDevice(rig, new OBDevice { DeviceId = "00:11:22:33:44:55", Address = "00:11:22:33:44:55", Name = "OB_17KO1[3]7001234", CustomName = "Left knee" });
                CockpitStartTests.StoreDevice(rig, new OBDevice { DeviceId = "00:11:22:33:44:66", Address = "00:11:22:33:44:66", Name = "OB_17KO1[3]7005678", CustomName = "Right knee" });

                var page = OpenManageComponents(rig);
                // The row shows the custom name and the device name without its "OB_" prefix:
                // "OB_17KO1[3]7001234" shows as "17KO1[3]7001234".
                Assert.Contains(": Left knee | 17KO1[3]7001234", page);
                // Outside edit mode each row has exactly one tappable element, the one that
                // selects the component.
                Assert.Single(Regex.Matches(page, @"\(tappable\) in row \d+: Left knee"));

                // Edit mode adds the delete button before the row's select button.
                page = rig.Do("tap Edit");
                Assert.Contains("<Done>", page);
                // In edit mode the same row shows two tappable elements.
                Assert.Equal(2, Regex.Matches(page, @"\(tappable\) in row \d+: Left knee").Count);
                // Number's default nth of 0 takes the first match, which is the delete button
                // because it comes before the select button.
                page = rig.Do("tap " + Number(page, "(tappable) in row 0: Left knee"));
                Assert.Contains("Delete this component?", page);
                page = rig.Do("tap No");
                // Answering No leaves both devices stored.
                Assert.Equal(2, StoredDevices().Length);

                // The page returned by "tap No" gives the delete button's current number for the
                // second try.
                page = rig.Do("tap " + Number(page, "(tappable) in row 0: Left knee"));
                rig.Do("tap Yes");
                // The deletion completes after the dialog closes, so the test waits for the row to
                // disappear before checking the database.
                CockpitRig.WaitFor(() => !rig.Host.Show().Contains("Left knee"));
                Assert.Equal("Right knee", StoredDevices().Single().CustomName);
            }
        }

        [Fact]
        public void ManageComponentsSelectsAComponentWhichThenConnects()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                // The token is stored as bytes decoded from the simulated device's hex token, so
                // the app can authenticate when it connects.
                CockpitStartTests.StoreDevice(rig, new OBDevice
                {
                    DeviceId = device.Settings.Address, Address = device.Settings.Address, Name = device.Settings.Name, CustomName = "Right knee",
                    Token = System.Convert.FromHexString(device.Settings.Token)
                });

                var page = OpenManageComponents(rig);
                rig.Do("tap " + Number(page, "(tappable) in row 0: Right knee"));
                // Tapping the select button both selects the component and connects to it; the
                // test waits until the device service reports the app online.
                CockpitRig.WaitFor(() => SimpleIoc.Default.GetInstance<ICockpitDeviceService>().AppIsOnline);

                Assert.True(StoredDevices().Single().IsSelected);
                rig.Do("menu");
                // Removing "\r" lets "<My modes>\n" match whichever line endings the host uses.
                page = rig.Host.Show().Replace("\r", "");
                Assert.Contains("Right knee", page);
                Assert.Contains("<My modes>\n", page);
            }
        }

        [Fact]
        public void MyModesSwitchesTheModeAfterAskingAndShowsWhenItFails()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                CockpitStartTests.StoreSelectedDevice(rig, device);
                rig.Start();
                // The "4. My mode" tile appearing shows that the app opened on My modes with the
                // stored device.
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("4. My mode"));
                var driver = SimpleIoc.Default.GetInstance<IViennaBluetoothService>().Driver;
                // Reads the view model from the Detail navigation page's current page on the main
                // thread, where Forms objects are owned.
                var modes = Android.Host.AndroidSystem.RunOnMainThread(() =>
                    (MyModesViewModel)((NavigationPage)((MasterDetailPage)rig.App.MainPage).Detail).CurrentPage.BindingContext).Modes;
                // Single throws unless exactly one tile is selected, so every call also checks
                // that the selection is unique.
                System.Func<int> selectedTile = () => Android.Host.AndroidSystem.RunOnMainThread(() => modes.Single(m => m.Selected).Index);
                // At start the selected tile matches the mode the device reports.
                Assert.Equal(driver.GetModeAsync().GetAwaiter().GetResult(), selectedTile());

                // The tile's touch area is the element after its title.
                var page = rig.Host.Show();
                // Number gives the title's element number, and the touch area is the next element:
                // a title at "[7] 2. Training mode" means "tap 8".
                rig.Do("tap " + (int.Parse(Number(page, "2. Training mode")) + 1));
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Switch to this mode?"));
                rig.Do("tap Yes");
                // Training mode is tile 1, so the selection and the device's mode both become 1.
                CockpitRig.WaitFor(() => selectedTile() == 1);
                Assert.Equal(1, driver.GetModeAsync().GetAwaiter().GetResult());

                // With this Fail setting on the simulated device the switch does not succeed, as
                // the awaited failure message shows.
                device.Settings.Fail = "nack:bm";
                // Reuses the page text read before the first switch, so this relies on the tiles
                // keeping their element numbers.
                rig.Do("tap " + (int.Parse(Number(page, "3. Freeze mode")) + 1));
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Switch to this mode?"));
                rig.Do("tap Yes");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("The mode could not be switched."));
                // The failure setting is cleared before the driver reads the mode, so that read is
                // answered normally.
                device.Settings.Fail = null;
                Assert.Equal(1, driver.GetModeAsync().GetAwaiter().GetResult());
                Assert.Equal(1, selectedTile());

                // The device changes its mode by itself; the app's polling moves the selection.
                driver.SetModeAsync(2).GetAwaiter().GetResult();
                // No UI action happens here; only the app's polling of the device can move the
                // selection to tile 2.
                CockpitRig.WaitFor(() => selectedTile() == 2);
            }
        }
    }
}
