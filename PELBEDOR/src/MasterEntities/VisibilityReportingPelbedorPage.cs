namespace PELBEDOR.MasterEntities
{
    /// <summary>
    /// Forwards the appearing/disappearing events to its main content view
    /// </summary>
    public class VisibilityReportingPelbedorPage : PelbedorBasicPage
    {
        /// <summary>
        /// The content view is notified before the base page handles appearing; disappearing
        /// follows the same order.
        /// </summary>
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
