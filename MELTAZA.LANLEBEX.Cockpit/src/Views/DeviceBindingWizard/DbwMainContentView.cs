/*
 * Swaps in a new step view each time the bound wizard view model's Step changes. On every
 * binding-context change it unsubscribes from the previous view model, subscribes to the new one
 * and shows that one's current step at once. A context that is not a DbwViewModel leaves the last
 * content showing.
 */
using System.ComponentModel;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel.DeviceBindingWizard;
using MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard.DbwDeviceList;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    /// <summary>
    /// Shows the view of the wizard's current step; the views bind to the wizard's view model.
    /// </summary>
    public class DbwMainContentView : ContentView
    {
        private DbwViewModel viewModel;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (viewModel != null)
            {
                // Unsubscribing first stops an old view model from changing this view's content
                // after the context has moved on.
                viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            viewModel = BindingContext as DbwViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += ViewModelOnPropertyChanged;
                ShowStep();
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DbwViewModel.Step))
            {
                // Posted to the main thread so that Content is set there, whichever thread raised
                // PropertyChanged.
                Device.BeginInvokeOnMainThread(ShowStep);
            }
        }

        private void ShowStep()
        {
            switch (viewModel.Step)
            {
                case DbwStep.DeviceList:
                    // A new view instance is built on every step change, so returning to a step
                    // starts from a fresh view.
                    Content = new DbwDeviceListView();
                    break;
                case DbwStep.PinCode:
                    Content = new DbwSimplePinCode();
                    break;
                case DbwStep.SerialNumber:
                    Content = new DbwSerialNumberView();
                    break;
                case DbwStep.LoadingData:
                    Content = new DbwLoadingDataView();
                    break;
                case DbwStep.Finished:
                    Content = new DbwFinishedView();
                    break;
                case DbwStep.RegistrationFailed:
                    Content = new RegistrationFailedView();
                    break;
                // Any step not listed above shows the preparation view.
                default:
                    Content = new DbwPreperationView();
                    break;
            }
        }
    }
}
