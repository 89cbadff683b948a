/*
 * Filters the touches of a native list. An Up over a different row than its Down is consumed, so
 * no row is clicked there, and dragging is swallowed while the element's IsScrollable is false.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    internal class OBListViewRenderer : ListViewRenderer
    {
        /// <summary>
        /// Row under the finger at Down; PointToPosition gives AdapterView.InvalidPosition when no
        /// row is there.
        /// </summary>
        private int mPosition;
        private bool isScrollable = true;

        public OBListViewRenderer(Context context) : base(context)
        { }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                mPosition = Control.PointToPosition((int)e.GetX(), (int)e.GetY());
                return base.DispatchTouchEvent(e);
            }
            else if (e.ActionMasked == MotionEventActions.Move)
            {
                // Consuming Move without passing it on keeps the list from scrolling, while Down
                // and Up still reach it, so taps keep working.
                if (!isScrollable)
                {
                    return true;
                }
                else
                    return base.DispatchTouchEvent(e);
            }
            else if (e.ActionMasked == MotionEventActions.Up)
            {
                // Example: down on row 2 and up on row 2 passes Up on, so the row click happens.
                // Down on row 2 and up on row 3 consumes Up, so no click is sent.
                if (Control.PointToPosition((int)e.GetX(), (int)e.GetY()) == mPosition)
                {
                    return base.DispatchTouchEvent(e);
                }
                else
                {
                    // clear the pressed item and state.
                    Pressed = false;
                    Invalidate();
                    return true;
                }
            }

            // Cancel and multi-touch actions go through unchanged.
            return base.DispatchTouchEvent(e);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            // The element's value, set before this renderer existed (in XAML), applies at once.
            if (Control != null && Element != null)
            {
                isScrollable = ((OBListView)Element).IsScrollable;
                Control.VerticalScrollBarEnabled = isScrollable;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // isScrollable is read when the element is set and again when this property changes.
            if (e.PropertyName == OBListView.IsScrollableProperty.PropertyName)
            {
                isScrollable = ((OBListView)Element).IsScrollable;
                Control.VerticalScrollBarEnabled = isScrollable;
            }
        }
    }
}
