using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Views.Eula;
using MELTAZA.LANLEBEX.Cockpit.Views.Home;
using MELTAZA.LANLEBEX.Cockpit.Views.ImprintInfo;
using MELTAZA.LANLEBEX.Cockpit.Views.ManageComponents;
using MELTAZA.LANLEBEX.Cockpit.Views.MyModes;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using SQLite;
using Tests.StandardControls;
using UneDeviceStandIn;
using Xamarin.Forms;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// Cockpit's start: first page, menu, EULA, about and the migration of the legacy store.
    /// </summary>
    [Collection("Cockpit")]
    public class CockpitStartTests
    {
        private static T Find<T>(Element root) where T : Element => FormsFixture.Tree(root).OfType<T>().LastOrDefault();

        private static bool LineEnabled(CockpitRig rig, string key) => rig.App.SelectionLines.Single(l => l.PageKey == key).IsEnabled;

        private static bool LineVisible(CockpitRig rig, string key) => rig.App.SelectionLines.Single(l => l.PageKey == key).IsVisible;

        private static async Task OpenMenu(CockpitRig rig)
        {
            ((MasterDetailPage)rig.App.MainPage).IsPresented = false;
            ((MasterDetailPage)rig.App.MainPage).IsPresented = true;
            await Task.Delay(100);
        }

        [Fact]
        public async Task WithoutDeviceStartsOnHomePageWithOfflineMenu()
        {
            using (var rig = new CockpitRig())
            {
                await rig.Run(async () =>
                {
                    var page = await rig.Start();
                    await OpenMenu(rig);

                    Assert.IsType<HomePage>(page);
                    Assert.Equal("Component", rig.App.SectionLabels[0].Text);
                    Assert.False(LineEnabled(rig, "MYMODES_PAGE"));
                    Assert.False(LineVisible(rig, "HEEL_HEIGHT"));
                    Assert.False(LineEnabled(rig, "SETTINGS"));
                    Assert.True(LineEnabled(rig, "MANAGE_COMPONENTS"));
                    Assert.True(LineEnabled(rig, "IMPRINT_INFO"));
                });
            }
        }

        [Fact]
        public async Task WithSelectedDeviceStartsOnMyModesUnderItsName()
        {
            using (var rig = new CockpitRig())
            {
                using (var db = new SQLiteConnection(Path.Combine(rig.Folder, "ObCockpit.db3")))
                {
                    db.CreateTable<OBDevice>();
                    db.Insert(new OBDevice { DeviceId = "00:11:22:33:44:55", Address = "00:11:22:33:44:55", Name = "UNE_SN1234", CustomName = "Left knee", IsSelected = true });
                }

                await rig.Run(async () =>
                {
                    var page = await rig.Start();
                    await OpenMenu(rig);

                    Assert.IsType<MyModes>(page);
                    Assert.Equal("Left knee", rig.App.SectionLabels[0].Text);
                    Assert.True(LineEnabled(rig, "MYMODES_PAGE"));
                    Assert.False(LineEnabled(rig, "SETTINGS"));
                });
            }
        }

        [Fact]
        public async Task EulaIsAskedAtFirstStartUntilAccepted()
        {
            using (var rig = new CockpitRig())
            {
                await rig.Run(async () =>
                {
                    var page = await rig.Start();
                    await CockpitRig.WaitFor(() => Find<EulaDialog>(page) != null);
                    ((IButtonController)Find<EulaDialog>(page).FindByName<OBButton>("ConfirmButton")).SendClicked();
                    await CockpitRig.WaitFor(() => Find<EulaDialog>(page) == null);
                    await CockpitRig.WaitFor(() => SimpleIoc.Default.GetInstance<ISettingsService>().GetEulaAcceptedAsync());

                    page = await rig.Start();
                    await Task.Delay(200);
                    Assert.Null(Find<EulaDialog>(page));
                });
            }
        }

        [Fact]
        public async Task AboutShowsVersionsAndLicences()
        {
            using (var rig = new CockpitRig())
            {
                await rig.Run(async () =>
                {
                    await rig.Start();
                    await rig.App.NavigateTo("IMPRINT_INFO");
                    var page = rig.Detail.CurrentPage;
                    ((IPageController)page).SendAppearing();

                    Assert.IsType<ImprintInfo>(page);
                    Assert.Contains(FormsFixture.Tree(page).OfType<Label>(), label => label.Text == "2.1.0 (42)");

                    var licences = FormsFixture.Tree(page).OfType<OBButton>().Single(b => b.Text == "Open source licences");
                    ((IButtonController)licences).SendClicked();
                    await CockpitRig.WaitFor(() => Find<ShowLicencesDialog>(page) != null);
                });
            }
        }

        [Fact]
        public async Task LegacyComponentBecomesADeviceAtStart()
        {
            using (var rig = new CockpitRig())
            {
                var legacyStore = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "cockpit.db");
                Directory.CreateDirectory(Path.GetDirectoryName(legacyStore));
                using (var db = new SQLiteConnection(legacyStore))
                {
                    db.Execute("CREATE TABLE Component (Id INTEGER PRIMARY KEY, DeviceName TEXT, DeviceAddress TEXT, Password BLOB, Model TEXT, Name TEXT)");
                    db.Execute("INSERT INTO Component (DeviceName, DeviceAddress, Password, Model, Name) VALUES (?, ?, ?, ?, ?)",
                        "UNE_SN4711", "AA:BB:CC:DD:EE:FF", new byte[] { 1, 2 }, "UNE", "My knee");
                }

                await rig.Run(async () =>
                {
                    await rig.Start();
                    await rig.App.NavigateTo("MANAGE_COMPONENTS");
                    var page = rig.Detail.CurrentPage;
                    ((IPageController)page).SendAppearing();

                    Assert.IsType<ManageComponents>(page);
                    var list = FormsFixture.Tree(page).OfType<ListView>().Single();
                    await CockpitRig.WaitFor(() => list.ItemsSource.Cast<OBDevice>().Any(d => d.CustomName == "My knee"));
                    var device = (await SimpleIoc.Default.GetInstance<IDeviceDatabaseService>().GetDevicesAsync()).Single();
                    Assert.Equal("AA:BB:CC:DD:EE:FF", device.Address);
                    Assert.Equal("UNE_SN4711", device.Name);
                    Assert.False(File.Exists(legacyStore));
                });
            }
        }
        [Fact]
        public async Task MenuFollowsTheConnectedDeviceIntoSafetyMode()
        {
            var device = new SimulatedUneDevice(new UneDeviceSettings());
            using (var rig = new CockpitRig(device))
            {
                using (var db = new SQLiteConnection(Path.Combine(rig.Folder, "ObCockpit.db3")))
                {
                    db.CreateTable<OBDevice>();
                    db.Insert(new OBDevice
                    {
                        DeviceId = device.Settings.Address, Address = device.Settings.Address, Name = device.Settings.Name, CustomName = "Right knee",
                        IsSelected = true, Token = System.Convert.FromHexString(device.Settings.Token)
                    });
                }

                await rig.Run(async () =>
                {
                    var page = await rig.Start();
                    var deviceService = SimpleIoc.Default.GetInstance<ICockpitDeviceService>();
                    await CockpitRig.WaitFor(() => deviceService.AppIsOnline);
                    await OpenMenu(rig);
                    await CockpitRig.WaitFor(() => LineEnabled(rig, "SETTINGS"));
                    Assert.True(LineEnabled(rig, "STATUS"));

                    // The device goes into its safety mode; the app's polling reads the mode.
                    await SimpleIoc.Default.GetInstance<IViennaBluetoothService>().Driver.SetModeAsync(6);
                    await OpenMenu(rig);
                    await CockpitRig.WaitFor(() => !LineEnabled(rig, "SETTINGS"));
                    Assert.False(LineEnabled(rig, "STATUS"));
                    Assert.True(LineEnabled(rig, "MYMODES_PAGE"));
                });
            }
        }
    }
}
