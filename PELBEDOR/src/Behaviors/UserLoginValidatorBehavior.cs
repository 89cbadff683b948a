/*
 * Declares a behavior for OBFloatingEntry that exposes a bindable IsValid flag, which bindings on
 * the page can read; attaching to and detaching from an entry run only the BehaviorBase logic.
 */
namespace PELBEDOR.Behaviors
{
    using MELTAZA.LANLEBEX.StandardControls;
    using MELTAZA.LANLEBEX.StandardControls.Behaviors;
    using Xamarin.Forms;

    /// <summary>
    /// Behavior attached to a login entry, exposing whether the input is valid.
    /// </summary>
    public class UserLoginValidatorBehavior : BehaviorBase<OBFloatingEntry>
    {
        #region Fields

        private static readonly Color defaultColor = OBCorporateStandards.TalvoraGrey;
        private static readonly Color warningColor = OBCorporateStandards.TalvoraOrange;
        /// <summary>
        /// IsValid defaults to true, so anything bound to it sees a valid state until a false value
        /// is set.
        /// </summary>
        public static readonly BindableProperty IsValidProperty = BindableProperty.Create("IsValid", typeof(bool), typeof(UserLoginValidatorBehavior), true, BindingMode.OneWay);
        #endregion

        #region Properties

        public bool IsValid
        {
            // The getter and setter use IsValidProperty, so every set goes through the bindable
            // property system and raises its change notifications.
            get { return (bool)this.GetValue(IsValidProperty); }

            set { this.SetValue(IsValidProperty, value); }
        }

        #endregion

        #region Overriding Methods

        protected override void OnAttachedTo(OBFloatingEntry entry)
        {
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(OBFloatingEntry entry)
        {
            base.OnDetachingFrom(entry);
        }

        #endregion

        #region Methods

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            string.IsNullOrEmpty(((OBFloatingEntry)sender).Text);
        }

        #endregion
    }
}
