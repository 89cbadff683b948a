// Stand-in for Android's views (Mono.Android: Android.Views.View, ViewGroup): a plain view tree that keeps its values and dispatches touches (listener, Touch event, then OnTouchEvent, which clicks on release).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    /// <summary>
    /// A view: an id, a tag, its bounds, its values and its place in the tree.
    /// </summary>
    public partial class View : Java.Lang.Object
    {
        private IOnTouchListener touchListener;
        private IOnClickListener clickListener;

        public View(Context context) { Context = context; }

        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }

        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public Java.Lang.Object Tag { get; set; }

        private ViewStates visibility;

        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnVisibilityChanged(this, value);
                }
            }
        }

        public IViewParent Parent { get; internal set; }

        public Android.OS.IBinder WindowToken { get; } = new Token();

        public bool HasFocus { get; private set; }

        public bool Enabled { get; set; } = true;

        public bool Pressed { get; set; }

        public bool Clickable { get; set; }

        public bool Focusable { get; set; } = true;

        public float Rotation { get; set; }

        public float Alpha { get; set; } = 1;

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        public bool IsAttachedToWindow => true;

        /// <summary>How many times the view was asked to redraw.</summary>
        public int InvalidateCount { get; private set; }

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler Click;

        public virtual bool RequestFocus()
        {
            HasFocus = true;
            return true;
        }

        public virtual void ClearFocus() => HasFocus = false;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = new ColorDrawable(Color.Transparent);

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>Sets the view's bounds, relative to its parent.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public void Invalidate() => InvalidateCount++;

        public void RequestLayout() { }

        public void GetDrawingRect(Rect outRect) => outRect.Set(0, 0, Width, Height);

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        public void SetOnClickListener(IOnClickListener listener)
        {
            clickListener = listener;
            Clickable = true;
        }

        public virtual bool PerformClick()
        {
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return clickListener != null || Click != null;
        }

        /// <summary>
        /// Passes a touch to the touch listener, then to the Touch event's handlers; if neither
        /// consumes it, to <see cref="OnTouchEvent"/>.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && touchListener != null && touchListener.OnTouch(this, e))
            {
                return true;
            }
            if (Enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>Presses on Down and, on an Up inside the view, clicks.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool clickable = Clickable || Click != null || clickListener != null;
            if (!Enabled || !clickable)
            {
                return false;
            }
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    Pressed = true;
                    break;
                case MotionEventActions.Up:
                    if (Pressed && e.GetX() >= 0 && e.GetY() >= 0 && e.GetX() < Math.Max(Width, 1) && e.GetY() < Math.Max(Height, 1))
                    {
                        Pressed = false;
                        PerformClick();
                    }
                    Pressed = false;
                    break;
                case MotionEventActions.Cancel:
                    Pressed = false;
                    break;
            }
            return true;
        }

        protected virtual void OnVisibilityChanged(View changedView, [Android.Runtime.GeneratedEnum] ViewStates visibility) { }

        /// <summary>This view or the first descendant with the id.</summary>
        public T FindViewById<T>(int id) where T : View => FindView(id) as T;

        public View FindViewById(int id) => FindView(id);

        internal virtual View FindView(int id) => Id == id ? this : null;

        /// <summary>Called with each touch before the view's own handling.</summary>
        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        /// <summary>Called on a click.</summary>
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        /// <summary>A touch given to the Touch event; <see cref="Handled"/> starts true, so handling consumes it.</summary>
        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        private sealed class Token : Java.Lang.Object, Android.OS.IBinder { }
    }

    /// <summary>A view's parent.</summary>
    public interface IViewParent { }

    /// <summary>
    /// A view that holds child views and passes touches to the child under the finger.
    /// </summary>
    public partial class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public int ChildCount => children.Count;

        public DescendantFocusability DescendantFocusability { get; set; }

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            (child.Parent as ViewGroup)?.RemoveView(child);
            child.Parent = this;
            children.Add(child);
        }

        public virtual void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child);
        }

        public virtual void RemoveView(View child)
        {
            children.Remove(child);
            child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            children.ForEach(c => c.Parent = null);
            children.Clear();
        }

        /// <summary>
        /// Gives the touch to the last child under it (a child without bounds covers the group),
        /// with the point made relative to the child; if none consumes it, handles it as a view.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (!OnInterceptTouchEvent(e))
            {
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    var child = children[i];
                    bool sized = child.Width > 0 && child.Height > 0;
                    if (child.Visibility == ViewStates.Visible && (!sized || (e.GetX() >= child.Left && e.GetX() < child.Right && e.GetY() >= child.Top && e.GetY() < child.Bottom)))
                    {
                        var local = sized ? e.OffsetCopy(-child.Left, -child.Top) : e;
                        if (child.DispatchTouchEvent(local))
                        {
                            return true;
                        }
                    }
                }
            }
            return base.DispatchTouchEvent(e);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        internal override View FindView(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in children)
            {
                var found = child.FindView(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>A child's requested size.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        /// <summary>A child's requested size and margins.</summary>
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>A view's visibility.</summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    /// <summary>Whether a group's children may take focus.</summary>
    public enum DescendantFocusability
    {
        BeforeDescendants = 131072,
        AfterDescendants = 262144,
        BlockDescendants = 393216
    }

    /// <summary>Placement of content in a view.</summary>
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Center = 17,
        FillHorizontal = 7,
        FillVertical = 112,
        Fill = 119,
        Start = 8388611,
        End = 8388613
    }

    /// <summary>A touch: its action and point.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        /// <summary>A touch at the point (what the host's touch screen makes).</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public float RawX => x;

        public float RawY => y;

        public float GetX() => x;

        public float GetY() => y;

        public void Recycle() { }

        internal MotionEvent OffsetCopy(float dx, float dy) => new MotionEvent(Action, x + dx, y + dy);
    }

    /// <summary>Touch actions.</summary>
    [Flags]
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255
    }
}

namespace Android.Animation
{
    /// <summary>Animations a view runs on state changes (plain).</summary>
    public class StateListAnimator : Java.Lang.Object
    {
    }
}
