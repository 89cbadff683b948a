/*
 * Converts Android adapter and bond enum values into the library's platform-neutral state enums.
 */
using Android.Bluetooth;

namespace MELTAZA.LANLEBEX.Bluetooth.Droid
{
  static class BluetoothExtensions
  {
    /// <summary>
    /// Both transitional states report Off, so only a fully on adapter counts as On. Any other
    /// value, such as the -1 used for a missing extra, becomes Unknown.
    /// </summary>
    internal static BluetoothAdapterState ToBluetoothAdapterState(this State state) {
      switch(state) {
        case State.On:
          return BluetoothAdapterState.On;
        case State.Off:
          return BluetoothAdapterState.Off;
        case State.TurningOn:
          return BluetoothAdapterState.Off;
        case State.TurningOff:
          return BluetoothAdapterState.Off;
        default:
          return BluetoothAdapterState.Unknown;
      }
    }

    /// <summary>
    /// Bond.None becomes NotBonded; values outside the three cases, such as -1, become Unknown.
    /// </summary>
    internal static BluetoothBondState ToBluetoothBondState(this Bond bond) {
      switch(bond) {
        case Bond.Bonded:
          return BluetoothBondState.Bonded;
        case Bond.Bonding:
          return BluetoothBondState.Bonding;
        case Bond.None:
          return BluetoothBondState.NotBonded;
        default:
          return BluetoothBondState.Unknown;
      }
    }
  }
}
