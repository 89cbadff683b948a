using System;
using System.Globalization;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Cockpit.Core.Adapter;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// About page: app version, the selected device, and the EULA and licences dialogs.
    /// </summary>
    public class ImprintInfoViewModel : CockpitViewModelBase
    {
        private readonly ICockpitDeviceService deviceService;
        private readonly IDeviceInformationService deviceInformation;

        public ImprintInfoViewModel(ICockpitDeviceService deviceService, IDeviceInformationService deviceInformation,
            IDialogServiceAdapter dialogService)
        {
            this.deviceService = deviceService;
            this.deviceInformation = deviceInformation;

            ShowEula = new RelayCommand(async () => await dialogService.ShowCustomDialog("eulaDialog", true));
            ShowLicences = new RelayCommand(async () => await dialogService.ShowCustomDialog("licencesDialog", true));

            deviceService.SelectedDeviceChanged += (sender, e) => RaisePropertyChanged(nameof(DeviceInfoDisplay));
            deviceService.AppIsOnlineStateChanged += (sender, e) =>
            {
                RaisePropertyChanged(nameof(DeviceInfoDisplay));
                RaisePropertyChanged(nameof(Language));
            };
        }

        public RelayCommand ShowEula { get; }

        public RelayCommand ShowLicences { get; }

        /// <summary>
        /// Version and build of the installed app.
        /// </summary>
        public string BuildNumber => $"{deviceInformation.Version} ({deviceInformation.BuildNumber})";

        public OBDevice SelectedDevice => (deviceService as DeviceService)?.SelectedDevice;

        /// <summary>
        /// Changes when the shown device data must be read again.
        /// </summary>
        public OBDevice DeviceInfoDisplay => SelectedDevice;

        /// <summary>
        /// The language the app shows, in its own name.
        /// </summary>
        public string Language => CultureInfo.CurrentUICulture.NativeName;
    }
}
