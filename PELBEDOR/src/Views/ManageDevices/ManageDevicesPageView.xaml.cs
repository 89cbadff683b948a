/*
 * Content view for device management with two lists. Choosing an item in either list passes it to
 * the view model's ConnectCommand and then clears the selection. The view model is fetched from
 * the service locator on every selection.
 */
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;

using CommonServiceLocator;

using Xamarin.Forms;

namespace PELBEDOR.Views.ManageDevices
{
    public partial class ManageDevicesPageView : VisibilityAwareContentView
    {
        public ManageDevicesPageView()
        {
            InitializeComponent();
        }

        private void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with null, and this check
            // ignores that call.
            if (e.SelectedItem == null)
            {
                return;
            }

            ServiceLocator.Current.GetInstance<ManageDevicesViewModel>().ConnectCommand.Execute(e.SelectedItem);
            // Resetting the selection lets the same device be tapped again, because ItemSelected
            // fires only when the selection changes.
            ListViewDevices.SelectedItem = null;
        }

        private void ListViewLastTwoConnectedDevices_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ServiceLocator.Current.GetInstance<ManageDevicesViewModel>().ConnectCommand.Execute(e.SelectedItem);
            ListViewLastTwoConnectedDevices.SelectedItem = null;
        }
    }
}
