using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using Security.Data;
using UneDeviceStandIn;

namespace Tests.Pelbedor
{
    /// <summary>
    /// PELBEDOR on the host with a simulated device of its own in range, and a user stored as the
    /// login dialog stores one after a passed unlock PIN check.
    /// </summary>
    public sealed class PelbedorWithDevice : PelbedorOnHost, IDisposable
    {
        public const string Pin = "7319";
        private static int count;

        public PelbedorWithDevice()
        {
            var n = Interlocked.Increment(ref count);
            Device = new SimulatedUneDevice(new UneDeviceSettings { Name = $"OB_17KO1=L[3]80{n:D5}", Address = $"00:17:0E:80:00:{n:X2}", Pin = Pin });
            // Only the device of the start settings stays in range of the devices earlier tests added,
            // so the scan lists this one within the screen.
            var inRange = (System.Collections.Generic.List<BluetoothDevice>)typeof(BluetoothAdapter).GetField("devices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(BluetoothAdapter.DefaultAdapter);
            lock (inRange)
            {
                inRange.RemoveRange(1, inRange.Count - 1);
            }
            BluetoothAdapter.DefaultAdapter.AddDevice(Device);
        }

        /// <summary>The simulated device only this test uses.</summary>
        public SimulatedUneDevice Device { get; }

        public string DeviceName => Device.Settings.Name;

        public static T Get<T>() => SimpleIoc.Default.GetInstance<T>();

        /// <summary>
        /// Stores the user with its salted password hash, as the login dialog does, logs in by
        /// password and chooses the units; the app goes on to Manage Devices.
        /// </summary>
        public async Task<string> LogIn()
        {
            var salt = await Get<IDatabaseSecurityService>().GetSaltAsync();
            var hash = Get<IPlatformService>().Sha512StringHash("Secret123", salt);
            await Get<IUserManagementService>().CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = hash, Priority = UnlockPinResult.Priority3 });
            try
            {
                // The EULA at first start; it is missing when its setting rows were raced into the database twice.
                WaitFor("<Accept>", 5);
                Do("tap Accept");
            }
            catch (InvalidOperationException)
            {
            }
            Type("User name", "fitter");
            Type("Unlock PIN or password", "Secret123");
            Do("tap Log in");
            WaitFor("Weight unit");
            return Do("tap kg", "tap cm", "tap OK");
        }

        /// <summary>Connects the new device with its PIN; returns the User Information page.</summary>
        public async Task<string> Connect()
        {
            await LogIn();
            Choose(DeviceName);
            return EnterPin(Pin, "(Body height)");
        }

        /// <summary>Enters the PIN on the PIN page and waits for the text.</summary>
        public string EnterPin(string pin, string then)
        {
            WaitFor("Enter the Bluetooth PIN");
            Type("", pin);
            Do("tap Next");
            return WaitFor(then);
        }

        /// <summary>Waits until the shown page no longer holds the text (opening and closing the menu shows it anew).</summary>
        public string WaitForGone(string text, int seconds)
        {
            var page = Do("menu", "menu");
            for (var end = DateTime.Now.AddSeconds(seconds); page.Contains(text) && DateTime.Now < end; Thread.Sleep(500))
            {
                page = Do("menu", "menu");
            }
            return page;
        }

        /// <summary>Sets the device's mode from its own side, over a link of its own, as the device changes its mode by itself.</summary>
        public void SetDeviceMode(byte mode)
        {
            var link = Device.Open(_ => { });
            var token = Enumerable.Range(0, Device.Settings.Token.Length / 2).Select(i => Convert.ToByte(Device.Settings.Token.Substring(i * 2, 2), 16));
            foreach (var payload in new[] { new byte[] { (byte)'A', (byte)'T' }.Concat(token).ToArray(), new byte[] { (byte)'b', (byte)'m', mode } })
            {
                var frame = Framing.Frame(payload);
                link.Write(frame, 0, frame.Length);
            }
        }
    
        /// <summary>Ends the link before the app goes, so its socket closes while the app still runs.</summary>
        public new void Dispose()
        {
            Get<IConnectionManager>().StopConnectionManager();
            Get<IPelbedorBluetoothService>().DisconnectAsync(false).Wait(5000);
            Thread.Sleep(500);
            base.Dispose();
        }
    }
}
