/*
 * Event data for Bluetooth notifications: a change of the adapter's state, a change of a device's
 * bond state, and a device's request to pair. Each class takes its values in the constructor and
 * exposes them as read-only properties.
 */
using System;

namespace MELTAZA.LANLEBEX.Bluetooth.Events
{
    public class BluetoothStateChangedEventArgs : EventArgs
    {
        public BluetoothStateChangedEventArgs(BluetoothAdapterState newState)
        {
            NewState = newState;
        }

        public BluetoothAdapterState NewState { get; }
    }

    public class DeviceBondStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both states are kept, so a handler can tell a step such as Bonding to Bonded from
        /// Bonding to NotBonded.
        /// </summary>
        public DeviceBondStateChangedEventArgs(IBluetoothDataSource device, BluetoothBondState oldState,
            BluetoothBondState newState)
        {
            Device = device;
            OldState = oldState;
            NewState = newState;
        }

        public IBluetoothDataSource Device { get; }

        public BluetoothBondState OldState { get; }

        public BluetoothBondState NewState { get; }
    }

    /// <summary>
    /// A device asks to pair.
    /// </summary>
    public class BluetoothAuthorizationRequestEventArgs : EventArgs
    {
        public BluetoothAuthorizationRequestEventArgs(string sourceAddress, bool pinRequired, bool confirmationRequired)
        {
            SourceAddress = sourceAddress;
        }

        /// <summary>
        /// Reads the address from the device, so source must not be null.
        /// </summary>
        public BluetoothAuthorizationRequestEventArgs(IBluetoothDataSource source, bool pinRequired,
            bool confirmationRequired) : this(source.Address, pinRequired, confirmationRequired)
        {
        }

        public string SourceAddress { get; }
    }
}
