// Stand-in for Xamarin.Forms' Android renderers (Xamarin.Forms.Platform.Android): the renderer bases and the stock renderers the app's renderers derive from, ExportRenderer, and the element-to-renderer link; a renderer keeps its native view in step with its element.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Internals;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.ExportRendererAttribute))]

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Exports a renderer for an element type; <see cref="Forms.Init"/> registers the exports of the
    /// loaded assemblies with the Forms registrar.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    /// <summary>An element's old and new value on a renderer.</summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>A visual element change on a renderer.</summary>
    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    /// <summary>Draws a visual element with Android views.</summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        AView View { get; }

        event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void SetElement(VisualElement element);

        void UpdateLayout();
    }

    /// <summary>
    /// Links elements and their renderers.
    /// </summary>
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        /// <summary>The element's renderer, if it has one.</summary>
        public static IVisualElementRenderer GetRenderer(BindableObject bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(BindableObject bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// Makes the renderer exported for the element's type (or a base type) and gives it the
        /// element; null when no renderer is exported for it.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            // When no renderer is exported for the element's type, this stub returns null;
            // Xamarin.Forms instead falls back to a default renderer, so callers there never get
            // null.
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            if (renderer != null)
            {
                renderer.SetElement(element);
                SetRenderer(element, renderer);
            }
            return renderer;
        }
    }

    /// <summary>Colour conversion.</summary>
    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => self.IsDefault
            ? AColor.Black
            : new AColor((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));

        public static AColor ToAndroid(this Color self, Color defaultColor) => self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();
    }

    /// <summary>
    /// A renderer: an Android view group that follows its element's properties. Without a size
    /// from the element's layout it takes the screen (360 x 640).
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public const int DefaultWidth = 360;
        public const int DefaultHeight = 640;

        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        private event EventHandler<VisualElementChangedEventArgs> VisualElementChanged;

        event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged
        {
            add => VisualElementChanged += value;
            remove => VisualElementChanged -= value;
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            if (element != null)
            {
                UpdateLayout();
                Visibility = element.IsVisible ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
                // Attached to the window: the view hears its visibility.
                OnVisibilityChanged(this, Visibility);
            }
        }

        /// <summary>Lays the renderer and its children out at the element's size.</summary>
        public void UpdateLayout()
        {
            if (Element == null) return;
            int width = Element.Width > 0 ? (int)Element.Width : DefaultWidth;
            int height = Element.Height > 0 ? (int)Element.Height : DefaultHeight;
            Layout(0, 0, width, height);
            for (int i = 0; i < ChildCount; i++)
            {
                GetChildAt(i).Layout(0, 0, width, height);
            }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
            ElementChanged?.Invoke(this, e);
            VisualElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                Visibility = Element.IsVisible ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;
            }
            else if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                UpdateLayout();
            }
        }

        public override void Dispose()
        {
            if (Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
                Platform.SetRenderer(Element, null);
            }
            base.Dispose();
        }
    }

    /// <summary>A renderer drawing its element with one native view, the <see cref="Control"/>.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            AddView(control);
            control.Layout(0, 0, Width, Height);
            control.Enabled = Element?.IsEnabled ?? true;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName && Control != null)
            {
                Control.Enabled = Element.IsEnabled;
            }
        }
    }

    /// <summary>A button: its native button (tagged with this renderer) shows the text and a click sends Clicked.</summary>
    public class ButtonRenderer : ViewRenderer<Button, AButton>, AView.IOnClickListener
    {
        public ButtonRenderer(Context context) : base(context) { }

        public void OnClick(AView v) => ((IButtonController)Element)?.SendClicked();

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var button = new AButton(Context) { Tag = this };
                    button.SetOnClickListener(this);
                    SetNativeControl(button);
                }
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Button.TextProperty.PropertyName)
            {
                Control.Text = Element.Text;
            }
        }
    }

    /// <summary>A label: a text view showing its text.</summary>
    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new global::Android.Widget.TextView(Context));
                }
                Control.Text = e.NewElement.Text;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                Control.Text = Element.Text;
            }
        }
    }

    /// <summary>The edit of an entry.</summary>
    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    /// <summary>
    /// An entry: its edit and the element's text follow each other, and the keyboard's action key
    /// completes the entry.
    /// </summary>
    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>, global::Android.Widget.TextView.IOnEditorActionListener
    {
        public EntryRenderer(Context context) : base(context) { }

        /// <summary>
        /// Every editor action sends Completed in this stub. Xamarin.Forms sends it only for Done,
        /// the entry's return action or a released Enter key, and then also clears focus and hides
        /// the keyboard.
        /// </summary>
        public bool OnEditorAction(global::Android.Widget.TextView v, global::Android.Views.InputMethods.ImeAction actionId, global::Android.Views.KeyEvent e)
        {
            ((IEntryController)Element)?.SendCompleted();
            return true;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var edit = new FormsEditText(Context);
                    edit.SetOnEditorActionListener(this);
                    edit.TextChanged += (s, a) =>
                    {
                        if (Element != null && Element.Text != a.Text)
                        {
                            ((IElementController)Element).SetValueFromRenderer(Entry.TextProperty, a.Text);
                        }
                    };
                    SetNativeControl(edit);
                }
                Control.Text = e.NewElement.Text;
                Control.Hint = e.NewElement.Placeholder;
                Control.InputType = e.NewElement.IsPassword ? global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextVariationPassword : global::Android.Text.InputTypes.ClassText;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName && Control.Text != (Element.Text ?? ""))
            {
                Control.Text = Element.Text;
            }
        }
    }

    /// <summary>An image: an image view.</summary>
    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            if (e.NewElement != null && Control == null)
            {
                // The image view stays empty in this stub because the element's Source is never
                // loaded into it, unlike the Xamarin.Forms image renderer.
                SetNativeControl(new global::Android.Widget.ImageView(Context));
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>A list view: a native list with a row per item; a tapped row is selected on the element.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var list = new AListView(Context);
                SetNativeControl(list);
                list.Adapter = new ListViewAdapter(e.NewElement);
                list.ItemClick += (s, a) => ((IListViewController)Element).NotifyRowTapped(a.Position, null);
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>The rows of a Forms list view, one per cell.</summary>
    public class ListViewAdapter : global::Android.Widget.BaseAdapter
    {
        private readonly ListView listView;

        public ListViewAdapter(ListView listView) { this.listView = listView; }

        private ITemplatedItemsList<Cell> Items => ((ITemplatedItemsView<Cell>)listView).TemplatedItems;

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        /// <summary>
        /// Each row here is an empty view group, so nothing from the cell is drawn; Xamarin.Forms
        /// builds each row from the cell's own renderer.
        /// </summary>
        public override AView GetView(int position, AView convertView, global::Android.Views.ViewGroup parent) =>
            convertView ?? new global::Android.Views.ViewGroup(parent.Context);
    }

    /// <summary>Draws a cell.</summary>
    public class CellRenderer : IRegisterable
    {
        /// <summary>
        /// An empty view group is returned for any cell, and ViewCellRenderer keeps this behaviour.
        /// In Xamarin.Forms, cell renderers build the cell's native view, and a view cell renders
        /// its content.
        /// </summary>
        public virtual AView GetCell(Cell item, AView convertView, global::Android.Views.ViewGroup parent, Context context) =>
            convertView ?? new global::Android.Views.ViewGroup(context);
    }

    /// <summary>Draws a view cell.</summary>
    public class ViewCellRenderer : CellRenderer
    {
    }
}
