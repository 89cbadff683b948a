namespace PELBEDOR.AttachedProperties
{
    using MELTAZA.LANLEBEX.StandardControls.Behaviors;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    /// <summary>
    /// AutomationBinding, for automation scripts
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AutomationBinding
    {
        #region Fields
        /// <summary>
        /// The changed callback is what pushes the bound string into the element's AutomationId.
        /// </summary>
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.CreateAttached("AutomationIdProperty", typeof(string), typeof(AutomationBinding), string.Empty, BindingMode.OneWay, null, OnAutomationIdChanged);
        #endregion

        #region Get and Set

        /// <summary>
        /// Gets the automation id.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns></returns>
        public static string GetAutomationId(BindableObject target)
        {
            return (string)target.GetValue(AutomationIdProperty);
        }

        /// <summary>
        /// Sets the automation id.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The value.</param>
        public static void SetAutomationId(BindableObject target, string value)
        {
            target.SetValue(AutomationIdProperty, value);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Called when [automation id changed].
        /// </summary>
        /// <param name="bindable">The bindable.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void OnAutomationIdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null binding value becomes empty, which the check below skips, so clearing the
            // binding leaves the element's id as it was.
            var value = newValue == null ? string.Empty : newValue.ToString();
            // Non-Element bindables have no AutomationId, so the value stays only on the attached
            // property.
            var ele = bindable as Element;

            // AutomationId is copied only while still unset, so the first non-empty bound value
            // wins and later binding changes never overwrite it.
            if (ele != null && ele.AutomationId == null && !string.IsNullOrEmpty(value))
            {
                ele.AutomationId = value;
            }
        }
        #endregion
    }
}
