/*
 * A content view that runs actions supplied by its binding context when its page appears or
 * disappears. The constructor binds OnAppearingAction and OnDisappearingAction to the context's
 * OnAppearing and OnDisappearing members. The public OnAppearing and OnDisappearing methods invoke
 * whatever action is bound at that moment. VisibilityReportingPelbedorPage calls them from its own
 * lifecycle overrides.
 */
using System;
using Xamarin.Forms;

namespace PELBEDOR.MasterEntities
{
    /// <summary>
    /// Allows to subscribe on the page visibility changes
    /// </summary>
    public class VisibilityAwareContentView : ContentView
    {
        #region Properties

        public Action OnAppearingAction
        {
            get { return (Action)GetValue(OnAppearingProperty); }
            set { SetValue(OnAppearingProperty, value); }
        }

        public Action OnDisappearingAction
        {
            get { return (Action)GetValue(OnDisappearingProperty); }
            set { SetValue(OnDisappearingProperty, value); }
        }

        #endregion Properties

        #region BindeableProperties

        /// <summary>
        /// The actions come from the binding context, so the view model supplies what runs on
        /// appearing and disappearing.
        /// </summary>
        public BindableProperty OnAppearingProperty = BindableProperty.Create("OnAppearingAction", typeof(Action), typeof(VisibilityAwareContentView), null, BindingMode.OneWay);
        public BindableProperty OnDisappearingProperty = BindableProperty.Create("OnDisappearingAction", typeof(Action), typeof(VisibilityAwareContentView), null, BindingMode.OneWay);

        #endregion BindeableProperties

        #region Constructors

        public VisibilityAwareContentView()
        {
            // If there is no binding context, or it has no such member, the action stays null and
            // the callbacks do nothing.
            SetBinding(OnAppearingProperty, new Binding("OnAppearing"));
            SetBinding(OnDisappearingProperty, new Binding("OnDisappearing"));
        }

        #endregion Constructors

        #region Callbacks

        public void OnAppearing()
        {
            // The action runs once per call, so two appearances without a disappearance run it
            // twice.
            OnAppearingAction?.Invoke();
        }

        public void OnDisappearing()
        {
            OnDisappearingAction?.Invoke();
        }

        #endregion Callbacks
    }
}
