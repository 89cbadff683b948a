using System;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using MELTAZA.LANLEBEX.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel.DeviceBindingWizard
{
    /// <summary>
    /// The device binding wizard; its steps come with the binding job. Cancelling leaves it.
    /// </summary>
    public class DbwViewModel : CockpitViewModelBase
    {
        private readonly ITranslationService translationService;
        private string title;

        public event EventHandler NavigationBarTitleChanged;

        public DbwViewModel(ITranslationService translationService, ICockpitDeviceService deviceService, IOBNavigationService navigationService)
        {
            this.translationService = translationService;
            CancelWizardCommand = new RelayCommand(async () =>
                await navigationService.NavigateTo(await deviceService.GetSelectedDevice(false) == null ? "HOME_PAGE" : "MANAGE_COMPONENTS"));
        }

        public string Title
        {
            get { return title; }
            private set
            {
                title = value;
                NavigationBarTitleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public RelayCommand CancelWizardCommand { get; }

        public void OnAppearing()
        {
            Title = translationService.TranslateFromAppDb("title_dbw_device_setup");
        }

        public void OnDisappearing()
        {
        }
    }
}
