/*
 * Runs the UNE driver's operations against a simulated device: password authentication, loading
 * the configuration, reading and writing sliders, modes, states and the remote XML, mute, and the
 * driver's handling of refused and unanswered commands. Most tests start from
 * DeviceRig.AuthenticatedAsync and load the configuration first, because slider and state objects
 * come from it. Device faults are set through Settings.Fail before connecting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting.Commands;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;
using UneDeviceStandIn;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// The UNE driver's jobs through UneAdminDeviceDriver against the simulated device.
    /// </summary>
    [Collection("Bluetooth")]
    public class DriverTests
    {
        private const int Stf = 0x0A; // SL_STF: 0..100, step 1, actual 40

        /// <summary>
        /// xUnit makes a new instance per test, so each test's Fail setting and slider values touch
        /// only its own device.
        /// </summary>
        private readonly SimulatedUneDevice device = DeviceRig.NewDevice();

        [Fact]
        public async Task DevicePasswordAuthenticatesAndAWrongOneDoesNot()
        {
            var driver = await DeviceRig.ConnectAsync(device);
            await driver.SendPinAsync(device.Settings.Pin);

            // A wrong password gives false and leaves the driver unauthenticated.
            Assert.False(await driver.AuthenticateAsync(Encoding.ASCII.GetBytes("guess")));
            Assert.False(driver.IsAuthenticated);
            Assert.True(await driver.AuthenticateAsync(await driver.RequestPasswordAsync()));
            Assert.True(driver.IsAuthenticated);
        }

        [Fact]
        public async Task LoadDeviceConfigReadsModesSlidersAndStatesWithProgress()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var progress = new List<double>();

            // The progress callback gets each step, and the last one reported is 100.
            var config = await driver.LoadDeviceConfigAsync(progress.Add);

            Assert.Same(config, driver.DriverConfig);
            Assert.Equal(100, progress[progress.Count - 1]);
            // The simulated configuration has modes 0 to 3.
            Assert.Equal(new[] { 0, 1, 2, 3 }, config.Modes.Keys);
            Assert.Equal("SL_STF", config.AllSliders[Stf].Code);
            Assert.Equal(40, config.AllSliders[Stf].Act);
            Assert.Contains(config.Modes[0].Sliders, s => s.Index == Stf);
            Assert.True(config.AllStates.ContainsKey(6));
            Assert.True(driver.MuteStateSupportedByDevice);
            Assert.Equal("1", config.Xml2Cnt);
        }

        [Fact]
        public async Task SliderActualIsReadAndSetAndAnOutOfRangeValueGetsTheDeviceError()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var slider = (await driver.LoadDeviceConfigAsync(null)).AllSliders[Stf];

            // SetSliderActualAsync returns 0 when the device accepts the value.
            Assert.Equal(0, await driver.SetSliderActualAsync(slider, 55));
            // Act is zeroed locally so that reading 55 afterwards proves the value came from the
            // device.
            slider.Act = 0;
            Assert.Equal(0, await driver.GetSliderActualAsync(slider));
            Assert.Equal(55, slider.Act);
            // 101 is past the slider's maximum of 100. The device error 3 comes back and Act keeps
            // 55.
            Assert.Equal(3, await driver.SetSliderActualAsync(slider, 101));
            Assert.Equal(55, slider.Act);
        }

        [Fact]
        public async Task SliderAdjustmentIsSetAndReadAndOutOfRangeIsRefused()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var slider = (await driver.LoadDeviceConfigAsync(null)).AllSliders[Stf];

            Assert.True(await driver.SetSliderAdjustmentAsync(slider, -12));
            slider.Adj = 0;
            Assert.True(await driver.GetSliderAdjustmentAsync(slider));
            Assert.Equal(-12, slider.Adj);
            // An adjustment of 70 is refused, and the method returns false instead of an error
            // code.
            Assert.False(await driver.SetSliderAdjustmentAsync(slider, 70));
        }

        [Fact]
        public async Task ModeIsSetAndReadBack()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            await driver.LoadDeviceConfigAsync(null);

            Assert.True(await driver.SetModeAsync(2));
            Assert.Equal(2, await driver.GetModeAsync());
            // Mode 9 is not among the loaded modes, so it is refused and mode 2 stays current.
            Assert.False(await driver.SetModeAsync(9));
            Assert.Equal(2, await driver.GetModeAsync());
        }

        [Fact]
        public async Task BatteryChargingVersionsServiceDateAndStateValueAreRead()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var config = await driver.LoadDeviceConfigAsync(null);
            // Charging is switched on the simulated device itself, after the configuration is
            // loaded.
            device.Charging = true;

            Assert.Equal(80, await driver.GetBatteryPercentageAsync());
            Assert.True((await driver.GetDeviceChargingAsync()).IsCharging);
            Assert.Equal("BL2020H 3.1.4", await driver.FirmwareVersionReadAsync());
            Assert.Equal("1.0", await driver.RulesetVersionReadAsync());
            Assert.Equal("5", await driver.GetEmbeddedInterfaceVersion());
            Assert.Equal(new DateTime(2027, 3, 2), await driver.NextServiceDateReadAsync());
            var steps = config.AllStates[4];
            Assert.True(await driver.GetStatusValueAsync(steps));
            // State 4's value, read from the device, shows as 125400, the same overall steps the
            // Cockpit status page shows.
            Assert.Equal("125400", steps.ToString());
        }

        [Fact]
        public async Task ResetStatusValueClearsTheDailySteps()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var daily = (await driver.LoadDeviceConfigAsync(null)).AllStates[5];

            // The reset clears state 5's value, which then reads back as 0.
            Assert.True(await driver.ResetStatusValueAsync(daily));
            Assert.True(await driver.GetStatusValueAsync(daily));
            Assert.Equal("0", daily.ToString());
        }

        [Fact]
        public async Task WrittenXml2IsConfirmedAndReadBack()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var config = await driver.LoadDeviceConfigAsync(null);
            // The counter in the XML is raised from 1 to 2 so that a successful write can be seen.
            var xml = Encoding.UTF8.GetBytes(config.RemoteXml2.Replace("<Cnt>1</Cnt>", "<Cnt>2</Cnt>"));

            Assert.True(await driver.WriteXmlAsync(1, xml));
            // The write is confirmed before reading, and the new count shows both through
            // GetRemoteXmlCount and after a fresh load.
            Assert.True(await driver.ConfirmXMLWrite());

            Assert.Equal(2, await driver.GetRemoteXmlCount());
            Assert.Equal("2", (await driver.LoadDeviceConfigAsync(null)).Xml2Cnt);
        }

        [Fact]
        public async Task ToggleMuteFlipsTheMuteState()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            await driver.LoadDeviceConfigAsync(null);

            Assert.False(await driver.GetMuteStateAsync());
            // ToggleMuteStateAsync reports success, and the mute state then reads as on.
            Assert.True(await driver.ToggleMuteStateAsync());
            Assert.True(await driver.GetMuteStateAsync());
        }

        [Fact]
        public async Task RefusedCommandReportsTheDeviceError()
        {
            // Fail is set before connecting; authentication and configuration loading still
            // succeed, and the slider read is what fails.
            device.Settings.Fail = "nack:sa";
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var slider = (await driver.LoadDeviceConfigAsync(null)).AllSliders[Stf];

            // The refused read gives the device error 1, and Act keeps the 40 from the loaded
            // configuration.
            Assert.Equal(1, await driver.GetSliderActualAsync(slider));
            Assert.Equal(40, slider.Act);
        }

        [Fact]
        public async Task UnansweredCommandTimesOutAfterTheRulesetTimeoutAndTheNextOneIsSent()
        {
            device.Settings.Fail = "silent:sa";
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var slider = (await driver.LoadDeviceConfigAsync(null)).AllSliders[Stf];
            var started = DateTime.UtcNow;
            // Both reads are started without awaiting, so the second waits in line behind the
            // first.
            var first = driver.GetSliderActualAsync(slider);
            var second = driver.GetSliderActualAsync(slider);

            await Assert.ThrowsAsync<DeviceCommandTimeoutException>(() => first);
            // The first read times out about two seconds after it starts, within the asserted
            // range.
            Assert.InRange((DateTime.UtcNow - started).TotalMilliseconds, 1900, 3500); // <oua>07D0</oua>
            // The second command's time counts from its sending, after the first timed out.
            await Assert.ThrowsAsync<DeviceCommandTimeoutException>(() => second);
            Assert.InRange((DateTime.UtcNow - started).TotalMilliseconds, 3900, 6000);
            // After both timeouts the driver still answers the next command.
            Assert.Equal(80, await driver.GetBatteryPercentageAsync());
        }

        [Fact]
        public async Task XmlWithoutCntFailsTheCount()
        {
            var driver = await DeviceRig.AuthenticatedAsync(device);
            var config = await driver.LoadDeviceConfigAsync(null);
            await driver.WriteXmlAsync(1, Encoding.UTF8.GetBytes(config.RemoteXml2.Replace("<Cnt>1</Cnt>", "")));
            await driver.ConfirmXMLWrite();

            // Without a Cnt element the count cannot be read, and the call throws.
            await Assert.ThrowsAnyAsync<Exception>(() => driver.GetRemoteXmlCount());
        }

        [Fact]
        public void BluetoothNameGivesTheSerialNumber()
        {
            // The serial number is the part after ']', so "OB_17KO1=L[3]7001234" gives "7001234",
            // and a name without that form gives null.
            Assert.Equal("7001234", BluetoothNameParser.ParseBluetoothName("OB_17KO1=L[3]7001234").SerialNumber);
            Assert.Null(BluetoothNameParser.ParseBluetoothName("Headset"));
        }
    }
}
