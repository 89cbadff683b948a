using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Views.StatusBar;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Common
{
    /// <summary>
    /// Base of every Cockpit page: a basic page with the hooks the pages override for the info bar,
    /// for closing, and the switch that keeps the menu from sliding in.
    /// </summary>
    public class CockpitBasicPage : BasicPage
    {
        private static Application eulaCheckedFor;

        private bool disableMenuSliding;

        /// <summary>
        /// Pages whose <see cref="ShowInfoBar"/> is true get the info bar below their content.
        /// </summary>
        public CockpitBasicPage()
        {
            if (ShowInfoBar)
            {
                StatusBarContentView = new InfoBar();
            }
        }

        /// <summary>
        /// Whether the page shows the info bar (battery and connection).
        /// </summary>
        public virtual bool ShowInfoBar
        {
            get { return true; }
        }

        /// <summary>
        /// Set by pages that must not be left through the menu; the menu gesture of the
        /// master-detail page is turned off while it is true.
        /// </summary>
        public bool DisableMenuSliding
        {
            get { return disableMenuSliding; }
            set
            {
                disableMenuSliding = value;
                if (Application.Current?.MainPage is MasterDetailPage masterDetailPage)
                {
                    masterDetailPage.IsGestureEnabled = !value;
                }
            }
        }

        /// <summary>
        /// Marks pages that stay usable while the device is in deep sleep mode.
        /// </summary>
        public bool DeepSleepModeSupport { get; set; }

        /// <summary>
        /// The first page shown after the app starts asks for the EULA until it has been accepted; the answer is stored.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (eulaCheckedFor == Application.Current)
            {
                return;
            }

            eulaCheckedFor = Application.Current;
            var settingsService = SimpleIoc.Default.GetInstance<ISettingsService>();
            if (!await settingsService.GetEulaAcceptedAsync())
            {
                var result = await SimpleIoc.Default.GetInstance<IDialogServiceAdapter>().ShowCustomDialog("eulaDialog", false);
                await settingsService.SetEulaAcceptedAsync(result == DialogResult.OK);
            }
        }

        /// <summary>
        /// Called when the info bar shows or hides its details.
        /// </summary>
        public virtual void InfoBarDetailIsShown(bool isShown)
        {
        }

        /// <summary>
        /// Called when the page is closed for good; pages drop their subscriptions here.
        /// </summary>
        public virtual void OnPageClosed()
        {
        }
    }
}
