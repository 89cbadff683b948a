/*
 * Three Camera2 callbacks that work through the renderer they are given (the owner).
 * CameraStateListener stores the opened camera on the owner and asks it to create the preview
 * session. CameraCaptureListener reads the focus and exposure states from each capture result
 * while the owner's State is one of the waiting steps, and either starts the precapture sequence
 * or captures the still picture. ImageAvailableListener writes each delivered image to File. All
 * three share the owner's State, CameraDevice, CameraOpenCloseLock and Element.
 */
using System;
using System.IO;
using Android.Hardware.Camera2;
using Android.Media;
using Java.Lang;
using Exception = System.Exception;

namespace MELTAZA.LANLEBEX.StandardControls.Droid.OBCameraRecorder.Listeners
{
    /// <summary>
    /// Drives the picture steps from the capture results: once the focus is locked and the
    /// exposure converged the still picture is captured; otherwise the precapture sequence runs
    /// first.
    /// </summary>
    public class CameraCaptureListener : CameraCaptureSession.CaptureCallback
    {
        private readonly OBCameraRecorderRenderer owner;

        public CameraCaptureListener(OBCameraRecorderRenderer owner)
        {
            this.owner = owner;
        }

        public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
        {
            Process(result);
        }

        public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
        {
            Process(partialResult);
        }

        /// <summary>
        /// Partial and total results both come here, so a step can advance on a partial result.
        /// Only the three waiting states act; Preview and PictureTaken match no case.
        /// </summary>
        private void Process(CaptureResult result)
        {
            switch (owner.State)
            {
                case CameraPreviewState.WaitingLock:
                {
                    var afState = (Integer)result.Get(CaptureResult.ControlAfState);
                    // The result has no focus state, so the picture is taken without waiting for
                    // focus.
                    if (afState == null)
                    {
                        CaptureStillPicture();
                    }
                    else if ((int)afState == (int)ControlAFState.FocusedLocked || (int)afState == (int)ControlAFState.NotFocusedLocked)
                    {
                        // The focus is locked, whether or not it found focus. A converged or
                        // missing exposure state allows an immediate capture.
                        var aeState = (Integer)result.Get(CaptureResult.ControlAeState);
                        if (aeState == null || (int)aeState == (int)ControlAEState.Converged)
                        {
                            CaptureStillPicture();
                        }
                        else
                        {
                            // The exposure is not ready yet, so the owner runs the precapture
                            // sequence. The WaitingPrecapture case below then follows the
                            // exposure.
                            owner.RunPrecaptureSequence();
                        }
                    }
                    // Any other focus state, such as still scanning, leaves State unchanged, so
                    // the next result is checked again.
                    break;
                }
                case CameraPreviewState.WaitingPrecapture:
                {
                    var aeState = (Integer)result.Get(CaptureResult.ControlAeState);
                    // Precapture or FlashRequired means the sequence has begun, so the listener
                    // now waits for the exposure to leave Precapture.
                    if (aeState == null || (int)aeState == (int)ControlAEState.Precapture || (int)aeState == (int)ControlAEState.FlashRequired)
                    {
                        owner.State = CameraPreviewState.WaitingNonPrecapture;
                    }
                    break;
                }
                case CameraPreviewState.WaitingNonPrecapture:
                {
                    var aeState = (Integer)result.Get(CaptureResult.ControlAeState);
                    // Once the exposure has left Precapture, or reports no state, the still
                    // picture is taken.
                    if (aeState == null || (int)aeState != (int)ControlAEState.Precapture)
                    {
                        CaptureStillPicture();
                    }
                    break;
                }
            }
        }

        private void CaptureStillPicture()
        {
            // State changes before the capture call, so results that arrive meanwhile match no
            // case and cannot start a second capture.
            owner.State = CameraPreviewState.PictureTaken;
            owner.CaptureStillPicture();
        }
    }

    /// <summary>
    /// Hears the camera open, close and fail: keeps the renderer's camera and releases the
    /// opening lock; an opened camera starts the preview session.
    /// </summary>
    public class CameraStateListener : CameraDevice.StateCallback
    {
        private readonly OBCameraRecorderRenderer owner;

        public CameraStateListener(OBCameraRecorderRenderer owner)
        {
            this.owner = owner;
        }

        public override void OnOpened(CameraDevice camera)
        {
            // Each of the three callbacks releases the owner's open/close lock, so the lock is
            // freed whether the camera opened, disconnected or failed.
            owner.CameraOpenCloseLock.Release();
            // The device must be stored before the session is created, because
            // CameraCaptureSessionStateCallback.OnConfigured returns early while
            // owner.CameraDevice is null.
            owner.CameraDevice = camera;
            owner.CreateCameraPreviewSession();
        }

        public override void OnDisconnected(CameraDevice camera)
        {
            owner.CameraOpenCloseLock.Release();
            camera.Close();
            // Clearing the device makes a still pending session configuration return early instead
            // of starting a preview.
            owner.CameraDevice = null;
        }

        public override void OnError(CameraDevice camera, CameraError error)
        {
            owner.CameraOpenCloseLock.Release();
            camera.Close();
            owner.CameraDevice = null;
            // The Camera2 error code is appended to the message for the element.
            owner.Element?.OnError(new Exception("Camera error: " + error));
        }
    }

    /// <summary>
    /// Writes each still image (JPEG) the reader delivers to <see cref="File"/>.
    /// </summary>
    public class ImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
    {
        private readonly OBCameraRecorderRenderer owner;

        public ImageAvailableListener(OBCameraRecorderRenderer owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Where the next image is written.
        /// </summary>
        public Java.IO.File File { get; set; }

        public void OnImageAvailable(ImageReader reader)
        {
            var image = reader.AcquireNextImage();
            // With no image or no target file, an acquired image is still closed so that it goes
            // back to the reader.
            if (image == null || File == null)
            {
                image?.Close();
                return;
            }
            try
            {
                // A JPEG image has a single plane that holds the whole encoded picture, and
                // Remaining gives its length in bytes.
                var buffer = image.GetPlanes()[0].Buffer;
                var bytes = new byte[buffer.Remaining()];
                buffer.Get(bytes);
                // The parent folder is created first; an existing folder is no error.
                // WriteAllBytes replaces any file already at that path.
                Directory.CreateDirectory(Path.GetDirectoryName(File.AbsolutePath));
                System.IO.File.WriteAllBytes(File.AbsolutePath, bytes);
            }
            catch (Exception e)
            {
                // Failures are passed to the element instead of being thrown on the camera
                // callback.
                owner.Element?.OnError(e);
            }
            finally
            {
                image.Close();
            }
        }
    }
}
