using Android.Content;
using Android.Views;

namespace MELTAZA.LANLEBEX.StandardControls.Droid.ListView
{
    /// <summary>
    /// A list whose rows can be dragged to a new place while <see cref="ReorderingEnabled"/>: a row
    /// pressed and released over another row is moved there by its <see cref="DraggableListAdapter"/>.
    /// Otherwise it behaves as a plain list.
    /// </summary>
    public class DraggableListView : Android.Widget.ListView
    {
        private int dragPosition = InvalidPosition;

        public DraggableListView(Context context) : base(context)
        {
        }

        public bool ReorderingEnabled { get; set; }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!ReorderingEnabled)
            {
                return base.OnTouchEvent(e);
            }

            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    dragPosition = PointToPosition((int)e.GetX(), (int)e.GetY());
                    break;
                case MotionEventActions.Up:
                    // A drop below the last row moves the row to the end.
                    var target = e.GetY() >= Count * RowHeight ? Count - 1 : PointToPosition((int)e.GetX(), (int)e.GetY());
                    if (dragPosition != InvalidPosition && target != InvalidPosition && target != dragPosition)
                    {
                        (Adapter as DraggableListAdapter)?.MoveItem(dragPosition, target);
                    }
                    dragPosition = InvalidPosition;
                    break;
                case MotionEventActions.Cancel:
                    dragPosition = InvalidPosition;
                    break;
            }
            return true;
        }
    }
}
