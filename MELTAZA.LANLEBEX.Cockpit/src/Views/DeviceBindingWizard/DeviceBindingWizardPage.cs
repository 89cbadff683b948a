/*
 * Hosts the device binding wizard as a full page. The constructor binds a DbwViewModel, shows it
 * through a DbwMainContentView, and hides the back button, burger icon and status bar. The view
 * model's title event and the app-resume event are subscribed on appearing and unsubscribed on
 * disappearing, so their handlers run only while the page is shown. The hardware back button is
 * routed to the wizard's cancel command, and menu sliding stays locked while the page is shown.
 */
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Vienna.Core.Services;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel.DeviceBindingWizard;
using MELTAZA.LANLEBEX.Cockpit.Common;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using Xamarin.Forms;
using System;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard
{
    public class DeviceBindingWizardPage : CockpitBasicPage
    {
        private readonly DbwViewModel dbwViewModel;
        private readonly IAppLifeCycleService appLifeCycleService;
       
        public DeviceBindingWizardPage()
        {
            // The view model is bound first so dbwViewModel is already set when the content view
            // below takes it as its BindingContext.
            dbwViewModel = ViewModelBinder.BindViewModel<DbwViewModel>(this);

            MainContentView = new DbwMainContentView()
            {
                BindingContext = dbwViewModel
            };
            NavigationBar.HideBackButton = true;
            NavigationBar.HideBurgerIcon = true;
            StatusBarContentView = null;
            appLifeCycleService =  SimpleIoc.Default.GetInstance<IAppLifeCycleService>();
        }
        
        public override bool ShowInfoBar
        {
            get { return false; }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            dbwViewModel.NavigationBarTitleChanged += OnNavigationBarTitleChanged;
            dbwViewModel.OnAppearing();
            DisableMenuSliding = true;
            // On each app resume, the handler sets the menu lock again while this page is shown.
            appLifeCycleService.AppEnteringModeResume += AppLifeCycleServiceAppEnteringModeResume;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            dbwViewModel.NavigationBarTitleChanged -= OnNavigationBarTitleChanged;
            dbwViewModel.OnDisappearing();
            DisableMenuSliding = false;
            appLifeCycleService.AppEnteringModeResume -= AppLifeCycleServiceAppEnteringModeResume;
        }

        protected override bool OnBackButtonPressed()
        {
            dbwViewModel.CancelWizardCommand.Execute(null);
            // Returning true consumes the back press, so the platform does not pop the page
            // itself.
            return true;
        }

        public override void InfoBarDetailIsShown(bool isShown)
        {
            base.InfoBarDetailIsShown(isShown);
            // Inverted on purpose: the base call reports whether details are shown, while the view
            // model tracks whether they are hidden.
            dbwViewModel.InfoBarDetailsHidden = !isShown;
        }

        private void OnNavigationBarTitleChanged(object sender, EventArgs eventArgs)
        {
            this.NavigationBar.Title = dbwViewModel.Title;
        }

        private void AppLifeCycleServiceAppEnteringModeResume(object sender, EventArgs e)
        {
            DisableMenuSliding = true;
        }
    }
}
