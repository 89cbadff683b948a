/*
 * The calibration page. It sets up the calibration view model's title, logout button and continue
 * button, then shows CalibrationPageView with a status bar and no back button.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using PELBEDOR.Core.Portable.ViewModels;
using Xamarin.Forms;

namespace PELBEDOR.Views.Calibration
{
    public class CalibrationPage : VisibilityReportingPelbedorPage
    {
        public CalibrationPage()
        {
            ITranslator translator = SimpleIoc.Default.GetInstance<ITranslator>();
            var viewModel = App.ViewModelLocator.CalibrationPageViewModel;

            viewModel.PageTitle = translator.Translate("lbl_calibration_title");
            viewModel.LogoutButtonIsVisible = true;
            // The calibration state is copied once, at construction. This assignment does not
            // follow later changes to IsSuccessfullyCalibrated.
            viewModel.NavigationButtonIsVisible = viewModel.IsSuccessfullyCalibrated;
            // The two translations are joined with no separator, so any spacing must come from the
            // resource text.
            viewModel.NavigationButtonText = translator.Translate("bt_continue_to") + translator.Translate("lbl_stance_phase_title");

            HasStatusBar = true;
            NavigationBar.HideBackButton = true;
            MainContentView = new CalibrationPageView();
        }
    }
}
