/*
 * Runs classic Bluetooth discovery on Android and turns the broadcast receiver's callbacks into
 * DeviceDiscovered, DeviceUpdated and DeviceDiscoveryFinished events plus an observable
 * DeviceList. StartScan clears the per-scan state and starts the adapter. Each reported device
 * goes through BluetoothBroadCastReceiverDeviceDiscovered, which either renames a known entry or
 * adds a new SppDataSource_Droid, polling in the background when the name is not yet known. The
 * discovery-finished callback restarts the adapter for a plain StartScan, but otherwise raises
 * DeviceDiscoveryFinished once no name polls remain. RequestSpecificChannel and ScanDevicesAsync
 * build tasks on these events by attaching handlers that detach themselves when discovery finishes
 * or fails to start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using MELTAZA.LANLEBEX.Bluetooth.Classic;
using MELTAZA.LANLEBEX.Bluetooth.Droid;
using MELTAZA.LANLEBEX.Bluetooth.Exceptions;
using MELTAZA.LANLEBEX.Core;
using MELTAZA.LANLEBEX.Core.Trace;
using MELTAZA.LANLEBEX.DeviceRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;

namespace MELTAZA.LANLEBEX.Bluetooth.Droid.Classic
{
    public class BluetoothClassicManager_Droid : IBluetoothClassicManager
    {
        private readonly BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
        private readonly BluetoothBroadcastReceiver broadcastReceiver;
        private readonly ITrace trace;
        /// <summary>
        /// Count of background name polls still running, guarded by nameLookupLock.
        /// DeviceDiscoveryFinished is held back while it is above zero, and the last poll to end
        /// raises it instead.
        /// </summary>
        private int nameLookupsActive;
        /// <summary>
        /// Set while RequestSpecificChannel waits on a scan. Like scanDevicesAsyncRunning, it keeps
        /// the discovery-finished callback from restarting the adapter, so the scan ends after one
        /// discovery round.
        /// </summary>
        private bool requestSpecificChannelRunning;
        private bool scanDevicesAsyncRunning;

        private readonly object nameLookupLock = new object();
        /// <summary>
        /// Addresses already reported in the current scan; only the keys matter. A first report
        /// adds the address, and later ones only refresh the name. A failed name poll removes the
        /// address, so the next report of that device is handled as new.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> scanResult = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Guards DeviceList, which is changed both from the broadcast callback and from name-poll
        /// tasks.
        /// </summary>
        private readonly object deviceListLock = new object();

        public ObservableCollection<IBluetoothDataSource> DeviceList { get; }
            = new ObservableCollection<IBluetoothDataSource>();

        public BluetoothClassicManager_Droid()
        {
            trace = DIProvider.Container.Resolve<ITrace>();

            // Both handlers are attached once here; the receiver itself is registered lazily by
            // the first StartScan.
            broadcastReceiver = new BluetoothBroadcastReceiver();
            broadcastReceiver.DeviceDiscoveryFinished += BluetoothBroadCastReceiverDeviceDiscoveryFinished;
            broadcastReceiver.DeviceDiscovered += BluetoothBroadCastReceiverDeviceDiscovered;
        }

        public event ChannelEventHandler ChannelCollapsed;
        public event ChannelEventHandler ChannelProvided;

        public event BluetoothDataSourceDiscoveredEventHandler DeviceDiscovered;
        public event EventHandler DeviceDiscoveryFinished;
        public event BluetoothDataSourceDiscoveredEventHandler DeviceUpdated;

        public void StartScan()
        {
            trace?.LogInfo("StartScan");
            // Set before discovery starts so that the discovery-finished callback treats this as
            // an ongoing scan and name polls keep running.
            IsScanning = true;
            scanResult.Clear();
            lock (deviceListLock)
            {
                DeviceList.Clear();
            }

            // A discovery already in progress is cancelled first so that StartDiscovery begins a
            // fresh round. A failed cancel raises StopScanFailed, but the start is still
            // attempted.
            if (btAdapter.IsDiscovering && !btAdapter.CancelDiscovery())
            {
                OnStopScanFailed();
            }

            if (!broadcastReceiver.IsRegistered)
            {
                broadcastReceiver.RegisterReceiver();
            }

            // A failed start raises StartScanFailed. RequestSpecificChannel and ScanDevicesAsync
            // attach their finished handlers to that event, so their tasks still complete, with
            // null or an empty list.
            if (!btAdapter.StartDiscovery())
            {
                OnStartScanFailed();
            }
        }

        public void StopScan()
        {
            trace?.LogInfo("StopScan");
            // Clearing IsScanning also makes pending name polls give up at their next check. It
            // also lets the discovery-finished callback raise DeviceDiscoveryFinished instead of
            // restarting the adapter.
            IsScanning = false;
            if (btAdapter.IsDiscovering)
            {
                trace?.LogInfo("this.btAdapter.CancelDiscovery();");
                if (!btAdapter.CancelDiscovery())
                {
                    OnStopScanFailed();
                }
            }
        }

        /// <summary>
        /// Builds a fresh list of new SppDataSource_Droid wrappers on every get, so the objects are
        /// not shared between calls or with DeviceList. Each wrapper takes the current
        /// insecure-socket default.
        /// </summary>
        public List<IBluetoothDataSource> BondedDevices
        {
            get
            {
                var result = new List<IBluetoothDataSource>();
                foreach (var d in btAdapter.BondedDevices)
                {
                    result.Add(new SppDataSource_Droid(d) {UseInsecureRfcommSocket = UseInsecureRfcommSocketDefaultSetting});
                }
                return result;
            }
        }

        public bool IsScanning { get; private set; }
        public TimeSpan ScanningDuration { get => TimeSpan.FromSeconds(30); set {} }

        /// <summary>
        /// Completes with a channel for the first device that matches filter. Bonded devices are
        /// checked first without scanning; only if none matches does a scan start, and it completes
        /// on the first discovered match. If discovery ends or cannot start without a match, the
        /// result is null rather than an exception.
        /// </summary>
        public Task<DeviceRemoting.Channel.Channel> RequestSpecificChannel(ChannelFilter filter, CancellationToken token = default(CancellationToken))
        {
            requestSpecificChannelRunning = true;
            var tcs = new TaskCompletionSource<DeviceRemoting.Channel.Channel>();

            Task.Run(() =>
                     {
                         foreach (var d in BondedDevices)
                         {
                             if (Validate(filter, d.Name, d.Address))
                             {
                                 var channel = new DeviceRemoting.Channel.Channel {Source = d};
                                 tcs.TrySetResult(channel);
                                 requestSpecificChannelRunning = false;
                                 return;
                             }
                         }

                         // Declared as null first so that each lambda can unsubscribe itself and
                         // the other by reference.
                         BluetoothDataSourceDiscoveredEventHandler discoveredCreated = null;
                         EventHandler finished = null;

                         // Stops the scan on the first match. finished is left attached; if it
                         // runs later, it finds the task already complete and only detaches the
                         // handlers.
                         discoveredCreated = (sender, device) =>
                                             {
                                                 if (Validate(filter, device.Name, device.Address))
                                                 {
                                                     var channel = new DeviceRemoting.Channel.Channel {Source = device};
                                                     tcs.TrySetResult(channel);
                                                     DeviceDiscovered -= discoveredCreated;
                                                     StopScan();

                                                     requestSpecificChannelRunning = false;
                                                 }
                                             };

                         finished = (e, x) =>
                                    {
                                        DeviceDiscovered -= discoveredCreated;
                                        DeviceDiscoveryFinished -= finished;
                                        StartScanFailed -= finished;

                                        // Cleared before the task completes: a continuation run
                                        // inline may start the next request, whose flag must stay.
                                        requestSpecificChannelRunning = false;

                                        if (!tcs.Task.IsCompleted)
                                        {
                                            tcs.TrySetResult(null);
                                        }
                                    };

                         this.DeviceDiscovered += discoveredCreated;
                         this.DeviceDiscoveryFinished += finished;
                         // A discovery that cannot start ends the request as a finished one.
                         this.StartScanFailed += finished;
                         this.StartScan();
                     }, token).ContinueWith(t =>
                                            {
                                                // The token was cancelled before the delegate ran.
                                                requestSpecificChannelRunning = false;
                                                tcs.TrySetCanceled();
                                            }, TaskContinuationOptions.OnlyOnCanceled);

            return tcs.Task;
        }

        /// <summary>
        /// Returns every device reported until the next DeviceDiscoveryFinished, or an empty list
        /// if discovery cannot start. The handlers added here remove themselves then.
        /// </summary>
        public Task<List<IBluetoothDataSource>> ScanDevicesAsync()
        {
            IsScanning = true;
            // This flag stops the discovery-finished callback from restarting the adapter, so a
            // single discovery round makes up the result.
            scanDevicesAsyncRunning = true;
            var tcs = new TaskCompletionSource<List<IBluetoothDataSource>>();

            Task.Run(() =>
                     {
                         var result = new List<IBluetoothDataSource>();
                         // Collects every device raised through DeviceDiscovered, including ones
                         // whose name arrived later through a name poll. A device that never gets
                         // a name is not included, because it is never raised.
                         BluetoothDataSourceDiscoveredEventHandler discovered = (sender, device) => result.Add(device);
                         EventHandler finished = null;
                         finished = (e, x) =>
                                    {
                                        DeviceDiscovered -= discovered;
                                        DeviceDiscoveryFinished -= finished;
                                        StartScanFailed -= finished;
                                        // Cleared before the task completes: its continuation may
                                        // start the next scan at once, whose flags must stay.
                                        scanDevicesAsyncRunning = false;
                                        IsScanning = false;
                                        tcs.TrySetResult(result);
                                    };
                         DeviceDiscoveryFinished += finished;
                         DeviceDiscovered += discovered;
                         StartScanFailed += finished;
                         this.StartScan();
                     });

            return tcs.Task;
        }

        /// <summary>
        /// Handles each device report from the receiver. Known addresses only get their DeviceList
        /// entry renamed. New addresses with a name are raised and added at once, while nameless
        /// ones are polled every second for up to ten tries. Example: a device first reported
        /// nameless whose name appears after 3 s is raised on the third poll. If it is still
        /// nameless after the tenth poll, or scanning stops first, its address is dropped from
        /// scanResult.
        /// </summary>
        private void BluetoothBroadCastReceiverDeviceDiscovered(object sender, BluetoothDevice device)
        {
            trace?.LogInfo("BroadCastReceiver: " + device.Address+":"+device.Name);
            
            if (scanResult.ContainsKey(device.Address))
            {
                // Update alias
                lock (deviceListLock)
                {
                    var currentDevice = DeviceList.FirstOrDefault(e => e.Address.Equals(device.Address));
                    if (currentDevice != null)
                    {
                        // A null current name always counts as changed. Each change raises
                        // DeviceUpdated with the same entry object, while the list lock is still
                        // held.
                        if ((currentDevice.Name == null)
                            || !currentDevice.Name.Equals(device.Name))
                        {
                            trace?.LogInfo(
                                           $"Updating name from {currentDevice.Name} to {device.Name}");
                            currentDevice.Name = device.Name;
                            DeviceUpdated?.Invoke(this, currentDevice);
                        }
                    }
                }

                return;
            }

            // Recorded before the name check so that repeated reports during a pending poll take
            // the update path rather than starting a second poll.
            scanResult.TryAdd(device.Address, true);

            if (device.Name != null)
            {
                var dev = new SppDataSource_Droid(device) {UseInsecureRfcommSocket = UseInsecureRfcommSocketDefaultSetting};
                OnDeviceDiscovered(dev);

                lock (deviceListLock)
                {
                    DeviceList.Add(dev);
                }
            }
            else
            {
                trace?.LogInfo("Lookup starting for " + device.Address);

                lock (nameLookupLock)
                {
                    // Counted before the task starts so that a discovery-finished callback
                    // arriving meanwhile already sees the pending poll.
                    nameLookupsActive++;
                }
                Task.Run(async () =>
                         {
                             var hasNameLookupBeenSuccessful = false;
                             for (var i = 0; i < 10; i++)
                             {
                                 if (!IsScanning)
                                 {
                                     break;
                                 }
                                 trace?.LogInfo("Lookup " + i + " for " + device.Address);
                                 await Task.Delay(1000);
                                 if (device.Name != null)
                                 {
                                     hasNameLookupBeenSuccessful = true;
                                     trace?.LogInfo("Found " + device.Address + ": " + device.Name);
                                     var dev = new SppDataSource_Droid(device)
                                     {
                                         UseInsecureRfcommSocket = UseInsecureRfcommSocketDefaultSetting
                                     };
                                     OnDeviceDiscovered(dev);
                                     lock (deviceListLock)
                                     {
                                         DeviceList.Add(dev);
                                     }

                                     break;
                                 }
                             }

                             if (!hasNameLookupBeenSuccessful)
                             {
                                 // Forgetting the address lets a later report of the same device
                                 // be treated as new.
                                 scanResult.TryRemove(device.Address, out _);
                             }

                             lock (nameLookupLock)
                             {
                                 nameLookupsActive--;
                                 // The last poll to end raises DeviceDiscoveryFinished, but only
                                 // if the adapter has stopped discovering; otherwise raising it is
                                 // left to the discovery-finished callback.
                                 if (nameLookupsActive == 0 && !btAdapter.IsDiscovering)
                                 {
                                     trace?.LogInfo("Finished discovery after name lookup");
                                     OnDeviceDiscoveryFinished();
                                 }
                             }
                         });
            }
        }

        /// <summary>
        /// When no task is waiting and IsScanning is still set, a finished round is restarted, so a
        /// plain StartScan keeps discovering until StopScan. In every other case,
        /// DeviceDiscoveryFinished is raised here only when no name poll is pending; otherwise the
        /// last poll raises it.
        /// </summary>
        private void BluetoothBroadCastReceiverDeviceDiscoveryFinished(object sender, EventArgs e)
        {
            trace?.LogInfo("BluetoothBroadCastReceiverDeviceDiscoveryFinished");
            
            if (!scanDevicesAsyncRunning && IsScanning && !requestSpecificChannelRunning)
            {
                if (!btAdapter.StartDiscovery())
                {
                    OnStartScanFailed();
                }
            }
            else
            {
                trace?.LogInfo("this.btAdapter.CancelDiscovery();");

                lock (nameLookupLock)
                {
                    if (nameLookupsActive == 0)
                    {
                        trace?.LogInfo("Finished discovery from broadcast receiver");
                        OnDeviceDiscoveryFinished();
                    }
                }
            }
        }

        private void OnDeviceDiscovered(IBluetoothDataSource device)
        {
            DeviceDiscovered?.Invoke(this, device);
        }

        private void OnDeviceDiscoveryFinished()
        {
            trace?.LogInfo("OnDeviceDiscoveryFinished");
            DeviceDiscoveryFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Matches if the address rule is set and matches, or else if the advertising rule is set
        /// and matches the name. A filter with both rules Undefined matches nothing. Example: with
        /// the address rule Undefined and a name rule that matches the device's name, the second
        /// check returns true.
        /// </summary>
        private bool Validate(ChannelFilter filter, string name, string address)
        {
            if (filter.AddressCompareMethod != CompareMethod.Undefined)
            {
                if (filter.ValidateAddress(address))
                {
                    return true;
                }
            }
            if (filter.AdvertisingCompareMethod != CompareMethod.Undefined)
            {
                if (filter.ValidateAdvertising(name))
                {
                    return true;
                }
            }
            return false;
        }

        public event EventHandler StartScanFailed;
        public event EventHandler StopScanFailed;

        /// <summary>
        /// Copied into each SppDataSource_Droid created from then on; existing entries keep the
        /// value they were given.
        /// </summary>
        public bool UseInsecureRfcommSocketDefaultSetting { get; set; }

        protected virtual void OnStartScanFailed()
        {
            StartScanFailed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnStopScanFailed()
        {
            StopScanFailed?.Invoke(this, EventArgs.Empty);
        }
    }
}
