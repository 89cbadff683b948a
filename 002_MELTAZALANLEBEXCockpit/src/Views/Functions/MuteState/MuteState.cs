using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions.MuteState
{
    /// <summary>
    /// Mute on/off; its content comes with the functions job.
    /// </summary>
    public class MuteState : CockpitBasicPage
    {
        public MuteState()
        {
            Title = AppTranslate.Translate("lbl_mute");
            NavigationBar.HideBackButton = true;
        }
    }
}
