/*
 * Deep sleep page built from the shared function layout, with no state view and the action button
 * bound to DeepSleepCommand.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions.SleepMode
{
    /// <summary>
    /// Sending the device to deep sleep, after a confirmation.
    /// </summary>
    public class SleepMode : CockpitBasicPage
    {
        public SleepMode()
        {
            ViewModelBinder.BindViewModel<FunctionsViewModel>(this);
            Title = AppTranslate.Translate("lbl_deep_sleep");
            MainContentView = Functions.FunctionView("deep_sleep_infotext", null, "action_deepsleep_on", nameof(FunctionsViewModel.DeepSleepCommand));
        }
    }
}
