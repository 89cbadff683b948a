using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Settings
{
    /// <summary>
    /// Slider adjustment page around SettingsView; its view model comes with the settings job.
    /// </summary>
    public class Settings : VisibilityReportingCockpitPage
    {
        public Settings()
        {
            Title = AppTranslate.Translate("nav_settings");
            MainContentView = new SettingsView();
            NavigationBar.HideBackButton = true;
        }
    }
}
