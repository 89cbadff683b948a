using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Host;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using UneDeviceStandIn;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// Manage Devices, connecting a new device with its PIN, reconnecting a known one by its token,
    /// the connection watchdog and the status bar, each driven through the host against a
    /// simulated device.
    /// </summary>
    [Collection("Pelbedor app")]
    public class ConnectTests
    {
        /// <summary>
        /// Parses each pair of characters as one base-16 byte, so "0A1B" gives {0x0A, 0x1B};
        /// integer halving of the length drops an odd trailing character.
        /// </summary>
        private static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

        /// <summary>
        /// Reads every stored last-connected row and sorts it by Id, so assertions can compare
        /// addresses in a fixed order; a failed read surfaces through t.Result as an
        /// AggregateException.
        /// </summary>
        private static Task<List<LastConnectedDevices>> Stored() =>
            PelbedorWithDevice.Get<IStorageService>().ReadAllFromDatabaseAsync<LastConnectedDevices>().ContinueWith(t => t.Result.OrderBy(d => d.Id).ToList());

        [Fact]
        public async Task ManageDevices_LocationAndBluetoothOff_ExplainsLocationAndAsksToEnableBluetooth()
        {
            using var app = new PelbedorWithDevice();
            // Both switches are static host state shared by the collection, so the finally block
            // must restore them for the tests that follow.
            AndroidSystem.LocationEnabled = false;
            BluetoothAdapter.DefaultAdapter.Disable();
            try
            {
                await app.LogIn();
                app.WaitFor("The app needs the location permission to find Bluetooth devices nearby.");
                app.Do("tap OK");
                // Tapping OK on the location notice must make the app ask the system to enable
                // Bluetooth, which shows up as a started intent.
                Assert.Contains(AndroidSystem.StartedIntents, i => i.Action == BluetoothAdapter.ActionRequestEnable);
                // With the adapter off, no scan result may list this test's device.
                Assert.DoesNotContain(app.DeviceName, app.Page);
            }
            finally
            {
                AndroidSystem.LocationEnabled = true;
                BluetoothAdapter.DefaultAdapter.Enable();
            }
        }

        [Fact]
        public async Task ConnectNewDevice_ScanFiltersByName_WrongPinRefused_RightPinOpensUserInformation_AndKeepsThreeLastDevices()
        {
            using var app = new PelbedorWithDevice();
            // The headset's name lacks the device name pattern, and the assertion below checks
            // that the scan leaves it out.
            BluetoothAdapter.DefaultAdapter.AddDevice(new SimulatedUneDevice(new UneDeviceSettings { Name = "Headset", Address = "00:11:22:33:44:55" }));
            var storage = PelbedorWithDevice.Get<IStorageService>();
            // Three stored devices are written in order, so their Ids grow from 1 to 3 and the
            // list below shows the newest first.
            foreach (var n in new[] { 1, 2, 3 })
            {
                await storage.WriteToDatabaseAsync(new LastConnectedDevices { Name = $"OB_17KO1[3]700000{n}", Address = $"00:17:0E:70:00:0{n}", ProductName = "Knee " + n, Token = new byte[8], BluetoothPin = "1234" });
            }

            await app.LogIn();
            var page = app.WaitFor(app.DeviceName);
            Assert.Contains("Last connected components", page);
            Assert.Contains("0: Knee 3 / OB_17KO1[3]7000003", page);
            Assert.Contains("1: Knee 2 / OB_17KO1[3]7000002", page);
            Assert.DoesNotContain("Knee 1", page);
            Assert.DoesNotContain("Headset", page);
            // A stored device out of reach: the attempt ends, and says so.
            app.Choose("OB_17KO1[3]7000003");
            app.WaitFor("The Bluetooth connection failed.", 30);
            app.Do("tap OK");

            app.Choose(app.DeviceName);
            // A wrong PIN must show the refusal dialog, which has to be closed before the next
            // try.
            app.EnterPin("1111", "Wrong PIN.");
            app.Do("tap OK");
            page = app.EnterPin(PelbedorWithDevice.Pin, "(Body height)");

            Assert.Contains("80 %", page);
            Assert.Contains("Connected", page);
            var stored = await Stored();
            // The new device is stored last and the oldest entry, ending in 01, is dropped, so
            // exactly three rows remain.
            Assert.Equal(new[] { "00:17:0E:70:00:02", "00:17:0E:70:00:03", app.Device.Settings.Address }, stored.Select(d => d.Address));
            // The token the device handed over during pairing is stored as bytes, which is what
            // lets the token-based reconnect work later.
            Assert.Equal(Hex(app.Device.Settings.Token), stored.Last().Token);
        }

        [Fact]
        public async Task ThreeWrongPins_LockThePage()
        {
            using var app = new PelbedorWithDevice();
            await app.LogIn();
            app.Choose(app.DeviceName);
            app.EnterPin("1111", "Wrong PIN.");
            app.Do("tap OK");
            app.EnterPin("2222", "Wrong PIN.");
            app.Do("tap OK");
            // The third wrong PIN in a row must lock the page instead of showing the
            // single-refusal message.
            var page = app.EnterPin("3333", "A wrong PIN was entered three times. Wait two minutes before trying again.");

            Assert.DoesNotContain("Wrong PIN.", page);
            // After the lock, the app stays on the PIN entry page.
            Assert.Contains("Enter the Bluetooth PIN", page);
        }

        [Fact]
        public async Task CancelInTheConnectingDialog_StopsTheAttempt()
        {
            using var app = new PelbedorWithDevice();
            // Connect leaves the device paired, so choosing it again below starts a token
            // reconnect that shows the connecting dialog.
            await app.Connect();
            app.Do("menu", "tap Manage devices");
            app.Choose(app.DeviceName);
            app.WaitFor("Connection setup");
            var page = app.Do("tap Cancel");

            // Leaves time for a still-running attempt to show a failure or reach User Information,
            // so the checks below would catch it.
            Thread.Sleep(5000);
            page = app.WaitFor(app.DeviceName);
            Assert.DoesNotContain("Connection setup", page);
            Assert.DoesNotContain("The Bluetooth connection failed.", page);
            Assert.DoesNotContain("(Body height)", page);
            // The Bluetooth service itself must have dropped back to Disconnected, not only the
            // dialog.
            Assert.Equal(PelbedorBluetoothService.ConnectionState.Disconnected, PelbedorWithDevice.Get<IPelbedorBluetoothService>().State);
        }

        [Fact]
        public async Task ReconnectKnownDevice_ByItsToken_AndOneWhosePasswordCheckFailsIsRemoved()
        {
            using var app = new PelbedorWithDevice();
            await app.Connect();
            app.Do("menu", "tap Manage devices");
            app.Choose(app.DeviceName);
            // A known device reconnects by its stored token without the PIN page, and its row is
            // kept.
            app.WaitFor("(Body height)", 30);
            Assert.Single(await Stored());

            app.Do("menu", "tap Manage devices");
            // The simulated device is set to fail the password check on the next reconnect.
            app.Device.Settings.Fail = "nack:bf";
            app.Choose(app.DeviceName);
            app.WaitFor("<OK>", 30);
            // After that failure and its OK dialog, the stored row for the device must be gone.
            Assert.Empty(await Stored());
        }

        [Fact]
        public async Task Watchdog_ShowsALostDeviceAndRecovers_StatusBarShowsChargingAndSafetyMode()
        {
            using var app = new PelbedorWithDevice();
            await app.Connect();

            // Charging adds the lightning mark after the battery percentage in the status bar.
            app.Device.Charging = true;
            app.WaitFor("80 % \u26A1");
            app.SetDeviceMode(6);
            // The status bar shows the device name from its tenth character on, followed by the
            // safety-mode notice when the device reports mode 6.
            app.WaitFor(app.DeviceName.Substring(9) + " − Safety mode is active");
            app.SetDeviceMode(0);
            // Back in mode 0, the name line ends right after the name.
            Assert.DoesNotContain("Safety mode", app.WaitFor(app.DeviceName.Substring(9) + "\n"));

            // With the simulated device set to fail, the watchdog must notice the lost link and
            // show the reconnecting notice together with its OK button.
            app.Device.Settings.Fail = "silent:bn";
            Assert.Contains("<OK>", app.WaitFor("The connection to the component was lost. Reconnecting..."));
            app.Device.Settings.Fail = null;
            app.Device.Charging = false;
            // Once the failure is cleared, the notice must go within 40 seconds, which means
            // reconnecting succeeded.
            Assert.DoesNotContain("Reconnecting...", app.WaitForGone("Reconnecting...", 40));
            // Polled again once reconnected.
            app.WaitFor("80 %\n");
        }
    }

    /// <summary>
    /// The rule the watchdog rests on: reconnecting stops after its time.
    /// </summary>
    public class ConnectionManagerTests
    {
        [Fact]
        public async Task Reconnecting_GivesUpAfterItsTime()
        {
            var bluetooth = Recorder<IPelbedorBluetoothService>.Create();
            // The 300 timeout is far below the 5000 ms wait below, so the abort event has to fire
            // within the test.
            var manager = new PelbedorConnectionManager(bluetooth.Instance, Recorder<IPelbedorDeviceService>.Create().Instance) { ReconnectFrequence = 20, ReconnectAttemptTimeOut = 300 };
            var aborted = new TaskCompletionSource<bool>();
            // Captures Reconnecting at the moment of the abort, so the test can check the flag is
            // already cleared when the event fires.
            manager.ReconnectingAborted += (s, e) => aborted.TrySetResult(manager.Reconnecting);

            manager.StartReconnectionAttempts();

            // Starting sets the flag at once, before any attempt completes.
            Assert.True(manager.Reconnecting);
            Assert.Same(aborted.Task, await Task.WhenAny(aborted.Task, Task.Delay(5000)));
            Assert.False(await aborted.Task);
            // At least one reconnect was tried before giving up.
            Assert.Contains(bluetooth.Recorder.Calls, c => c.Method == nameof(IPelbedorBluetoothService.ReconnectAsync));
        }

        [Fact]
        public async Task Reconnecting_EndedByABluetoothError_IsNoReconnect()
        {
            var bluetooth = Recorder<IPelbedorBluetoothService>.Create();
            // Every disconnect call fails, standing in for a Bluetooth error during reconnecting.
            bluetooth.Recorder.Answers[nameof(IPelbedorBluetoothService.DisconnectAsync)] = () => Task.FromException(new InvalidOperationException("socket closed"));
            var manager = new PelbedorConnectionManager(bluetooth.Instance, Recorder<IPelbedorDeviceService>.Create().Instance) { ReconnectFrequence = 20, ReconnectAttemptTimeOut = 5000 };
            var ended = new TaskCompletionSource<string>();
            manager.Reconnected += (s, e) => ended.TrySetResult("reconnected");
            manager.ReconnectingAborted += (s, e) => ended.TrySetResult("aborted");

            manager.StartReconnectionAttempts();

            // The error must end the attempts as an abort, not as a reconnect; WaitAsync throws a
            // TimeoutException if neither event fires within 10 seconds.
            Assert.Equal("aborted", await ended.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task ConnectionAliveLoop_StartedAgain_StopsThePreviousLoop()
        {
            var bluetooth = Recorder<IPelbedorBluetoothService>.Create();
            // Connected with commands allowed makes the alive loop poll the mode.
            bluetooth.Recorder.Answers["get_State"] = () => PelbedorBluetoothService.ConnectionState.Connected;
            var device = Recorder<IPelbedorDeviceService>.Create();
            var mode = new TaskCompletionSource<int>();
            device.Recorder.Answers["get_CanSendCommands"] = () => true;
            // Every mode read returns the same pending task, so each loop blocks in its first poll
            // until the result is set.
            device.Recorder.Answers[nameof(IPelbedorDeviceService.GetModeAsync)] = () => mode.Task;
            var manager = new PelbedorConnectionManager(bluetooth.Instance, device.Instance);
            // Loops record calls from other threads, so the count is taken under a lock on the
            // call list.
            int Polls() { lock (device.Recorder.Calls) return device.Recorder.Calls.Count(c => c.Method == nameof(IPelbedorDeviceService.GetModeAsync)); }

            manager.StartConnectionAliveLoop();
            // The first loop is now blocked in its mode read.
            await WaitUntil(() => Polls() == 1);
            manager.StartConnectionAliveLoop();
            // The second start must poll on its own, giving two reads in flight.
            await WaitUntil(() => Polls() == 2);
            // Both loops read the mode; only the second one polls again, every 2 s.
            mode.SetResult(0);
            await WaitUntil(() => Polls() >= 3);
            // Gives a stopped first loop time to poll again; the count of three shows it did not.
            await Task.Delay(500);
            manager.StopConnectionManager();

            Assert.Equal(3, Polls());
        }

        /// <summary>
        /// Checks the condition every 20 ms for up to 10 seconds, then asserts it, so a timeout
        /// fails the test instead of hanging.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var end = DateTime.Now.AddSeconds(10); !condition() && DateTime.Now < end;)
                await Task.Delay(20);
            Assert.True(condition());
        }
    }
}
