using Android.Bluetooth;
using Android.Content;
using MELTAZA.LANLEBEX.Bluetooth.Events;
using MELTAZA.LANLEBEX.Bluetooth.Exceptions;
using MELTAZA.LANLEBEX.Core.Trace;

namespace MELTAZA.LANLEBEX.Bluetooth.Droid
{
    /// <summary>
    /// Signature for a raw Android device reported by the broadcast receiver.
    /// </summary>
    internal delegate void DeviceDiscoveredEventHandler(object sender, BluetoothDevice device);
   
}
