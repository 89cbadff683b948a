using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.DeviceRemoting.ViennaRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice;
using UneDeviceStandIn;
using Xunit;

namespace Tests.Device
{
    /// <summary>
    /// Connecting, pairing by PIN and token, Vienna traffic and disconnecting, against the simulated
    /// device.
    /// </summary>
    public class ConnectionTests
    {
        private readonly SimulatedUneDevice device = new SimulatedUneDevice(new UneDeviceSettings());

        [Fact]
        public async Task ConnectAsyncReachesConnected()
        {
            var driver = await DeviceRig.ConnectAsync(device);

            Assert.Equal(DeviceConnectionState.Connected, driver.DeviceConnectionState);
            Assert.Equal(DataSourceStatus.Open, driver.Channel.SourceStatus);
            Assert.True(driver.Channel.Protocols["BASICPROTOCOL"].Enabled);
        }

        [Fact]
        public async Task RightPinAuthenticatesAndYieldsTheToken()
        {
            var driver = await DeviceRig.ConnectAsync(device);

            var result = await driver.SendPinAsync(device.Settings.Pin);

            Assert.Equal(AuthenticationResultType.Successful, result.Result);
            Assert.Equal(device.Settings.Token, string.Concat(result.Token.Select(b => b.ToString("X2"))));
            Assert.True(driver.IsSimpleAuthenticated);
            Assert.True(driver.Channel.Protocols["VIENNAPROTOCOL"].Enabled);
        }

        [Fact]
        public async Task WrongPinFailsAndIsCounted()
        {
            var driver = await DeviceRig.ConnectAsync(device);

            var result = await driver.SendPinAsync("000000");

            Assert.Equal(AuthenticationResultType.Failed, result.Result);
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

            var result = await driver.SendTokenAsync(token);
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

            Assert.True(driver.SendCommand("be", null));
            var ev = await reply.Task.WaitAsync(System.TimeSpan.FromSeconds(3));

            Assert.Equal("be" + device.Settings.Password, Encoding.ASCII.GetString(ev.Data.ToArray()));
            Assert.Same(driver.Channel, ev.Channel);
        }

        [Fact]
        public async Task DisconnectAsyncClosesTheSource()
        {
            var driver = await DeviceRig.ConnectAsync(device);
            var channel = driver.Channel;

            await driver.DisconnectAsync();

            Assert.Equal(DeviceConnectionState.Disconnected, driver.DeviceConnectionState);
            Assert.Equal(DataSourceStatus.Closed, channel.SourceStatus);
            Assert.Null(driver.Channel);
        }
    }
}
