/*
 * Checks the Bluetooth path below the app: scanning, opening a channel, connecting the UNE driver,
 * PIN and token authentication, a Vienna command round trip and disconnecting. Every test gets its
 * own simulated device, and DeviceRig does the channel request and driver connection the tests
 * share. Long waits are bounded with WaitAsync, so a missing answer fails with a timeout instead
 * of hanging.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using MELTAZA.LANLEBEX.Bluetooth;
using MELTAZA.LANLEBEX.Bluetooth.Droid.Classic;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.DeviceRemoting.ViennaRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using UneDeviceStandIn;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// Connecting, pairing by PIN and token, Vienna traffic and disconnecting, against the simulated
    /// device.
    /// </summary>
    [Collection("Bluetooth")]
    public class ConnectionTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test has a device of its own.
        /// </summary>
        private readonly SimulatedUneDevice device = DeviceRig.NewDevice();

        [Fact]
        public async Task ScanFindsTheSimulatedDeviceByName()
        {
            var manager = new BluetoothClassicManager_Droid();
            var found = new TaskCompletionSource<IBluetoothDataSource>();
            // TrySetResult ignores later discoveries of the same device, which would otherwise
            // throw.
            manager.DeviceDiscovered += (s, d) => { if (d.Name == device.Settings.Name) found.TrySetResult(d); };

            manager.StartScan();
            var source = await found.Task.WaitAsync(TimeSpan.FromSeconds(5));
            manager.StopScan();

            Assert.Equal(device.Settings.Address, source.Address);
        }

        [Fact]
        public async Task ScanDevicesAsyncListsTheDevicesOfItsOwnScan()
        {
            var manager = new BluetoothClassicManager_Droid();

            // WaitAsync throws a TimeoutException if a scan does not finish within five seconds.
            var first = await manager.ScanDevicesAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var found = first.Count;
            var second = await manager.ScanDevicesAsync().WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Contains(first, d => d.Address == device.Settings.Address);
            Assert.Contains(second, d => d.Address == device.Settings.Address);
            // The second scan builds its own list, so the first list's count stays the same.
            Assert.Equal(found, first.Count);
        }

        [Fact]
        public async Task RequestAndScanEndWhenCancelledOrWhenDiscoveryCannotStart()
        {
            var manager = new BluetoothClassicManager_Droid();
            var filter = new ChannelFilter { AddressFilter = device.Settings.Address, AddressCompareMethod = CompareMethod.Equals };

            // A token that is already cancelled must end the request with
            // OperationCanceledException or a subtype.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                manager.RequestSpecificChannel(filter, new CancellationToken(true)).WaitAsync(TimeSpan.FromSeconds(5)));
            // While the adapter is off, discovery cannot start, so a channel request gives null
            // and a scan gives an empty list.
            BluetoothAdapter.DefaultAdapter.Disable();
            try
            {
                Assert.Null(await manager.RequestSpecificChannel(filter).WaitAsync(TimeSpan.FromSeconds(5)));
                Assert.Empty(await manager.ScanDevicesAsync().WaitAsync(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                manager.StopScan();
                // The adapter is enabled again even if an assertion fails, because later tests in
                // the collection need it.
                BluetoothAdapter.DefaultAdapter.Enable();
            }
        }

        [Fact]
        public async Task RequestSpecificChannelGivesAChannelWhoseSourceConnects()
        {
            var channel = await DeviceRig.RequestChannelAsync(device);

            await channel.StartAsync();

            Assert.IsType<SppDataSource_Droid>(channel.Source);
            // StartAsync leaves the SPP source connected and bonded.
            Assert.Equal(DataSourceStatus.Connected, channel.SourceStatus);
            Assert.Equal(BluetoothBondState.Bonded, ((SppDataSource_Droid)channel.Source).BluetoothBondState);
            await channel.StopAsync();
        }

        [Fact]
        public async Task ConnectAsyncReachesConnected()
        {
            var driver = await DeviceRig.ConnectAsync(device);

            Assert.Equal(DeviceConnectionState.Connected, driver.DeviceConnectionState);
            // After the driver connects, the source reports Open (not just Connected), and the
            // basic protocol is enabled.
            Assert.Equal(DataSourceStatus.Open, driver.Channel.SourceStatus);
            Assert.True(driver.Channel.Protocols["BASICPROTOCOL"].Enabled);
        }

        [Fact]
        public async Task RightPinAuthenticatesAndYieldsTheToken()
        {
            var driver = await DeviceRig.ConnectAsync(device);

            var result = await driver.SendPinAsync(device.Settings.Pin);

            Assert.Equal(AuthenticationResultType.Successful, result.Result);
            // The token bytes are written as uppercase two-digit hex, so {0x0A, 0xFF} becomes
            // "0AFF", and this must equal the configured token text.
            Assert.Equal(device.Settings.Token, string.Concat(result.Token.Select(b => b.ToString("X2"))));
            Assert.True(driver.IsSimpleAuthenticated);
            // A successful PIN enables the Vienna protocol on the channel.
            Assert.True(driver.Channel.Protocols["VIENNAPROTOCOL"].Enabled);
        }

        [Fact]
        public async Task WrongPinFailsAndIsCounted()
        {
            var driver = await DeviceRig.ConnectAsync(device);

            var result = await driver.SendPinAsync("000000");

            Assert.Equal(AuthenticationResultType.Failed, result.Result);
            // The failure count rises by one per wrong PIN.
            Assert.Equal(1, driver.FailedSimpleAuthentications);
            Assert.False(driver.IsSimpleAuthenticated);
        }

        [Fact]
        public async Task TokenFromThePinAuthenticatesTheNextConnection()
        {
            var first = await DeviceRig.ConnectAsync(device);
            var token = (await first.SendPinAsync(device.Settings.Pin)).Token;
            await first.DisconnectAsync();
            var driver = await DeviceRig.ConnectAsync(device);

            // A stored token gives Authenticated, not the Successful a PIN gives.
            var result = await driver.SendTokenAsync(token);
            // The wrong token is tried on a third, separate connection, so the good session above
            // is not disturbed.
            var wrong = await (await DeviceRig.ConnectAsync(device)).SendTokenAsync(new byte[] { 1, 2, 3 });

            Assert.Equal(AuthenticationResultType.Authenticated, result.Result);
            Assert.True(driver.IsSimpleAuthenticated);
            Assert.Equal(AuthenticationResultType.Failed, wrong.Result);
        }

        [Fact]
        public async Task ViennaCommandAndReplyCrossBothWays()
        {
            var driver = await DeviceRig.ConnectAsync(device);
            await driver.SendPinAsync(device.Settings.Pin);
            var reply = new TaskCompletionSource<ViennaProtocolEvent>();
            driver.ViennaProtocolReceived += ev => reply.TrySetResult(ev);

            // SendCommand returns whether the command was sent; the reply arrives through the
            // ViennaProtocolReceived event.
            Assert.True(driver.SendCommand("be", null));
            var ev = await reply.Task.WaitAsync(TimeSpan.FromSeconds(3));

            // The simulated device answers this command with the command text followed by its
            // password in ASCII.
            Assert.Equal("be" + device.Settings.Password, Encoding.ASCII.GetString(ev.Data.ToArray()));
            Assert.Same(driver.Channel, ev.Channel);
        }

        [Fact]
        public async Task DisconnectAsyncClosesTheSource()
        {
            var driver = await DeviceRig.ConnectAsync(device);
            // The channel is kept before disconnecting because the driver sets its Channel to
            // null.
            var channel = driver.Channel;

            await driver.DisconnectAsync();

            Assert.Equal(DeviceConnectionState.Disconnected, driver.DeviceConnectionState);
            Assert.Equal(DataSourceStatus.Closed, channel.SourceStatus);
            Assert.Null(driver.Channel);
        }

        [Fact]
        public async Task ConnectAsyncOnAChannelInUse_LeavesTheDeviceFreeToConnectLater()
        {
            var first = await DeviceRig.ConnectAsync(device);
            var second = new UneAdminDeviceDriver { SupportsSimpleAuthentication = true };

            await second.ConnectAsync((Channel)first.Channel);
            // A channel that another driver already holds leaves the second driver disconnected.
            Assert.Equal(DeviceConnectionState.Disconnected, second.DeviceConnectionState);

            await first.DisconnectAsync();
            await second.ConnectAsync(await DeviceRig.RequestChannelAsync(device));
            // The driver links its channel only after the Connected status arrives, so the test
            // polls for it for up to 200 × 10 ms.
            for (var i = 0; second.Channel == null && i < 200; i++)
            {
                await Task.Delay(10);
            }

            Assert.Equal(DeviceConnectionState.Connected, second.DeviceConnectionState);
        }
    }
}
