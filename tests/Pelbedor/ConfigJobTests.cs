using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.Host;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Storage.Core;
using PELBEDOR.Core.Portable.Models.Entities;
using PELBEDOR.Core.Portable.Services;
using Security.Data;
using Tests.Device;
using UneDeviceStandIn;
using Xamarin.Forms;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// PELBEDOR on the host with a simulated device: the cockpit app configuration writes the
    /// device's XML2, the data overview exports its PDF and closes the connection.
    /// </summary>
    [Collection("Pelbedor app")]
    public sealed class ConfigJobTests : IDisposable
    {
        private static int devices;
        private readonly string home = Environment.GetEnvironmentVariable("HOME");
        private readonly string folder = Path.Combine(Path.GetTempPath(), "pelbedor-" + Guid.NewGuid().ToString("N"));
        private readonly AndroidHost.Host host = new AndroidHost.Host();
        private readonly SimulatedUneDevice device;

        public ConfigJobTests()
        {
            var n = Interlocked.Increment(ref devices);
            device = new SimulatedUneDevice(new UneDeviceSettings { Name = $"OB_17KO1[3]70066{n:D2}", Address = $"00:17:0E:70:66:{n:D2}", Pin = "4829" });
            BluetoothAdapter.DefaultAdapter.AddDevice(device);
            ResetApp();
            AndroidHost.Host.Configure(AndroidHost.HostOptions.Parse(new[] { "pelbedor", "--data", folder }));
        }

        /// <summary>
        /// Empties the container and App's view model locator, which registers the view models
        /// once per process, as Android's process would be new at each start.
        /// </summary>
        private static void ResetApp()
        {
            SimpleIoc.Default.Reset();
            typeof(PELBEDOR.App).GetField("viewModelLocator", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static string PageKey => SimpleIoc.Default.GetInstance<IOBNavigationService>().CurrentPageKey;

        /// <summary>
        /// Starts the app, logs in a user stored as the login dialog stores one after a passed
        /// unlock PIN check, keeps the units (kg, cm) and connects to the device with its Bluetooth PIN.
        /// </summary>
        private void StartAndConnect()
        {
            host.Start(typeof(PELBEDOR.Droid.MainActivity).Assembly);
            Until(() => PageKey == "User Login");
            Task.Run(async () =>
            {
                var salt = await SimpleIoc.Default.GetInstance<IDatabaseSecurityService>().GetSaltAsync();
                var password = SimpleIoc.Default.GetInstance<IPlatformService>().Sha512StringHash("Secret123", salt);
                await SimpleIoc.Default.GetInstance<IUserManagementService>().CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = password, Priority = UnlockPinResult.Priority3 });
            }).Wait();
            Do("tap Accept", "type 5 fitter", "type 6 Secret123", "tap Log in");
            Until(() => PageKey == "App Settings");
            Do("tap OK");
            // A row selected while the scan still runs is not taken: tap it again until the PIN
            // page shows. The row may lie below the list's shown height (the devices of other
            // tests are in range too), so it is tapped as the list reports a row tapped once
            // scrolled to.
            for (var i = 0; i < 100 && AndroidSystem.RunOnMainThread(() => PageKey) != "Bluetooth Pin Input"; i++)
            {
                AndroidSystem.RunOnMainThread(() =>
                {
                    foreach (var list in Descendants(Application.Current.MainPage).OfType<ListView>())
                    {
                        var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        var row = Enumerable.Range(0, rows.Count).FirstOrDefault(r => (rows[r] as TextCell)?.Detail == device.Settings.Address, -1);
                        if (row >= 0)
                        {
                            ((IListViewController)list).NotifyRowTapped(row, rows[row]);
                        }
                    }
                });
                Thread.Sleep(100);
            }

            Until(() => PageKey == "Bluetooth Pin Input");
            Do("type 7 " + device.Settings.Pin, "tap Next");
            Until(() => PageKey == "User Information");
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>Opens the page as a tap on its wizard entry does.</summary>
        private void Open(string pageKey)
        {
            AndroidSystem.RunOnMainThread(() => SimpleIoc.Default.GetInstance<IOBNavigationService>().NavigateTo(pageKey));
            Until(() => PageKey == pageKey);
        }

        private void Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                host.Show();
                host.Execute(command);
                AndroidSystem.WaitForIdle();
            }
        }

        private static void Until(Func<bool> condition)
        {
            for (var i = 0; i < 400 && !AndroidSystem.RunOnMainThread(condition); i++)
            {
                Thread.Sleep(25);
            }

            Assert.True(AndroidSystem.RunOnMainThread(condition));
        }

        [Fact]
        public async Task CockpitAppConfiguration_Transfer_WritesNameLanguageAndTextsToTheDevice()
        {
            StartAndConnect();
            Open("Cockpit App Configuration");

            Do("tap 8", "select 14 0", "tap OK", "type 7 Knee left", "tap 9");
            Assert.Contains("German", host.Show());
            Assert.Contains(device.Settings.Pin, host.Show());
            Do("tap Transfer to the component", "tap OK");
            Until(() => PageKey == "Data Overview");

            var driver = await DeviceRig.AuthenticatedAsync(device);
            var xml = XDocument.Parse((await driver.LoadDeviceConfigAsync(null)).RemoteXml2).Root;
            await driver.DisconnectAsync();
            Assert.Equal("Knee left", xml.Element("NamV2").Value);
            Assert.Equal("deutsch", xml.Element("LngV2").Value);
            Assert.Equal("2", xml.Element("Cnt").Value);
            var texts = xml.Element("STRGS").Elements().ToDictionary(s => s.Element("ind").Value, s => s.Element("txt").Value);
            Assert.Equal("Basismodus", texts["0001"]);
            Assert.Equal("Aus", texts["0055"]);
            Assert.Equal("Calibration mode", texts["0005"]);
        }

        [Fact]
        public void DataOverview_ExportsThePdfInTheChosenUnits_AndClosingTheConnectionReturnsToManageDevices()
        {
            StartAndConnect();
            Open("Data Overview");
            var overview = host.Show();
            Assert.Contains("75 kg", overview);
            Assert.Contains("175 cm", overview);

            Do("tap Export");
            Until(() => AndroidSystem.StartedIntents.Count > 0);
            var view = AndroidSystem.StartedIntents.Single();
            Assert.Contains("-> Android is asked: " + view, host.Show());
            Assert.Equal((Intent.ActionView, "application/pdf"), (view.Action, view.Type));
            Assert.Equal(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset | ActivityFlags.GrantReadUriPermission, view.Flags);
            var pdf = Directory.GetFiles(Path.Combine(folder, "sdcard", "Evvodor documents"), "DataOverview_*.pdf").Single();
            Assert.EndsWith(pdf.TrimStart('/'), view.Data.ToString());
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                var text = string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
                Assert.Contains(device.Settings.Name.Substring(11), text);
                Assert.Contains("75 kg", text);
                Assert.Contains("175 cm", text);
            }

            Do("tap 3");
            Until(() => PageKey == "Manage Devices");
            Assert.NotEqual(PelbedorBluetoothService.ConnectionState.Connected, SimpleIoc.Default.GetInstance<IPelbedorBluetoothService>().State);
        }

        public void Dispose()
        {
            if (Application.Current != null && SimpleIoc.Default.IsRegistered<IPelbedorBluetoothService>())
            {
                SimpleIoc.Default.GetInstance<IConnectionManager>().StopConnectionManager();
                Task.Run(() => SimpleIoc.Default.GetInstance<IPelbedorBluetoothService>().DisconnectAsync(false)).Wait();
            }

            AndroidSystem.Reset();
            ResetApp();
            Environment.SetEnvironmentVariable("HOME", home);
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
