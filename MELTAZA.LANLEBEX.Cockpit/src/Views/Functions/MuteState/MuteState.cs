/*
 * Mute page: a value label bound to MuteState sits between the info text and a toggle button. The
 * mute state is read again every time the page appears.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions.MuteState
{
    /// <summary>
    /// Mute on/off: the device's mute state, read when the page appears, and the toggle.
    /// </summary>
    public class MuteState : CockpitBasicPage
    {
        private readonly FunctionsViewModel viewModel;

        public MuteState()
        {
            viewModel = ViewModelBinder.BindViewModel<FunctionsViewModel>(this);
            Title = AppTranslate.Translate("lbl_mute");
            var state = new OBLabel { Type = OBLabel.LabelType.Value };
            state.SetBinding(Label.TextProperty, nameof(FunctionsViewModel.MuteState));
            MainContentView = Functions.FunctionView("mute_infotext", state, "bt_toggle", nameof(FunctionsViewModel.ToggleMuteCommand));
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The page shows before this read finishes; the label picks up the value through its
            // binding once MuteState changes.
            await viewModel.ReadMuteStateAsync();
        }
    }
}
