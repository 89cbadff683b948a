using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Bluetooth;
using Android.Host;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Models;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using Security.Data;
using UneDeviceStandIn;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = System.Environment;

namespace Tests.Pelbedor
{
    /// <summary>
    /// PELBEDOR started from its launcher on the host, with its own data folder, driven by typed
    /// commands; disposing it leaves the process as it was for the next start.
    /// </summary>
    public class PelbedorOnHost : IDisposable
    {
        private readonly string home = Environment.GetEnvironmentVariable("HOME");
        private readonly string data = Path.Combine(Path.GetTempPath(), "pelbedor-" + Guid.NewGuid().ToString("N"));
        private readonly AndroidHost.Host host = new AndroidHost.Host();
        private readonly MELTAZA.LANLEBEX.Core.IDependencyRegistrationContainer container = MELTAZA.LANLEBEX.Core.DIProvider.Container;

        private static int count;
        private bool connected;

        /// <summary>Starts PELBEDOR; host options (e.g. --deny-permissions, or --data DIR for a restart) follow the default ones.</summary>
        public PelbedorOnHost(params string[] options)
        {
            var n = Interlocked.Increment(ref count);
            // A device of its own in range, with a Bluetooth PIN of the four digits the app takes.
            Device = new SimulatedUneDevice(new UneDeviceSettings { Name = $"OB_17KO1[3]71{n:D5}", Address = $"00:17:0E:71:00:{n:X2}", Pin = "4829" });
            BluetoothAdapter.DefaultAdapter.AddDevice(Device);
            SimpleIoc.Default.Reset();
            typeof(PELBEDOR.App).GetField("viewModelLocator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            AndroidHost.Host.Configure(AndroidHost.HostOptions.Parse(new[] { "pelbedor", "--data", data }.Concat(options).ToArray()));
            host.Start(typeof(PELBEDOR.Droid.MainActivity).Assembly);
            Page = host.Show();
        }

        public SimulatedUneDevice Device { get; }

        /// <summary>
        /// Accepts the EULA, logs in a user stored as the login dialog stores one after a passed
        /// unlock PIN check, chooses the units (kg and cm where none are given), and connects the
        /// simulated device with its PIN; returns the "User information" page then shown.
        /// </summary>
        public string Connect(params string[] units)
        {
            AcceptEula();
            var salt = SimpleIoc.Default.GetInstance<IDatabaseSecurityService>().GetSaltAsync().Result;
            var password = SimpleIoc.Default.GetInstance<IPlatformService>().Sha512StringHash("Secret123", salt);
            SimpleIoc.Default.GetInstance<IUserManagementService>().CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = password, Priority = UnlockPinResult.Priority3 }).Wait();
            Type("User name", "fitter");
            Type("Unlock PIN or password", "Secret123");
            Do("tap Log in");
            WaitFor("Weight unit");
            Do((units.Length > 0 ? units : new[] { "kg", "cm" }).Select(unit => $"tap {Number(unit) - 2}").Append("tap OK").ToArray());
            // The scan list may change under the tap; the user taps again.
            for (int i = 0; i < 3 && !Page.Contains("Bluetooth PIN"); i++)
            {
                WaitFor(Device.Settings.Name);
                // Selected as a tap on its row selects it (the list may reach beyond the screen).
                AndroidSystem.RunOnMainThread(() =>
                {
                    var page = ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
                    var list = Tests.StandardControls.FormsFixture.Tree(page).OfType<ListView>().Last();
                    list.SelectedItem = list.ItemsSource.Cast<PelbedorBluetoothManagement>().First(d => d.Name == Device.Settings.Name);
                });
                Do("");
                try { WaitFor("Bluetooth PIN", 10); } catch (InvalidOperationException) { }
            }
            WaitFor("Bluetooth PIN");
            Type("", Device.Settings.Pin);
            Do("tap Next");
            connected = true;
            WaitFor("Connected");
            return WaitFor("User information");
        }

        /// <summary>Taps the row of the device in the list that shows it.</summary>
        public string Choose(string deviceName)
        {
            var lines = WaitFor(deviceName).Split('\n');
            var row = Array.FindIndex(lines, l => l.StartsWith("      ") && l.Contains(deviceName));
            var list = lines.Take(row).Last(l => l.EndsWith("list:"));
            return Do($"select {list.Substring(1, list.IndexOf(']') - 1)} {lines[row].Substring(lines[row].IndexOf(':') + 2).Trim()}");
        }

        /// <summary>
        /// Ends the link and connects again from the last connected list, as the user does on
        /// Manage Devices: the app disconnects, reconnects by the stored token and loads the
        /// device's configuration anew. Returns the User Information page then shown.
        /// </summary>
        public string Reconnect(string deviceName = null)
        {
            Do("menu", "tap Manage devices");
            // Leaving a page while the device is in another mode, the app asks to change it first.
            for (var end = DateTime.Now.AddSeconds(20); !Page.Contains("Last connected components") && DateTime.Now < end; Thread.Sleep(200))
            {
                Page = Page.Contains("Mode change") ? Do("tap OK") : host.Show();
            }
            Choose(deviceName ?? Device.Settings.Name);
            return WaitFor("(Body height)", 30);
        }

        /// <summary>Accepts the EULA if the login page asks for it.</summary>
        public void AcceptEula()
        {
            WaitFor("User login");
            for (var end = DateTime.Now.AddSeconds(5); !Page.Contains("<Accept>") && DateTime.Now < end; Thread.Sleep(200))
            {
                Page = host.Show();
            }
            if (Page.Contains("<Accept>"))
            {
                Do("tap Accept");
            }
        }

        /// <summary>Enters valid user information on the page (kg, cm); returns the page.</summary>
        public string EnterUserInformation()
        {
            Type("Body height", "175");
            Type("Body weight", "70");
            Do($"tap {Number("Knee extension angle")}");
            Do($"select {Number("list:")} 175°", "tap OK");
            Do($"tap {Number("Frontal joint angle")}");
            Do($"select {Number("list:")} valgus 174°", "tap OK");
            Type("Knee to ground distance", "45");
            return WaitFor("<Continue toCalibration>");
        }

        /// <summary>
        /// From valid user information: enters calibration, calibrates while the user stands
        /// upright with the knee extended, and answers the success dialog; returns the stance
        /// phase page.
        /// </summary>
        public string Calibrate()
        {
            Device.Settings.JointAngle = 2;
            Do("tap Continue toCalibration", "tap OK");
            WaitFor("<Calibrate>\n");
            Do("tap Calibrate");
            WaitFor("The calibration was successful.");
            Do("tap OK");
            // The navigation service asks before leaving calibration mode.
            WaitFor("Calibration mode ended");
            Do("tap OK");
            WaitFor("Stance phase\n");
            // Shown once the page has appeared and given its flexion slider its range.
            return WaitFor("(0..100)");
        }

        /// <summary>
        /// The actual values of the sliders as the app loaded them from the device at its last
        /// connect (see <see cref="Reconnect"/>), the values its pages show.
        /// </summary>
        public int[] ReadBack(params string[] codes)
        {
            var sliders = SimpleIoc.Default.GetInstance<IPelbedorDeviceService>().DriverConfig.AllSliders.Values;
            return codes.Select(code => sliders.Single(s => s.Code == code).Act).ToArray();
        }

        /// <summary>The device's mode as the app reads it.</summary>
        public int Mode => SimpleIoc.Default.GetInstance<IPelbedorDeviceService>().GetModeAsync(TimeSpan.FromSeconds(5)).Result;

        /// <summary>The shown page as text after the last command.</summary>
        public string Page { get; private set; }

        /// <summary>Runs the commands one by one and returns the page then shown.</summary>
        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                host.Execute(command);
                for (int i = 0; i < 3; i++)
                {
                    AndroidSystem.WaitForIdle();
                }
                Page = host.Show();
            }
            return Page;
        }

        /// <summary>The number of the shown element whose line ends with "(placeholder)", or is the text.</summary>
        public int Number(string text)
        {
            var match = Regex.Matches(Page, @"^\[(\d+)\] (.*)$", RegexOptions.Multiline).Cast<Match>()
                .LastOrDefault(m => m.Groups[2].Value.TrimEnd().EndsWith("(" + text + ")") || m.Groups[2].Value.TrimEnd() == text);
            return match != null ? int.Parse(match.Groups[1].Value) : throw new InvalidOperationException("not shown: " + text + "\n" + Page);
        }

        /// <summary>Types the value into the field shown with the placeholder.</summary>
        public string Type(string placeholder, string value) => Do($"type {Number(placeholder)} {value}");

        /// <summary>Waits until the shown page holds the text.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !Page.Contains(text) && DateTime.Now < end; Thread.Sleep(200))
            {
                Page = host.Show();
            }
            return Page.Contains(text) ? Page : throw new InvalidOperationException("not shown: " + text + "\n" + Page);
        }

        public void Dispose()
        {
            // The watchdog and the PIN page's timeout end with the app's process: left running,
            // they would take the closed link for a lost one, or time out, on the next test's app.
            SimpleIoc.Default.GetInstance<IConnectionManager>().StopConnectionManager();
            SimpleIoc.Default.GetInstance<MELTAZA.LANLEBEX.Core.Timer.ITimer>().Dispose();
            if (connected)
            {
                // Closed as the app closes it, so that its reading thread ends before Android is reset.
                SimpleIoc.Default.GetInstance<IPelbedorBluetoothService>().DisconnectHardAndSafe().Wait(5000);
                Thread.Sleep(500);
            }
            // An exception that escaped on the main thread would have closed the app: the test fails with it.
            var crash = AndroidSystem.LastUncaughtException;
            AndroidSystem.Reset();
            SimpleIoc.Default.Reset();
            MELTAZA.LANLEBEX.Core.DIProvider.Init(container);
            typeof(PELBEDOR.App).GetField("viewModelLocator", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            Environment.SetEnvironmentVariable("HOME", home);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
            if (crash != null)
            {
                throw new InvalidOperationException("the app's main thread threw", crash);
            }
        }
    }
}
