using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions.SleepMode
{
    /// <summary>
    /// Deep sleep; its content comes with the functions job.
    /// </summary>
    public class SleepMode : CockpitBasicPage
    {
        public SleepMode()
        {
            Title = AppTranslate.Translate("lbl_deep_sleep");
            NavigationBar.HideBackButton = true;
        }
    }
}
