/*
 * Holds the header state that pages bind to (a title, a navigation button's text and visibility, a
 * logout button's visibility and a busy flag) and runs a shared logout flow for derived view
 * models. Every setter raises a notification only when the value really changes. LogoutCommand
 * calls ExecuteLogout, which awaits ExecuteLogoutTask. That task asks for confirmation, logs the
 * user out through the user management service and returns the application to its home page.
 * Meanwhile IsBusy and CanExecuteLogout block a second run.
 */
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using MELTAZA.LANLEBEX.Core.Services;
using MELTAZA.LANLEBEX.Core.Services.Dialogs;
using MELTAZA.LANLEBEX.StandardControls.Navigation.MasterDetail;
using MELTAZA.LANLEBEX.StandardControls.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PELBEDOR.Core.Portable.ViewModels.ControlTemplate
{
    /// <summary>
    /// Base class for page view models such as UserLoginViewModel, which inherit the header
    /// properties, the translator, the burger menu states and the logout command.
    /// </summary>
    public class ControlTemplateViewModel : ViewModelBase
    {
        /// <summary>
        /// An instance of the overall installed master detail application, the framework is currently using
        /// </summary>
        private static MasterDetailApplication App
        {
            get
            {
                // Null when Application.Current is not a MasterDetailApplication, which is why the
                // logout flow reaches it only through the ?. operator.
                return Application.Current as MasterDetailApplication;
            }
        }

        private string pageTitle;

        /// <summary>
        /// Has the responsibility for displaying the title of the page
        /// </summary>
        public string PageTitle
        {
            get
            {
                return pageTitle;
            }
            set
            {
                // The equality guard keeps PropertyChanged from firing when the same value is
                // assigned again; the other setters in this class use the same guard.
                if (pageTitle == value)
                {
                    return;
                }
                pageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        private string navigationButtonText;

        /// <summary>
        /// Has the responsibility for displaying the text of the button right to the burger menu
        /// </summary>
        public string NavigationButtonText
        {
            get
            {
                return navigationButtonText;
            }
            set
            {
                if (navigationButtonText == value)
                {
                    return;
                }
                navigationButtonText = value;
                RaisePropertyChanged(nameof(NavigationButtonText));
            }
        }

        private bool navigationButtonIsVisible = false;

        /// <summary>
        /// Responsibility for displaying the button right to the burger menu
        /// </summary>
        public bool NavigationButtonIsVisible
        {
            get
            {
                return navigationButtonIsVisible;
            }
            set
            {
                if (navigationButtonIsVisible == value)
                {
                    return;
                }
                navigationButtonIsVisible = value;
                RaisePropertyChanged(nameof(NavigationButtonIsVisible));
            }
        }

        private bool logoutButtonIsVisible = false;

        /// <summary>
        /// Responsibility for displaying a logout button
        /// </summary>
        public bool LogoutButtonIsVisible
        {
            get
            {
                return logoutButtonIsVisible;
            }
            set
            {
                if (logoutButtonIsVisible == value)
                {
                    return;
                }
                logoutButtonIsVisible = value;
                RaisePropertyChanged(nameof(LogoutButtonIsVisible));
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy == value)
                {
                    return;
                }
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Virtual so a derived view model can return true; this base always returns false.
        /// </summary>
        public virtual bool WizardIsVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Protected so derived classes can use the same translator and burger menu state service
        /// for their own texts and menu changes.
        /// </summary>
        protected ITranslator translator;
        protected IBurgerMenuStatesService burgerMenuStates;

        /// <summary>
        /// Dialog service for showing dialogs
        /// </summary>
        private readonly IOBDialogService dialogService;
        /// <summary>
        /// Created lazily by the LogoutCommand getter and then reused, so RaiseCanExecuteChanged
        /// reaches the instance the view is bound to.
        /// </summary>
        private RelayCommand logoutCommand;

        public ControlTemplateViewModel(ITranslator translator, IBurgerMenuStatesService burgerMenuStates)
        {
            this.translator = translator;
            this.burgerMenuStates = burgerMenuStates;
            // Built here rather than injected; it is private, so derived classes such as
            // UserLoginViewModel keep their own dialog service in their own field.
            this.dialogService = new OBDialogService();
        }

        /// <summary>
        /// Getter for log out command
        /// </summary>
        public RelayCommand LogoutCommand
        {
            get
            {
                // The can-execute delegate reads CanExecuteLogout on each query, so changing that
                // property and raising CanExecuteChanged is enough to enable or disable the
                // button.
                return logoutCommand ?? (logoutCommand = new RelayCommand(ExecuteLogout, () => CanExecuteLogout));
            }
        }

        /// <summary>
        /// Get or set execution of the logout command
        /// </summary>
        private bool canExecuteLogout = true;
        /// <summary>
        /// Its setter notifies the command rather than raising PropertyChanged, because only the
        /// command's enabled state depends on it.
        /// </summary>
        protected bool CanExecuteLogout
        {
            get
            {
                return canExecuteLogout;
            }
            set
            {
                if (canExecuteLogout == value)
                {
                    return;
                }

                canExecuteLogout = value;
                LogoutCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// async void because RelayCommand takes an Action; the awaitable ExecuteLogoutTask holds
        /// the flow so it can also be awaited directly.
        /// </summary>
        protected virtual async void ExecuteLogout()
        {
            await ExecuteLogoutTask();
        }

        protected async Task ExecuteLogoutTask()
        {
            // Confirmation uses translated texts; any answer other than Yes ends the method
            // without changing any state.
            var dialogResult = await dialogService.ShowDialog(translator.Translate("str_confirm_logout"), null, null,
                translator.Translate("str_yes"), translator.Translate("str_no"), false, false, true, DialogMessageType.Question);

            if (dialogResult == DialogResult.Yes)
            {
                // The busy flag and the disabled command stop a second logout from starting while
                // this one is still awaiting.
                IsBusy = true;
                CanExecuteLogout = false;

                // The user management service is resolved from the SimpleIoc container at call
                // time rather than passed to the constructor.
                var userManagement = SimpleIoc.Default.GetInstance<IUserManagementService>();
                // The state that Logout returns is written back onto the service's LoginState.
                userManagement.LoginState = await userManagement.Logout();

                // Without master-detail navigation there is no home page to go to, so the method
                // stops here after the logout itself has already been done.
                if (App?.MasterDetailNavigation == null)
                {
                    return;
                }

                // The burger menu is put into its logged-out state before the home page is shown.
                burgerMenuStates.OnStartupOrLoggedOut();
                await App?.NavigateToHomePage();

                // The command and busy flag are released only after navigation has completed.
                CanExecuteLogout = true;
                IsBusy = false;
            }
        }
    }
}
