using System;

namespace MELTAZA.LANLEBEX.Core.Trace
{
    /// <summary>
    /// The platform's log; the tag names the writing component.
    /// </summary>
    public interface ITrace
    {
        void LogInfo(string message, string tag = null);

        void LogWarning(string message, string tag = null);

        void LogError(string message, string tag = null);

        void LogException(Exception exception, string tag = null);

        void LogLine(string message, string tag);
    }
}
