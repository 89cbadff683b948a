/*
 * Entry page for user login. It shows a translated title, acts as the navigation root, and hosts
 * UserLoginPageView. It also keeps the UserLoginViewModel so that each appearance can reset the
 * login state.
 */
using PELBEDOR.Core.Portable.Adapter;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using PELBEDOR.MasterEntities;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PELBEDOR.Views.UserLogin
{
    public class UserLoginPage : PelbedorBasicPage
    {
        private readonly UserLoginViewModel viewModel;

        public UserLoginPage()
        {
            var translator = SimpleIoc.Default.GetInstance<ITranslator>();
            Title = translator.Translate("lbl_user_login_title");
            // Marks this page as the root of the navigation stack.
            IsRoot = true;
            MainContentView = new UserLoginPageView();
            // Resolved through ServiceLocator, which DependencyRegistrationContainer points at
            // SimpleIoc.Default, the same container the other pages use.
            viewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<UserLoginViewModel>();
            viewModel.LogoutButtonIsVisible = true;
        }
        /// <summary>
        /// Runs on every appearance, not just the first. It re-enables login and clears all three
        /// secret fields, so values from an earlier session never stay on screen.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.CanExecuteLogin = true;

            viewModel.Password = string.Empty;
            viewModel.ConfirmedPassword = string.Empty;
            viewModel.UnlockPinOrPassword = string.Empty;

        }

    }
}
