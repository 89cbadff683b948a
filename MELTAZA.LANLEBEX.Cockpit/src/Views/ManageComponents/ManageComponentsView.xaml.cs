namespace MELTAZA.LANLEBEX.Cockpit.Views.ManageComponents
{
	/// <summary>
	/// lets the user manage his devices.
	/// </summary>
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class ManageComponentsView
	{
		/// <summary>
		/// sets default constructor.
		/// </summary>
		public ManageComponentsView ()
		{
			// InitializeComponent must run first, because it creates listView1. The item-selected
			// handler depends on that field.
			InitializeComponent ();
		}

        /// <summary>
        /// Handles the list item selected event, ensure that the list item isn't selected permanantly, so that double-tap does not create any problems in the end.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">List item detail.</param>
        void ListViewOnItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Clearing the selection re-raises ItemSelected with a null item; the handler ignores
            // its arguments, so the second call is harmless. Without it, tapping the same row
            // again raises no event, because the selection would not change.
            this.listView1.SelectedItem = null;
        }

        /// <summary>
        /// Event raised when edit mode has been clicked by the user. Calls the edit mode command in the ViewModel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event detail.</param>
        private void EditModeClicked(object sender, System.EventArgs e)
        {
            // A BindingContext that is not a ManageComponentViewModel, or is null, turns the click
            // into a no-op.
            var viewModel = this.BindingContext as Core.ViewModel.ManageComponentViewModel;
            viewModel?.EditModeCommand.Execute(null);
        }

        /// <summary>
        /// Event raised when a device has been selected by the user. Calls the device selected method in the ViewModel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event detail.</param>
        private void ItemClicked(object sender, System.EventArgs e)
        {
            // Both ItemClicked and DeleteItemClicked need the sender as a VisualElement to reach
            // its BindingContext. Any other sender type is silently ignored.
            var item = sender as Xamarin.Forms.VisualElement;
            if (item == null)
            {
                return;
            }

            // The button's BindingContext is the row's OBDevice, inherited from the ViewCell. A
            // sender with any other context is ignored.
            var device = item.BindingContext as Core.Entities.OBDevice;
            if (device == null)
            {
                return;
            }

            var viewModel = this.BindingContext as Core.ViewModel.ManageComponentViewModel;
            viewModel?.DeviceSelected(device);
        }

        /// <summary>
        /// Event raised when a device has been deleted by the user. Calls the delete device method in the ViewModel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event detail.</param>
        private async void DeleteItemClicked(object sender, System.EventArgs e)
        {
            var item = sender as Xamarin.Forms.VisualElement;
            if (item == null)
            {
                return;
            }

            var device = item.BindingContext as Core.Entities.OBDevice;
            if (device == null)
            {
                return;
            }

            var viewModel = this.BindingContext as Core.ViewModel.ManageComponentViewModel;
            if (viewModel != null)
            {
                // An exception thrown by DeleteDevice escapes this async void handler and cannot
                // be caught by the caller that raised the event.
                await viewModel.DeleteDevice(device);
            }
        }

        /// <summary>
        /// Used in the menu list item, works the same way than DeleteItemClicked.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event detail</param>
        private async void MenuItemDeleteClicked(object sender, System.EventArgs e)
        {
            // The context-menu path reads the device from CommandParameter rather than
            // BindingContext, because the sender here is a MenuItem and not a VisualElement.
            var item = sender as Xamarin.Forms.MenuItem;
            if (item == null)
            {
                return;
            }

            var device = item.CommandParameter as Core.Entities.OBDevice;
            if (device == null)
            {
                return;
            }

            var viewModel = this.BindingContext as Core.ViewModel.ManageComponentViewModel;
            if (viewModel != null)
            {
                await viewModel.DeleteDevice(device);
            }
        }

        /// <summary>
        /// Event raised when the Add Item button is clicked. Calls the add command in the ViewModel.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event detail.</param>
        private void AddItemClicked(object sender, System.EventArgs e)
        {
            var viewModel = this.BindingContext as Core.ViewModel.ManageComponentViewModel;
            viewModel?.AddDeviceCommand.Execute(null);
        }
	}
}
