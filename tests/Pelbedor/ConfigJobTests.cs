using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using PELBEDOR.Core.Portable.ViewModels;
using Security.Data;
using UneDeviceStandIn;
using Xamarin.Forms;
using Xunit;

namespace Tests.Pelbedor
{
    /// <summary>
    /// PELBEDOR on the host with a simulated device: the cockpit app configuration writes the
    /// device's XML2, the data overview exports its PDF and closes the connection.
    /// </summary>
    [Collection("Forms")]
    public sealed class ConfigJobTests : IDisposable
    {
        private static int devices;
        private readonly SimulatedUneDevice device;
        private readonly PelbedorOnHost app;

        public ConfigJobTests()
        {
            var n = Interlocked.Increment(ref devices);
            device = new SimulatedUneDevice(new UneDeviceSettings { Name = $"OB_17KO1[3]70066{n:D2}", Address = $"00:17:0E:70:66:{n:D2}", Pin = "4829" });
            BluetoothAdapter.DefaultAdapter.AddDevice(device);
            app = new PelbedorOnHost();
        }

        private static string PageKey => SimpleIoc.Default.GetInstance<IOBNavigationService>().CurrentPageKey;

        /// <summary>
        /// Logs in a user stored as the login dialog stores one after a passed unlock PIN check,
        /// chooses the units (kept as kg and cm where none are given) and connects to the device
        /// with its Bluetooth PIN.
        /// </summary>
        private void LogInAndConnect(params string[] units)
        {
            Until(() => PageKey == "User Login");
            Task.Run(async () =>
            {
                var salt = await SimpleIoc.Default.GetInstance<IDatabaseSecurityService>().GetSaltAsync();
                var password = SimpleIoc.Default.GetInstance<IPlatformService>().Sha512StringHash("Secret123", salt);
                await SimpleIoc.Default.GetInstance<IUserManagementService>().CreateOrUpdateUserDataAsync(new LoginData { UserName = "fitter", Password = password, Priority = UnlockPinResult.Priority3 });
            }).Wait();
            app.WaitFor("<Accept>");
            app.Do("tap Accept");
            app.Type("User name", "fitter");
            app.Type("Unlock PIN or password", "Secret123");
            app.Do("tap Log in");
            Until(() => PageKey == "App Settings");
            app.Do(units.Select(unit => $"tap {app.Number(unit) - 2}").Append("tap OK").ToArray());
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

            app.WaitFor("<Next>");
            app.Do("type 8 " + device.Settings.Pin, "tap Next");
            Until(() => PageKey == "User Information");
        }

        private static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>Opens the page through the navigation service, past the wizard's checks (this user has not calibrated), and waits for its element.</summary>
        private void Open(string pageKey, string shown)
        {
            AndroidSystem.RunOnMainThread(() => SimpleIoc.Default.GetInstance<IOBNavigationService>().NavigateTo(pageKey));
            app.WaitFor(shown);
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
        public void CockpitAppConfiguration_Transfer_WritesNameLanguageAndTextsToTheDevice()
        {
            LogInAndConnect();
            Open("Cockpit App Configuration", "<Show Bluetooth PIN>");

            app.Do("tap 9", "select 15 0", "tap OK", "type 8 Knee left", "tap 10");
            Assert.Contains("German", app.Page);
            Assert.Contains(device.Settings.Pin, app.Page);
            app.Do("tap Transfer to the component", "tap OK");
            Until(() => PageKey == "Data Overview");

            app.Reconnect(device.Settings.Name);
            var xml = XDocument.Parse(SimpleIoc.Default.GetInstance<IPelbedorDeviceService>().DriverConfig.RemoteXml2).Root;
            Assert.Equal("Knee left", xml.Element("NamV2").Value);
            Assert.Equal("deutsch", xml.Element("LngV2").Value);
            Assert.Equal("2", xml.Element("Cnt").Value);
            var texts = xml.Element("STRGS").Elements().ToDictionary(s => s.Element("ind").Value, s => s.Element("txt").Value);
            Assert.Equal("Basismodus", texts["0001"]);
            Assert.Equal("Aus", texts["0055"]);
            Assert.Equal("Calibration mode", texts["0005"]);

            // A connected device that is not among the stored ones has no PIN to show.
            var storage = SimpleIoc.Default.GetInstance<IStorageService>();
            Task.Run(async () => await storage.DeleteFromDatabaseAsync((await storage.ReadAllFromDatabaseAsync<LastConnectedDevices>()).Single(d => d.Address == device.Settings.Address))).Wait();
            Open("Cockpit App Configuration", "<Show Bluetooth PIN>");
            Assert.DoesNotContain(device.Settings.Pin, app.Do("tap Show Bluetooth PIN"));
        }

        [Fact]
        public void DataOverview_ExportsThePdfInTheChosenUnits_AndClosingTheConnectionReturnsToManageDevices()
        {
            LogInAndConnect("lbs", "ft / in");
            app.WaitFor("(fraction)");
            app.Do($"tap {app.Number("Knee to ground distance")}");
            app.Do($"select {app.Number("list:")} 17", "tap OK", $"tap {app.Number("fraction")}");
            app.Do($"select {app.Number("list:")} 3/8", "tap OK");
            Open("Data Overview", "<Export>");
            var overview = app.Page;
            Assert.Contains("17 3/8 in", overview);
            // A file where the documents folder goes: the export fails, and Export exports once it is gone.
            var folder = Path.Combine(AndroidSystem.DataFolder, "sdcard", "Evvodor documents");
            Directory.CreateDirectory(Path.GetDirectoryName(folder));
            File.WriteAllText(folder, "");
            app.Do("tap Export");
            Until(() => !SimpleIoc.Default.GetInstance<DataOverviewViewModel>().IsCreatingPdf);
            File.Delete(folder);

            app.Do("tap Export");
            app.WaitFor("-> Android is asked: ");
            var view = AndroidSystem.StartedIntents.Single();
            Assert.Contains("-> Android is asked: " + view, app.Page);
            Assert.Equal((Intent.ActionView, "application/pdf"), (view.Action, view.Type));
            Assert.Equal(ActivityFlags.ClearTop | ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset | ActivityFlags.GrantReadUriPermission, view.Flags);
            var pdf = Directory.GetFiles(Path.Combine(AndroidSystem.DataFolder, "sdcard", "Evvodor documents"), "DataOverview_*.pdf").Single();
            Assert.EndsWith(pdf.TrimStart('/'), view.Data.ToString());
            using (var document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                var text = string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
                Assert.Contains(device.Settings.Name.Substring(11), text);
                Assert.Contains("17 3/8 in", text);
            }

            app.Do("tap 3");
            Until(() => PageKey == "Manage Devices");
            Assert.NotEqual(PelbedorBluetoothService.ConnectionState.Connected, SimpleIoc.Default.GetInstance<IPelbedorBluetoothService>().State);
        }

        public void Dispose()
        {
            SimpleIoc.Default.GetInstance<IConnectionManager>().StopConnectionManager();
            Task.Run(() => SimpleIoc.Default.GetInstance<IPelbedorBluetoothService>().DisconnectAsync(false)).Wait();
            app.Dispose();
        }
    }
}
