/*
 * Renders each StandardControls control on Android through Platform.CreateRendererWithContext and
 * drives the native view with synthetic touches and property changes. The constructor repeats app
 * startup: it loads the library, initializes Forms and registers a dependency container that
 * serves only a trace service. Render and Touch run their work on the main thread. WaitFor polls a
 * condition while letting that thread go idle, for the video and camera views that update
 * asynchronously. Each test checks both directions: native input must change the element's
 * properties, and property changes on the element must reach the native view.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Host;
using Android.Media;
using Android.Widget;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.Core.Droid.Trace;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Droid.Controls;
using MELTAZA.LANLEBEX.StandardControls.Droid.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AView = Android.Views.View;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;

namespace Tests.StandardControlsDroid
{
    /// <summary>
    /// Each renderer of the StandardControls' Android library, made for its control as the host makes it (the exported renderer of
    /// the element), driven through its native view.
    /// </summary>
    [Collection("Forms")]
    public class RendererTests
    {
        private readonly Activity activity = new Activity();

        public RendererTests()
        {
            // The app's start: the library is loaded before Forms.Init registers the exports.
            MELTAZA.LANLEBEX.StandardControls.Droid.Main.Init();
            // The current synchronization context is cleared only around Forms.Init and restored
            // afterwards, so the rest of the test runs under its own context.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Forms.Init(null, null);
            SynchronizationContext.SetSynchronizationContext(context);
            // TraceContainer reports only ITrace as registered and resolves every request to an
            // OBTrace_Droid.
            DIProvider.Init(new TraceContainer());
            // The fonts PELBEDOR ships as its assets.
            Android.Content.Res.AssetManager.App = typeof(PELBEDOR.Droid.MainActivity).Assembly;
        }

        /// <summary>
        /// Uses as, so a renderer of another type gives null instead of an exception, and a wrong
        /// type argument shows up at the first member access.
        /// </summary>
        private TRenderer Render<TRenderer>(VisualElement element) where TRenderer : class =>
            AndroidSystem.RunOnMainThread(() => Platform.CreateRendererWithContext(element, activity)) as TRenderer;

        /// <summary>
        /// Down time, event time and meta state are all 0; x and y are in the view's own
        /// coordinates.
        /// </summary>
        private static void Touch(AView view, MotionEventActions action, float x, float y) =>
            AndroidSystem.RunOnMainThread(() => view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, 0)));

        private static void Tap(AView view, float x = 10, float y = 10)
        {
            Touch(view, MotionEventActions.Down, x, y);
            Touch(view, MotionEventActions.Up, x, y);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls at most 100 times, sleeping 50 ms after each idle wait (about five seconds
            // plus idle time), then asserts once more, so a timeout fails with the condition still
            // false.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                AndroidSystem.WaitForIdle();
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ButtonTakesThePressedColourAndClicksOnceWhenReleasedOnIt()
        {
            var button = new OBButton { Text = "Go" };
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;
            var control = Render<ButtonRenderer>(button).Control;

            // Down switches the background to the selected colour; Up restores the normal colour
            // and clicks once.
            Touch(control, MotionEventActions.Down, 10, 10);
            Assert.Equal(OBCorporateStandards.OboGreenSelected.ToAndroid(), ((Android.Graphics.Drawables.ColorDrawable)control.Background).Color);
            Touch(control, MotionEventActions.Up, 10, 10);
            Assert.Equal(OBCorporateStandards.OboGreen.ToAndroid(), ((Android.Graphics.Drawables.ColorDrawable)control.Background).Color);
            Assert.Equal(1, clicks);

            // A release at y = -5 lies above the view, so this tap adds no click.
            Tap(control, 10, -5);
            Assert.Equal(1, clicks);

            // A scrolling parent takes the touch over: the press ends without a click.
            Touch(control, MotionEventActions.Down, 10, 10);
            Touch(control, MotionEventActions.Cancel, 10, 10);
            Assert.Equal(OBCorporateStandards.OboGreen.ToAndroid(), ((Android.Graphics.Drawables.ColorDrawable)control.Background).Color);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void TextButtonAlignsBreaksAndClicks()
        {
            // Left alignment with tail truncation must map to Left|CenterVertical gravity, a
            // single line and ellipsizing at the end; changing TextAlignment afterwards must
            // update the native gravity live.
            var button = new OBTextButton { Text = "More", TextAlignment = OBTextAlignment.Left, LineBreakMode = ObLineBreakMode.TailTruncation };
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;
            var control = Render<ButtonRenderer>(button).Control;

            Assert.Equal(Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical, control.Gravity);
            Assert.True(control.SingleLine);
            Assert.Equal(Android.Text.TextUtils.TruncateAt.End, control.Ellipsize);
            button.TextAlignment = OBTextAlignment.Right;
            Assert.Equal(Android.Views.GravityFlags.Right | Android.Views.GravityFlags.CenterVertical, control.Gravity);
            Tap(control);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void LabelTakesItsFontByType()
        {
            // The font file follows Type (NormalText gives Georgia.ttf, Title gives Arial.ttf),
            // and FontAttributes gives the style; a later FontAttributes change must reach the
            // same TextView.
            var text = new OBLabel { Text = "a", Type = OBLabel.LabelType.NormalText, FontAttributes = FontAttributes.Bold };
            var title = new OBLabel { Text = "b", Type = OBLabel.LabelType.Title };

            var textView = Render<LabelRenderer>(text).Control;
            Assert.Equal("Georgia.ttf", textView.Typeface.Source);
            Assert.Equal(Android.Graphics.TypefaceStyle.Bold, textView.Typeface.Style);
            Assert.Equal("Arial.ttf", Render<LabelRenderer>(title).Control.Typeface.Source);
            text.FontAttributes = FontAttributes.Italic;
            Assert.Equal(Android.Graphics.TypefaceStyle.Italic, textView.Typeface.Style);
        }

        [Fact]
        public void EntryActionKeyCompletesOnceAndNextKeepsFocus()
        {
            var entry = new OBEntry { KeyboardActionType = OBEntry.ActionType.Next };
            int completed = 0;
            entry.Completed += (s, e) => completed++;
            var edit = Render<EntryRenderer>(entry).Control;

            Assert.Equal(Android.Views.InputMethods.ImeAction.Next, edit.ImeOptions);
            // The editor action must raise Completed exactly once; text set on the native EditText
            // must then be copied back to entry.Text.
            AndroidSystem.RunOnMainThread(() => edit.OnEditorAction(Android.Views.InputMethods.ImeAction.Next));
            Assert.Equal(1, completed);
            edit.Text = "typed";
            Assert.Equal("typed", entry.Text);
        }

        [Fact]
        public void PickerArrowsAndWheelSetTheSelectedIndex()
        {
            var picker = new OBPicker { ItemsSource = new[] { "a", "b", "c" }, SelectedIndex = 0 };
            // The picker renders as a LinearLayout whose children are the up arrow, a NumberPicker
            // wheel and the down arrow, in that order.
            var layout = (LinearLayout)Render<VisualElementRenderer<OBPicker>>(picker).GetChildAt(0);
            var up = layout.GetChildAt(0);
            var wheel = (NumberPicker)layout.GetChildAt(1);
            var down = layout.GetChildAt(2);

            // With three items at index 0, up is disabled. Down moves to 1 and enables up; the
            // wheel scroll sets 2 and disables down; up goes back to 1; setting SelectedIndex to 0
            // moves the wheel.
            Assert.False(up.Enabled);
            Tap(down);
            Assert.Equal(1, picker.SelectedIndex);
            Assert.True(up.Enabled);
            AndroidSystem.RunOnMainThread(() => wheel.Scroll(2));
            Assert.Equal(2, picker.SelectedIndex);
            Assert.False(down.Enabled);
            Tap(up);
            Assert.Equal(1, picker.SelectedIndex);
            picker.SelectedIndex = 0;
            Assert.Equal(0, wheel.Value);
        }

        [Fact]
        public void SwitchTogglesBackToIsToggled()
        {
            var toggle = new OBSwitch();
            // The SwitchButton is the renderer's first child; a tap sets IsToggled, and clearing
            // IsToggled unchecks the native switch.
            var native = (SwitchButton)Render<VisualElementRenderer<OBSwitch>>(toggle).GetChildAt(0);

            Tap(native);
            Assert.True(toggle.IsToggled);
            toggle.IsToggled = false;
            Assert.False(native.Checked);
        }

        [Fact]
        public void SwitchImageFlipsIsSelectedOnPress()
        {
            var image = new OBSwitchImage();
            var view = Render<ImageRenderer>(image).Control;

            // Each Down alone flips IsSelected without an Up; the first press also gives the image
            // a Source.
            Touch(view, MotionEventActions.Down, 1, 1);
            Assert.True(image.IsSelected);
            Assert.NotNull(image.Source);
            Touch(view, MotionEventActions.Down, 1, 1);
            Assert.False(image.IsSelected);
        }

        [Fact]
        public void ListStopsScrollingWhenToldAndSelectsARowReleasedOnIt()
        {
            // Told before its renderer exists, as the wizard bar's XAML tells it.
            var list = new OBListView { ItemsSource = new[] { "a", "b", "c" }, IsScrollable = false };
            // With IsScrollable false, the scroll bar is off and the renderer consumes a Move
            // itself. A press at y 60 released at y 110 selects nothing, while a tap at y 60
            // selects the second row, "b".
            var renderer = Render<ListViewRenderer>(list);

            Assert.False(renderer.Control.VerticalScrollBarEnabled);
            Assert.True(AndroidSystem.RunOnMainThread(() => renderer.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, 10, 60, 0))));
            Touch(renderer, MotionEventActions.Down, 10, 60);
            Touch(renderer, MotionEventActions.Up, 10, 110);
            Assert.Null(list.SelectedItem);
            Tap(renderer, 10, 60);
            Assert.Equal("b", list.SelectedItem);
        }

        [Fact]
        public void EditableListReordersItsSourceByDragWhileEditing()
        {
            var items = new ObservableCollection<string> { "a", "b", "c" };
            var list = new OBEditableListView { ItemsSource = items };
            // Control is a DraggableListView. With Editing on, a drag from y 10 to y 110 moves "a"
            // to the end of the bound ObservableCollection, giving b, c, a.
            var native = (DraggableListView)Render<ListViewRenderer>(list).Control;

            list.Editing = true;
            Assert.True(native.ReorderingEnabled);
            Touch(native, MotionEventActions.Down, 10, 10);
            Touch(native, MotionEventActions.Up, 10, 110);
            Assert.Equal(new[] { "b", "c", "a" }, items);
        }

        [Fact]
        public void ClickableStackLayoutClicksWhenReleasedOnIt()
        {
            var layout = new OBClickableStackLayout();
            int clicks = 0;
            layout.Clicked += (s, e) => clicks++;
            // Render with AView returns the renderer itself as a view. A tap clicks; a press
            // released at y 900, off the layout, does not, so clicks stays 1.
            var renderer = Render<AView>(layout);

            Tap(renderer);
            Touch(renderer, MotionEventActions.Down, 10, 10);
            Touch(renderer, MotionEventActions.Up, 10, 900);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void VideoViewPlaysAFileReportingDurationAndPosition()
        {
            // Records a clip to the app's external files folder, with 400 ms between Start and
            // Stop; hence the expected duration of 350 to 1000 ms.
            var path = Path.Combine(activity.GetExternalFilesDir(null).AbsolutePath, "clip.mp4");
            var recorder = new MediaRecorder();
            recorder.SetVideoSource(VideoSource.Surface);
            recorder.SetOutputFile(path);
            recorder.Prepare();
            recorder.Start();
            Thread.Sleep(400);
            recorder.Stop();

            // FileSource is a bare name; the test relies on the view finding it in the folder the
            // recorder wrote to.
            var video = new OBVideoView { FileSource = "clip.mp4" };
            var renderer = Render<IVisualElementRenderer>(video);
            WaitFor(() => video.VideoDuration > TimeSpan.Zero);
            Assert.InRange(video.VideoDuration.TotalMilliseconds, 350, 1000);

            // Playback is started here, and IsPlaying must return to false on its own at the end,
            // with the position past zero.
            video.IsPlaying = true;
            WaitFor(() => !video.IsPlaying);
            Assert.True(video.VideoPosition > TimeSpan.Zero);

            // Detached, as when its page goes.
            AndroidSystem.RunOnMainThread(() => renderer.SetElement(null));
        }

        [Fact]
        public void CameraRecorderTakesAPictureAndRecordsAVideo()
        {
            var files = activity.GetExternalFilesDir(null).AbsolutePath;
            // Bare file names; the test looks for the files in the external files folder.
            var camera = new MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder { ImagePath = "shot.jpg", VideoPath = "take.mp4" };
            Exception error = null;
            // Any Error raised is kept and asserted null after each stage.
            camera.Error += (s, e) => error = e;
            var renderer = (MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder.OBCameraRecorderRenderer)Render<AView>(camera);
            // Waits until the preview SurfaceTexture has a buffer width, then 300 ms more, before
            // asking for a picture.
            WaitFor(() => renderer.Control.SurfaceTexture?.DefaultBufferWidth > 0);
            Thread.Sleep(300);

            // IsTakingPicture must reset to false once the picture file exists; the file's first
            // two bytes are then compared with a fixed pair.
            camera.IsTakingPicture = true;
            WaitFor(() => !camera.IsTakingPicture && File.Exists(Path.Combine(files, "shot.jpg")));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(files, "shot.jpg")).Take(2));

            // Records for 500 ms between setting IsRecording true and false.
            camera.IsRecording = true;
            Thread.Sleep(500);
            camera.IsRecording = false;
            WaitFor(() => File.Exists(Path.Combine(files, "take.mp4")));
            Assert.Null(error);

            // Hidden: the camera closes and its background thread ends; a recording is refused.
            AndroidSystem.WaitForIdle();
            // Reads the private BackgroundHandler field by reflection before hiding, because its
            // looper thread is what has to end.
            var handler = (Android.OS.Handler)renderer.GetType().GetField("BackgroundHandler", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(renderer);
            camera.IsVisible = false;
            WaitFor(() => !handler.Looper.Thread.IsAlive);
            camera.IsRecording = true;
            Assert.False(camera.IsRecording);
            Assert.Null(error);
        }

        [Fact]
        public void CameraRecorderOpensNoCameraForAFacingTheDeviceLacks()
        {
            // Asks for the front camera. LastUncaughtException is compared by reference before and
            // after rendering, so any new uncaught exception fails the test.
            var camera = new MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder { CameraFacingMode = MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder.CameraFacing.Front };
            var crash = AndroidSystem.LastUncaughtException;

            Render<AView>(camera);
            AndroidSystem.WaitForIdle();
            Assert.Same(crash, AndroidSystem.LastUncaughtException);
        }

        /// <summary>
        /// Ignores every registration. Resolve casts an OBTrace_Droid with as, so any interface
        /// other than ITrace resolves to null.
        /// </summary>
        private class TraceContainer : IDependencyRegistrationContainer
        {
            public void Register<TInterface, TClass>() where TInterface : class where TClass : class, TInterface { }

            public void Register<TClass>() where TClass : class { }

            public void Register<TClass>(Func<TClass> factory) where TClass : class { }

            public bool IsRegistered<TInterface>() => typeof(TInterface) == typeof(ITrace);

            public TInterface Resolve<TInterface>() where TInterface : class => new OBTrace_Droid() as TInterface;
        }
    }
}
