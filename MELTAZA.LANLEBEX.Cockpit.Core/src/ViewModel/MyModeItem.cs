using GalaSoft.MvvmLight;

namespace MELTAZA.LANLEBEX.Cockpit.Core.ViewModel
{
    /// <summary>
    /// One tile of the modes page.
    /// </summary>
    public class MyModeItem : ObservableObject
    {
        private bool selected;

        public int Index { get; set; }

        public string TitleWithIndex { get; set; }

        /// <summary>
        /// Resource name of the tile's picture; none is shipped, so tiles show the title only.
        /// </summary>
        public string Image { get; set; }

        public bool Selected
        {
            get { return selected; }
            set { Set(ref selected, value); }
        }
    }
}
