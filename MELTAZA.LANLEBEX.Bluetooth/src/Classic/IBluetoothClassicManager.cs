namespace MELTAZA.LANLEBEX.Bluetooth.Classic
{
    /// <summary>
    /// The manager of classic (BR/EDR) Bluetooth devices.
    /// </summary>
    public interface IBluetoothClassicManager : IBluetoothManager
    {
    }

    /// <summary>
    /// A classic Bluetooth device reached over the serial port profile.
    /// </summary>
    public interface IBluetoothSppDataSource : IBluetoothDataSource
    {
    }
}
