/*
 * Builds the start page shown while no device is stored. It is a root page without a back button,
 * and its content is a welcome title, a start message and a button that opens the device binding
 * page. Every text is looked up through AppTranslate by key.
 */
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Views.Home
{
    /// <summary>
    /// Start page while no device is stored: a welcome and the way into the device binding wizard.
    /// </summary>
    public class HomePage : CockpitBasicPage
    {
        public HomePage()
        {
            IsRoot = true;
            Title = AppTranslate.Translate("nav_startscreen");
            NavigationBar.HideBackButton = true;

            var addButton = new OBButton { Text = AppTranslate.Translate("bt_component_add"), AutomationId = "ButtonAddDevice" };
            // The navigation service is fetched from the SimpleIoc default container on each
            // click, not in the constructor, so it only needs to be registered by the time the
            // button is pressed.
            addButton.Clicked += async (sender, e) =>
                await SimpleIoc.Default.GetInstance<IOBNavigationService>().NavigateTo("DEVICEBINDING_PAGE");

            // Thickness takes left, top, right, bottom, so the column gets 10 on each side, 22
            // above and 4 below.
            MainContentView = new ContentView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(10, 22, 10, 4),
                    Children =
                    {
                        new OBLabel { Type = OBLabel.LabelType.Title, Text = AppTranslate.Translate("nav_welcome") },
                        new OBLabel { Type = OBLabel.LabelType.Body, Text = AppTranslate.Translate("msg_start") },
                        addButton
                    }
                }
            };
        }
    }
}
