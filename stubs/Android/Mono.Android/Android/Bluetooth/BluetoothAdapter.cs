// Stand-in for Android's BluetoothAdapter (Mono.Android: Android.Bluetooth): the phone's adapter, with the simulated UNE devices in range.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using UneDeviceStandIn;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    /// <summary>
    /// The Bluetooth adapter. Discovery reports each device in range with an ActionFound broadcast,
    /// then ActionDiscoveryFinished, which a cancelled round also broadcasts. The device in range
    /// at start is the simulated UNE device of the UNE_DEVICE_* settings.
    /// </summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private readonly List<BluetoothDevice> devices = new List<BluetoothDevice>();
        private int discoveryRound;

        private BluetoothAdapter()
        {
            devices.Add(new BluetoothDevice(new SimulatedUneDevice(UneDeviceSettings.FromEnvironment())));
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State { get; private set; } = State.On;

        public bool IsEnabled => State == State.On;

        public bool IsDiscovering { get; private set; }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get { lock (devices) return devices.Where(d => d.BondState == Bond.Bonded).ToList(); }
        }

        /// <summary>Stand-in only: brings another simulated device in range.</summary>
        public BluetoothDevice AddDevice(SimulatedUneDevice device)
        {
            var added = new BluetoothDevice(device);
            lock (devices) devices.Add(added);
            return added;
        }

        public bool Enable() => SetState(State.On);

        public bool Disable()
        {
            CancelDiscovery();
            return SetState(State.Off);
        }

        public bool StartDiscovery()
        {
            if (!IsEnabled)
            {
                return false;
            }

            var round = Interlocked.Increment(ref discoveryRound);
            // Android broadcasts DISCOVERY_STARTED when discovery begins and adds name, class and
            // signal strength to each ACTION_FOUND; this stub sends neither, only the device.
            IsDiscovering = true;
            new Thread(() =>
            {
                List<BluetoothDevice> inRange;
                lock (devices) inRange = devices.ToList();
                foreach (var device in inRange)
                {
                    Thread.Sleep(10);
                    if (round != discoveryRound)
                    {
                        return;
                    }

                    Broadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
                }

                Thread.Sleep(50);
                if (Interlocked.CompareExchange(ref discoveryRound, round, round) == round)
                {
                    IsDiscovering = false;
                    Broadcast(new Intent(ActionDiscoveryFinished));
                }
            }) { IsBackground = true, Name = "BluetoothDiscovery" }.Start();
            return true;
        }

        public bool CancelDiscovery()
        {
            Interlocked.Increment(ref discoveryRound);
            if (IsDiscovering)
            {
                IsDiscovering = false;
                Broadcast(new Intent(ActionDiscoveryFinished));
            }

            return true;
        }

        internal static void Broadcast(Intent intent) => Android.App.Application.Context.SendBroadcast(intent);

        /// <summary>
        /// Enable and Disable jump straight to On or Off here; Android passes through TurningOn or
        /// TurningOff first, and its STATE_CHANGED broadcast also carries the previous state, which
        /// this stub omits.
        /// </summary>
        private bool SetState(State state)
        {
            State = state;
            Broadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)state));
            return true;
        }
    }
}
