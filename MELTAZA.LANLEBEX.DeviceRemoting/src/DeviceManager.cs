/*
 * Keeps a list of virtual devices and drives them as a group. Devices added through AddDevice are
 * exposed read-only through Devices, and their connection-state event is hooked. Each time any
 * device reports Connected, the manager checks whether every device is now connected and, if so,
 * tells the channel container to stop its unaccepted channels. Start, stop and restart walk the
 * list in order and await each device before the next, while Dispose starts all disconnects
 * together and detaches the handler. The command properties are lazily created wrappers around the
 * async methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Utilities;
using MELTAZA.LANLEBEX.DeviceRemoting.Annotations;
using MELTAZA.LANLEBEX.DeviceRemoting.ChannelContainer;
using MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice;

namespace MELTAZA.LANLEBEX.DeviceRemoting
{
    [Obsolete("DeviceManager is obsolete. " +
              "Please use DeviceManager from LANLEBEXDeviceManager component instead.")]
    public class DeviceManager : IDisposable, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Backing list that only this class changes; Devices wraps it so callers see additions and
        /// removals but cannot change it.
        /// </summary>
        private readonly ObservableCollection<VirtualDevice.VirtualDevice> devices;
        private OBRelayCommand restartAllDevicesCommand;

        private OBRelayCommand startAllDevicesCommand;
        private OBRelayCommand stopAllDevicesCommand;
        private ChannelContainer.ChannelContainer channelContainer;

        #endregion Variables

        #region Constructors

        public DeviceManager()
        {
            devices = new ObservableCollection<VirtualDevice.VirtualDevice>();
            // The read-only wrapper is a live view over devices, so it is created once here and
            // never replaced.
            Devices = new ReadOnlyObservableCollection<VirtualDevice.VirtualDevice>(devices);
        }

        #endregion Constructors

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Disconnects are started for all devices before any is awaited, so they run concurrently.
        /// The state handler is removed in the same pass, so later state changes of these devices
        /// no longer reach this manager.
        /// </summary>
        public async void Dispose()
        {
            var tasks = new List<Task>();
            foreach (var device in devices)
            {
                tasks.Add(device.DisconnectAsync());
                device.DeviceConnectionStateChanged -=
                    Device_DeviceConnectionStateChanged;
            }

            await Task.WhenAll(tasks);
        }

        #endregion Public Methods

        #region Properties

        /// <summary>
        /// Must be set before every device can reach Connected, because the state handler calls
        /// StopAllUnAcceptedChannels on it at that moment.
        /// </summary>
        public ChannelContainer.ChannelContainer ChannelContainer
        {
            get => channelContainer;
            set
            {
                channelContainer = value;
                OnPropertyChanged(nameof(ChannelContainer));
            }
        }

        public ReadOnlyObservableCollection<VirtualDevice.VirtualDevice> Devices { get; }

        /// <summary>
        /// Created on first read and cached through ??=, so repeated bindings get the same command
        /// instance.
        /// </summary>
        [Obsolete("Deprecated, use RestartAllDevicesAsync")]
        public OBRelayCommand RestartAllDevicesCommand =>
            restartAllDevicesCommand ??= new OBRelayCommand(async () =>
            {
                await RestartAllDevicesAsync();
            });

        [Obsolete("Deprecated, use StartAllDevicesAsync")]
        public OBRelayCommand StartAllDevicesCommand =>
            startAllDevicesCommand ??= new OBRelayCommand(async () =>
            {
                await StartAllDevicesAsync();
            });

        [Obsolete("Deprecated, use StopAllDevices")]
        public OBRelayCommand StopAllDevicesCommand =>
            stopAllDevicesCommand ??= new OBRelayCommand(async () =>
            {
                await StopAllDevices();
            });

        #endregion Properties

        #region Protected Methods

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName]
            string propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Only Connected transitions matter. The sender's state is already stored before the event
        /// fires, so it counts as connected in the loop. Example: with three devices of which two
        /// are connected, the third reporting Connected keeps allConnected true and leftover
        /// unaccepted channels are stopped. If any device is still not connected, the loop breaks
        /// early and nothing happens.
        /// </summary>
        private void Device_DeviceConnectionStateChanged(VirtualDevice.VirtualDevice sender,
            DeviceConnectionState state)
        {
            if (state != DeviceConnectionState.Connected)
            {
                return;
            }

            var allConnected = true;
            foreach (var device in devices)
            {
                if (!device.Connected)
                {
                    allConnected = false;
                    break;
                }
            }

            if (allConnected)
            {
                ChannelContainer.StopAllUnAcceptedChannels();
            }
        }

        #endregion Private Methods

        /// <summary>
        /// ObservableCollection allows duplicates, so adding the same device twice lists it twice
        /// and hooks the handler twice.
        /// </summary>
        public void AddDevice(VirtualDevice.VirtualDevice device)
        {
            devices.Add(device);
            device.DeviceConnectionStateChanged +=
                Device_DeviceConnectionStateChanged;
        }

        /// <summary>
        /// Remove deletes only the first occurrence; detaching a handler that is not attached has
        /// no effect.
        /// </summary>
        public void RemoveDevice(VirtualDevice.VirtualDevice device)
        {
            devices.Remove(device);
            device.DeviceConnectionStateChanged -=
                Device_DeviceConnectionStateChanged;
        }

        /// <summary>
        /// Devices are restarted one at a time, each reconnecting on its DedicatedChannel. That
        /// property is null for a device connected through the container, and ConnectAsync then
        /// searches the container's unused channels again.
        /// </summary>
        public async Task RestartAllDevicesAsync()
        {
            foreach (var device in devices)
            {
                await device.DisconnectAsync();
                await device.ConnectAsync(device.DedicatedChannel);
            }
        }
        
        public async Task StartAllDevicesAsync()
        {
            foreach (var device in devices)
            {
                await device.ConnectAsync(device.DedicatedChannel);
            }
        }

        /// <summary>
        /// Sequential like StartAllDevicesAsync; a device that is already Disconnected or
        /// Disconnecting returns at once from DisconnectAsync.
        /// </summary>
        public async Task StopAllDevices()
        {
            foreach (var device in devices)
            {
                await device.DisconnectAsync();
            }
        }
    }
}
