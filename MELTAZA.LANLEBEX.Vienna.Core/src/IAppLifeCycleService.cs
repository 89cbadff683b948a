using System;

namespace MELTAZA.LANLEBEX.Vienna.Core.Services
{
    /// <summary>
    /// Reports when the app starts, goes to sleep and resumes, and which platform it runs on.
    /// </summary>
    public interface IAppLifeCycleService
    {
        event EventHandler AppEnteringModeSleep;

        event EventHandler AppEnteringModeResume;

        event EventHandler AppEnteringModeStart;

        OperatingSystem OperatingSystem { get; }
    }
}
