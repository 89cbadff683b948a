/*
 * A base page for the app's screens. It adds an optional status bar and a wizard side bar, and it
 * replaces back navigation with sending the app to the background. The side bar and the status bar
 * each take their view model from App.ViewModelLocator, so they show shared wizard and status
 * state rather than the page's own. Subclasses turn the status bar on through HasStatusBar and can
 * still reach the inherited back behaviour through StandardControlsBackButton.
 */
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls.CompositeControls;
using Xamarin.Forms;
using PELBEDOR.Controls;
using PELBEDOR.Converters;

namespace PELBEDOR.MasterEntities
{
    /// <summary>
    /// A page which can have a status bar
    /// </summary>
    public class PelbedorBasicPage : BasicPage
    {
        private bool hasStatusBar;

        public PelbedorBasicPage()
        {
            NavigationBar.DeactivateEvvodorIconFunction = true;
            // The wizard's steps beside the content, shown while the view model's WizardIsVisible says so.
            SideBarContentView = new ContentView { Content = new WizardActionBar { WizardViewModel = App.ViewModelLocator.WizardViewModel } };
            // The FallbackValue of false keeps the side bar hidden when WizardIsVisible cannot be
            // resolved from the binding context.
            SideBarContentView.SetBinding(IsVisibleProperty, new Binding("WizardIsVisible") { FallbackValue = false });
        }

        /// <summary>
        /// Indicates whether the page status bar is visible
        /// </summary>
        public bool HasStatusBar
        {
            get => hasStatusBar;
            set
            {
                hasStatusBar = value;
                // Each assignment of true builds and binds a new status bar, which replaces any
                // earlier one. Assigning false removes it.
                if (hasStatusBar)
                {
                    SetupStatusBar();
                }
                else
                {
                    StatusBarContentView = null;
                }
            }
        }

        private void SetupStatusBar()
        {
            var statusbar = new OBStatusBar
            {
                BindingContext = App.ViewModelLocator.StatusBarViewModel
            };

            statusbar.SetBinding(OBStatusBar.BatteryIsChargingProperty, new Binding("IsDeviceCharging"));
            statusbar.SetBinding(OBStatusBar.BatteryPercentageProperty, new Binding("BatteryPercentage"));
            statusbar.SetBinding(OBStatusBar.TextProperty, new Binding("StatusText"));
            statusbar.SetBinding(OBStatusBar.TextColorProperty, new Binding("StatusTextColor"));
            statusbar.SetBinding(OBStatusBar.TextFontAttributesProperty, new Binding("StatusBarTextFontAttributes"));
            // The converter maps the view model's Bluetooth connection state to the status bar's
            // own state type.
            statusbar.SetBinding(OBStatusBar.ConnectionStateProperty, new Binding("ConnectionState", converter: new BluetoothModelConnectionStateToStatusBarStateConverter()));

            StatusBarContentView = statusbar;
        }

        protected override bool OnBackButtonPressed()
        {
            var systemService = (ISystemService)SimpleIoc.Default.GetService(typeof(ISystemService));
            systemService.MoveTaskToBackground(true);

            // Returning true marks the press as handled, so the base page does not also navigate
            // back.
            return true;
        }

        protected bool StandardControlsBackButton()
        {
            // Lets subclasses use the inherited back-button handling that the override above
            // bypasses.
            return base.OnBackButtonPressed();
        }
    }
}
