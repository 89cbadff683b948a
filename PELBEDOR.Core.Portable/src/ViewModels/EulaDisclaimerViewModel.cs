/*
 * Backs the EULA disclaimer page with one navigation command that opens the "User Login" page and
 * is gated by a flag.
 */
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Core.Services;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels.ControlTemplate;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class EulaDisclaimerViewModel : ControlTemplateViewModel
    {
        private readonly IOBNavigationService navService;

        private RelayCommand<string> navigationCommand;

        /// <summary>
        /// Starts true, so the command can run as soon as the page shows.
        /// </summary>
        private bool canExecuteNavigate = true;

        public EulaDisclaimerViewModel(IOBNavigationService navService, 
            ITranslator translator,
            IBurgerMenuStatesService burgerMenuStates)
            : base(translator, burgerMenuStates)
        {
            this.navService = navService;
        }

        private bool CanExecuteNavigate
        {
            get => canExecuteNavigate;
            set
            {
                if (canExecuteNavigate == value)
                    return;

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand<string> NavigationCommand => navigationCommand ?? (
            navigationCommand = new RelayCommand<string>(ExecuteNavigate, pageId => CanExecuteNavigate)
        );

        /// <summary>
        /// pageId is ignored and the target is fixed. NavigateTo is not awaited, so IsBusy and the
        /// gate are restored as soon as the call returns.
        /// </summary>
        private void ExecuteNavigate(string pageId)
        {
            IsBusy = true;
            CanExecuteNavigate = false;

            navService.NavigateTo("User Login");

            CanExecuteNavigate = true;
            IsBusy = false;
        }
    }
}
