namespace MELTAZA.LANLEBEX.Cockpit.Core.Services
{
    /// <summary>
    /// Version data of the installed app, given by the platform.
    /// </summary>
    public interface IDeviceInformationService
    {
        string Version { get; }

        string BuildNumber { get; }

        string BundleIdentifier { get; }
    }
}
