// Stand-in for Android's surfaces (Mono.Android: Android.Views.SurfaceView, TextureView, Surface): a surface exists while its view is visible and is announced to the registered callbacks on the main thread.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.Views
{
    /// <summary>A buffer a producer (camera, player, recorder) draws into.</summary>
    public class Surface : Java.Lang.Object
    {
        public Surface(SurfaceTexture surfaceTexture) { SurfaceTexture = surfaceTexture; }

        internal Surface() { }

        public SurfaceTexture SurfaceTexture { get; }

        /// <summary>Who reads what is drawn into the surface (an image reader or recorder), if anyone.</summary>
        internal object Consumer { get; set; }

        public bool IsValid => true;

        public void Release() { }
    }

    /// <summary>Holds a surface view's surface.</summary>
    public interface ISurfaceHolder
    {
        Surface Surface { get; }

        void AddCallback(ISurfaceHolderCallback callback);

        void RemoveCallback(ISurfaceHolderCallback callback);
    }

    /// <summary>Told when a surface is created, changed or destroyed.</summary>
    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>
    /// A view with a surface of its own; the surface is created once a callback is added while the
    /// view is visible, and destroyed when the view is hidden.
    /// </summary>
    public class SurfaceView : View
    {
        private readonly SurfaceHolder holder;

        public SurfaceView(Context context) : base(context) { holder = new SurfaceHolder(this); }

        public ISurfaceHolder Holder => holder;

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            if (visibility == ViewStates.Visible) holder.Create();
            else holder.Destroy();
        }

        private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            private readonly SurfaceView view;
            private readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();

            public SurfaceHolder(SurfaceView view) { this.view = view; }

            public Surface Surface { get; private set; }

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                callbacks.Add(callback);
                if (view.Visibility == ViewStates.Visible)
                {
                    Looper.MainLooper.Post(Create);
                }
            }

            public void RemoveCallback(ISurfaceHolderCallback callback) => callbacks.Remove(callback);

            internal void Create()
            {
                if (Surface != null) return;
                Surface = new Surface();
                foreach (var c in callbacks.ToArray()) c.SurfaceCreated(this);
            }

            internal void Destroy()
            {
                if (Surface == null) return;
                foreach (var c in callbacks.ToArray()) c.SurfaceDestroyed(this);
                Surface = null;
            }
        }
    }

    /// <summary>
    /// A view showing a stream of frames (a camera preview); its surface texture becomes available,
    /// and is announced to the listener, once a listener is set.
    /// </summary>
    public class TextureView : View
    {
        private ISurfaceTextureListener listener;

        public TextureView(Context context) : base(context) { }

        public TextureView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public TextureView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context) { }

        public bool IsAvailable => SurfaceTexture != null;

        public SurfaceTexture SurfaceTexture { get; private set; }

        public Matrix Transform { get; private set; }

        public ISurfaceTextureListener SurfaceTextureListener
        {
            get => listener;
            set
            {
                listener = value;
                if (value != null && SurfaceTexture == null)
                {
                    Looper.MainLooper.Post(() =>
                    {
                        SurfaceTexture ??= new SurfaceTexture(0);
                        listener?.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
                    });
                }
            }
        }

        public void SetTransform(Matrix transform) => Transform = transform;

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            base.OnVisibilityChanged(changedView, visibility);
            if (visibility != ViewStates.Visible && SurfaceTexture != null)
            {
                var texture = SurfaceTexture;
                SurfaceTexture = null;
                listener?.OnSurfaceTextureDestroyed(texture);
            }
        }

        /// <summary>Told of the surface texture's life.</summary>
        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }
}
