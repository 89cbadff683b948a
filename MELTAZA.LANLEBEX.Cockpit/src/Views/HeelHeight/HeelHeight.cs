/*
 * Builds the heel-height page from the shared function layout. The state part holds five
 * translated instruction texts and a busy label, and the action button runs HeelHeightCommand. A
 * value label bound to HeelHeight is added below the button.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.HeelHeight
{
    /// <summary>
    /// Heel height: the steps, then the measurement on the device (after a confirmation) with its
    /// progress and the value it reports.
    /// </summary>
    public class HeelHeight : CockpitBasicPage
    {
        public HeelHeight()
        {
            ViewModelBinder.BindViewModel<FunctionsViewModel>(this);
            Title = AppTranslate.Translate("nav_heelheight");
            NavigationBar.HideBackButton = true;

            var busy = new OBLabel { Type = OBLabel.LabelType.Hint, Text = AppTranslate.Translate("busy_measuring_heel_height") };
            // The busy hint sits with the steps above the button and shows only while Measuring is
            // true.
            busy.SetBinding(IsVisibleProperty, nameof(FunctionsViewModel.Measuring));
            var value = new OBLabel { Type = OBLabel.LabelType.Value };
            value.SetBinding(Label.TextProperty, nameof(FunctionsViewModel.HeelHeight));
            var steps = new StackLayout();
            foreach (var key in new[] { "heel_height_infotext", "heel_height_infotext_details", "heel_height_infotext_step1", "heel_height_infotext_step2", "heel_height_infotext_step3" })
            {
                steps.Children.Add(new OBLabel { Type = OBLabel.LabelType.Body, Text = AppTranslate.Translate(key) });
            }

            steps.Children.Add(busy);
            // Written as Functions.Functions because, in this namespace, Functions alone names the
            // sibling namespace. The next line's cast needs FunctionView to return a ContentView
            // over a StackLayout, which puts the value after the action button.
            MainContentView = Functions.Functions.FunctionView("lbl_heel_height", steps, "action_set_heel_height", nameof(FunctionsViewModel.HeelHeightCommand));
            ((StackLayout)((ContentView)MainContentView).Content).Children.Add(value);
        }
    }
}
