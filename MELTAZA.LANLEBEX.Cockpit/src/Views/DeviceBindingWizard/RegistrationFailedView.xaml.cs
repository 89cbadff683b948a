/*
 * Defines a wizard view whose content comes entirely from its XAML, and a template selector for a
 * device list that chooses each item's cell by runtime type: progress-indicator items get the
 * progress cell and OBDevice items get the device cell.
 */
using MELTAZA.LANLEBEX.Cockpit.Localization;
using MELTAZA.LANLEBEX.StandardControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class RegistrationFailedView : ContentView
    {
        public RegistrationFailedView()
        {
            // Loads this view's markup; the class adds no behavior beyond it.
            InitializeComponent ();
        }
    }
}

namespace MELTAZA.LANLEBEX.Cockpit.Views.DeviceBindingWizard.DbwDeviceList
{
    /// <summary>
    /// DbwDeviceListDataTemplateSelector
    /// </summary>
    public class DbwDeviceListDataTemplateSelector : DataTemplateSelector
    {
        #region Private variables

        /// <summary>
        /// The progress indicator template
        /// </summary>
        private readonly DataTemplate progressIndicatorTemplate;

        /// <summary>
        /// The device template
        /// </summary>
        private readonly DataTemplate deviceTemplate;

        #endregion Private variables

        #region Public methods
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DbwDeviceListDataTemplateSelector"/> class.
        /// </summary>
        public DbwDeviceListDataTemplateSelector()
        {
            // Both templates are built once here, and the same instances are returned for every
            // matching item, so selecting a template per item allocates nothing.
            progressIndicatorTemplate = new DataTemplate(typeof(DbwProgressIndicatorViewCell));
            deviceTemplate = new DataTemplate(typeof(DbwDeviceViewCell));
        }

        #endregion Public methods

        #region Override methods

        /// <summary>
        /// On select template
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns>Template.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The checks use the item's runtime type, so a subclass of either type also gets its
            // template.
            if (item is Core.ViewModel.DeviceBindingWizard.DbwListViewProgressIndicator)
                return progressIndicatorTemplate;
            else if (item is Core.Entities.OBDevice)
                return deviceTemplate;
            // Any other item, including null, gets no template.
            return null;
        }

        #endregion Override methods
    }
}
