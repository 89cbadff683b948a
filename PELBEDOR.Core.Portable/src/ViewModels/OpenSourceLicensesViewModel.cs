/*
 * Backs the open source licenses page, whose only command returns to the previous page through the
 * navigation service.
 */
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight.Command;
using MELTAZA.LANLEBEX.Core.Services;

namespace PELBEDOR.Core.Portable.ViewModels
{
    public class OpenSourceLicensesViewModel : PELBEDOR.Core.Portable.ViewModels.ControlTemplate.ControlTemplateViewModel
    {
        RelayCommand<string> navigationCommand;
        readonly IOBNavigationService navService;
        public OpenSourceLicensesViewModel(IOBNavigationService navService, ITranslator translator, IBurgerMenuStatesService burgerMenuStates) : base(translator, burgerMenuStates)
        {
            this.navService = navService;
        }

        bool canExecuteNavigate = true;
        bool CanExecuteNavigate
        {
            set
            {
                if (canExecuteNavigate == value)
                {
                    return;
                }

                canExecuteNavigate = value;
                NavigationCommand.RaiseCanExecuteChanged();
            }
            get => canExecuteNavigate;
        }

        /// <summary>
        /// Created lazily on first read and reused afterwards.
        /// </summary>
        public RelayCommand<string> NavigationCommand => navigationCommand ??
               (navigationCommand = new RelayCommand<string>(ExecuteNavigate, (pageId) => CanExecuteNavigate));

        void ExecuteNavigate(string pageId)
        {
            // The busy and can-execute flags are set and cleared around a synchronous GoBack call,
            // so the command is off only while that call runs; CanExecuteNavigate raises
            // CanExecuteChanged only when the flag actually changes.
            IsBusy = true;
            CanExecuteNavigate = false;

            navService.GoBack();

            CanExecuteNavigate = true;
            IsBusy = false;
        }
    }
}
