// Stand-in for the Android device that runs an app (the host example): starts the launcher activity as Android would, runs the main thread, creates the exported renderer of each shown element, prints the shown page as text and acts on typed commands as a touch would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Android.App;
using Android.Host;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Log = Android.Util.Log;

namespace AndroidHost
{
    /// <summary>
    /// Runs an app on the Android stand-in. <see cref="Start"/> applies the settings and starts the
    /// launcher activity; <see cref="Show"/> returns the shown page as text, numbering its
    /// elements; <see cref="Execute"/> runs one command: tap, type, select, back, menu, open (the
    /// app's icon, bringing it back from the background), quit.
    /// </summary>
    public class Host
    {
        private static readonly ConditionalWeakTable<Element, object> rendererChecked = new ConditionalWeakTable<Element, object>();
        private readonly List<Element> shown = new List<Element>();
        private readonly List<(Element, string)> inRows = new List<(Element, string)>();
        private int intentsShown;

        /// <summary>
        /// Applies the settings: the code pages Android has, the data folder as HOME, permission,
        /// location, lock and API level answers, environment values and the log.
        /// </summary>
        public static void Configure(HostOptions options)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The app's Environment.SpecialFolder paths (MyDocuments, LocalApplicationData, ApplicationData) lie under HOME.
            foreach (var folder in new[] { "Documents", ".local/share", ".config" })
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(options.DataFolder, folder));
            }
            Environment.SetEnvironmentVariable("HOME", options.DataFolder);
            AndroidSystem.DataFolder = options.DataFolder;
            AndroidSystem.GrantPermissions = options.GrantPermissions;
            AndroidSystem.LocationEnabled = options.LocationEnabled;
            AndroidSystem.DeviceSecure = options.DeviceSecure;
            if (options.SdkInt != null)
            {
                Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)options.SdkInt.Value;
            }
            foreach (var pair in options.Environment)
            {
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }
            Log.Enabled = options.Log;
        }

        /// <summary>
        /// Starts the activity the assembly marks as launcher ([Activity(MainLauncher = true)]) and
        /// waits until the app shows a page or has closed.
        /// </summary>
        public void Start(Assembly launcherAssembly)
        {
            var launcher = AndroidSystem.FindLauncher(launcherAssembly)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + launcherAssembly.GetName().Name);
            AndroidSystem.Launch(launcher);
            for (int i = 0; i < 200 && AndroidSystem.Activities.Count > 0 && Application.Current?.MainPage == null; i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>Whether the app still has an activity.</summary>
        public bool IsRunning => AndroidSystem.Activities.Count > 0;

        /// <summary>
        /// The shown page as text once the app has settled (main-thread work and short timers done).
        /// </summary>
        public string Show()
        {
            string last = null;
            for (int i = 0; i < 50; i++)
            {
                AndroidSystem.WaitForIdle();
                var now = AndroidSystem.RunOnMainThread(Render);
                if (now == last)
                {
                    break;
                }
                last = now;
                Thread.Sleep(100);
            }
            // What the app asked Android to open in another app (a viewer), once each.
            var intents = AndroidSystem.StartedIntents;
            for (; intentsShown < intents.Count; intentsShown++)
            {
                last += "\n-> Android is asked: " + intents[intentsShown];
            }
            return last;
        }

        /// <summary>Runs the command; false for quit.</summary>
        public bool Execute(string line)
        {
            var parts = (line ?? "quit").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            var rest = parts.Length > 1 ? parts[1] : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "quit":
                case "exit":
                    return false;
                case "back":
                    AndroidSystem.Back();
                    return true;
                case "open":
                    AndroidSystem.BringToFront();
                    return true;
                case "menu":
                    AndroidSystem.RunOnMainThread(ToggleMenu);
                    return true;
                case "tap":
                    AndroidSystem.RunOnMainThread(() => Tap(Find(rest)));
                    return true;
                case "type":
                {
                    var (target, text) = Split(rest);
                    AndroidSystem.RunOnMainThread(() => Type(target, text));
                    return true;
                }
                case "select":
                {
                    var (target, choice) = Split(rest);
                    AndroidSystem.RunOnMainThread(() => Select(target, choice));
                    return true;
                }
                default:
                    throw new ArgumentException("commands: tap N|TEXT, type N|TEXT TEXT, select N|TEXT INDEX|TEXT, back, menu, open, quit");
            }
        }

        /// <summary>Shows the page, then reads and runs commands until quit, end of input or the app closes.</summary>
        public void Run(System.IO.TextReader input, System.IO.TextWriter output)
        {
            output.WriteLine(Show());
            while (IsRunning)
            {
                output.Write("> ");
                output.Flush();
                var line = input.ReadLine();
                try
                {
                    if (!Execute(line))
                    {
                        break;
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                {
                    output.WriteLine(e.Message);
                    continue;
                }
                // What the command posted may post more (the back key finishes the activity).
                for (int i = 0; i < 3; i++)
                {
                    AndroidSystem.WaitForIdle();
                }
                output.WriteLine(IsRunning ? Show() : "(the app has closed)");
            }
        }

        #region Page as text

        /// <summary>The page the user sees: the last modal page, else the main page.</summary>
        private static Page ShownPage()
        {
            var main = Application.Current?.MainPage;
            var modal = main?.Navigation.ModalStack.LastOrDefault();
            return modal ?? main;
        }

        private string Render()
        {
            shown.Clear();
            inRows.Clear();
            var text = new StringBuilder();
            var page = ShownPage();
            if (page == null)
            {
                return "(no page)";
            }
            if (AndroidSystem.InBackground)
            {
                text.AppendLine("(the app is in the background; \"open\" brings it back)");
            }
            RenderPage(page, text);
            // What a touch reaches inside list rows, numbered after the page's own elements.
            foreach (var (element, row) in inRows)
            {
                shown.Add(element);
                text.AppendLine($"[{shown.Count}] {Describe(element)} in {row}");
            }
            return text.ToString().TrimEnd();
        }

        private void RenderPage(Page page, StringBuilder text)
        {
            switch (page)
            {
                case MasterDetailPage md:
                    RenderMenu(md.IsPresented, md.Master, text);
                    RenderPage(md.Detail, text);
                    return;
                case NavigationPage np when np.CurrentPage != null:
                    RenderPage(np.CurrentPage, text);
                    return;
            }
            if (!string.IsNullOrEmpty(page.Title))
            {
                text.AppendLine("== " + page.Title + " ==");
            }
            EnsureRenderer(page);
            foreach (var child in ((IElementController)page).LogicalChildren)
            {
                RenderElement(child, text);
            }
        }

        /// <summary>An open side menu with its elements; a closed one as a line of its texts (open it with "menu").</summary>
        private void RenderMenu(bool open, Page menu, StringBuilder text)
        {
            if (menu == null)
            {
                return;
            }
            if (!open)
            {
                text.AppendLine("-- menu (closed): " + string.Join(" | ", Labels(menu)));
                return;
            }
            text.AppendLine("-- menu --");
            RenderPage(menu, text);
            text.AppendLine("-- --");
        }

        private void RenderElement(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            EnsureRenderer(element);
            var line = Describe(element);
            if (line != null)
            {
                shown.Add(element);
                text.AppendLine($"[{shown.Count}] {line}");
            }
            if (element is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < cells.Count; i++)
                {
                    text.AppendLine($"      {i}: {CellText(cells[i])}");
                    if (cells[i] is ViewCell cell)
                    {
                        inRows.AddRange(InRow(cell.View).Select(e => (e, $"row {i}: {CellText(cell)}")));
                    }
                }
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                RenderElement(child, text);
            }
        }

        /// <summary>The element's line, or null for elements that show nothing of their own.</summary>
        private static string Describe(Element element)
        {
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Button b: return $"<{b.Text}>{disabled}";
                case ImageButton ib: return $"<image {ib.Source}>{disabled}";
                case Entry e: return $"[{(e.IsPassword ? new string('*', e.Text?.Length ?? 0) : e.Text)}] ({e.Placeholder}){disabled}";
                case Label l: return string.IsNullOrEmpty(l.Text ?? l.FormattedText?.ToString()) ? null : l.Text ?? l.FormattedText.ToString();
                case Switch s: return $"switch: {(s.IsToggled ? "on" : "off")}{disabled}";
                case CheckBox c: return $"check: {(c.IsChecked ? "[x]" : "[ ]")}{disabled}";
                case Slider sl: return $"slider: {sl.Value} ({sl.Minimum}..{sl.Maximum})";
                case ActivityIndicator ai: return ai.IsRunning ? "(busy)" : null;
                case ProgressBar pb: return $"progress: {pb.Progress:P0}";
                case ListView _: return "list:";
            }
            if (Items(element) is IList items)
            {
                return $"picker: {SelectedIndexOf(element)} of ({string.Join(", ", items.Cast<object>())})";
            }
            if (element is View view && (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Platform.GetRenderer(view) != null && view is Layout))
            {
                return "(tappable)";
            }
            return null;
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell t: return string.IsNullOrEmpty(t.Detail) ? t.Text : t.Text + " / " + t.Detail;
                case ViewCell vc: return string.Join(" | ", Labels(vc.View));
                default: return cell?.ToString();
            }
        }

        /// <summary>The visible elements of a row's view that act on a touch or take text (its labels are on the row's line).</summary>
        private static IEnumerable<Element> InRow(Element element)
        {
            if (element == null || element is VisualElement v && !v.IsVisible) yield break;
            if (!(element is Label) && Describe(element) != null) yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var inner in InRow(child)) yield return inner;
            }
        }

        private static IEnumerable<string> Labels(Element element)
        {
            if (element is VisualElement v && !v.IsVisible) yield break;
            if (element is Label l && !string.IsNullOrEmpty(l.Text)) yield return l.Text;
            if (element is Button b) yield return "<" + b.Text + ">";
            if (element == null) yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var text in Labels(child)) yield return text;
            }
        }

        /// <summary>Creates the renderer exported for a shown element, once, as Android's renderer would.</summary>
        private static void EnsureRenderer(Element element)
        {
            if (!(element is VisualElement visual) || rendererChecked.TryGetValue(element, out _))
            {
                return;
            }
            rendererChecked.Add(element, null);
            try
            {
                Platform.CreateRendererWithContext(visual, AndroidSystem.CurrentActivity ?? (Android.Content.Context)Android.App.Application.Context);
            }
            catch (Exception e)
            {
                Log.Error("AndroidHost", "renderer of " + element.GetType().Name + ": " + e);
            }
        }

        #endregion

        #region Commands

        private static (string, string) Split(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                throw new ArgumentException("expected: N|TEXT VALUE");
            }
            return (parts[0], parts[1]);
        }

        /// <summary>The shown element by its number, else by its text (an interactive one first).</summary>
        private Element Find(string target)
        {
            if (int.TryParse(target, out var number) && number >= 1 && number <= shown.Count)
            {
                return shown[number - 1];
            }
            var matches = shown.Where(e => Describe(e) is string d && (d.Equals(target, StringComparison.OrdinalIgnoreCase)
                || d.Equals("<" + target + ">", StringComparison.OrdinalIgnoreCase)
                || d.EndsWith("(" + target + ")", StringComparison.OrdinalIgnoreCase))).ToList();
            return matches.FirstOrDefault(e => !(e is Label)) ?? matches.FirstOrDefault()
                ?? throw new ArgumentException("no shown element " + target);
        }

        /// <summary>A touch on the element: through its renderer's view if it has one, else as Forms' renderer would act.</summary>
        private static void Tap(Element element)
        {
            if (element is VisualElement visual && Platform.GetRenderer(visual) is IVisualElementRenderer renderer)
            {
                var view = renderer.View;
                Touch(view, view.Width / 2, view.Height / 2);
                if (element is InputView input && input.IsEnabled)
                {
                    // The touch focuses the input, as Android's focus change reports to the renderer.
                    input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                }
                return;
            }
            switch (element)
            {
                case Button b when b.IsEnabled: ((IButtonController)b).SendClicked(); return;
                case ImageButton ib when ib.IsEnabled: ((IButtonController)ib).SendClicked(); return;
                case Switch s when s.IsEnabled: s.IsToggled = !s.IsToggled; return;
                case CheckBox c when c.IsEnabled: c.IsChecked = !c.IsChecked; return;
                case InputView iv: iv.Focus(); return;
            }
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
                {
                    taps.ForEach(t => t.SendTapped(view));
                    return;
                }
            }
        }

        /// <summary>A finger put down and lifted at the point of the view.</summary>
        private static void Touch(Android.Views.View view, float x, float y)
        {
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, x, y, 0));
        }

        private void Type(string target, string text)
        {
            var element = Find(target);
            if (element is VisualElement visual && Platform.GetRenderer(visual) is ViewRenderer<Entry, FormsEditText> entryRenderer)
            {
                entryRenderer.Control.Text = text;
                return;
            }
            switch (element)
            {
                case Entry e: e.Text = text; return;
                case Slider sl: sl.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture); return;
                default: throw new ArgumentException("not a text field: " + target);
            }
        }

        private void Select(string target, string choice)
        {
            var element = Find(target);
            switch (element)
            {
                case ListView list:
                {
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    int row = IndexOf(choice, Enumerable.Range(0, cells.Count).Select(i => CellText(cells[i])).ToList());
                    if (Platform.GetRenderer(list) is ListViewRenderer renderer && renderer.Control != null)
                    {
                        Touch(renderer.View, 1, row * renderer.Control.RowHeight + renderer.Control.RowHeight / 2);
                    }
                    else
                    {
                        list.NotifyRowTapped(row, cells[row]);
                    }
                    return;
                }
            }
            if (Items(element) is IList items)
            {
                element.GetType().GetProperty("SelectedIndex").SetValue(element, IndexOf(choice, items.Cast<object>().Select(o => o?.ToString()).ToList()));
                return;
            }
            throw new ArgumentException("not a list or picker: " + target);
        }

        private static int IndexOf(string choice, IList<string> texts)
        {
            if (int.TryParse(choice, out var index) && index >= 0 && index < texts.Count)
            {
                return index;
            }
            index = texts.IndexOf(texts.FirstOrDefault(t => string.Equals(t, choice, StringComparison.OrdinalIgnoreCase)));
            return index >= 0 ? index : throw new ArgumentException("no choice " + choice);
        }

        private static void ToggleMenu()
        {
            switch (Application.Current?.MainPage)
            {
                case MasterDetailPage md: md.IsPresented = !md.IsPresented; return;
                default: throw new InvalidOperationException("the app has no menu");
            }
        }

        /// <summary>The items of a picker-like view (a list of strings with a selected index).</summary>
        private static IList Items(Element element) =>
            element is View && element.GetType().GetProperty("SelectedIndex") != null ? element.GetType().GetProperty("Items")?.GetValue(element) as IList : null;

        private static object SelectedIndexOf(Element element)
        {
            var index = (int)element.GetType().GetProperty("SelectedIndex").GetValue(element);
            var items = Items(element);
            return index >= 0 && index < items.Count ? items[index] : null;
        }

        #endregion
    }
}
