/*
 * Builds the device side that the tests share: simulated UNE devices with distinct names and
 * addresses added to the phone's adapter, channels requested by exact address through the Android
 * Bluetooth manager, and drivers connected or fully authenticated over them. The static
 * constructor sets up the process once before any of this, with code page encodings, a silent
 * trace in DIProvider and the Android main thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Host;
using MELTAZA.LANLEBEX.Bluetooth.Droid.Classic;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using UneDeviceStandIn;

namespace Tests.Device
{
    /// <summary>
    /// Joins the device path as the app does: the Android Bluetooth manager on the Android stand-in hands out a
    /// Channel to a simulated device, and the driver connects over it.
    /// </summary>
    internal static class DeviceRig
    {
        /// <summary>
        /// The device count rises atomically, giving each new device its own number even across
        /// parallel collections.
        /// </summary>
        private static int devices;

        static DeviceRig()
        {
            // Code page encodings are registered so that Encoding.GetEncoding can supply them in
            // this runtime.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // An existing container that already resolves ITrace is kept; only otherwise is the
            // silent one installed.
            if (DIProvider.Container == null || !DIProvider.Container.IsRegistered<ITrace>())
            {
                DIProvider.Init(new TraceContainer());
            }

            AndroidSystem.StartMainThread();
        }

        /// <summary>A simulated device of its own, in range of the phone's adapter.</summary>
        public static SimulatedUneDevice NewDevice()
        {
            // Example: n = 300 gives the name "OB_17KO1[3]7000300" and the address
            // "00:17:0E:70:01:2C", since 300 / 256 = 1 and 300 % 256 = 44.
            var n = Interlocked.Increment(ref devices);
            var device = new SimulatedUneDevice(new UneDeviceSettings
            {
                Name = $"OB_17KO1[3]70{n:D5}",
                Address = $"00:17:0E:70:{n / 256:X2}:{n % 256:X2}"
            });
            // Adding the device puts it in range of the default adapter for scans and channel
            // requests.
            BluetoothAdapter.DefaultAdapter.AddDevice(device);
            return device;
        }

        public static Task<Channel> RequestChannelAsync(SimulatedUneDevice device) =>
            new BluetoothClassicManager_Droid().RequestSpecificChannel(new ChannelFilter
            {
                AddressFilter = device.Settings.Address,
                AddressCompareMethod = CompareMethod.Equals
            });

        public static async Task<UneAdminDeviceDriver> ConnectAsync(SimulatedUneDevice device)
        {
            var driver = new UneAdminDeviceDriver { SupportsSimpleAuthentication = true };
            // A channel request that finds nothing gives null, which is passed on to ConnectAsync.
            await driver.ConnectAsync(await RequestChannelAsync(device));
            // As PELBEDOR does: the channel links when its Connected status arrives, after ConnectAsync.
            for (var i = 0; driver.Channel == null && i < 200; i++)
            {
                // If Channel is still null after about two seconds, the driver is returned as it
                // is.
                await Task.Delay(10);
            }

            return driver;
        }

        public static async Task<UneAdminDeviceDriver> AuthenticatedAsync(SimulatedUneDevice device)
        {
            var driver = await ConnectAsync(device);
            await driver.SendPinAsync(device.Settings.Pin);
            // The password is read from the device over the PIN-authenticated link and sent back,
            // and neither result is checked.
            await driver.AuthenticateAsync(await driver.RequestPasswordAsync());
            return driver;
        }

        /// <summary>Resolves the trace the Bluetooth manager asks for.</summary>
        private class TraceContainer : IDependencyRegistrationContainer, ITrace
        {
            public void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface { }
            public void Register<TClass>() where TClass : class { }
            public void Register<TClass>(Func<TClass> factory) where TClass : class { }
            /// <summary>
            /// Only ITrace counts as registered, so Resolve is meant for it alone; as returns null
            /// for any interface this class does not implement.
            /// </summary>
            public bool IsRegistered<TInterface>() => typeof(TInterface) == typeof(ITrace);
            public TInterface Resolve<TInterface>() where TInterface : class => this as TInterface;
            public void LogInfo(string message, string tag = null) { }
            public void LogWarning(string message, string tag = null) { }
            public void LogError(string message, string tag = null) { }
            public void LogException(Exception exception, string tag = null) { }
            public void LogLine(string message, string tag) { }
        }
    }
}
