using System;

namespace MELTAZA.LANLEBEX.DeviceRemoting.Commands
{
    /// <summary>
    /// A device command got no answer in time.
    /// </summary>
    public class DeviceCommandTimeoutException : TimeoutException
    {
    }
}
