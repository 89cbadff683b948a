// Stand-in for Android's views (Mono.Android: Android.Views.View, ViewGroup): a plain view tree that keeps its values.
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// A view: an id, a tag, and its place in the tree.
    /// </summary>
    public partial class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup Parent { get; internal set; }

        public Android.OS.IBinder WindowToken { get; } = new Token();

        public bool HasFocus { get; private set; }

        public virtual bool RequestFocus()
        {
            HasFocus = true;
            return true;
        }

        public virtual void ClearFocus() => HasFocus = false;

        /// <summary>This view or the first descendant with the id.</summary>
        public T FindViewById<T>(int id) where T : View => FindView(id) as T;

        public View FindViewById(int id) => FindView(id);

        internal virtual View FindView(int id) => Id == id ? this : null;

        private sealed class Token : Java.Lang.Object, Android.OS.IBinder { }
    }

    /// <summary>
    /// A view that holds child views.
    /// </summary>
    public partial class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public virtual void AddView(View child)
        {
            child.Parent = this;
            children.Add(child);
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
    }

    /// <summary>A view's visibility.</summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }
}
