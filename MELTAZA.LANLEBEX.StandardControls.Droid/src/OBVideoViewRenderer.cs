/*
 * Plays a video file from the app's external files folder in a SurfaceView and keeps the
 * OBVideoView element's playback properties in step with an Android MediaPlayer. The player can be
 * built only once there is both an element with a file name and a live surface. Element attachment
 * and the surface callbacks arrive in either order, so both paths call SetupFileSource, which
 * returns early until both exist. Element property changes drive play, pause, seek and speed.
 * While playing, a UI-thread loop copies the player position back to the element every 100 ms
 * until its token is cancelled.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.Views;
using MELTAZA.LANLEBEX.StandardControls;
using MELTAZA.LANLEBEX.StandardControls.Droid;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;


[assembly: ExportRenderer(typeof(OBVideoView),
typeof(OBVideoViewRenderer))]

namespace MELTAZA.LANLEBEX.StandardControls.Droid {
  public class OBVideoViewRenderer
    : ViewRenderer<OBVideoView, SurfaceView>, ISurfaceHolderCallback {
    Activity activity;
    /// <summary>
    /// Cancels the position polling loop. StartPlay replaces it on every start, so a source
    /// cancelled by an earlier pause never stops a newer loop.
    /// </summary>
    CancellationTokenSource cts;
    string filePath;
    /// <summary>
    /// Name of the file the current player was built from. StartPlay compares it with the element's
    /// FileSource to rebuild when the name changed.
    /// </summary>
    string fileSource;
    MediaPlayer player;
    ISurfaceHolder surfaceHolder;
    SurfaceView videoView;

    /// <summary>
    /// Created here so PausePlay and OnVideoCompleted can cancel even before any playback started.
    /// </summary>
    public OBVideoViewRenderer(Context context) : base(context) {
      cts = new CancellationTokenSource();
    }

    // These methods get called in NO GUARANTEED ORDER.
    public void SurfaceChanged(ISurfaceHolder holder, Format format,
int width, int height) { }

    /// <summary>
    /// The player can't draw without its surface, so it is released. The stored holder is cleared
    /// only if it is this one, and SetupFileSource then waits for the next SurfaceCreated.
    /// </summary>
    public void SurfaceDestroyed(ISurfaceHolder holder) {
      if(Element != null) {
        Element.IsPlaying = false;
      }

      player?.Stop();
      player?.Release();
      player = null;

      if(surfaceHolder == holder) {
        surfaceHolder = null;
      }
    }

    public void SurfaceCreated(ISurfaceHolder holder) {
      surfaceHolder = holder;
      SetupFileSource();  // <- Fun work around to guaranteed callback order.
    }

    /// <summary>
    /// With LoopPlayback, Start from the completed state replays from the beginning and the polling
    /// loop keeps running. Otherwise IsPlaying goes false and the loop's token is cancelled.
    /// </summary>
    public void OnVideoCompleted(object sender, EventArgs eventArgs) {
      if(Element == null) return;

      if(Element.LoopPlayback) {
        player?.Start();
      } else {
        Element.IsPlaying = false;
        cts.Cancel();
      }
    }

    protected override void OnElementChanged(
ElementChangedEventArgs<OBVideoView> e) {
      base.OnElementChanged(e);

      // A detached renderer (no new element) has nothing to show.
      if(Element == null) return;

      activity = Context as Activity;

      // The background in the element's color covers the surface until SetupFileSource makes it
      // transparent once a video is loaded.
      videoView = new SurfaceView(Context);
      videoView.Background = new ColorDrawable(Element.BackgroundColor.ToAndroid());
      SetNativeControl(videoView);
      Control.Holder.AddCallback(this);

      Background = new ColorDrawable(Element.BackgroundColor.ToAndroid());

      SetupFileSource();
    }

    protected override void OnElementPropertyChanged(object sender,
PropertyChangedEventArgs e) {
      base.OnElementPropertyChanged(sender, e);

      if(e.PropertyName == OBVideoView.FileSourceProperty.PropertyName) {
        SetupFileSource();
      } else if(e.PropertyName ==
OBVideoView.IsPlayingProperty.PropertyName) {
        UpdatePlayState();
      } else if(e.PropertyName ==
OBVideoView.DesiredVideoPositionProperty.PropertyName) {
        UpdateVideoPosition();
      } else if(e.PropertyName ==
OBVideoView.PlaybackSpeedProperty.PropertyName) {
        UpdatePlaybackSpeed();
      }
    }

    void OnPlayerError(object sender,
MediaPlayer.ErrorEventArgs e) {
      Element?.OnError(new Exception(e.What.ToString()));
    }

    void OnSeekCompleted(object sender, EventArgs e) {
      Element.VideoPosition =
TimeSpan.FromMilliseconds(player.CurrentPosition);
    }

    void PausePlay() {
      if(player == null || !player.IsPlaying) return;

      player.Pause();
      cts.Cancel();
    }

    /// <summary>
    /// Does nothing when there is no file name, the activity is destroyed, there is no surface yet,
    /// or the file is missing. FileSource is combined with the external files folder, e.g. "a.mp4"
    /// becomes that folder plus "/a.mp4".
    /// </summary>
    void SetupFileSource() {
      if(string.IsNullOrEmpty(Element?.FileSource)
      || ((Context as Activity)?.IsDestroyed ?? false)
      || surfaceHolder == null) {
        return;
      }

      string docsPath = ((Activity)Context).GetExternalFilesDir(null).AbsolutePath;
      filePath = System.IO.Path.Combine(docsPath, Element.FileSource);
      if(!File.Exists(filePath)) {
        return;
      }

      // Recorded only after the file is found, so while it is missing StartPlay retries setup on
      // each play.
      fileSource = Element.FileSource;

      // Handlers are detached before release so callbacks from the old player never reach this
      // renderer.
      if(player != null) {
        player.Completion -= OnVideoCompleted;
        player.SeekComplete -= OnSeekCompleted;
        player.Release();
      }

      player = new MediaPlayer();
      player.SetDisplay(surfaceHolder);
      player.Completion += OnVideoCompleted;
      player.SeekComplete += OnSeekCompleted;
      player.Error += OnPlayerError;
      player.SetDataSource(Context, Android.Net.Uri.Parse(filePath));

      // Prepare is synchronous, so video size and Duration are valid on the following lines.
      player.Prepare();

      SetVideoSize();

      videoView.Background = new ColorDrawable(Color.Transparent);

      player.SeekTo(0);
      Element.VideoDuration =
TimeSpan.FromMilliseconds(player.Duration);
    }

    /// <summary>
    /// Returns early until the renderer has a size. It computes a frame with the video's aspect
    /// ratio and centers it: AsNeeded covers the whole view and overflows one side, other modes fit
    /// inside and leave bars.
    /// </summary>
    void SetVideoSize() {
      if(activity == null || Width == 0 || Height == 0) return;

      int videoWidth = player.VideoWidth;
      int videoHeight = player.VideoHeight;
      float aspectRatio = (float)videoWidth / videoHeight;

      int viewWidth = Width;
      int viewHeight = Height;
      float deviceRatio = (float)viewWidth / viewHeight;

      ViewGroup.LayoutParams layoutParams = videoView.LayoutParameters;

      // video is "wider" than required
      if(aspectRatio > deviceRatio) {
        // Example: a 1920x1080 video (1.78) in a 1000x1000 view (1.0). AsNeeded gives 1777x1000 at
        // left -388; otherwise it gives 1000x562 at top 219.
        if(Element.StretchMode == OBVideoView.Stretch.AsNeeded) {
          layoutParams.Width = (int)(aspectRatio * viewHeight);
          layoutParams.Height = viewHeight;
        } else {
          layoutParams.Width = viewWidth;
          layoutParams.Height = (int)(viewWidth / aspectRatio);
        }
      } else {
        if(Element.StretchMode == OBVideoView.Stretch.AsNeeded) {
          layoutParams.Width = viewWidth;
          layoutParams.Height =
(int)(viewWidth / aspectRatio);
        } else {
          layoutParams.Width =
(int)(aspectRatio * viewHeight);
          layoutParams.Height = viewHeight;
        }
      }

      // Offsets go negative when the frame is larger than the view, which crops evenly on both
      // sides.
      int left = (Width - layoutParams.Width) / 2;
      int top = (Height - layoutParams.Height) / 2;
      int right = left + layoutParams.Width;
      int bottom = top + layoutParams.Height;

      Control.Layout(left, top, right, bottom);
    }

    /// <summary>
    /// Rebuilds the player if the file name changed since setup, and applies the element's speed
    /// before starting.
    /// </summary>
    void StartPlay() {
      if(fileSource != Element.FileSource) {
        SetupFileSource();
      }

      if(player == null) return;

      player.PlaybackParams =
player.PlaybackParams.SetSpeed((float)Element.PlaybackSpeed);
      player.Start();

      cts = new CancellationTokenSource();
      CancellationToken token = cts.Token;
      activity.RunOnUiThread(async () => {
        while(true) {
          // Polls every 100 ms on the main thread, where the player and the element are used, and
          // stops at the next check after this loop's own token is cancelled, the player is
          // released or the element detached.
          if(token.IsCancellationRequested || player == null || Element == null) return;
          int pos = player.CurrentPosition;

          Element.VideoPosition =
TimeSpan.FromMilliseconds(pos);

          await Task.Delay(100);

          // Checked again after the delay so a pause during the wait skips one more position
          // update.
          if(token.IsCancellationRequested) return;
        }
      });
    }
    void UpdatePlaybackSpeed() {
      if(player == null) return;

      player.PlaybackParams =
player.PlaybackParams.SetSpeed((float)Element.PlaybackSpeed);
    }
    void UpdatePlayState() {
      if(Element.IsPlaying) {
        StartPlay();
      } else {
        PausePlay();
      }
    }

    void UpdateVideoPosition() {
      // A negative value means no seek is pending.
      if(Element.DesiredVideoPosition.Ticks < 0) return;

      int msec =
(int)Element.DesiredVideoPosition.TotalMilliseconds;
      player?.SeekTo(msec);

      // Resetting to -1 s lets the same target be set again later as a fresh change. The property
      // change this raises returns at the guard above.
      Element.DesiredVideoPosition = TimeSpan.FromSeconds(-1);
    }
  }
}
