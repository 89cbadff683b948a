using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Host;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Views.StatusBar;
using MELTAZA.LANLEBEX.StandardControls.CompositeControls;
using MELTAZA.LANLEBEX.StandardControls.Localization;
using Tests.Device;
using Xamarin.Forms;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// Cockpit's background jobs through the host with the bound simulated device: the info bar,
    /// the connection watch with its reconnect, and the language that follows the device.
    /// </summary>
    [Collection("Cockpit")]
    public class CockpitConnectionTests
    {
        /// <summary>
        /// Stores the simulated device as the bound and selected one, with its token, and the EULA
        /// as accepted.
        /// </summary>
        private static void StoreSelectedDevice(CockpitRig rig, UneDeviceStandIn.SimulatedUneDevice device)
        {
            CockpitStartTests.StoreSelectedDevice(rig, device);
            using (var db = new SQLite.SQLiteConnection(rig.Database))
            {
                db.CreateTable<Setting>();
                db.Insert(new Setting { Key = "eula_accepted", Value = "True" });
            }
        }

        /// <summary>
        /// Starts the app with the device stored and waits until it is online.
        /// </summary>
        private static void StartOnline(CockpitRig rig, UneDeviceStandIn.SimulatedUneDevice device)
        {
            StoreSelectedDevice(rig, device);
            rig.StartOnline();
        }

        /// <summary>
        /// The status bar in the info bar of the shown page.
        /// </summary>
        private static OBStatusBar StatusBar(CockpitRig rig) =>
            AndroidSystem.RunOnMainThread(() => Tests.StandardControls.FormsFixture.Tree(Shown(rig)).OfType<OBStatusBar>().Single());

        private static Page Shown(CockpitRig rig) => ((NavigationPage)((MasterDetailPage)rig.App.MainPage).Detail).CurrentPage;

        /// <summary>
        /// Waits twice as long as the rig: a lost link is noticed at the next poll, after the read's timeout.
        /// </summary>
        private static void WaitLong(Func<bool> condition)
        {
            try
            {
                CockpitRig.WaitFor(condition);
            }
            catch (TimeoutException)
            {
                CockpitRig.WaitFor(condition);
            }
        }

        [Fact]
        public void InfoBarShowsTheBatteryLevelItsChargingAndTheConnection()
        {
            var device = DeviceRig.NewDevice();
            device.Charging = true;
            using (var rig = new CockpitRig())
            {
                StartOnline(rig, device);

                CockpitRig.WaitFor(() => rig.Host.Show().Contains("80 % \u26A1"));
                var bar = StatusBar(rig);
                Assert.Equal(StatusBarState.Connected, bar.ConnectionState);
                Assert.Equal("Right knee", bar.Text);
                var image = AndroidSystem.RunOnMainThread(() => ((StackLayout)((InfoBar)bar.Parent.Parent).Content).Children.OfType<Image>().Single());
                Assert.True(image.IsVisible);
                Assert.NotNull(image.Source);

                device.Charging = false;
                CockpitRig.WaitFor(() => !StatusBar(rig).BatteryIsCharging);
                Assert.Contains("80 %", rig.Host.Show());
            }
        }

        [Fact]
        public void LostConnectionIsShownAndReconnectedWhenTheUserAsks()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                StartOnline(rig, device);

                // The device stops answering the battery reads of the polling.
                device.Settings.Fail = "silent:bd";
                WaitLong(() => rig.Host.Show().Contains("The connection was lost. Connect again?"));
                Assert.Equal(StatusBarState.Disconnected, StatusBar(rig).ConnectionState);
                Assert.Equal("Not connected", StatusBar(rig).Text);

                // A try that fails (the device refuses its password request) is said and offered again.
                device.Settings.Fail = "silent:be";
                rig.Do("tap Yes");
                WaitLong(() => rig.Host.Show().Contains("The component could not be reached. Try again?"));

                device.Settings.Fail = null;
                rig.Do("tap Yes");
                CockpitRig.WaitFor(() => SimpleIoc.Default.GetInstance<ICockpitDeviceService>().AppIsOnline);
                CockpitRig.WaitFor(() => StatusBar(rig).ConnectionState == StatusBarState.Connected);
                Assert.DoesNotContain("<Yes>", rig.Host.Show());
            }
        }

        [Fact]
        public void AppLanguageFollowsTheLanguageCaptionOfTheConnectedDevice()
        {
            var device = DeviceRig.NewDevice();
            // The fitter's app has written German as the Cockpit app's language into the device.
            var driver = DeviceRig.AuthenticatedAsync(device).GetAwaiter().GetResult();
            var xml2 = driver.LoadDeviceConfigAsync(null).GetAwaiter().GetResult().RemoteXml2;
            Assert.True(driver.WriteXmlAsync(1, Encoding.UTF8.GetBytes(xml2.Replace(">english<", ">deutsch<"))).GetAwaiter().GetResult());
            Assert.True(driver.ConfirmXMLWrite().GetAwaiter().GetResult());
            driver.DisconnectAsync().GetAwaiter().GetResult();

            var culture = CultureInfo.DefaultThreadCurrentUICulture;
            var testCulture = CultureInfo.CurrentUICulture;
            using (var rig = new CockpitRig())
            {
                try
                {
                    StoreSelectedDevice(rig, device);
                    rig.StartOnline();
                    CockpitRig.WaitFor(() => rig.Host.Show().Contains("Meine Modi"));

                    var page = CockpitStartTests.Menu(rig).Replace("\r", "");
                    Assert.Contains("<Einstellungen>\n", page);
                    Assert.Contains("<Komponenten verwalten>\n", page);
                    Assert.Contains("Allgemein", page);
                }
                finally
                {
                    // The translations of the process follow the last language set: back to English.
                    AndroidSystem.RunOnMainThread(() => SimpleIoc.Default.GetInstance<ILocalize>().Language = "en");
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                    CultureInfo.CurrentUICulture = testCulture;
                }
            }
        }
    }
}
