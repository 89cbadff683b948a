using System;
using Android.Content;
using Android.Hardware.Camera2;
using Android.Util;
using Android.Views;
using Java.Util;

namespace MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder
{
    /// <summary>
    /// The steps of taking a picture.
    /// </summary>
    public enum CameraPreviewState
    {
        /// <summary>Showing the preview.</summary>
        Preview,
        /// <summary>Waiting for the focus to lock.</summary>
        WaitingLock,
        /// <summary>Waiting for the exposure to reach the precapture state.</summary>
        WaitingPrecapture,
        /// <summary>Waiting for the exposure to leave the precapture state.</summary>
        WaitingNonPrecapture,
        /// <summary>The still picture is taken.</summary>
        PictureTaken
    }

    /// <summary>
    /// A texture view that keeps a width to height ratio.
    /// </summary>
    public class AutoFitTextureView : TextureView
    {
        public AutoFitTextureView(Context context) : base(context)
        {
        }

        public int RatioWidth { get; private set; }

        public int RatioHeight { get; private set; }

        /// <summary>
        /// Sets the ratio; only the proportion of the two sizes counts. Negative sizes throw.
        /// </summary>
        public void SetAspectRatio(int width, int height)
        {
            if (width < 0 || height < 0)
            {
                throw new Java.Lang.IllegalArgumentException("Size cannot be negative.");
            }
            RatioWidth = width;
            RatioHeight = height;
            RequestLayout();
        }
    }

    /// <summary>
    /// Orders sizes by their area.
    /// </summary>
    public class CompareSizesByArea : Java.Lang.Object, IComparator
    {
        public int Compare(Java.Lang.Object lhs, Java.Lang.Object rhs)
        {
            var left = (Size)lhs;
            var right = (Size)rhs;
            return Math.Sign((long)left.Width * left.Height - (long)right.Width * right.Height);
        }
    }

    /// <summary>
    /// Hears the still capture end and lets the preview go on.
    /// </summary>
    public class CameraCaptureSessionCaptureCallback : CameraCaptureSession.CaptureCallback
    {
        private readonly OBCameraRecorderRenderer owner;

        public CameraCaptureSessionCaptureCallback(OBCameraRecorderRenderer owner)
        {
            this.owner = owner;
        }

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            owner.UnlockFocus();
        }
    }

    /// <summary>
    /// Hears a capture session configured: starts the preview on it, then runs
    /// <see cref="OnConfiguredAction"/> (e.g. starting the recorder).
    /// </summary>
    public class CameraCaptureSessionStateCallback : CameraCaptureSession.StateCallback
    {
        private readonly OBCameraRecorderRenderer owner;

        public CameraCaptureSessionStateCallback(OBCameraRecorderRenderer owner)
        {
            this.owner = owner;
        }

        public Action<CameraCaptureSession> OnConfiguredAction { get; set; }

        public override void OnConfigured(CameraCaptureSession session)
        {
            // The camera was closed meanwhile.
            if (owner.CameraDevice == null)
            {
                return;
            }
            owner.UpdatePreview(session);
            OnConfiguredAction?.Invoke(session);
        }

        public override void OnConfigureFailed(CameraCaptureSession session)
        {
            owner.Element?.OnError(new Exception("Failed to configure the camera capture session."));
        }
    }
}
