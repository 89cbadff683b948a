// Stand-in for Android's BluetoothDevice (Mono.Android: Android.Bluetooth): a remote device in range, bonding on its first secure connection.
using Android.Content;
using Java.Util;
using UneDeviceStandIn;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    /// <summary>
    /// A remote device; its RFCOMM sockets reach the simulated UNE device.
    /// </summary>
    public sealed class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ActionPairingRequest = "android.bluetooth.device.action.PAIRING_REQUEST";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        internal BluetoothDevice(SimulatedUneDevice device)
        {
            Device = device;
        }

        public string Name => Device.Settings.Name;

        public string Address => Device.Settings.Address;

        public Bond BondState { get; private set; } = Bond.None;

        internal SimulatedUneDevice Device { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this, true);

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this, false);

        /// <summary>Answers a pairing request; the stand-in's pairing needs no answer.</summary>
        public bool SetPairingConfirmation(bool confirm) => confirm;

        public bool SetPin(byte[] pin) => pin != null;

        /// <summary>The hidden API that forgets the bond (reached by reflection as "removeBond").</summary>
        public bool RemoveBond()
        {
            SetBondState(Bond.None);
            return true;
        }

        /// <summary>
        /// Pairs as the system would: a pairing request, which the stand-in confirms, then Bonding
        /// and Bonded.
        /// </summary>
        internal void Pair()
        {
            BluetoothAdapter.Broadcast(new Intent(ActionPairingRequest).PutExtra(ExtraDevice, this));
            SetBondState(Bond.Bonding);
            SetBondState(Bond.Bonded);
        }

        public override string ToString() => Address;

        private void SetBondState(Bond state)
        {
            var previous = BondState;
            BondState = state;
            BluetoothAdapter.Broadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraDevice, this)
                .PutExtra(ExtraBondState, (int)state).PutExtra(ExtraPreviousBondState, (int)previous));
        }
    }
}
