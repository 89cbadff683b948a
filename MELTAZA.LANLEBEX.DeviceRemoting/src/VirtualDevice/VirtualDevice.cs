/*
 * Models one remote device reached over a channel. Connecting either starts a given dedicated
 * channel or starts every unused channel in the container, installing protocols and listening to
 * each. The first channel whose traffic this device recognises, or that opens when AutoLinkChannel
 * is set, is accepted and becomes Channel. State moves through Connecting and Connected to
 * Disconnecting and Disconnected, or to Timeout, always via OnDeviceConnectionStateChanged, which
 * also pushes the state to sub-devices. Two timers run alongside: one asks the subclass to send
 * alive commands, the other declares a timeout when no protocol event arrives within
 * AliveTimeoutInterval.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.Core.Utilities;
using MELTAZA.LANLEBEX.DeviceRemoting.Annotations;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.DeviceRemoting.ChannelContainer;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using Timer = System.Timers.Timer;

namespace MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice
{
    public class VirtualDevice : INotifyPropertyChanged
    {
        #region Fields

        private const int DEFAULT_ALIVE_TIMEOUT_INTERVAL_IN_SECONDS = 5;
        private const int DEFAULT_SEND_ALIVE_COMMAND_INTERVAL_IN_SECONDS = 1;
        /// <summary>
        /// Calls SendAliveCommand every SendAliveInterval while enabled. It is enabled by
        /// ConnectAsync, or by setting CheckAliveMethod to anything but None.
        /// </summary>
        private readonly Timer timerAlive = new Timer();
        /// <summary>
        /// Restarted by each received protocol event; if it elapses while Connected, the device
        /// moves to Timeout.
        /// </summary>
        private readonly Timer timerDeviceTimeout = new Timer();

        /// <summary>
        /// Continous leaves the alive timer running at its fixed period. WhenNeeded restarts it on
        /// each event received while connected, so alive commands follow only a quiet period.
        /// </summary>
        private CheckAliveMethod checkAliveMethod =
            CheckAliveMethod.Continous;

        private OBRelayCommand<Channel.Channel> toggleConnectionCommand;

        private OBRelayCommand<Channel.Channel> connectCommand;

        private OBRelayCommand disconnectCommand;
        /// <summary>
        /// True by default; sub-devices added through VirtualSubDeviceCollection get false.
        /// </summary>
        public bool AutoDeviceTimeoutDetection { get; set; } = true;

        private ChannelContainer.ChannelContainer container;
        private IChannel localChannel;

        private DeviceConnectionState deviceConnectionState;

        /// <summary>
        /// Channels whose ProtocolReceived is hooked to this device; emptied only by
        /// DisconnectAsync.
        /// </summary>
        private readonly List<Channel.Channel> subscribedChannels =
            new List<Channel.Channel>();

        private TimeSpan sendAliveInterval =
            TimeSpan.FromSeconds(DEFAULT_SEND_ALIVE_COMMAND_INTERVAL_IN_SECONDS);

        private TimeSpan aliveTimeoutInterval =
            TimeSpan.FromSeconds(DEFAULT_ALIVE_TIMEOUT_INTERVAL_IN_SECONDS);

        #endregion Fields

        #region Constructors

        public VirtualDevice()
        {
            SubDevices = new VirtualSubDeviceCollection(this);
            Init();
        }

        #endregion Constructors

        #region Events

        public event DeviceConnectionStateChangedEventHandler
            DeviceConnectionStateChanged;

        #endregion Events

        #region Delegates

        #endregion Delegates

        #region Event Handlers

        /// <summary>
        /// A channel leaving the container is unhooked only if this device subscribed to it.
        /// </summary>
        private void Channels_ItemRemoved(Channel.Channel channel)
        {
            if (subscribedChannels.Contains(channel))
            {
                UnsubscribeFromChannel(channel);
            }
        }

        /// <summary>
        /// While Connecting, channels added to the container later are also listened to, unless
        /// another device has already accepted them.
        /// </summary>
        private void Channels_ItemInserted(Channel.Channel channel)
        {
            if (DeviceConnectionState ==
                DeviceConnectionState.Connecting &&
                !channel.Accepted)
            {
                SubscribeToChannel(channel);
            }
        }

        /// <summary>
        /// Any active or pending connection is dropped. Otherwise a null argument falls back to
        /// DedicatedChannel, and a null DedicatedChannel makes ConnectAsync search the container's
        /// unused channels.
        /// </summary>
        private async Task ToggleConnectionAsync(Channel.Channel channel)
        {
            if (DeviceConnectionState ==
                DeviceConnectionState.Connected ||
                DeviceConnectionState ==
                DeviceConnectionState.Connecting)
            {
                await DisconnectAsync();
            }
            else if (channel == null)
            {
                if (DedicatedChannel != null)
                {
                    await ConnectAsync(DedicatedChannel);
                }
                else
                {
                    await ConnectAsync(null);
                }
            }
            else
            {
                await ConnectAsync(channel);
            }
        }

        /// <summary>
        /// The accepted channel serving this device; null until LinkChannelToDevice accepts one,
        /// and null again after DisconnectAsync.
        /// </summary>
        public IChannel Channel
        {
            get => localChannel;
            private set
            {
                localChannel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only by ConnectAsync with a channel and not cleared on disconnect, so later
        /// reconnects and alive commands keep using it.
        /// </summary>
        public Channel.Channel DedicatedChannel { get; private set; }

        #endregion Properties

        #region Protected Virtual Methods

        /// <summary>
        /// The internal hook runs before the state is stored. Then the setter propagates the state
        /// to sub-devices and raises property changes. Listeners are notified last, so they see the
        /// new state.
        /// </summary>
        protected virtual void OnDeviceConnectionStateChanged(
            DeviceConnectionState state)
        {
            OnDeviceConnectionStateInternal(state);
            DeviceConnectionState = state;
            DeviceConnectionStateChanged?.Invoke(this, state);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName]
            string propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }

        #endregion Protected Virtual Methods

        #region Public Methods

        public VirtualSubDeviceCollection SubDevices { get; }

        #endregion Public Methods

        public event PropertyChangedEventHandler PropertyChanged;

        [Obsolete("Deprecated, use ToggleConnectionAsync")]
        public OBRelayCommand<Channel.Channel> ToggleConnectionCommand =>
            toggleConnectionCommand ??= new OBRelayCommand<Channel.Channel>(
                async channel => { await ToggleConnectionAsync(channel); });

        [Obsolete("Deprecated, use ConnectAsync")]
        public OBRelayCommand<Channel.Channel> ConnectCommand =>
            connectCommand ??= new OBRelayCommand<Channel.Channel>(
                async channel => { await ConnectAsync(channel); });

        [Obsolete("Deprecated, use DisconnectAsync")]
        public OBRelayCommand DisconnectCommand =>
            disconnectCommand ??= new OBRelayCommand(
                async () => { await DisconnectAsync(); });

        public VirtualDevice ParentDevice { get; set; }

        /// <summary>
        /// Each sub-device gets the value through its setter only, so the state reaches its
        /// sub-devices in turn but its DeviceConnectionStateChanged event is not raised.
        /// </summary>
        public DeviceConnectionState DeviceConnectionState
        {
            get => deviceConnectionState;
            set
            {
                deviceConnectionState = value;

                foreach (var subDevice in SubDevices)
                {
                    subDevice.DeviceConnectionState = value;
                }

                OnPropertyChanged(nameof(DeviceConnectionState));
                OnPropertyChanged(nameof(Connected));
            }
        }

        public bool AutoLinkChannel { get; set; }

        public bool IsSubDevice { get; set; }

        /// <summary>
        /// Enables or disables the alive timer immediately, even while disconnected.
        /// </summary>
        public CheckAliveMethod CheckAliveMethod
        {
            get => checkAliveMethod;
            set
            {
                checkAliveMethod = value;
                timerAlive.Enabled = checkAliveMethod != CheckAliveMethod.None;
            }
        }

        public bool Connected =>
            deviceConnectionState == DeviceConnectionState.Connected;

        /// <summary>
        /// Moves the insert and remove handlers from the old container to the new one, so assigning
        /// the same container twice leaves a single subscription.
        /// </summary>
        public ChannelContainer.ChannelContainer ChannelContainer
        {
            get => container;
            set
            {
                if (container != null)
                {
                    container.Channels.ItemInserted -= Channels_ItemInserted;
                    container.Channels.ItemRemoved -= Channels_ItemRemoved;
                }

                container = value;

                if (container != null)
                {
                    container.Channels.ItemInserted += Channels_ItemInserted;
                    container.Channels.ItemRemoved += Channels_ItemRemoved;
                }
            }
        }

        /// <summary>
        /// Applied to the timer immediately; System.Timers.Timer throws for an interval of zero or
        /// less.
        /// </summary>
        public TimeSpan SendAliveInterval
        {
            get => sendAliveInterval;
            set
            {
                sendAliveInterval = value;
                timerAlive.Interval = sendAliveInterval.TotalMilliseconds;
                OnPropertyChanged(nameof(SendAliveInterval));
            }
        }

        public TimeSpan AliveTimeoutInterval
        {
            get => aliveTimeoutInterval;
            set
            {
                aliveTimeoutInterval = value;
                timerDeviceTimeout.Interval =
                    aliveTimeoutInterval.TotalMilliseconds;
                OnPropertyChanged(nameof(AliveTimeoutInterval));
            }
        }

        /// <summary>
        /// Unhooks protocol events from every subscribed channel except the accepted one, but
        /// leaves them in subscribedChannels so DisconnectAsync still walks them.
        /// </summary>
        private void DetachUnusedChannels()
        {
            foreach (var subscribedChannel in subscribedChannels)
            {
                if (subscribedChannel != Channel)
                {
                    subscribedChannel.ProtocolReceived -=
                        channel_ProtocolReceived;
                }
            }
        }

        protected virtual void OnDeviceConnectionStateInternal(
            DeviceConnectionState state)
        {
        }

        /// <summary>
        /// Consulted only while not connected; returning false stops the channel from being linked.
        /// </summary>
        protected virtual bool IsValidDevice(IChannel channel)
        {
            return true;
        }

        /// <summary>
        /// Runs for each event on any subscribed channel. The timers are restarted first. The event
        /// is handled only if no channel is accepted yet or it came from the accepted one. An event
        /// this device recognises from a not-yet-accepted channel links that channel. Other events
        /// on a connected device go to the sub-devices in order until one claims them. Exceptions
        /// are reported on the accepted channel, or else the event's channel, instead of reaching
        /// the raiser.
        /// </summary>
        private void channel_ProtocolReceived(object sender,
            ProtocolEvent ev)
        {
            try
            {
                if (Connected &&
                    CheckAliveMethod == CheckAliveMethod.WhenNeeded)
                {
                    timerAlive.Stop();
                    timerAlive.Start();
                }

                if (AutoDeviceTimeoutDetection)
                {
                    // Restarting pushes the deadline back by a full AliveTimeoutInterval: with 5
                    // s, an event at t=3 s moves the timeout from t=5 s to t=8 s.
                    timerDeviceTimeout.Stop();
                    timerDeviceTimeout.Start();
                }

                if (Channel == null || ev.Channel == Channel)
                {
                    if (OnProtocolReceived(ev))
                    {
                        // Found protocol in Me, therefore no need to
                        // search in subdevices.
                        if (ev.Channel != Channel)
                        {
                            LinkChannelToDevice(ev.Channel);
                        }
                    }
                    else if (Connected)
                    {
                        foreach (var subDevice in SubDevices)
                        {
                            // Stop loop when protocol is found.
                            if (subDevice.OnProtocolReceived(ev))
                            {
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                var targetChannel = Channel ?? ev.Channel;
                if (targetChannel != null)
                {
                    var ce = new ChannelException
                    {
                        RaisingChannel = targetChannel,
                        SourceException = ex
                    };
                    targetChannel.RaiseChannelException(ce);
                }
            }
        }

        /// <summary>
        /// Validation is skipped when already connected. If the device already holds an open
        /// channel but is not connected, only Connected is raised, since the next block needs
        /// Channel to be null. A channel is accepted only when nobody has accepted it and the
        /// device has none. Its status then goes to Channel_StatusChange instead of the dedicated
        /// channel's connecting handler, the state becomes Connected, other channels stop
        /// delivering events, and sub-devices share the channel.
        /// </summary>
        protected void LinkChannelToDevice(IChannel channel)
        {
            if (!Connected)
            {
                if (!IsValidDevice(channel))
                {
                    return;
                }
            }
            
            if (!Connected && Channel != null && Channel.SourceStatus == DataSourceStatus.Open)
            {
                // Since the virtual device in the CH9329 case can be established over other transport channels
                // than the main channel, the status notification is sent manually. 
                OnDeviceConnectionStateChanged(DeviceConnectionState
                        .Connected);
            }
            
            if (!channel.Accepted &&
                Channel == null)
            {
                // When channel from ALIVE
                if (DedicatedChannel != null)
                {
                    DedicatedChannel.StatusChange -=
                        DedicatedChannelWhileConnecting_StatusChange;
                }

                Channel = channel;
                Channel.StatusChange += Channel_StatusChange;
                Channel.Accepted = true;

                OnDeviceConnectionStateChanged(DeviceConnectionState
                        .Connected);
                DetachUnusedChannels();

                foreach (VirtualDevice subDevice in SubDevices)
                {
                    subDevice.Channel = Channel;
                }
            }
        }

        /// <summary>
        /// Watches the accepted channel. An Open status may link again, and Closed or Lost while
        /// Connected or Disconnecting calls DisconnectAsync, which returns at once if the device is
        /// already Disconnecting.
        /// </summary>
        private async void Channel_StatusChange(Channel.Channel channel,
            ChannelStatusChange status)
        {
            if (AutoLinkChannel && status.SourceStatus == DataSourceStatus.Open)
            {
                LinkChannelToDevice(channel);
            }

            if (DeviceConnectionState == DeviceConnectionState.Disconnecting ||
                DeviceConnectionState == DeviceConnectionState.Connected)
            {
                if (status.SourceStatus == DataSourceStatus.Closed ||
                    status.SourceStatus == DataSourceStatus.Lost)
                {
                    await DisconnectAsync();
                }
            }
        }

        private void timerDeviceTimeout_Elapsed(object sender,
            EventArgs e)
        {
            TerminateConnectionAfterTimeout();
        }

        /// <summary>
        /// Only a connected device times out: the timer is stopped, the channel reset and the state
        /// set to Timeout. Channel and subscriptions stay in place, and a later DisconnectAsync
        /// still runs, since only Disconnected and Disconnecting make it return early.
        /// </summary>
        private void TerminateConnectionAfterTimeout()
        {
            if (Connected)
            {
                timerDeviceTimeout.Enabled = false;
                if (Channel != null)
                {
                    Channel.ResetChannel();
                }

                OnDeviceConnectionStateChanged(DeviceConnectionState.Timeout);
            }
        }

        private void timerAlive_Elapsed(object sender, EventArgs e)
        {
            SendAliveCommand();
        }

        /// <summary>
        /// Alive commands go to the dedicated channel if one was given. Otherwise they go to the
        /// accepted channel or, before acceptance, to every started unused channel in the
        /// container, so whichever channel answers can be recognised and linked.
        /// </summary>
        private void SendAliveCommand()
        {
            if (DedicatedChannel != null)
            {
                OnSendAliveCommand(DedicatedChannel);
            }
            else
            {
                if (Channel == null)
                {
                    foreach (var channel in
                        ChannelContainer.UnusedChannels)
                    {
                        if (channel.ChannelStatus == ChannelStatus.Started)
                        {
                            OnSendAliveCommand(channel);
                        }
                    }
                }
                else
                {
                    OnSendAliveCommand(Channel);
                }
            }
        }

        protected virtual void OnSendAliveCommand(IChannel channel)
        {
        }

        protected virtual bool OnProtocolReceived(ProtocolEvent ev)
        {
            return false;
        }

        /// <summary>
        /// Copies the default intervals onto both timers and hooks their Elapsed events. Neither
        /// timer is enabled here, because the checkAliveMethod field initializer bypasses the
        /// property setter.
        /// </summary>
        private void Init()
        {
            timerAlive.Interval = sendAliveInterval.TotalMilliseconds;
            timerAlive.Elapsed += timerAlive_Elapsed;
            timerDeviceTimeout.Elapsed += timerDeviceTimeout_Elapsed;
            timerDeviceTimeout.Interval =
                aliveTimeoutInterval.TotalMilliseconds;
        }

        /// <summary>
        /// Returns at once while Connected or Connecting. Example: ConnectAsync(ch) with ch not yet
        /// accepted stores ch as DedicatedChannel, installs protocols, hooks its events and starts
        /// it; with null, every unused container channel is started instead. Timers are enabled
        /// only after the channels have started.
        /// </summary>
        public async Task ConnectAsync(Channel.Channel channel = null)
        {
            if (DeviceConnectionState ==
                DeviceConnectionState.Connected ||
                DeviceConnectionState ==
                DeviceConnectionState.Connecting)
            {
                return;
            }

            OnDeviceConnectionStateChanged(DeviceConnectionState
                .Connecting);

            if (channel != null)
            {
                // An accepted channel belongs to another device. The error is raised on it, neither
                // the channel nor the timers are started, and the device is Disconnected again.
                if (channel.Accepted)
                {
                    channel.RaiseChannelException(new ChannelException(){
                        RaisingChannel = channel,
                        SourceException = new Exception("Channel already in use by another device.")
                    });
                    OnDeviceConnectionStateChanged(DeviceConnectionState
                        .Disconnected);
                    return;
                }

                DedicatedChannel = channel;
                SubscribeToChannel(channel);
                channel.StatusChange +=
                    DedicatedChannelWhileConnecting_StatusChange;
                await channel.StartAsync();
            }
            else
            {
                await SubscribeToUnusedChannelsFromChannelContainer();
            }

            // AutoDeviceTimeoutDetection false leaves timeout detection off, and CheckAliveMethod
            // None leaves alive polling off.
            timerDeviceTimeout.Enabled = AutoDeviceTimeoutDetection;
            timerAlive.Enabled =
                CheckAliveMethod != CheckAliveMethod.None;
        }

        /// <summary>
        /// Hooked on the dedicated channel until it is accepted or the device disconnects. An Open
        /// status may link the channel, and any status other than Open, Opening or Available aborts
        /// through DisconnectAsync.
        /// </summary>
        private async void
            DedicatedChannelWhileConnecting_StatusChange
            (Channel.Channel channel, ChannelStatusChange status)
        {
            if (AutoLinkChannel && status.SourceStatus == DataSourceStatus.Open)
            {
                LinkChannelToDevice(channel);
            }

            if (status.SourceStatus != DataSourceStatus.Open &&
                status.SourceStatus != DataSourceStatus.Opening &&
                status.SourceStatus != DataSourceStatus.Available)
            {
                await DisconnectAsync();
            }
        }

        /// <summary>
        /// Needs ChannelContainer to be set. Each channel is subscribed before it is started, and
        /// the channels are started one after another.
        /// </summary>
        private async Task
            SubscribeToUnusedChannelsFromChannelContainer()
        {
            var channels = ChannelContainer.UnusedChannels;

            foreach (var channel in channels)
            {
                SubscribeToChannel(channel);
                await channel.StartAsync();
            }
        }

        /// <summary>
        /// Installs the subclass protocols before hooking events and recording the channel.
        /// </summary>
        private void SubscribeToChannel(Channel.Channel channel)
        {
            InitializeProtocols(channel);
            channel.ProtocolReceived += channel_ProtocolReceived;
            subscribedChannels.Add(channel);
        }

        private void
            UnsubscribeFromChannel(Channel.Channel channel)
        {
            channel.ProtocolReceived -= channel_ProtocolReceived;
            subscribedChannels.Remove(channel);
        }

        /// <summary>
        /// Stops both timers, the accepted channel and the dedicated channel, then unhooks every
        /// subscribed channel. Container channels started while searching are unhooked here but not
        /// stopped. Calls arriving while this runs see Disconnecting and return early.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (DeviceConnectionState == DeviceConnectionState.Disconnected ||
                DeviceConnectionState == DeviceConnectionState.Disconnecting)
            {
                return;
            }

            OnDeviceConnectionStateChanged(DeviceConnectionState
                .Disconnecting);

            timerDeviceTimeout.Enabled = false;
            timerAlive.Enabled = false;

            if (Channel != null)
            {
                // The handler is detached before stopping, so the status raised by StopAsync does
                // not reach Channel_StatusChange.
                Channel.StatusChange -= Channel_StatusChange;
                await Channel.StopAsync();
                Channel = null;
            }

            if (DedicatedChannel != null)
            {
                DedicatedChannel.StatusChange -=
                    DedicatedChannelWhileConnecting_StatusChange;
                await DedicatedChannel.StopAsync();
            }

            // Removing index 0 until the list is empty avoids changing the list while enumerating
            // it.
            while (subscribedChannels.Count > 0)
            {
                UnsubscribeFromChannel(subscribedChannels[0]);
            }

            OnDeviceConnectionStateChanged(DeviceConnectionState
                .Disconnected);
        }

        /// <summary>
        /// Called for each channel this device subscribes to, before its events are hooked.
        /// </summary>
        public virtual void InitializeProtocols(Channel.Channel channel)
        {
        }
    }
}
