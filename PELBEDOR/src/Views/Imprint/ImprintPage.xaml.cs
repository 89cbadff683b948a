/*
 * Builds the imprint page and shows ImprintPageView. The page Title and the view model's PageTitle
 * come from different translation keys. Header buttons and the status bar keep their defaults.
 */
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Views.Imprint
{
    public class ImprintPage : MasterEntities.VisibilityReportingPelbedorPage
    {
        public ImprintPage()
        {
            var tranlator = SimpleIoc.Default.GetInstance<ITranslator>();

            var vm = App.ViewModelLocator.ImprintViewModel;
            Title = tranlator.Translate("lbl_user_login_title");
            vm.PageTitle = tranlator.Translate("lbl_imprint_title");

            MainContentView = new ImprintPageView();
        }

        /// <summary>
        /// Hardware back presses go to StandardControlsBackButton. Its return value tells the
        /// platform whether the press was handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return StandardControlsBackButton();
        }
    }
}
