/*
 * Lists the device functions as buttons. Each is bound to OpenCommand with the key of its page,
 * and those the current mode doesn't support are hidden each time the page appears. FunctionView
 * is the layout shared by the function pages: info text, an optional state view and an action
 * button bound by command name. All of it is disabled while ViewEnabled is false.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions
{
    /// <summary>
    /// The device's functions that the current mode supports, each leading to its page.
    /// </summary>
    public class Functions : CockpitBasicPage
    {
        private readonly FunctionsViewModel viewModel;
        private readonly OBButton bluetoothOff;
        private readonly OBButton mute;
        private readonly OBButton deepSleep;

        public Functions()
        {
            viewModel = ViewModelBinder.BindViewModel<FunctionsViewModel>(this);
            Title = AppTranslate.Translate("nav_functions");
            NavigationBar.HideBackButton = true;

            // The page key goes in as the command parameter, so one OpenCommand serves all three
            // buttons.
            bluetoothOff = Line("action_bluetooth_off", "BLUETOOTH_DEACTIVATE_PAGE");
            mute = Line("lbl_mute", "MUTE_PAGE");
            deepSleep = Line("lbl_deep_sleep", "DEEP_SLEEP_PAGE");
            MainContentView = new ContentView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 22, 10, 4),
                    Children = { new OBLabel { Type = OBLabel.LabelType.Title, Text = Title }, bluetoothOff, mute, deepSleep }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on appearing rather than in the constructor, so visibility follows the mode that
            // is current at each visit.
            bluetoothOff.IsVisible = viewModel.BluetoothOffSupported;
            mute.IsVisible = viewModel.MuteSupported;
            deepSleep.IsVisible = viewModel.DeepSleepSupported;
        }

        private static OBButton Line(string textKey, string pageKey)
        {
            var button = new OBButton { Text = AppTranslate.Translate(textKey), CommandParameter = pageKey };
            button.SetBinding(Button.CommandProperty, nameof(FunctionsViewModel.OpenCommand));
            return button;
        }

        /// <summary>
        /// A function's page: its explanation and the button that runs it on the device.
        /// </summary>
        internal static View FunctionView(string infoKey, View state, string actionKey, string commandName)
        {
            var action = new OBButton { Text = AppTranslate.Translate(actionKey) };
            // Bound by name, so a commandName the view model lacks leaves the button without a
            // command instead of throwing.
            action.SetBinding(Button.CommandProperty, commandName);
            var layout = new StackLayout { Padding = new Thickness(10, 22, 10, 4) };
            // IsEnabled is bound on the layout, so the text, the state and the button are enabled
            // and disabled together.
            layout.SetBinding(IsEnabledProperty, nameof(FunctionsViewModel.ViewEnabled));
            layout.Children.Add(new OBLabel { Type = OBLabel.LabelType.Body, Text = AppTranslate.Translate(infoKey) });
            // With a null state, the layout holds only the text and the button.
            if (state != null)
            {
                layout.Children.Add(state);
            }

            layout.Children.Add(action);
            return new ContentView { Content = layout };
        }
    }
}
