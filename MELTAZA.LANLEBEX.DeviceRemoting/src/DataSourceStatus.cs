namespace MELTAZA.LANLEBEX.DeviceRemoting
{
    /// <summary>
    /// The state of a data source. The layers name the same states differently (the Bluetooth
    /// sources report Connected, the virtual device waits for Open), so each state carries all its
    /// names as aliases of one value.
    /// </summary>
    public enum DataSourceStatus
    {
        Disconnected,
        Closed = Disconnected,
        Connecting,
        Opening = Connecting,
        Connected,
        Open = Connected,
        Available = Connected,
        Disconnecting,
        ConnectionLost,
        Lost = ConnectionLost,
        Error,
        Failure = Error,
        Scanning,
        Enumerating,
        Initializing
    }
}
