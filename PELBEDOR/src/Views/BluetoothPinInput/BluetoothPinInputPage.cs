/*
 * The page for entering the Bluetooth PIN. Before it builds its view, it sets a translated title
 * and shows the logout button on the view model. The view reads that view model from the same
 * App.ViewModelLocator property.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.MasterEntities;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using PELBEDOR.Core.Portable.ViewModels;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.BluetoothPinInput
{
    public class BluetoothPinInputPage : VisibilityReportingPelbedorPage
    {
        public BluetoothPinInputPage()
        {
            ITranslator translator = SimpleIoc.Default.GetInstance<ITranslator>();
            var viewModel = App.ViewModelLocator.BluetoothPinInputPageViewModel;

            NavigationBar.HideBackButton = true;
            viewModel.LogoutButtonIsVisible = true;
            viewModel.PageTitle = translator.Translate("lbl_bluetooth_pin_title");

            MainContentView = new BluetoothPinInputPageView();
        }
    }
}
