// Stand-in for Android's media (Mono.Android: Android.Media): a media player that plays a file for its length in time, a recorder that writes an MP4 file of the recorded length, and an image reader that hands on the frames a camera delivers.
using System;
using System.Diagnostics;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;

namespace Android.Media
{
    /// <summary>
    /// Plays a local file: its duration is read from the file's MP4 header (mvhd), and playing
    /// advances the position with the clock at the playback speed until the end, where Completion
    /// is raised on the main thread. A released player throws <see cref="Java.Lang.IllegalStateException"/>.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly Stopwatch clock = new Stopwatch();
        private string path;
        private int basePosition;
        private bool released;
        private System.Threading.Timer endTimer;
        private PlaybackParams playbackParams = new PlaybackParams();

        public event EventHandler Completion;

        public event EventHandler SeekComplete;

        public event EventHandler<ErrorEventArgs> Error;

        public int Duration { get; private set; }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        public bool IsPlaying { get { Check(); return clock.IsRunning; } }

        public ISurfaceHolder Display { get; private set; }

        public int CurrentPosition
        {
            get
            {
                Check();
                return (int)Math.Min(Duration, basePosition + clock.ElapsedMilliseconds * playbackParams.Speed);
            }
        }

        public PlaybackParams PlaybackParams
        {
            get { Check(); return playbackParams; }
            set
            {
                Check();
                int position = CurrentPosition;
                bool playing = clock.IsRunning;
                playbackParams = value;
                Restart(position, playing);
            }
        }

        public void SetDisplay(ISurfaceHolder sh) { Check(); Display = sh; }

        public void SetDataSource(Context context, Android.Net.Uri uri) { Check(); path = uri.Path; }

        public void SetDataSource(string path) { Check(); this.path = path; }

        /// <summary>Reads the file's length and video size; throws <see cref="Java.IO.IOException"/> when it is not there.</summary>
        public void Prepare()
        {
            Check();
            if (path == null || !File.Exists(path))
            {
                throw new Java.IO.IOException("Prepare failed: " + path);
            }
            Duration = Mp4.ReadDurationMs(File.ReadAllBytes(path));
            VideoWidth = 640;
            VideoHeight = 480;
        }

        public void Start() { Check(); Restart(CurrentPosition >= Duration ? 0 : CurrentPosition, true); }

        public void Pause() { Check(); Restart(CurrentPosition, false); }

        public void Stop() { Check(); Restart(0, false); }

        public void SeekTo(int msec)
        {
            Check();
            Restart(Math.Max(0, Math.Min(msec, Duration)), clock.IsRunning);
            Looper.MainLooper.Post(() => SeekComplete?.Invoke(this, EventArgs.Empty));
        }

        public void Release()
        {
            endTimer?.Dispose();
            clock.Stop();
            released = true;
        }

        public void Reset() => Restart(0, false);

        private void Restart(int position, bool playing)
        {
            endTimer?.Dispose();
            basePosition = position;
            clock.Reset();
            if (playing)
            {
                clock.Start();
                double left = (Duration - position) / Math.Max(playbackParams.Speed, 0.01f);
                endTimer = new System.Threading.Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (released || !clock.IsRunning) return;
                    clock.Stop();
                    basePosition = Duration;
                    Completion?.Invoke(this, EventArgs.Empty);
                }), null, (int)Math.Max(0, left), System.Threading.Timeout.Infinite);
            }
        }

        private void Check()
        {
            if (released)
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer used after release");
            }
        }

        /// <summary>A player error.</summary>
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(bool handled, MediaError what, int extra)
            {
                Handled = handled;
                What = what;
                Extra = extra;
            }

            public bool Handled { get; set; }

            public MediaError What { get; }

            public int Extra { get; }
        }
    }

    /// <summary>Player errors.</summary>
    public enum MediaError
    {
        Unknown = 1,
        ServerDied = 100
    }

    /// <summary>Playback speed.</summary>
    public class PlaybackParams : Java.Lang.Object
    {
        public float Speed { get; private set; } = 1;

        public PlaybackParams SetSpeed(float speed) => new PlaybackParams { Speed = speed };
    }

    /// <summary>
    /// Records video from its surface: Start begins, Stop writes an MP4 file of the recorded length
    /// (blank frames) to the output file.
    /// </summary>
    public class MediaRecorder : Java.Lang.Object
    {
        private readonly Stopwatch clock = new Stopwatch();
        private string outputFile;
        private bool prepared;

        public Surface Surface { get; private set; }

        public AudioSource? AudioSource { get; private set; }

        public VideoSource? VideoSource { get; private set; }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        public void SetAudioSource(AudioSource audioSource) => AudioSource = audioSource;

        public void SetVideoSource(VideoSource videoSource) => VideoSource = videoSource;

        public void SetOutputFormat(OutputFormat outputFormat) { }

        public void SetOutputFile(string path) => outputFile = path;

        public void SetVideoEncodingBitRate(int bitRate) { }

        public void SetVideoFrameRate(int rate) { }

        public void SetVideoSize(int width, int height)
        {
            VideoWidth = width;
            VideoHeight = height;
        }

        public void SetVideoEncoder(VideoEncoder videoEncoder) { }

        public void SetAudioEncoder(AudioEncoder audioEncoder) { }

        public void SetOrientationHint(int degrees) { }

        /// <summary>Readies the recorder; throws <see cref="Java.Lang.IllegalStateException"/> without an output file or video source.</summary>
        public void Prepare()
        {
            if (outputFile == null || VideoSource == null)
            {
                throw new Java.Lang.IllegalStateException("MediaRecorder not set up");
            }
            Surface = new Surface { Consumer = this };
            prepared = true;
        }

        public void Start()
        {
            if (!prepared)
            {
                throw new Java.Lang.IllegalStateException("MediaRecorder not prepared");
            }
            clock.Restart();
        }

        /// <summary>Ends the recording and writes the file; throws <see cref="Java.Lang.RuntimeException"/> when nothing was recorded.</summary>
        public void Stop()
        {
            if (!clock.IsRunning)
            {
                throw new Java.Lang.RuntimeException("stop failed");
            }
            clock.Stop();
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(outputFile)));
            File.WriteAllBytes(outputFile, Mp4.Write((int)clock.ElapsedMilliseconds));
        }

        public void Reset()
        {
            clock.Reset();
            prepared = false;
            outputFile = null;
            VideoSource = null;
            AudioSource = null;
        }

        public void Release() => Reset();
    }

    public enum AudioSource { Default = 0, Mic = 1, Camcorder = 5 }

    public enum VideoSource { Default = 0, Camera = 1, Surface = 2 }

    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2 }

    public enum VideoEncoder { Default = 0, H263 = 1, H264 = 2, Mpeg4Sp = 3 }

    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }

    /// <summary>
    /// Hands on the frames drawn into its surface: the listener hears of each, and
    /// AcquireNextImage takes it.
    /// </summary>
    public class ImageReader : Java.Lang.Object
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<byte[]> frames = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
        private IOnImageAvailableListener listener;
        private Handler handler;

        private ImageReader(int width, int height, ImageFormatType format)
        {
            Width = width;
            Height = height;
            ImageFormat = format;
            Surface = new Surface { Consumer = this };
        }

        public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages) => new ImageReader(width, height, format);

        public int Width { get; }

        public int Height { get; }

        public ImageFormatType ImageFormat { get; }

        public Surface Surface { get; }

        public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
        {
            this.listener = listener;
            this.handler = handler;
        }

        public Image AcquireNextImage() => frames.TryDequeue(out var data) ? new Image(data) : null;

        public Image AcquireLatestImage() => AcquireNextImage();

        public void Close() => listener = null;

        /// <summary>A frame drawn into the surface (by the camera).</summary>
        internal void Deliver(byte[] frame)
        {
            frames.Enqueue(frame);
            var l = listener;
            if (l != null)
            {
                (handler?.Looper ?? Looper.MainLooper).Post(() => l.OnImageAvailable(this));
            }
        }

        /// <summary>Told of a new frame.</summary>
        public interface IOnImageAvailableListener
        {
            void OnImageAvailable(ImageReader reader);
        }
    }

    /// <summary>A frame: one plane holding its (JPEG) bytes.</summary>
    public class Image : Java.Lang.Object
    {
        private readonly Plane[] planes;

        internal Image(byte[] data) { planes = new[] { new Plane(data) }; }

        public Plane[] GetPlanes() => planes;

        public void Close() { }

        /// <summary>A plane of a frame.</summary>
        public class Plane : Java.Lang.Object
        {
            internal Plane(byte[] data) { Buffer = Java.Nio.ByteBuffer.Wrap(data); }

            public Java.Nio.ByteBuffer Buffer { get; }
        }
    }

    /// <summary>The least of MP4 the stand-ins write and read: ftyp and moov/mvhd with the duration.</summary>
    internal static class Mp4
    {
        internal static byte[] Write(int durationMs)
        {
            var ms = new MemoryStream();
            void U32(uint v) { ms.WriteByte((byte)(v >> 24)); ms.WriteByte((byte)(v >> 16)); ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            void Tag(string s) { foreach (var c in s) ms.WriteByte((byte)c); }
            U32(16); Tag("ftyp"); Tag("isom"); U32(512);
            U32(8 + 108); Tag("moov");
            U32(108); Tag("mvhd"); U32(0); U32(0); U32(0); U32(1000); U32((uint)durationMs);
            U32(0x00010000); ms.WriteByte(1); ms.WriteByte(0); ms.Write(new byte[10], 0, 10);
            foreach (var m in new uint[] { 0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000 }) U32(m);
            ms.Write(new byte[24], 0, 24); U32(2);
            return ms.ToArray();
        }

        /// <summary>The duration in ms from the mvhd box, or 0 when the file has none.</summary>
        internal static int ReadDurationMs(byte[] data)
        {
            for (int i = 4; i + 24 <= data.Length; i++)
            {
                if (data[i] == 'm' && data[i + 1] == 'v' && data[i + 2] == 'h' && data[i + 3] == 'd' && data[i + 4] == 0)
                {
                    uint timescale = U32(data, i + 16);
                    uint duration = U32(data, i + 20);
                    return timescale == 0 ? 0 : (int)(duration * 1000L / timescale);
                }
            }
            return 0;
        }

        private static uint U32(byte[] d, int i) => (uint)(d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]);
    }
}
