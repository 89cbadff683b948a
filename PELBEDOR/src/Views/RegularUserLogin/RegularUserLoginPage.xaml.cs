/*
 * Login page whose title is a fixed English string rather than a translated key.
 */
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace PELBEDOR.Views.RegularUserLogin
{
    public class RegularUserLoginPage : BasicPage
    {

        public RegularUserLoginPage()
        {
            Title = "User Login";
            MainContentView = new RegularUserLoginPageView();
        }
    }
}
