/*
 * Code-behind for the PIN entry view. When the entry is completed, it awaits the view model's
 * NextStageTask.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using PELBEDOR.Core.Portable.ViewModels;

namespace PELBEDOR.Views.BluetoothPinInput
{
    public partial class BluetoothPinInputPageView
    {
        public readonly BluetoothPinInputViewModel ViewModel;

        public BluetoothPinInputPageView()
        {
            InitializeComponent();
            ViewModel = App.ViewModelLocator.BluetoothPinInputPageViewModel;
        }

        private async void BtPinEntry_OnCompleted(object sender, EventArgs e)
        {
            // The handler is async void, so the event source does not wait for NextStageTask to
            // finish.
            await ViewModel.NextStageTask();
        }
    }
}
