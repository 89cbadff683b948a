namespace MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice
{
    public enum DeviceConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Timeout
    }

    /// <summary>
    /// How the device checks that the far end is alive: not at all, by a keep-alive every
    /// interval, or only after a quiet interval.
    /// </summary>
    public enum CheckAliveMethod
    {
        None,
        Continous,
        WhenNeeded
    }

    public delegate void DeviceConnectionStateChangedEventHandler(VirtualDevice sender,
        DeviceConnectionState state);
}
