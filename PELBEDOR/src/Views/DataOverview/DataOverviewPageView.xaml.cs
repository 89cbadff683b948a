/*
 * Code-behind for the data overview content view. Its constructor only loads the XAML layout.
 */
using PELBEDOR.MasterEntities;

namespace PELBEDOR.Views.DataOverview
{
    public partial class DataOverviewPageView : VisibilityAwareContentView
    {
        public DataOverviewPageView()
        {
            InitializeComponent();
        }
    }
}
