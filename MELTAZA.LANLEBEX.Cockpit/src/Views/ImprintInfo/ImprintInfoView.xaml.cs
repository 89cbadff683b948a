/*
 * Shows imprint details: two embedded logos, an article number chosen by platform, the selected
 * device's data and the current language. The constructor binds the view model and subscribes to
 * its property changes. The hosting page must call OnAppearing to fill the device and language
 * labels, and PageClosing to remove the subscription. Later changes to device info or language
 * refresh the labels on the main thread.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELTAZA.LANLEBEX.Cockpit.Core.ViewModel;
using MELTAZA.LANLEBEX.Cockpit.Core.Entities;
using MELTAZA.LANLEBEX.Cockpit.Core.Services;
using GalaSoft.MvvmLight.Ioc;

namespace MELTAZA.LANLEBEX.Cockpit.Views.ImprintInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprintInfoView : ContentView
    {
        #region properties
        private readonly ImprintInfoViewModel viewModel;
        #endregion properties
        public ImprintInfoView()
        {
            InitializeComponent();

            viewModel = ViewModelBinder.BindViewModel<ImprintInfoViewModel>(this);
            viewModel.PropertyChanged += _viewModel_PropertyChanged;

            imgCElogo.Source = ImageSource.FromResource("MELTAZA.LANLEBEX.Cockpit.Resources.logo_ce64.png");
            imgManufacturer.Source = ImageSource.FromResource("MELTAZA.LANLEBEX.Cockpit.Resources.logo_manufacturer64.png");

            var deviceInformation = SimpleIoc.Default.GetInstance<IDeviceInformationService>();

            var articleNumber = "N/A";

            // Platforms other than iOS and Android keep "N/A".
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:   //IOS
                    articleNumber = "4X441-IOS=V2.0";
                    break;
                case Device.Android:   //Android
                    articleNumber = "4X441-ANDR=V2.0";
                    break;
            }

            lblArticleNumber.Text = articleNumber;

        }

        public void OnAppearing()
        {
            // Refreshes here as well, because changes raised before the page appears may not have
            // updated the labels.
            DisplayDeviceDataToImprintInfo();   // display data of device

            lblLanguage.Text = viewModel.Language;
        }

        public void PageClosing()
        {
            viewModel.PropertyChanged -= _viewModel_PropertyChanged;
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The view model may raise changes off the UI thread, and labels must only be touched
            // on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (e.PropertyName)
                {
                    case nameof(ImprintInfoViewModel.DeviceInfoDisplay):
                        DisplayDeviceDataToImprintInfo();
                        break;
                    case nameof(ImprintInfoViewModel.Language):
                        lblLanguage.Text = viewModel.Language;
                        break;
                }
            });
        }

        private void DisplayDeviceDataToImprintInfo()
        {
            var device = viewModel.SelectedDevice;

            // With no device, or one that is not selected, every device label shows "-".
            if ((device != null) && (device.IsSelected))
            {
                lblDeviceName.Text = device.CustomName;
                // The serial-number label shows only the part of the device name after "_SN".
                lblDeviceSerialNumber.Text = GetDeviceFriendlyName(device.Name);
                lblDeviceRulesetVersion.Text = device.RulesetVersion;
                lblDeviceFirmwareVersion.Text = device.FirmwareVersion;
            }
            else
            {
                lblDeviceName.Text = "-";
                lblDeviceSerialNumber.Text = "-";
                lblDeviceRulesetVersion.Text = "-";
                lblDeviceFirmwareVersion.Text = "-";
            }
        }
        /// <summary>
        /// Returns the text after the last "_SN". For "Box_SN12345", LastIndexOf gives 3, plus 3 is
        /// 6, and the result is "12345". If "_SN" is missing, or ends the name so the index equals
        /// Length, the name is returned unchanged, as are null and empty names.
        /// </summary>
        public virtual string GetDeviceFriendlyName(string name)
        {
            if (!string.IsNullOrEmpty(name) && (name.Length > 0))
            {
                int searchIndex = name.LastIndexOf("_SN");
                if (searchIndex >= 0)
                {
                    searchIndex += 3;
                }

                if ((searchIndex >= 0) && (searchIndex < name.Length))
                {
                    return name.Substring(searchIndex);
                }
            }

            return name;
        }
    }
}
