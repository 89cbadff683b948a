/*
 * Code-behind for the settings view. It passes the chosen weight and length units to
 * AppSettingsViewModel, which it resolves from the SimpleIoc container.
 */
using PELBEDOR.Core.Portable.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.AppSettings
{
    public partial class AppSettingsPageView
    {
        private readonly AppSettingsViewModel viewModel;

        public AppSettingsPageView()
        {
            InitializeComponent();

            // An index of -1 starts both options with no entry selected, rather than a preset
            // choice.
            WeightUnitCheckOption.SelectedIndex = -1;
            LengthUnitCheckOption.SelectedIndex = -1;

            viewModel = SimpleIoc.Default.GetInstance<AppSettingsViewModel>();
        }

        private void OnWeightUnitOptionSelected(OBCheckOptionItem item)
        {
            if (WeightUnitCheckOption != null)
            {
                // The command receives the control's OptionItemSelected, not the item argument.
                // The null check skips the call while the control field is unset.
                viewModel.WeightUnitChangedCommand.Execute(WeightUnitCheckOption.OptionItemSelected);
            }
        }

        private void OnLengthUnitOptionSelected(OBCheckOptionItem item)
        {
            if (LengthUnitCheckOption != null)
            {
                viewModel.LengthUnitChangedCommand.Execute(LengthUnitCheckOption.OptionItemSelected);
            }
        }
    }
}
