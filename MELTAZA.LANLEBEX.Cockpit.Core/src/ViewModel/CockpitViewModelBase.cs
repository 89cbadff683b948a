using GalaSoft.MvvmLight;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// What every page's view model has: whether its view takes input, and whether the info bar
    /// hides its details.
    /// </summary>
    public class CockpitViewModelBase : ViewModelBase
    {
        private bool viewEnabled = true;
        private bool infoBarDetailsHidden = true;

        public bool ViewEnabled
        {
            get { return viewEnabled; }
            set { Set(ref viewEnabled, value); }
        }

        public bool InfoBarDetailsHidden
        {
            get { return infoBarDetailsHidden; }
            set { Set(ref infoBarDetailsHidden, value); }
        }
    }
}
