/*
 * These tests open Cockpit's Settings page with the simulated device stored as the selected one
 * and the app online. They locate buttons by their position relative to a title line in the shown
 * page text, then tap them by the element number inside "[n]". Results are checked on the device
 * through the driver, or in the device database. Both checks use the asynchronous WaitFor
 * overload, which polls off the main thread.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using Tests.Device;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// Cockpit's settings through the host against the simulated device.
    /// </summary>
    [Collection("Cockpit")]
    public class CockpitSettingsTests
    {
        [Fact]
        public void SettingsAdjustASliderOnTheDevice()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                CockpitStartTests.StoreSelectedDevice(rig, device);

                rig.StartOnline();
                CockpitStartTests.Menu(rig);
                rig.Do("tap Settings");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Flexion resistance"));

                // Flexion resistance: actual 40 of 0..100, adjustment 0 with offsets -40..60, step 1.
                const int Decrease = 1, Increase = 2, Reset = 3;
                var driver = SimpleIoc.Default.GetInstance<IViennaBluetoothService>().Driver;
                // Reads the adjustment of the slider with index 0x0A straight from the device,
                // independent of what the page shows.
                async Task<bool> Adjusted(int value)
                {
                    var slider = new MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model.Slider { Index = 0x0A };
                    await driver.GetSliderAdjustmentAsync(slider);
                    return slider.Adj == value;
                }

                string[] Lines() => rig.Host.Show().Replace("\r", "").Split('\n');
                // Reads the page again on each call, because the element numbers can change after
                // every tap.
                int Title() => System.Array.FindIndex(Lines(), l => l.EndsWith("] Flexion resistance"));
                // The decrease, increase and reset buttons are the first, second and third lines
                // after the title; a line such as "[12] ..." gives "tap 12".
                void Tap(int button) => rig.Do("tap " + Lines()[Title() + button].Split(']')[0].TrimStart('['));

                // Once the device has answered, the reset button is enabled again.
                void AdjustedTo(int value)
                {
                    CockpitRig.WaitFor(() => Adjusted(value));
                    // The reset line ends in "] <Default>" only while it is enabled, so the next
                    // tap is not sent before the device has answered.
                    CockpitRig.WaitFor(() => Lines()[Title() + Reset].EndsWith("] <Default>"));
                }

                Tap(Increase);
                // Each step is checked on the device: 0 goes to 1, then 2, then back to 1 after a
                // decrease.
                AdjustedTo(1);
                Tap(Increase);
                AdjustedTo(2);
                Tap(Decrease);
                AdjustedTo(1);
                Tap(Reset);
                // The reset brings the adjustment back to 0; no later tap follows, so the button
                // state is not awaited.
                CockpitRig.WaitFor(() => Adjusted(0));
            }
        }

        [Fact]
        public void DeviceBarSelectsAnotherStoredDevice()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                CockpitStartTests.StoreSelectedDevice(rig, device);
                CockpitStartTests.StoreDevice(rig, new OBDevice { DeviceId = "00:11:22:33:44:55", Address = "00:11:22:33:44:55", Name = "OB_17KO1[3]7001234", CustomName = "Left knee" });

                rig.StartOnline();
                CockpitStartTests.Menu(rig);
                rig.Do("tap Settings");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Flexion resistance"));
                var lines = rig.Host.Show().Replace("\r", "").Split('\n');
                // The device bar's touch element is the line after its "Select component" title.
                var bar = lines[System.Array.FindIndex(lines, l => l.EndsWith("] Select component")) + 1];
                rig.Do("tap " + bar.Split(']')[0].TrimStart('['));
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("Left knee"));
                // Picks the second stored device in the list that opens, then confirms with OK.
                rig.Do("select list: Left knee");
                rig.Do("tap OK");

                var devices = SimpleIoc.Default.GetInstance<IDeviceDatabaseService>();
                // The selection is written to the database after OK, so the test polls until the
                // selected device is the other one.
                CockpitRig.WaitFor(async () => (await devices.GetSelectedDeviceAsync())?.CustomName == "Left knee");
            }
        }
    }
}
