using System;
using Android.Util;
using MELTAZA.LANLEBEX.Core.Trace;

namespace MELTAZA.LANLEBEX.Core.Droid.Trace
{
    /// <summary>
    /// The trace on Android: writes to Android's log, under the given tag or <see cref="DefaultTag"/>.
    /// </summary>
    public class OBTrace_Droid : ITrace
    {
        public const string DefaultTag = "LANLEBEX";

        public void LogInfo(string message, string tag = null) => Log.Info(tag ?? DefaultTag, message);

        public void LogWarning(string message, string tag = null) => Log.Warn(tag ?? DefaultTag, message);

        public void LogError(string message, string tag = null) => Log.Error(tag ?? DefaultTag, message);

        public void LogException(Exception exception, string tag = null) => Log.Error(tag ?? DefaultTag, exception?.ToString());

        public void LogLine(string message, string tag) => Log.Debug(tag ?? DefaultTag, message);
    }
}
