/*
 * Status page that binds its StatusViewModel through the container, shows a StatusView sharing
 * that view model, and hides the navigation back button.
 */
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Status
{
    public class Status : VisibilityReportingCockpitPage
    {
        private readonly StatusViewModel statusViewModel;

        public Status()
        {
            statusViewModel = this.BindViewModel<StatusViewModel>();

            Title = AppTranslate.Translate("nav_status");

            MainContentView = new StatusView {BindingContext = statusViewModel};

            NavigationBar.HideBackButton = true;
        }

        public override void InfoBarDetailIsShown(bool isShown)
        {
            base.InfoBarDetailIsShown(isShown);
            // Keeps the view model's flag the inverse of the info bar detail's visibility, after
            // the base class has handled the change.
            statusViewModel.InfoBarDetailsHidden = !isShown;
        }
    }
}
