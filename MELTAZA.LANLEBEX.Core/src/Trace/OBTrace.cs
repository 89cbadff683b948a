/*
 * Forwards log calls to the ITrace registered in DIProvider's container, looked up again on every
 * call. While no container is set or no ITrace is registered, it falls back to
 * System.Diagnostics.Debug output and drops the tag.
 */
using System;

namespace MELTAZA.LANLEBEX.Core.Trace
{
    /// <summary>
    /// Static access to the registered <see cref="ITrace"/>; writes to the debug output while
    /// none is registered.
    /// </summary>
    public static class OBTrace
    {
        /// <summary>
        /// Null both before DIProvider.Init runs and when the container holds no ITrace
        /// registration.
        /// </summary>
        private static ITrace Current =>
            DIProvider.Container != null && DIProvider.Container.IsRegistered<ITrace>() ? DIProvider.Container.Resolve<ITrace>() : null;

        public static void LogInfo(string message, string tag = null)
        {
            if (Current != null) Current.LogInfo(message, tag);
            else System.Diagnostics.Debug.WriteLine(message);
        }

        public static void LogError(string message, string tag = null)
        {
            if (Current != null) Current.LogError(message, tag);
            else System.Diagnostics.Debug.WriteLine(message);
        }

        public static void LogException(Exception exception, string tag = null)
        {
            if (Current != null) Current.LogException(exception, tag);
            else System.Diagnostics.Debug.WriteLine(exception);
        }
    }
}
