using System.Linq;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls.Extensions
{
    /// <summary>
    /// Finds the navigation stack and the page shown of an app.
    /// </summary>
    public static class ApplicationExtensions
    {
        /// <summary>
        /// The detail of a master-detail main page, else the main page, if it is a navigation page.
        /// </summary>
        public static NavigationPage NavigationPage(this Application application) =>
            ((application?.MainPage as MasterDetailPage)?.Detail ?? application?.MainPage) as NavigationPage;

        /// <summary>
        /// Makes <paramref name="page"/> the detail of a master-detail main page, else the main page.
        /// </summary>
        public static void SetNavigationPage(this Application application, NavigationPage page)
        {
            if (application.MainPage is MasterDetailPage masterDetail) masterDetail.Detail = page;
            else application.MainPage = page;
        }

        /// <summary>
        /// The page the user sees: the last modal page, else the current page of the navigation stack, else the main page.
        /// </summary>
        public static Page ShownPage(this Application application)
        {
            var modal = application?.MainPage?.Navigation.ModalStack.LastOrDefault();
            return modal ?? application?.NavigationPage()?.CurrentPage ?? application?.MainPage;
        }
    }
}
