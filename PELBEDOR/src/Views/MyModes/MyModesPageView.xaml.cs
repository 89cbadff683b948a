/*
 * Code-behind for the my modes content view. Its constructor only loads the XAML layout.
 */
using PELBEDOR.MasterEntities;

namespace PELBEDOR.Views.MyModes
{
    public partial class MyModesPageView : VisibilityAwareContentView
    {
        public MyModesPageView()
        {
            InitializeComponent();
        }
    }
}
