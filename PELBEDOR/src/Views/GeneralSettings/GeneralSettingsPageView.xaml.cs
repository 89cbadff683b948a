/*
 * Code-behind for the general settings content view, which only loads its XAML. The base type is
 * reached through the MasterEntities alias.
 */
using MasterEntities = PELBEDOR.MasterEntities;

namespace PELBEDOR.Views.GeneralSettings
{
    public partial class GeneralSettingsPageView : MasterEntities.VisibilityAwareContentView
    {
        public GeneralSettingsPageView()
        {
            InitializeComponent();
        }
    }
}
