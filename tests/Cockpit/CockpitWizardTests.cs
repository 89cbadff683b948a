/*
 * Walks the add-component wizard against a freshly simulated device, from EULA acceptance to the
 * stored, selected device and the My modes page. The test refuses a wrong PIN first, then makes
 * the device leave one file unanswered to force a failed registration and a retry. Device
 * selection is done directly on the page's ListView on the main thread, because the list also
 * holds devices that other tests added.
 */
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using Tests.Device;
using Xunit;

namespace Tests.Cockpit
{
    /// <summary>
    /// The device binding wizard through the host, with the simulated device in reach.
    /// </summary>
    [Collection("Cockpit")]
    public class CockpitWizardTests
    {
        /// <summary>
        /// The element tree is searched to find the page's single ListView.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Xamarin.Forms.Element> FormsFixtureTree(Xamarin.Forms.Element element) =>
            Tests.StandardControls.FormsFixture.Tree(element);

        [Fact]
        public void WizardRefusesAWrongPinThenBindsTheDevice()
        {
            var device = DeviceRig.NewDevice();
            using (var rig = new CockpitRig())
            {
                rig.Start();
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("<Accept>"));
                rig.Do("tap Accept");
                rig.Do("tap Add component");
                rig.Do("tap Next");
                // The serial is the part of the name after ']'. The first device DeviceRig makes
                // is named "OB_17KO1[3]7000001", which gives "7000001".
                var serial = device.Settings.Name.Substring(device.Settings.Name.IndexOf(']') + 1);
                CockpitRig.WaitFor(() => rig.Host.Show().Contains(serial));

                // The user scrolls to the device and taps it (the list holds the other tests' devices too).
                Android.Host.AndroidSystem.RunOnMainThread(() =>
                {
                    var page = ((Xamarin.Forms.NavigationPage)((Xamarin.Forms.MasterDetailPage)rig.App.MainPage).Detail).CurrentPage;
                    // Single throws unless the page holds exactly one ListView, and the item
                    // lookup throws unless exactly one entry has the device's address.
                    var list = FormsFixtureTree(page).OfType<Xamarin.Forms.ListView>().Single();
                    list.SelectedItem = list.ItemsSource.OfType<OBDevice>().Single(d => d.Address == device.Settings.Address);
                });
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("(PIN)"));
                // An all-zero PIN is the wrong one, and the wizard reports it.
                rig.Do("type PIN 000000");
                rig.Do("tap Next");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("The PIN is wrong."));
                rig.Do("tap OK");

                rig.Do("type PIN " + device.Settings.Pin);
                rig.Do("tap Next");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("switch: off"));
                Assert.Contains("Serial number of the component: " + serial, rig.Host.Show());
                // Next stays disabled until the switch on this page is tapped.
                Assert.Contains("<Next> (disabled)", rig.Host.Show());
                rig.Do("tap switch: off");

                // The last of three files is not answered: two thirds loaded, then a retry.
                device.Settings.Fail = "silent:sd";
                rig.Do("tap Next");
                // Progress stops at 67, which is two of three files done (2/3 rounded).
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("progress: 67"));
                // Fail is cleared before the failure shows, so the retry behind the two Next taps
                // meets a device that answers.
                device.Settings.Fail = null;
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("The component could not be registered."));
                rig.Do("tap Next");
                rig.Do("tap Next");
                CockpitRig.WaitFor(() => rig.Host.Show().Contains("The component has been set up."));
                rig.Do("tap Next");

                // Single requires exactly one stored device after the wizard, and it must be
                // selected and hold a token.
                var stored = SimpleIoc.Default.GetInstance<IDeviceDatabaseService>().GetDevicesAsync().GetAwaiter().GetResult().Single();
                Assert.Equal(device.Settings.Address, stored.Address);
                Assert.True(stored.IsSelected);
                Assert.NotNull(stored.Token);
                Assert.IsType<MELTAZA.LANLEBEX.Cockpit.Views.MyModes.MyModes>(Android.Host.AndroidSystem.RunOnMainThread(() =>
                    ((Xamarin.Forms.NavigationPage)((Xamarin.Forms.MasterDetailPage)rig.App.MainPage).Detail).CurrentPage));
            }
        }
    }
}
