/*
 * Hooks the named event of the view it is attached to by reflection. When the event fires, Command
 * runs with a null parameter if it can execute. The view's BindingContext is copied on attach and
 * on every later change. Detaching removes both subscriptions.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.Cockpit.Behaviours
{
    /// <summary>
    /// Runs Command when the attached view raises the event named by EventName. The behaviour takes
    /// the view's binding context, so Command can be bound to the view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private View associatedObject;
        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            associatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;

            // EventName must already be set when the behaviour is attached. A name that the view's
            // runtime type lacks throws ArgumentException.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName)
                        ?? throw new ArgumentException($"{bindable.GetType().Name} has no event {EventName}.");
            // The delegate is a plain EventHandler, so only events declared with that delegate
            // type can take it in AddEventHandler.
            handler = new EventHandler(OnEvent);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Removal matches by delegate, so the handler instance stored at attach time is passed
            // back.
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            associatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnViewBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = associatedObject.BindingContext;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // Command is read through its bindable property on each event, so a binding that
            // changes after attach takes effect. Both CanExecute and Execute get null.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
