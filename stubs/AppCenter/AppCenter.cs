// Stand-in for the Microsoft.AppCenter package (not served here): a plain telemetry service that writes to the trace and sends nothing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Log levels of the SDK's own output.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    /// <summary>
    /// Entry point of the telemetry service: records which services were started; nothing leaves
    /// the device.
    /// </summary>
    public static class AppCenter
    {
        private static readonly List<Type> startedServices = new List<Type>();

        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        /// <summary>
        /// Starts the given services. The app secret is taken as given and not checked.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (startedServices)
            {
                foreach (var service in services.Where(s => !startedServices.Contains(s)))
                {
                    startedServices.Add(service);
                }
            }
            Log(LogLevel.Info, "AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
        }

        public static void SetCustomProperties(CustomProperties customProperties)
        {
            Log(LogLevel.Verbose, "AppCenter custom properties: " + string.Join(", ", customProperties.Properties.Select(p => p.Key + "=" + p.Value)));
        }

        internal static bool IsStarted(Type service)
        {
            lock (startedServices)
            {
                return startedServices.Contains(service);
            }
        }

        /// <summary>
        /// Writes a line to the trace when the level is at or above LogLevel.
        /// </summary>
        internal static void Log(LogLevel level, string message)
        {
            if (level >= LogLevel)
            {
                Trace.WriteLine(message, "AppCenter");
            }
        }
    }

    /// <summary>
    /// Properties attached to the telemetry of this installation.
    /// </summary>
    public class CustomProperties
    {
        internal Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public CustomProperties Set(string key, string value)
        {
            Properties[key] = value;
            return this;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Usage events; each tracked event goes to the trace.
    /// </summary>
    public class Analytics
    {
        public static System.Threading.Tasks.Task<bool> IsEnabledAsync()
        {
            return System.Threading.Tasks.Task.FromResult(AppCenter.IsStarted(typeof(Analytics)));
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var text = properties == null ? name : name + " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Trace.WriteLine(text, "Analytics");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The user's answer on sending crash reports.
    /// </summary>
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    /// <summary>
    /// Error reports; each tracked error goes to the trace.
    /// </summary>
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var text = exception?.GetType().Name + ": " + exception?.Message;
            if (properties != null)
            {
                text += " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            }
            Trace.WriteLine(text, "Crashes");
        }

        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            AppCenter.Log(LogLevel.Verbose, "Crash report confirmation: " + userConfirmation);
        }
    }
}
