using System;

namespace MELTAZA.LANLEBEX.Bluetooth.Exceptions
{
    public class BluetoothConnectionFailedException : Exception
    {
    }

    /// <summary>
    /// The user cancelled the PIN entry of the pairing.
    /// </summary>
    public class BluetoothPinEntryCancleledException : Exception
    {
    }
}
