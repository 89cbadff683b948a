/*
 * Declares two views that hold only state and raise no events of their own, a video player and a
 * camera recorder; the playing, seeking, capturing and recording happen in platform code that
 * reads these properties. The bindable properties carry what a view model binds to, several of
 * them two-way, so values set on the view also flow back to the bound source. Plain properties
 * carry settings. Each view's Error event is raised only by calling its OnError.
 */
using System;
using Xamarin.Forms;

namespace MELTAZA.LANLEBEX.StandardControls
{
    /// <summary>
    /// Plays a video file of the app's external files folder; the renderer keeps position,
    /// duration and play state in step with the player.
    /// </summary>
    public class OBVideoView : View
    {
        public enum Stretch
        {
            AsNeeded,
            Fill
        }

        public static readonly BindableProperty FileSourceProperty = BindableProperty.Create(nameof(FileSource), typeof(string),
            typeof(OBVideoView));

        /// <summary>
        /// Two-way, so a play state set on the view, not only one set from a binding, reaches the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool),
            typeof(OBVideoView), false, BindingMode.TwoWay);

        /// <summary>
        /// The default of minus one second is the "no seek pending" value; two-way lets a reset to
        /// a negative value reach the bound source too.
        /// </summary>
        public static readonly BindableProperty DesiredVideoPositionProperty = BindableProperty.Create(nameof(DesiredVideoPosition),
            typeof(TimeSpan), typeof(OBVideoView), TimeSpan.FromSeconds(-1), BindingMode.TwoWay);

        public static readonly BindableProperty PlaybackSpeedProperty = BindableProperty.Create(nameof(PlaybackSpeed), typeof(double),
            typeof(OBVideoView), 1.0);

        public event EventHandler<Exception> Error;

        public string FileSource
        {
            get => (string)GetValue(FileSourceProperty);
            set => SetValue(FileSourceProperty, value);
        }

        public bool IsPlaying
        {
            get => (bool)GetValue(IsPlayingProperty);
            set => SetValue(IsPlayingProperty, value);
        }

        /// <summary>
        /// A position to seek to; negative when there is none.
        /// </summary>
        public TimeSpan DesiredVideoPosition
        {
            get => (TimeSpan)GetValue(DesiredVideoPositionProperty);
            set => SetValue(DesiredVideoPositionProperty, value);
        }

        public double PlaybackSpeed
        {
            get => (double)GetValue(PlaybackSpeedProperty);
            set => SetValue(PlaybackSpeedProperty, value);
        }

        /// <summary>
        /// A plain property with no change notification, so a binding to it is not updated when the
        /// value changes; the same holds for VideoDuration.
        /// </summary>
        public TimeSpan VideoPosition { get; set; }

        public TimeSpan VideoDuration { get; set; }

        public bool LoopPlayback { get; set; }

        public Stretch StretchMode { get; set; }

        /// <summary>
        /// Raises Error with this view as the sender; does nothing when no one has subscribed.
        /// </summary>
        public void OnError(Exception exception) => Error?.Invoke(this, exception);
    }

    /// <summary>
    /// A camera preview that takes a picture to <see cref="ImagePath"/> while <see cref="IsTakingPicture"/>
    /// and records a video to <see cref="VideoPath"/> while <see cref="IsRecording"/>.
    /// </summary>
    public class OBCameraRecorder : View
    {
        public enum CameraFacing
        {
            Back,
            Front,
            External
        }

        /// <summary>
        /// A separate nested type from OBVideoView.Stretch, with different members, so the two
        /// cannot be assigned to each other.
        /// </summary>
        public enum Stretch
        {
            Uniform,
            UniformToFill
        }

        /// <summary>
        /// Two-way, so when the flag is set on the view, the bound source sees the change.
        /// </summary>
        public static readonly BindableProperty IsTakingPictureProperty = BindableProperty.Create(nameof(IsTakingPicture),
            typeof(bool), typeof(OBCameraRecorder), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsRecordingProperty = BindableProperty.Create(nameof(IsRecording), typeof(bool),
            typeof(OBCameraRecorder), false, BindingMode.TwoWay);

        public event EventHandler<Exception> Error;

        public bool IsTakingPicture
        {
            get => (bool)GetValue(IsTakingPictureProperty);
            set => SetValue(IsTakingPictureProperty, value);
        }

        public bool IsRecording
        {
            get => (bool)GetValue(IsRecordingProperty);
            set => SetValue(IsRecordingProperty, value);
        }

        public CameraFacing CameraFacingMode { get; set; }

        public Stretch StretchMode { get; set; }

        public bool RecordAudio { get; set; }

        /// <summary>
        /// Plain strings with no change notification; the picture and the video are written to
        /// these paths.
        /// </summary>
        public string VideoPath { get; set; }

        public string ImagePath { get; set; }

        public void OnError(Exception exception) => Error?.Invoke(this, exception);
    }
}
