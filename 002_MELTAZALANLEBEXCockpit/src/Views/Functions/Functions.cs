using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Functions
{
    /// <summary>
    /// Functions page; its content comes with the functions job.
    /// </summary>
    public class Functions : CockpitBasicPage
    {
        public Functions()
        {
            Title = AppTranslate.Translate("nav_functions");
            NavigationBar.HideBackButton = true;
        }
    }
}
