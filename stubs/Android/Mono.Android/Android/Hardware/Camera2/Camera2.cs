// Stand-in for Android's camera (Mono.Android: Android.Hardware.Camera2): one back camera that opens, runs capture sessions and delivers a blank JPEG frame to the image readers a still capture targets.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Hardware.Camera2.Params;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Hardware.Camera2
{
    /// <summary>
    /// The device's cameras: one, id "0", facing back, with JPEG and preview sizes 1280x960 and
    /// 640x480, sensor orientation 90 and no flash.
    /// </summary>
    public class CameraManager : Java.Lang.Object
    {
        public string[] GetCameraIdList() => new[] { "0" };

        /// <summary>The camera's characteristics; throws <see cref="Java.Lang.IllegalArgumentException"/> for an unknown id.</summary>
        public CameraCharacteristics GetCameraCharacteristics(string cameraId)
        {
            CheckId(cameraId);
            return new CameraCharacteristics();
        }

        /// <summary>Opens the camera; the callback hears OnOpened on the handler's thread (the main thread without one).</summary>
        public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
        {
            // No camera permission is checked in this stub, unlike Android, which throws
            // SecurityException when the app lacks it.
            CheckId(cameraId);
            var device = new CameraDevice(cameraId, callback);
            (handler?.Looper ?? Looper.MainLooper).Post(() => callback.OnOpened(device));
        }

        private static void CheckId(string cameraId)
        {
            if (cameraId != "0")
            {
                throw new Java.Lang.IllegalArgumentException("cameraId " + (cameraId ?? "null") + " is not known");
            }
        }
    }

    /// <summary>A camera's fixed properties.</summary>
    public class CameraCharacteristics : Java.Lang.Object
    {
        public static readonly Key LensFacing = new Key("android.lens.facing");
        public static readonly Key ScalerStreamConfigurationMap = new Key("android.scaler.streamConfigurationMap");
        public static readonly Key SensorOrientation = new Key("android.sensor.orientation");
        public static readonly Key FlashInfoAvailable = new Key("android.flash.info.available");

        public Java.Lang.Object Get(Key key)
        {
            if (key == LensFacing) return (int)Camera2.LensFacing.Back;
            if (key == ScalerStreamConfigurationMap) return new StreamConfigurationMap();
            if (key == SensorOrientation) return 90;
            if (key == FlashInfoAvailable) return false;
            return null;
        }

        /// <summary>A characteristic's name.</summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name) { Name = name; }

            public string Name { get; }
        }
    }

    /// <summary>An open camera.</summary>
    public class CameraDevice : Java.Lang.Object
    {
        private readonly StateCallback callback;

        internal CameraDevice(string id, StateCallback callback)
        {
            Id = id;
            this.callback = callback;
        }

        public string Id { get; }

        public bool IsClosed { get; private set; }

        public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType)
        {
            CheckOpen();
            return new CaptureRequest.Builder(templateType);
        }

        /// <summary>Makes a session over the surfaces; the callback hears OnConfigured on the handler's thread.</summary>
        public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
        {
            CheckOpen();
            // Earlier sessions stay open and OnConfigureFailed is never called in this stub,
            // unlike Android, which closes any previous session of the device when a new one is
            // created.
            var session = new CameraCaptureSession(this, outputs.ToList());
            (handler?.Looper ?? Looper.MainLooper).Post(() => callback.OnConfigured(session));
        }

        public void Close()
        {
            if (IsClosed) return;
            IsClosed = true;
            // OnClosed runs at once on the calling thread in this stub, unlike Android, which
            // delivers it on the handler given to OpenCamera.
            callback.OnClosed(this);
        }

        internal void CheckOpen()
        {
            if (IsClosed)
            {
                throw new CameraAccessException("CAMERA_DISCONNECTED: the camera device was closed");
            }
        }

        /// <summary>Told of the camera's state.</summary>
        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnOpened(CameraDevice camera);

            public abstract void OnDisconnected(CameraDevice camera);

            public abstract void OnError(CameraDevice camera, [Android.Runtime.GeneratedEnum] CameraError error);

            public virtual void OnClosed(CameraDevice camera) { }
        }
    }

    /// <summary>
    /// A capture session: a capture draws a blank JPEG frame into each image reader it targets and
    /// then reports completion, with the focus locked when focus was triggered and exposure
    /// converged.
    /// </summary>
    public class CameraCaptureSession : Java.Lang.Object
    {
        private readonly CameraDevice device;
        private readonly List<Surface> outputs;
        private bool closed;

        internal CameraCaptureSession(CameraDevice device, List<Surface> outputs)
        {
            this.device = device;
            this.outputs = outputs;
        }

        /// <summary>The repeating (preview) request, if one runs.</summary>
        public CaptureRequest RepeatingRequest { get; private set; }

        public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            Check();
            (handler?.Looper ?? Looper.MainLooper).Post(() =>
            {
                foreach (var target in request.Targets)
                {
                    if (target.Consumer is Android.Media.ImageReader reader)
                    {
                        reader.Deliver(BlankJpeg.Frame);
                    }
                }
                listener?.OnCaptureCompleted(this, request, new TotalCaptureResult(request));
            });
            // Every capture returns sequence id 0 in this stub, where Android returns a unique id
            // for each submission.
            return 0;
        }

        public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
        {
            Check();
            // The request is only stored in this stub: no frames reach its targets and the
            // listener is never called, unlike Android, which keeps capturing into the targets and
            // reports each result.
            RepeatingRequest = request;
            return 0;
        }

        public void StopRepeating()
        {
            Check();
            RepeatingRequest = null;
        }

        /// <summary>
        /// Nothing queued is discarded in this stub, unlike Android, which drops pending and
        /// in-flight captures as fast as it can.
        /// </summary>
        public void AbortCaptures() => Check();

        public void Close() => closed = true;

        private void Check()
        {
            device.CheckOpen();
            if (closed)
            {
                throw new Java.Lang.IllegalStateException("Session has been closed");
            }
        }

        /// <summary>Told of the session's configuration.</summary>
        public abstract class StateCallback : Java.Lang.Object
        {
            public abstract void OnConfigured(CameraCaptureSession session);

            public abstract void OnConfigureFailed(CameraCaptureSession session);
        }

        /// <summary>Told of a capture's progress and result.</summary>
        public abstract class CaptureCallback : Java.Lang.Object
        {
            public virtual void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult) { }

            public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result) { }
        }
    }

    /// <summary>A capture's settings and target surfaces.</summary>
    public class CaptureRequest : Java.Lang.Object
    {
        public static readonly Key ControlAfMode = new Key("android.control.afMode");
        public static readonly Key ControlAfTrigger = new Key("android.control.afTrigger");
        public static readonly Key ControlAeMode = new Key("android.control.aeMode");
        public static readonly Key ControlAePrecaptureTrigger = new Key("android.control.aePrecaptureTrigger");
        public static readonly Key ControlMode = new Key("android.control.mode");
        public static readonly Key JpegOrientation = new Key("android.jpeg.orientation");

        private readonly Dictionary<Key, Java.Lang.Object> values;

        private CaptureRequest(CameraTemplate template, Dictionary<Key, Java.Lang.Object> values, List<Surface> targets)
        {
            Template = template;
            this.values = values;
            Targets = targets;
        }

        public CameraTemplate Template { get; }

        public IReadOnlyList<Surface> Targets { get; }

        public Java.Lang.Object Get(Key key) => values.TryGetValue(key, out var v) ? v : null;

        /// <summary>A setting's name.</summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name) { Name = name; }

            public string Name { get; }
        }

        /// <summary>Builds requests.</summary>
        public class Builder : Java.Lang.Object
        {
            private readonly CameraTemplate template;
            private readonly Dictionary<Key, Java.Lang.Object> values = new Dictionary<Key, Java.Lang.Object>();
            private readonly List<Surface> targets = new List<Surface>();

            internal Builder(CameraTemplate template) { this.template = template; }

            public void AddTarget(Surface outputTarget) => targets.Add(outputTarget);

            public void Set(Key key, Java.Lang.Object value) => values[key] = value;

            public Java.Lang.Object Get(Key key) => values.TryGetValue(key, out var v) ? v : null;

            public CaptureRequest Build() => new CaptureRequest(template, new Dictionary<Key, Java.Lang.Object>(values), targets.ToList());
        }
    }

    /// <summary>A capture's result: the focus and exposure states.</summary>
    public class CaptureResult : Java.Lang.Object
    {
        public static readonly Key ControlAfState = new Key("android.control.afState");
        public static readonly Key ControlAeState = new Key("android.control.aeState");

        private readonly CaptureRequest request;

        internal CaptureResult(CaptureRequest request) { this.request = request; }

        public Java.Lang.Object Get(Key key)
        {
            if (key == ControlAfState)
            {
                var trigger = request.Get(CaptureRequest.ControlAfTrigger);
                return trigger != null && (int)trigger == (int)ControlAFTrigger.Start ? (int)ControlAFState.FocusedLocked : (int)ControlAFState.Inactive;
            }
            if (key == ControlAeState)
            {
                return (int)ControlAEState.Converged;
            }
            return null;
        }

        /// <summary>A result's name.</summary>
        public sealed class Key : Java.Lang.Object
        {
            internal Key(string name) { Name = name; }

            public string Name { get; }
        }
    }

    /// <summary>The complete result of a capture.</summary>
    public class TotalCaptureResult : CaptureResult
    {
        internal TotalCaptureResult(CaptureRequest request) : base(request) { }
    }

    /// <summary>A camera that cannot be reached.</summary>
    public class CameraAccessException : Android.Util.AndroidException
    {
        public CameraAccessException(string message) : base(message) { }
    }

    /// <summary>The blank frame the stand-in camera delivers: an 8x8 grey baseline JPEG.</summary>
    internal static class BlankJpeg
    {
        internal static readonly byte[] Frame = Build();

        private static byte[] Build()
        {
            var b = new List<byte> { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x43, 0x00 };
            b.AddRange(Enumerable.Repeat((byte)1, 64));
            b.AddRange(new byte[] { 0xFF, 0xC0, 0x00, 0x0B, 0x08, 0x00, 0x08, 0x00, 0x08, 0x01, 0x01, 0x11, 0x00 });
            foreach (byte tableClass in new byte[] { 0x00, 0x10 })
            {
                b.AddRange(new byte[] { 0xFF, 0xC4, 0x00, 0x14, tableClass, 0x01 });
                b.AddRange(new byte[15]);
                b.Add(0x00);
            }
            b.AddRange(new byte[] { 0xFF, 0xDA, 0x00, 0x08, 0x01, 0x01, 0x00, 0x00, 0x3F, 0x00, 0x3F, 0xFF, 0xD9 });
            return b.ToArray();
        }
    }

    public enum CameraTemplate { Preview = 1, StillCapture = 2, Record = 3, VideoSnapshot = 4, ZeroShutterLag = 5, Manual = 6 }

    public enum CameraError { CameraInUse = 1, MaxCamerasInUse = 2, CameraDisabled = 3, CameraDevice = 4, CameraService = 5 }

    public enum ControlAFMode { Off = 0, Auto = 1, Macro = 2, ContinuousVideo = 3, ContinuousPicture = 4, Edof = 5 }

    public enum ControlAEMode { Off = 0, On = 1, OnAutoFlash = 2, OnAlwaysFlash = 3, OnAutoFlashRedeye = 4 }

    public enum ControlAEPrecaptureTrigger { Idle = 0, Start = 1, Cancel = 2 }

    public enum ControlAFTrigger { Idle = 0, Start = 1, Cancel = 2 }

    public enum ControlMode { Off = 0, Auto = 1, UseSceneMode = 2 }

    public enum ControlAFState { Inactive = 0, PassiveScan = 1, PassiveFocused = 2, ActiveScan = 3, FocusedLocked = 4, NotFocusedLocked = 5, PassiveUnfocused = 6 }

    public enum ControlAEState { Inactive = 0, Searching = 1, Converged = 2, Locked = 3, FlashRequired = 4, Precapture = 5 }

    public enum LensFacing { Front = 0, Back = 1, External = 2 }
}

namespace Android.Hardware.Camera2.Params
{
    /// <summary>The output sizes of a camera, largest first.</summary>
    public class StreamConfigurationMap : Java.Lang.Object
    {
        private static readonly Size[] Sizes = { new Size(1280, 960), new Size(640, 480) };

        /// <summary>
        /// Both overloads ignore their argument and give the same two sizes in this stub, unlike
        /// Android, where the sizes depend on the format or class asked for.
        /// </summary>
        public Size[] GetOutputSizes(int format) => Sizes.ToArray();

        public Size[] GetOutputSizes(Java.Lang.Class klass) => Sizes.ToArray();
    }
}

namespace Android.Util
{
    /// <summary>android.util.AndroidException.</summary>
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message) : base(message) { }
    }
}
