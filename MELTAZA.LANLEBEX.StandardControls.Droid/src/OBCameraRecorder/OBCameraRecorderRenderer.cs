using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Java.IO;
using Java.Lang;
using Java.Util;
using Java.Util.Concurrent;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder;
using MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder.Listeners;
using Xamarin.Forms.Platform.Android;
using CameraFacingTypes = MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder.CameraFacing;
using Exception = System.Exception;
using Math = Java.Lang.Math;
using Object = System.Object;
using OBCameraRecorderControl = MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder;
using Orientation = Android.Content.Res.Orientation;
using StretchModeType = MELTAZA.LANLEBEX.StandardControls.OBCameraRecorder.Stretch;
using ImageFormatType = Android.Graphics.ImageFormatType;
using Trace = MELTAZA.LANLEBEX.Core.Trace.ITrace;
using View = Android.Views.View;

namespace MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder
{
    /// <summary>
    /// Renderer of the Camera view.
    /// </summary>
    public class OBCameraRecorderRenderer : ViewRenderer<OBCameraRecorderControl, AutoFitTextureView>,
        TextureView.ISurfaceTextureListener
    { 
        private static readonly int MAX_PREVIEW_HEIGHT = 1080;
        private static readonly int MAX_PREVIEW_WIDTH = 1920;
        /// <summary>
        /// Keyed by the integer value of Display.Rotation (0–3). GetOrientation indexes it
        /// directly, so a rotation outside 0–3 would throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, int> Orientations = new Dictionary<int, int>
        {
            {0, 90},
            {1, 0},
            {2, 270},
            {3, 180}
        };
        /// <summary>
        /// Semaphore for lock object during opening camera or closing.
        /// </summary>
        internal Semaphore CameraOpenCloseLock = new Semaphore(1);
        /// <summary>
        /// The capture session callback
        /// </summary>
        internal CameraCaptureListener CaptureCallback;
        /// <summary>
        /// Current captures session
        /// </summary>
        internal CameraCaptureSession CaptureSession;
        /// <summary>
        /// Current state
        /// </summary>
        internal CameraPreviewState State = CameraPreviewState.Preview;
        /// <summary>
        /// Trace service.
        /// </summary>
        private readonly Trace trace;
        /// <summary>
        /// Parent activity,
        /// </summary>
        private Activity activity;
        /// <summary>
        /// Preview texture view.
        /// </summary>
        private AutoFitTextureView autoFitTextureView;
        internal Handler BackgroundHandler;
        /// <summary>
        /// Background thread.
        /// </summary>
        private HandlerThread backgroundThread;
        /// <summary>
        /// The camero device
        /// </summary>
        internal CameraDevice CameraDevice;
        /// <summary>
        /// Identifier of the current camera.
        /// </summary>
        private string cameraId;
        /// <summary>
        /// Listener for camera state.
        /// </summary>
        private CameraStateListener cameraStateListener;
        private readonly ImageAvailableListener imageAvailableListener;
        /// <summary>
        /// Image reader.
        /// </summary>
        private ImageReader imageReader;
        /// <summary>
        /// Indicates if flash is supported on current vamera.
        /// </summary>
        private bool isFlashSupported;
        /// <summary>
        /// Indicates if the media recorder was started, so that there is a recording to stop.
        /// </summary>
        private bool isRecorderStarted;
        /// <summary>
        /// MediaRecorder instance.
        /// </summary>
        private MediaRecorder mediaRecorder;
        /// <summary>
        /// The preview request that will be created for preview session.
        /// </summary>
        internal CaptureRequest PreviewRequest;
        /// <summary>
        /// The preview request builder
        /// </summary>
        internal CaptureRequest.Builder PreviewRequestBuilder;
        /// <summary>
        /// Size of the preview window.
        /// </summary>
        private Size previewSize;
        /// <summary>
        /// Sensor rotation on current camera device.
        /// </summary>
        private int sensorOrientation;
        /// <summary>
        /// Video capture size.
        /// </summary>
        private Size videoSize;

        /// <summary>
        /// Camera renderer constructor.
        /// </summary>
        /// <param name="context"></param>
        public OBCameraRecorderRenderer(Context context) : base(context)
        {
            // Trace may resolve to null, so every use of it is null-conditional.
            trace = DIProvider.Container.Resolve<Trace>();
            CaptureCallback = new CameraCaptureListener(this);
            imageAvailableListener = new ImageAvailableListener(this);
        }
        #region ISurfaceTextureListener

        /// <summary>
        /// Managing the <see cref="AutoFitTextureView"/> availability.
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            // Uses the view's own size rather than the surface's arguments.
            OpenCamera(autoFitTextureView.Width, autoFitTextureView.Height);
        }

        /// <summary>
        /// Close the camera.
        /// </summary>
        /// <param name="surface"></param>
        /// <returns></returns>
        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            CloseCamera();
            // Returning true tells the TextureView that the SurfaceTexture may be released.
            return true;
        }

        /// <summary>
        /// Managing the the size changing of preview.
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
        {
            ConfigureTransform(width, height);
        }

        /// <summary>
        /// Managing updating the <see cref="AutoFitTextureView"/>.
        /// </summary>
        /// <param name="surface"></param>
        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
        {
        }

        #endregion

        /// <summary>
        /// Capture the photo.
        /// </summary>
        public void CaptureStillPicture()
        {
            try
            {
                // A still cannot be requested without a live activity and an open device.
                if (activity == null || activity.IsDestroyed || CameraDevice == null) return;
                // This is the CaptureRequest.Builder that we use to take a picture.
                var captureBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
                // The still goes only to the JPEG reader; the preview surface is not a target.
                captureBuilder.AddTarget(imageReader.Surface);

                // Use the same AE and AF modes as the preview.
                captureBuilder.Set(CaptureRequest.ControlAfMode, (int) ControlAFMode.ContinuousPicture);
                SetAutoFlash(captureBuilder);

                // Orientation
                var rotation = (int) activity.WindowManager.DefaultDisplay.Rotation;
                // The JPEG orientation is computed from the display rotation at the moment of
                // capture.
                captureBuilder.Set(CaptureRequest.JpegOrientation, GetOrientation(rotation));

                // The repeating preview is stopped so that the still capture is not interleaved
                // with preview frames.
                CaptureSession.StopRepeating();
                // A null handler delivers this callback on the calling thread's looper.
                CaptureSession.Capture(captureBuilder.Build(), new CameraCaptureSessionCaptureCallback(this), null);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
            catch (Java.Lang.Exception e)
            {
                Element.OnError(e);
                trace?.LogException(e);
            }
        }

        /// <summary>
        /// Configures the necessary <see cref="Matrix"/> transformation to `mTextureView`.
        /// </summary>
        /// <param name="viewWidth"></param>
        /// <param name="viewHeight"></param>
        public void ConfigureTransform(int viewWidth, int viewHeight)
        {
            // Nothing can be computed without the view, a chosen preview size and a live activity.
            if (autoFitTextureView == null || previewSize == null || activity == null ||
                activity.IsDestroyed) return;
            var isDefaultLandscape = IsDefaultLandscape();
            var rotation = (int) activity.WindowManager.DefaultDisplay.Rotation;
            var matrix = new Matrix();
            var viewRect = new RectF(0, 0, viewWidth, viewHeight);
            // For a landscape-natural device, the buffer's width and height are swapped before
            // mapping, so the rectangle matches the sensor's output as it lands on the view.
            var bufferWidth = isDefaultLandscape ? previewSize.Height : previewSize.Width;
            var bufferHeight = isDefaultLandscape ? previewSize.Width : previewSize.Height;
            var bufferRect = new RectF(0, 0, bufferHeight, bufferWidth);
            float centerX = viewRect.CenterX();
            float centerY = viewRect.CenterY();
            // Centres the buffer rectangle on the view. SetRectToRect and the later rotate and
            // scale then all pivot on the same point.
            bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
            matrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
            // The scale is computed before the rotation is applied. It uses the unrotated buffer
            // dimensions and lets the rotation parity decide which sides are compared.
            var estScale = GetPreviewTransformScale(viewHeight, bufferHeight, viewWidth, bufferWidth, rotation);
            // Rotation goes before scaling so that the scale applies to the already-rotated image.
            // Both use the view centre as the pivot.
            matrix.PostRotate(GetPreviewTransformRotationDegrees(rotation), centerX, centerY);
            matrix.PostScale(estScale, estScale, centerX, centerY);
            autoFitTextureView.SetTransform(matrix);
        }

        /// <summary>
        /// Create a CameraPreviewSession.
        /// </summary>
        public void CreateCameraPreviewSession()
        {
            // Without a device, an available texture, a preview size and a reader, a session
            // cannot be built. The method silently does nothing in that case.
            if (CameraDevice == null || !autoFitTextureView.IsAvailable || previewSize == null ||
                imageReader == null) return;

            try
            {
                var texture = autoFitTextureView.SurfaceTexture;
                if (texture == null)
                {
                    var ex = new IllegalStateException("texture is null - unexpected errror");
                    Element.OnError(ex);
                    trace?.LogException(ex);
                    return;
                }

                // The buffer size must be set before the Surface is created so that the camera
                // delivers previewSize frames.
                texture.SetDefaultBufferSize(previewSize.Width, previewSize.Height);
                var surface = new Surface(texture);
                // The Record template is used for the preview too, so the same builder settings
                // also suit video.
                PreviewRequestBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Record);
                PreviewRequestBuilder.AddTarget(surface);
                // The JPEG reader surface is included in the session even though the preview
                // request does not target it. Stills captured later can then use this same
                // session.
                var outputs = new List<Surface> {surface, imageReader.Surface};

                // The session state callback is expected to call UpdatePreview once the session is
                // configured.
                CameraDevice.CreateCaptureSession(outputs, new CameraCaptureSessionStateCallback(this), null);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
        }

        /// <summary>
        /// Tries to open a <see cref="CameraDevice"/>.
        /// </summary>
        /// <param name="width">The width of <see cref="AutoFitTextureView"/>.</param>
        /// <param name="height">The height of <see cref="AutoFitTextureView"/>.</param>
        public void OpenCamera(int width, int height)
        {
            // Without a live activity, the camera service cannot be reached.
            if (activity == null || activity.IsDestroyed) return;
            var manager = (CameraManager) activity.GetSystemService(Context.CameraService);
            // Sets cameraId, previewSize and imageReader. These must exist before
            // ConfigureTransform and OpenCamera below can use them.
            SetUpCameraOutputs(manager, width, height);
            // No camera faces as requested, or its setup failed: none is opened.
            if (cameraId == null) return;
            ConfigureTransform(width, height);
            // A fresh recorder is created on every open because CloseCamera releases the previous
            // one.
            mediaRecorder = new MediaRecorder();
            try
            {
                // The open/close semaphore has a single permit, so it guards against opening while
                // CloseCamera is still running. The wait is capped at 5 seconds.
                if (!CameraOpenCloseLock.TryAcquire(5000, TimeUnit.Milliseconds))
                {
                    Element.OnError(new RuntimeException("Time out waiting to lock camera opening."));
                    trace?.LogError("Time out waiting to lock camera opening.");
                    return;
                }

                // The state listener receives the opened device on BackgroundHandler. The device
                // fields are filled in asynchronously, not when this call returns.
                manager.OpenCamera(cameraId, cameraStateListener, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
            catch (InterruptedException e)
            {
                Element.OnError(e);
                trace?.LogError("Interrupted while trying to lock camera opening.");
                trace?.LogException(e);
                return;
            }
        }

        /// <summary>
        /// Run the precapture sequence for capturing a still image.
        /// This method should be called when we get a response in
        /// <see cref="CameraCaptureListener.Process(CameraCaptureSession,CaptureRequest)"/>.
        /// </summary>
        public void RunPrecaptureSequence()
        {
            try
            {
                // This is how to tell the camera to trigger.
                PreviewRequestBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger,
                    (int) ControlAEPrecaptureTrigger.Start);
                // Tell #mCaptureCallback to wait for the precapture sequence to be set.
                State = CameraPreviewState.WaitingPrecapture;
                CaptureSession.Capture(PreviewRequestBuilder.Build(), CaptureCallback, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
        }

        /// <summary>
        /// Enables the automatic flash on the request if the camera supports flash.
        /// </summary>
        public void SetAutoFlash(CaptureRequest.Builder requestBuilder)
        {
            if (isFlashSupported)
            {
                requestBuilder.Set(CaptureRequest.ControlAeMode, (int) ControlAEMode.OnAutoFlash);
            }
        }

        /// <summary>
        /// Stop video recording.
        /// </summary>
        public void StopRecordingVideo()
        {
            // A rejected or failed start clears IsRecording too, which leads here without a
            // started recorder (or session) to stop.
            if (activity == null || activity.IsDestroyed || !isRecorderStarted) return;
            isRecorderStarted = false;
            // The bound property is changed on the UI thread. This raises OnElementPropertyChanged
            // again, which calls StopRecordingVideo a second time.
            activity.RunOnUiThread(() => { Element.IsRecording = false; });
            try
            {
                CaptureSession.StopRepeating();
                // AbortCaptures drops frames in flight before the recorder is stopped.
                CaptureSession.AbortCaptures();
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }

            // Stop recording
            mediaRecorder.Stop();
            // After Reset the recorder cannot be reused without full setup again, so it is
            // released and a new instance is created for the next recording.
            mediaRecorder.Reset();
            mediaRecorder.Release();
            mediaRecorder = new MediaRecorder();

            // Show Preview when video captured
            CreateCameraPreviewSession();
        }

        /// <summary>
        /// Unlock the focus after capturing a still image.
        /// </summary>
        public void UnlockFocus()
        {
            try
            {
                // Reset the auto-focus trigger
                PreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger, (int) ControlAFTrigger.Cancel);
                SetAutoFlash(PreviewRequestBuilder);
                CaptureSession.Capture(PreviewRequestBuilder.Build(), CaptureCallback, BackgroundHandler);
                // After this, the camera will go back to the normal state of preview.
                State = CameraPreviewState.Preview;
                CaptureSession.SetRepeatingRequest(PreviewRequest, CaptureCallback, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
            // Runs even when the capture above fails, so IsTakingPicture is always cleared.
            OnPictureTaken();
        }

        /// <summary>
        /// Creates the native control when the element changes.
        /// </summary>
        /// <param name="e"><see cref="ElementChangedEventArgs{TElement}"/></param>
        protected override void OnElementChanged(ElementChangedEventArgs<OBCameraRecorderControl> e)
        {
            base.OnElementChanged(e);
            // The native view is created only once. Later element changes keep the same texture
            // view.
            if (Control == null)
            {
                autoFitTextureView = new AutoFitTextureView(Context);
                Background = new ColorDrawable(Element.BackgroundColor.ToAndroid());
                SetNativeControl(autoFitTextureView);
            }
            // Context is cast to Activity. Every camera path checks this field for null and
            // IsDestroyed.
            activity = Context as Activity;
            cameraStateListener = new CameraStateListener(this);
        }

        /// <summary>
        /// Property change notifications.
        /// </summary>
        /// <param name="sender">Object that triggers the event.</param>
        /// <param name="e"><see cref="PropertyChangedEventArgs"/></param>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == OBCameraRecorderControl.IsTakingPictureProperty.PropertyName)
            {
                OnElementIsTakingPicturePropertyChanged();
            }
            else if (e.PropertyName == OBCameraRecorderControl.IsRecordingProperty.PropertyName)
            {
                OnElementIsRecordingPropertyChanged();
            }
        }

        /// <summary>
        /// When visibility changed we need to stop or start the camera.
        /// </summary>
        /// <param name="changedView"></param>
        /// <param name="visibility"></param>
        protected override void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
        {
            // Showing the view opens the camera and hiding it releases it, so the camera is held
            // only while the view is visible.
            if (visibility == ViewStates.Visible) Startup();
            else Shutdown();
            base.OnVisibilityChanged(changedView, visibility);
        }

        /// <summary>
        /// Update the camera preview.
        /// </summary>
        internal void UpdatePreview(CameraCaptureSession session)
        {
            // A session that is configured after the device has closed is ignored.
            if (CameraDevice == null) return;
            CaptureSession = session;
            try
            {
                // The camera preview can be run in a background thread. This is a Handler for the camera preview
                PreviewRequestBuilder.Set(CaptureRequest.ControlAfMode, (int) ControlAFMode.ContinuousPicture);
                PreviewRequestBuilder.Set(CaptureRequest.ControlMode, (int) ControlMode.Auto);
                // Start the background thread, unless it runs; Shutdown stops it.
                StartBackgroundThread();
                SetAutoFlash(PreviewRequestBuilder);
                // Finally, we start displaying the camera preview.
                PreviewRequest = PreviewRequestBuilder.Build();
                CaptureSession.SetRepeatingRequest(PreviewRequest, CaptureCallback, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
        }

        /// <summary>
        /// Chooses the smallest size with the given aspect ratio that is at least as large as the texture view,
        /// or else the largest smaller one. Sizes of 1920x1080 and above are skipped.
        /// </summary>
        /// <param name="choices">The list of available sizes.</param>
        /// <param name="textureViewWidth"></param>
        /// <param name="textureViewHeight"></param>
        /// <param name="aspectRatio"></param>
        /// <returns>The preview size.</returns>
        private static Size ChooseOptimalSize(Size[] choices, int textureViewWidth,
            int textureViewHeight, Size aspectRatio)
        {
            var bigEnough = new List<Size>();
            var notBigEnough = new List<Size>();
            var w = aspectRatio.Width;
            var h = aspectRatio.Height;
            foreach (var option in choices)
            {
                // A size is kept only if it has exactly the requested aspect ratio under integer
                // arithmetic and is strictly below 1920x1080. For example, with a 640x480 ratio,
                // 1280 * 480 / 640 = 960, so 1280x960 qualifies.
                if (option.Height == option.Width * h / w &&
                    option.Height < MAX_PREVIEW_HEIGHT && option.Width < MAX_PREVIEW_WIDTH)
                {
                    if (option.Width >= textureViewWidth && option.Height >= textureViewHeight)
                    {
                        bigEnough.Add(option);
                    }
                    else
                    {
                        notBigEnough.Add(option);
                    }
                }
            }
            if (bigEnough.Count > 0)
            {
                // Among the sizes that cover the view, the smallest by area is chosen to limit
                // buffer cost.
                return (Size) Collections.Min(bigEnough, new CompareSizesByArea());
            }
            if (notBigEnough.Count > 0)
            {
                // If nothing covers the view, the largest of the smaller sizes is chosen to lose
                // the least detail.
                return (Size) Collections.Max(notBigEnough, new CompareSizesByArea());
            }
            var trace = DIProvider.Container.Resolve<Trace>();
            trace?.LogError("Couldn't find any suitable preview size - taking biggest");
            // Falls back to the first listed size without checking its ratio. An empty choices
            // array would throw here.
            return choices[0];
        }

        /// <summary>
        /// Any facing other than Front or External maps to the back lens.
        /// </summary>
        private int CameraFacingToLensFacing(CameraFacingTypes cameraFacingMode)
        {
            switch (cameraFacingMode)
            {
                case CameraFacingTypes.Front:
                    return (int) LensFacing.Front;
                case CameraFacingTypes.External:
                    return (int) LensFacing.External;
                default:
                    return (int) LensFacing.Back;
            }
        }

        /// <summary>
        /// In this sample, we choose a video size with 3x4 aspect ratio. Also, we don't use sizes larger than 1080p,
        /// since MediaRecorder cannot handle such a high-resolution video.
        /// </summary>
        /// <param name="choices">The list of available sizes</param>
        /// <returns>The video size.</returns>
        private Size ChooseVideoSize(Size[] choices)
        {
            foreach (var size in choices)
            {
                // Returns the first size in the list's order that is exactly 4:3 in integer
                // arithmetic and at most 1000 pixels wide. For example, 480 * 4 / 3 = 640, so
                // 640x480 qualifies.
                if (size.Width == size.Height * 4 / 3 && size.Width <= 1000)
                    return size;
            }
            trace?.LogError("Couldn't find any suitable video size - taking smallest");
            // The fallback takes the last entry of the list. An empty array would throw
            // IndexOutOfRangeException.
            return choices[choices.Length - 1];
        }

        /// <summary>
        /// Closes the current <see cref="CameraDevice"/>.
        /// </summary>
        private void CloseCamera()
        {
            try
            {
                // Acquire blocks without a timeout until any in-progress open releases the permit.
                CameraOpenCloseLock.Acquire();
                if (null != CameraDevice)
                {
                    CameraDevice.Close();
                    CameraDevice = null;
                }
                if (null != imageReader)
                {
                    imageReader.Close();
                    imageReader = null;
                }
                if (null != mediaRecorder)
                {
                    mediaRecorder.Release();
                    mediaRecorder = null;
                    // A recording the closed camera ran is over: there is none left to stop.
                    isRecorderStarted = false;
                }
            }
            catch (InterruptedException e)
            {
                Element.OnError(e);
                trace?.LogError("Interrupted while trying to lock camera closing.");
            }
            catch (Java.Lang.Exception e)
            {
                Element.OnError(e);
                trace?.LogError("Error while trying to lock camera closing.");
            }
            finally
            {
                // The permit is released in every outcome so that a later OpenCamera can proceed.
                CameraOpenCloseLock.Release();
            }
        }

        /// <summary>
        /// Close the current <see cref="CameraCaptureSession"/>.
        /// </summary>
        private void ClosePreviewSession()
        {
            if (CaptureSession != null)
            {
                CaptureSession.Close();
                CaptureSession = null;
            }
        }

        /// <summary>
        /// Retrieves the JPEG orientation from the specified screen rotation.
        /// </summary>
        /// <param name="rotation">The screen rotation.</param>
        /// <returns>The JPEG orientation (one of 0, 90, 180, and 270).</returns>
        private int GetOrientation(int rotation)
        {
            // Combines the display-rotation table with the sensor mounting angle, plus a further
            // 270 degrees, and wraps the sum to 0–359. For example, rotation 0 maps to 90; with a
            // sensor orientation of 90 this gives (90 + 90 + 270) % 360 = 90. Rotation 1 maps to
            // 0; with a sensor of 270 this gives (0 + 270 + 270) % 360 = 180.
            return (Orientations[rotation] + sensorOrientation + 270) % 360;
        }

        /// <summary>
        /// Camera rotation getting.
        /// </summary>
        /// <param name="rotation"><see cref="Display.Rotation"/></param>
        /// <returns>Degree value of rotation.</returns>
        private int GetPreviewTransformRotationDegrees(int rotation)
        {
            switch (rotation)
            {
                case (int) SurfaceOrientation.Rotation90:
                case (int) SurfaceOrientation.Rotation270:
                    // Works only because Rotation90 is 1 and Rotation270 is 3. Rotation 1 gives 90
                    // * (1 - 2) = -90, and rotation 3 gives 90 * (3 - 2) = 90.
                    return 90 * (rotation - 2);
                case (int) SurfaceOrientation.Rotation180:
                    return 180;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Calculate preview's view scale.
        /// </summary>
        /// <param name="viewHeight">Height of TextureView.</param>
        /// <param name="previewHeight">Height of capture preview size.</param>
        /// <param name="viewWidth">Height of TextureView.</param>
        /// <param name="previewWidth">Height of capture preview size.</param>
        /// <param name="rotation"><see cref="Display.Rotation"/></param>
        /// <returns></returns>
        private float GetPreviewTransformScale(int viewHeight, int previewHeight, int viewWidth, int previewWidth,
            int rotation)
        {
            var scaleHeight = (float) viewHeight / previewHeight;
            var scaleWidth = (float) viewWidth / previewWidth;
            // Swap preview width & height depend on rotation
            if (rotation % 2 == 0)
            {
                // For rotations 0 and 2 the preview is sideways relative to the view, so each view
                // side is compared with the opposite preview side. For example, a view of
                // 1080x1920 with a preview of 640x480 gives a height scale of 1920 / 640 = 3 and a
                // width scale of 1080 / 480 = 2.25.
                scaleHeight = (float) viewHeight / previewWidth;
                scaleWidth = (float) viewWidth / previewHeight;
            }
            // Uniform takes the larger factor, so the preview fills the view and the overflow is
            // cropped. Any other mode takes the smaller factor, so the whole frame fits inside the
            // view. In the example above, Uniform yields 3 and the other modes yield 2.25.
            return Element.StretchMode == StretchModeType.Uniform
                ? Math.Max(scaleHeight, scaleWidth)
                : Math.Min(scaleHeight, scaleWidth);
        }

        /// <summary>
        /// Check if default orientation is landscape.
        /// </summary>
        /// <returns><see langword="true"/> if default orientation is landscape; otherwise, <see langword="false"/>.</returns>
        private bool IsDefaultLandscape()
        {
            var display = activity.WindowManager.DefaultDisplay;
            var naturalOrientation = display.Rotation;
            // The display rotation is compared with the configured orientation. A portrait
            // configuration at rotation 90 or 270 means the device's natural orientation is
            // landscape.
            var currentRotation = activity.Resources.Configuration.Orientation;
            switch (naturalOrientation)
            {
                case SurfaceOrientation.Rotation0:
                case SurfaceOrientation.Rotation180:
                    return currentRotation == Orientation.Landscape;
                case SurfaceOrientation.Rotation90:
                case SurfaceOrientation.Rotation270:
                    return currentRotation == Orientation.Portrait;
            }
            // This point is reached only if Rotation holds a value outside the four enum members.
            return currentRotation == Orientation.Portrait;
        }

        /// <summary>
        /// Lock the focus as the first step for a still image capture.
        /// </summary>
        private void LockFocus()
        {
            try
            {
                // This is how to tell the camera to lock focus.
                PreviewRequestBuilder.Set(CaptureRequest.ControlAfTrigger, (int) ControlAFTrigger.Start);
                // Tell #mCaptureCallback to wait for the lock.
                State = CameraPreviewState.WaitingLock;
                CaptureSession.Capture(PreviewRequestBuilder.Build(), CaptureCallback, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
        }

        private void OnElementIsRecordingPropertyChanged()
        {
            if (Element.IsRecording)
            {
                if (Element.IsTakingPicture)
                {
                    // Recording and still capture are mutually exclusive. The request is rejected
                    // and the flag is cleared.
                    Element.OnError(new Exception("Can not record video while taking a picture."));
                    Element.IsRecording = false;
                }
                else StartRecordingVideo();
            }
            else
            {
                // Any change to false, including the one StopRecordingVideo makes itself, leads
                // here.
                StopRecordingVideo();
            }
        }

        private void OnElementIsTakingPicturePropertyChanged()
        {
            if (Element.IsTakingPicture)
            {
                if (Element.IsRecording)
                {
                    // Same exclusion as for recording: the picture request is rejected while video
                    // is being recorded.
                    Element.OnError(new Exception("Can not take picture while recording a video."));
                    Element.IsTakingPicture = false;
                }
                else TakePicture();
            }
        }

        private void OnPictureTaken()
        {
            // The update is posted to the application's synchronization context because this is
            // reached from camera callback threads.
            Android.App.Application.SynchronizationContext.Post(_ => { Element.IsTakingPicture = false; }, null);
        }

        /// <summary>
        /// Determines the ID of camera.
        /// </summary>
        /// <returns>The ID of camera.</returns>
        private string SelectCameraId(CameraManager manager)
        {
            try
            {
                var cameraIds = manager.GetCameraIdList();
                foreach (var cameraId in cameraIds)
                {
                    var characteristics = manager.GetCameraCharacteristics(cameraId);
                    var cameraFacingRequired = CameraFacingToLensFacing(Element.CameraFacingMode);
                    var cameraFacing = (Integer) characteristics.Get(CameraCharacteristics.LensFacing);
                    // Cameras that do not report a lens facing, or whose facing differs from the
                    // requested one, are skipped.
                    if (cameraFacing == null || (int) cameraFacing != cameraFacingRequired) continue;
                    var map =
                        (StreamConfigurationMap) characteristics.Get(
                            CameraCharacteristics.ScalerStreamConfigurationMap);
                    // A camera without a stream configuration map cannot supply output sizes, so
                    // it is skipped.
                    if (map == null) continue;
                    return cameraId;
                }
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
            catch (NullPointerException npe)
            {
                Element.OnError(npe);
                trace?.LogError("Its possible, that the device doesn't support Camera2API");
                trace?.LogException(npe);
            }
            // A null result makes SetUpCameraOutputs return with no camera ID and no other camera
            // state changed.
            return null;
        }

        /// <summary>
        /// Sets up member variables related to camera.
        /// </summary>
        /// <param name="manager">Camera manager.</param>
        /// <param name="width">The width of <see cref="AutoFitTextureView"/>.</param>
        /// <param name="height">The height of <see cref="AutoFitTextureView"/>.</param>
        private void SetUpCameraOutputs(CameraManager manager, int width, int height)
        {
            this.cameraId = null;
            try
            {
                var selectedCameraId = SelectCameraId(manager);
                if (selectedCameraId == null)
                {
                    return;
                }
                var characteristics = manager.GetCameraCharacteristics(selectedCameraId);
                var map =
                    (StreamConfigurationMap) characteristics.Get(
                        CameraCharacteristics.ScalerStreamConfigurationMap);
                var choices = map.GetOutputSizes((int) ImageFormatType.Jpeg);
                var largest = (Size) Collections.Max(Arrays.AsList(choices), new CompareSizesByArea());
                // JPEG stills are captured at the largest supported size. At most two images can
                // be held by the reader at once, so each image must be closed before more frames
                // can arrive.
                imageReader = ImageReader.NewInstance(largest.Width, largest.Height, ImageFormatType.Jpeg, 2);
                // Image callbacks go to whichever BackgroundHandler exists at this moment. That
                // handler may be null if the background thread has not started yet.
                imageReader.SetOnImageAvailableListener(imageAvailableListener, BackgroundHandler);
                // For video captures, we use a 4:3 aspect ratio.
                videoSize = ChooseVideoSize(map.GetOutputSizes(Class.FromType(typeof (MediaRecorder))));

                // The unboxing cast throws if the characteristic is missing. The resulting
                // NullPointerException is caught below.
                sensorOrientation = (int) characteristics.Get(CameraCharacteristics.SensorOrientation);
                previewSize = ChooseOptimalSize(map.GetOutputSizes(Class.FromType(typeof (SurfaceTexture))),
                    width, height, videoSize);
                var orientation = Resources.Configuration.Orientation;
                // The texture view is given the preview dimensions in the orientation that matches
                // the current screen. In portrait, width and height are swapped.
                autoFitTextureView.SetAspectRatio(
                    orientation == Orientation.Landscape
                        ? previewSize.Width
                        : previewSize.Height,
                    orientation == Orientation.Landscape
                        ? previewSize.Height
                        : previewSize.Width);
                var available = (Java.Lang.Boolean)characteristics.Get(CameraCharacteristics.FlashInfoAvailable);
                // Flash counts as supported only when the characteristic is present and true.
                isFlashSupported = available != null && (bool) available;
                // The camera ID is stored last, so a failure earlier in setup leaves it null.
                this.cameraId = selectedCameraId;
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                trace?.LogException(e);
            }
            catch (NullPointerException npe)
            {
                npe.PrintStackTrace();
                Element.OnError(npe);
                trace?.LogError("Its possible, that the device doesn't support Camera2API");
                trace?.LogException(npe);
            }
        }

        /// <summary>
        /// Setup mediarecorder.
        /// </summary>
        private void SetUpMediaRecorder()
        {
            if (activity == null || activity.IsDestroyed || mediaRecorder == null) return;
            // The audio source has to be set before the output format, and the audio encoder after
            // it, following MediaRecorder's required call order.
            if (Element.RecordAudio)
            {
                mediaRecorder.SetAudioSource(AudioSource.Mic);
            }
            mediaRecorder.SetVideoSource(VideoSource.Surface);
            mediaRecorder.SetOutputFormat(OutputFormat.Mpeg4);

            // Use the same file path that is already stored in the OBCameraRecorder control.
            var file = new File(activity.GetExternalFilesDir(null), Element.VideoPath);
            mediaRecorder.SetOutputFile(file.AbsolutePath);
            // Encoding uses 10 Mbit/s at 30 frames per second.
            mediaRecorder.SetVideoEncodingBitRate(10000000);
            mediaRecorder.SetVideoFrameRate(30);
            mediaRecorder.SetVideoSize(videoSize.Width, videoSize.Height);
            mediaRecorder.SetVideoEncoder(VideoEncoder.H264);
            if (Element.RecordAudio)
            {
                mediaRecorder.SetAudioEncoder(AudioEncoder.Aac);
            }
            var rotation = (int) activity.WindowManager.DefaultDisplay.Rotation;
            var orientation = GetOrientation(rotation);
            // The orientation hint uses the same formula as still JPEGs, so video and photos are
            // rotated alike.
            mediaRecorder.SetOrientationHint(orientation);
            mediaRecorder.Prepare();
        }

        /// <summary>
        /// Stop background working.
        /// </summary>
        private void Shutdown()
        {
            // Closing runs off the UI thread because CloseCamera can block on the semaphore and
            // Join waits for the looper to finish.
            Task.Run(() =>
            {
                CloseCamera();
                StopBackgroundThread();
            });
        }

        /// <summary>
        /// Starts a background thread and its <see cref="Handler"/>.
        /// </summary>
        private void StartBackgroundThread()
        {
            // Repeated Startup calls reuse the existing thread instead of starting another one.
            if (backgroundThread != null) return;
            backgroundThread = new HandlerThread("CameraBackground");
            backgroundThread.Start();
            BackgroundHandler = new Handler(backgroundThread.Looper);
        }

        /// <summary>
        /// Start video recording.
        /// </summary>
        private void StartRecordingVideo()
        {
            if (CameraDevice == null || !autoFitTextureView.IsAvailable || previewSize == null ||
                mediaRecorder == null)
            {
                // Clearing the flag keeps the control's state in line with the fact that no
                // recording started.
                Element.IsRecording = false;
                return;
            }

            try
            {
                // The old session is closed first because a camera device allows only one active
                // session.
                ClosePreviewSession();
                // The recorder must be prepared before its Surface is read below; the Surface is
                // valid only after Prepare.
                SetUpMediaRecorder();
                var texture = autoFitTextureView.SurfaceTexture;
                texture.SetDefaultBufferSize(previewSize.Width, previewSize.Height);
                // The preview and the recorder both target this one request, so the preview keeps
                // running while recording.
                PreviewRequestBuilder = CameraDevice.CreateCaptureRequest(CameraTemplate.Record);
                var surfaces = new List<Surface>();

                // Set up Surface for the camera preview
                var previewSurface = new Surface(texture);
                surfaces.Add(previewSurface);
                PreviewRequestBuilder.AddTarget(previewSurface);

                // Set up Surface for the MediaRecorder
                var recorderSurface = mediaRecorder.Surface;
                surfaces.Add(recorderSurface);
                PreviewRequestBuilder.AddTarget(recorderSurface);

                // Start a capture session
                // Once the session starts, we can update the UI and start recording
                CameraDevice.CreateCaptureSession(surfaces,
                    new CameraCaptureSessionStateCallback(this)
                    {
                        OnConfiguredAction = session =>
                        {
                            if (activity == null || activity.IsDestroyed) return;
                            // Recording starts only after the session is configured, so the
                            // encoder's surface already receives frames.
                            activity.RunOnUiThread(() => { mediaRecorder.Start(); isRecorderStarted = true; });
                        }
                    }, BackgroundHandler);
            }
            catch (CameraAccessException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
            catch (IOException e)
            {
                e.PrintStackTrace();
                Element.OnError(e);
                trace?.LogException(e);
            }
        }

        /// <summary>
        /// Resume background working.
        /// </summary>
        private void Startup()
        {
            // If the texture is not ready yet, opening is deferred to OnSurfaceTextureAvailable.
            if (autoFitTextureView.IsAvailable)
                OpenCamera(autoFitTextureView.Width, autoFitTextureView.Height);
            else autoFitTextureView.SurfaceTextureListener = this;
            // The background thread is started after OpenCamera may already have used
            // BackgroundHandler.
            StartBackgroundThread();
        }

        /// <summary>
        /// Stops the background thread and its <see cref="Handler"/>.
        /// </summary>
        private void StopBackgroundThread()
        {
            if (backgroundThread == null) return;
            // QuitSafely lets messages already queued finish before the looper exits.
            backgroundThread.QuitSafely();
            try
            {
                backgroundThread.Join();
                // The fields are cleared only after a successful Join. An interrupt leaves them
                // set, and StartBackgroundThread then skips creating a new thread.
                backgroundThread = null;
                BackgroundHandler = null;
            }
            catch (InterruptedException e)
            {
                Element.OnError(e);
                trace?.LogException(e);
                e.PrintStackTrace();
            }
        }

        /// <summary>
        /// Initiate a still image capture.
        /// </summary>
        private void TakePicture()
        {
            if (activity == null || activity.IsDestroyed) return;
            // The target file is given to the image listener before focus is locked, because the
            // listener writes the JPEG when it arrives.
            var file = new File(activity.GetExternalFilesDir(null), Element.ImagePath);
            imageAvailableListener.File = file;
            // Starts the still sequence: lock focus, then precapture, then capture, each step
            // driven by the capture listener through State.
            LockFocus();
        }
    }
}
