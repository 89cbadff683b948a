using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.HeelHeight
{
    /// <summary>
    /// Heel height page; its content comes with the heel height job.
    /// </summary>
    public class HeelHeight : CockpitBasicPage
    {
        public HeelHeight()
        {
            Title = AppTranslate.Translate("nav_heelheight");
            NavigationBar.HideBackButton = true;
        }
    }
}
