// Stand-in for Android's layout inflater (Mono.Android: Android.Views.LayoutInflater): builds views from a part's layout XML, found through the part's Resource.Layout constants and embedded as "layout/<name>.xml".
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// Builds views from layout resources: each element becomes the widget of its name (or the
    /// view class it names), with its id and text; other attributes are not read.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        private LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>Builds the layout; throws <see cref="Android.Content.Res.Resources.NotFoundException"/> for an unknown id.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var name = ConstantName(assembly, "Layout", resource);
                var stream = name == null ? null : assembly.GetManifestResourceStream("layout/" + name + ".xml");
                if (stream != null)
                {
                    using (stream)
                    {
                        var view = Build(XDocument.Load(stream).Root, assembly);
                        // The inflated view gets wrap-content parameters from AddView, because
                        // this stub does not read layout_width or layout_height; Android builds
                        // the parameters from those attributes through the root.
                        root?.AddView(view);
                        return view;
                    }
                }
            }
            throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
        }

        private View Build(XElement element, Assembly assembly)
        {
            var name = element.Name.LocalName;
            var type = name.Contains(".")
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            // When no class matches the element's name, this stub builds a plain View, whereas
            // Android throws an InflateException for an unknown tag.
            var view = (View)Activator.CreateInstance(type ?? typeof(View), context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = ConstantValue(assembly, "Id", id.Substring(id.IndexOf('/') + 1));
            }
            if (view is Android.Widget.TextView text && element.Attribute(AndroidNs + "text") is XAttribute t)
            {
                text.Text = t.Value;
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddView(Build(child, assembly));
                }
            }
            return view;
        }

        private static Type[] ResourceClasses(Assembly assembly, string kind)
        {
            try
            {
                return assembly.GetTypes().Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource").ToArray();
            }
            catch (ReflectionTypeLoadException)
            {
                return new Type[0];
            }
        }

        private static string ConstantName(Assembly assembly, string kind, int value) =>
            ResourceClasses(assembly, kind).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == value)?.Name;

        private static int ConstantValue(Assembly assembly, string kind, string name) =>
            (int?)ResourceClasses(assembly, kind).Select(t => t.GetField(name, BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(f => f != null)?.GetValue(null) ?? -1;
    }
}
