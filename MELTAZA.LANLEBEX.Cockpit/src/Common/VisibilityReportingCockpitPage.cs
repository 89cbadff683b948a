/*
 * Passes the page's appearing and disappearing to its main content when that is a
 * VisibilityAwareContentView, before the base page's own handling. Other content types are
 * skipped.
 */
using PELBEDOR.MasterEntities;

namespace MELTAZA.LANLEBEX.Cockpit.Common
{
    /// <summary>
    /// Forwards the appearing/disappearing events to its main content view
    /// </summary>
    public class VisibilityReportingCockpitPage : CockpitBasicPage
    {
        protected override void OnAppearing()
        {
            (MainContentView as VisibilityAwareContentView)?.OnAppearing();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            (MainContentView as VisibilityAwareContentView)?.OnDisappearing();
            base.OnDisappearing();
        }
    }
}
