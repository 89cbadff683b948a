namespace MELTAZA.LANLEBEX.Vienna.Core.Services
{
    /// <summary>
    /// Platform the app runs on.
    /// </summary>
    public enum OperatingSystem
    {
        Android,
        iOS,
        WinPhone,
        WinRT,
        UWP,
        macOS,
        Unknown
    }
}
