using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.Services
{
    /// <inheritdoc />
    /// <summary>
    /// Sets the state of the burger menu entries depending on login, demo mode and EULA state
    /// </summary>
    public class BurgerMenuStatesService : IBurgerMenuStatesService
    {
        private static MasterDetailApplication App => Application.Current as MasterDetailApplication;

        public void OnLoggedInOrInDemoMode()
        {
            App?.MasterPageSelectionLineIsVisible("User Login", false);
            App?.MasterPageSelectionLineIsVisible("Manage Devices", true);
            App?.MasterPageSelectionLineIsVisible("App Settings", true);
        }

        public void OnStartupOrLoggedOut()
        {
            App?.MasterPageSelectionLineIsVisible("User Login", true);
            App?.MasterPageSelectionLineIsVisible("App Settings", false);
            App?.MasterPageSelectionLineIsVisible("Manage Devices", false);

            // when logged out, the burger menu navigation starts at the user login page
            if (App?.MasterDetailNavigation != null)
            {
                App.MasterDetailNavigation.HomePageKey = "User Login";
            }
        }

        public void OnCheckIfEulaAccepted(bool isEulaAccepted)
        {
            App?.MasterPageSelectionLineEnable("About", isEulaAccepted);
        }

        /// <summary>
        /// Enables or disables every menu line in a single call; this does nothing if the main page
        /// is not a master-detail page with a MasterPage as its master.
        /// </summary>
        public void SetEnableAllEntries(bool state)
        {
            ((((Application)App)?.MainPage as MasterDetailPage)?.Master as MasterPage)
            ?.MasterPageSelectionLinesEnable(state);
        }
    }
}
