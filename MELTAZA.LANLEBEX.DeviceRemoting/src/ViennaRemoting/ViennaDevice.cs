/*
 * Specialises the authenticating device with two protocols installed on each channel it subscribes
 * to, the Vienna protocol and a basic protocol, only one of which is switched on by this class at
 * a time. While simple authentication is supported and not yet passed, the basic protocol is the
 * enabled one. A successful SendPinAsync or SendTokenAsync switches the channel to the Vienna
 * protocol, and any connection state change clears the authenticated flag again. Vienna protocol
 * events are surfaced through ViennaProtocolReceived, and SendCommand writes through the Vienna
 * protocol of the current channel.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting.Authentication;
using MELTAZA.LANLEBEX.DeviceRemoting.Channel;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling;
using MELTAZA.LANLEBEX.DeviceRemoting.ProtocolHandling.BasicProtocol;
using MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice;

namespace MELTAZA.LANLEBEX.DeviceRemoting.ViennaRemoting
{
    public class ViennaDevice : AuthenticatingDevice, IViennaDevice
    {
        #region Variables

        private bool supportsSimpleAuthentication;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Vienna devices turn off alive polling and timeout detection by default, and link to the
        /// first subscribed channel that reports Open.
        /// </summary>
        public ViennaDevice()
        {
            CheckAliveMethod = CheckAliveMethod.None;
            AutoDeviceTimeoutDetection = false;
            AutoLinkChannel = true;
        }

        #endregion Constructors

        #region Delegates

        public delegate void ProtocolEventReceivedDelegate(
            ViennaProtocolEvent protocol);

        #endregion Delegates

        #region Events

        public event ProtocolEventReceivedDelegate ViennaProtocolReceived;

        #endregion Events

        #region Properties
        /// <summary>
        /// Switches which protocol is enabled on the current channel, but only before
        /// authentication; once authenticated, the Vienna protocol stays enabled whatever this is
        /// set to. Without a channel, the value is only stored and applied later by
        /// InitializeProtocols.
        /// </summary>
        public bool SupportsSimpleAuthentication
        {
            get => supportsSimpleAuthentication;
            set
            {
                supportsSimpleAuthentication = value;
                if (Channel != null && !IsSimpleAuthenticated)
                {
                    Channel.Protocols["VIENNAPROTOCOL"].Enabled = !value;
                    Channel.Protocols["BASICPROTOCOL"].Enabled = value;
                }
            }
        }

        /// <summary>
        /// Counts failed PIN attempts: increased on each Failed result from SendPinAsync and reset
        /// to zero by a Success. Token attempts never change it.
        /// </summary>
        public int FailedSimpleAuthentications { get; private set; } = 0;
        /// <summary>
        /// Cleared on every connection state change, so each new connection has to authenticate
        /// again.
        /// </summary>
        public bool IsSimpleAuthenticated { get; private set; } = false;

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// The 3000 ms WhenAny bound throws TimeoutException if the authenticator has not finished.
        /// Each Failed result is counted, and a Success authenticates and resets the count.
        /// </summary>
        public async Task<AuthenticationResult>
            SendPinAsync(string key)
        {
            // A new authenticator is created per call; its own 3000 argument is paired with the
            // outer 3000 ms delay below.
            var simpleAuthenticator =
                new SimpleAuthenticator(this);
            var authTask =
                simpleAuthenticator.AuthenticateAsync(key, false, 3000);

            AuthenticationResult result;
            // WhenAny returns whichever task finished first. Comparing by reference tells whether
            // it was the authenticator, whose result is then awaited; that await also rethrows the
            // authenticator's exception if it faulted.
            if (ReferenceEquals(authTask, await Task.WhenAny(authTask,
                Task.Delay(3000))))
            {
                result = await authTask;
            }
            else
            {
                throw new TimeoutException();
            }

            // Results other than Failed or Success leave both the counter and the authentication
            // state unchanged.
            if (result.Result == AuthenticationResultType.Failed)
            {
                FailedSimpleAuthentications++;
            }
            else if (result.Result == AuthenticationResultType.Success)
            {
                SetAuthenticated();
                FailedSimpleAuthentications = 0;
            }

            return result;
        }

        /// <summary>
        /// Uses the same bounded wait as SendPinAsync, but passes true to the authenticator and
        /// does not count failures.
        /// </summary>
        public async Task<AuthenticationResult> SendTokenAsync(
            byte[] token)
        {
            var simpleAuthenticator =
                new SimpleAuthenticator(this);
            var authTask =
                simpleAuthenticator.AuthenticateAsync(token, true, 3000);

            AuthenticationResult result;
            if (ReferenceEquals(authTask, await Task.WhenAny(authTask,
                Task.Delay(3000))))
            {
                result = await authTask;
            }
            else
            {
                throw new TimeoutException();
            }

            // Only Success changes state here; any other result is just returned.
            if (result.Result == AuthenticationResultType.Success)
            {
                SetAuthenticated();
            }

            return result;
        }

        /// <summary>
        /// Adds both protocols with opposite Enabled flags taken from supportsSimpleAuthentication.
        /// Any exception while adding is swallowed, so a failure on the second Add leaves only the
        /// Vienna protocol on the channel.
        /// </summary>
        public override void InitializeProtocols(Channel.Channel channel)
        {
            try
            {
                var viennaProtocol = new ViennaProtocol()
                {
                    Enabled = !supportsSimpleAuthentication
                };
                channel.Protocols.Add(viennaProtocol);

                var basicProtocol = new BasicProtocol()
                {
                    Enabled = supportsSimpleAuthentication
                };
                channel.Protocols.Add(basicProtocol);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Returns false only when there is no current channel. Otherwise the protocol stored under
        /// the Vienna key is cast to ViennaProtocol and used to send.
        /// </summary>
        public bool SendCommand(string cmd)
        {
            if (Channel == null)
            {
                return false;
            }

            ((ViennaProtocol)Channel.Protocols["VIENNAPROTOCOL"])
                .Send(cmd);
            return true;
        }

        public bool SendCommand(string cmd, byte[] parameter)
        {
            if (Channel == null)
            {
                return false;
            }

            // The ASCII command bytes are followed directly by the raw parameter bytes, because
            // BinaryWriter.Write(byte[]) adds no length prefix or separator. A null parameter
            // sends the command alone.
            var buff = AsciiEncoding.GetBytes(cmd);
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(buff);
            if (parameter != null)
            {
                writer.Write(parameter);
            }

            ((ViennaProtocol)Channel.Protocols["VIENNAPROTOCOL"])
                .Send(stream);

            return true;
        }
        #endregion Public Methods

        /// <summary>
        /// Clears the authenticated flag before handing the state to the base implementation, so
        /// anything the base notifies already sees IsSimpleAuthenticated as false.
        /// </summary>
        protected override void OnDeviceConnectionStateChanged(
            DeviceConnectionState state)
        {
            IsSimpleAuthenticated = false;
            base.OnDeviceConnectionStateChanged(state);
        }

        /// <summary>
        /// Vienna events are consumed here and reported as handled, which keeps VirtualDevice from
        /// offering them to sub-devices; all other events go to the base class.
        /// </summary>
        protected override bool OnProtocolReceived(ProtocolEvent ev)
        {
            if (ev is ViennaProtocolEvent viennaEvent)
            {
                ViennaProtocolReceived?.Invoke(viennaEvent);
                return true;
            }

            return base.OnProtocolReceived(ev);
        }

        /// <summary>
        /// Needs a current channel; it is reached only after an authenticator returned Success, and
        /// switches that channel from the basic to the Vienna protocol.
        /// </summary>
        private void SetAuthenticated()
        {
            IsSimpleAuthenticated = true;
            Channel.Protocols["VIENNAPROTOCOL"].Enabled = true;
            Channel.Protocols["BASICPROTOCOL"].Enabled = false;
        }
    }
}
