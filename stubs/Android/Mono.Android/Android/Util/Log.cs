// Stand-in for Android's log (Mono.Android: Android.Util.Log): lines go to the standard error stream as "L/tag: message".
using System;

namespace Android.Util
{
    /// <summary>
    /// Android's log.
    /// </summary>
    public static class Log
    {
        /// <summary>Set false to drop log lines (the host's quiet mode).</summary>
        public static bool Enabled { get; set; } = true;

        public static int Debug(string tag, string msg) => Write('D', tag, msg);

        public static int Info(string tag, string msg) => Write('I', tag, msg);

        public static int Warn(string tag, string msg) => Write('W', tag, msg);

        public static int Warn(string tag, Java.Lang.Throwable tr) => Write('W', tag, tr?.ToString());

        public static int Error(string tag, string msg) => Write('E', tag, msg);

        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write('E', tag, msg + Environment.NewLine + tr);

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);

        private static int Write(char level, string tag, string msg)
        {
            if (!Enabled)
            {
                return 0;
            }
            var line = $"{level}/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
