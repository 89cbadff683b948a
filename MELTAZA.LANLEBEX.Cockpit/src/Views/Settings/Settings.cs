using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Settings
{
    /// <summary>
    /// Slider adjustment page around SettingsView, bound to the shared SettingsViewModel.
    /// </summary>
    public class Settings : VisibilityReportingCockpitPage
    {
        private readonly SettingsViewModel settingsViewModel;

        public Settings()
        {
            Title = AppTranslate.Translate("nav_settings");
            settingsViewModel = this.BindViewModel<SettingsViewModel>();
            MainContentView = new SettingsView { BindingContext = settingsViewModel };
            NavigationBar.HideBackButton = true;
        }

        /// <summary>
        /// InfoBarDetailsHidden always holds the inverse of isShown.
        /// </summary>
        public override void InfoBarDetailIsShown(bool isShown)
        {
            base.InfoBarDetailIsShown(isShown);
            settingsViewModel.InfoBarDetailsHidden = !isShown;
        }
    }
}
