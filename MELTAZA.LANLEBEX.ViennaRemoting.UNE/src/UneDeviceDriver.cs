/*
 * Drives a UNE device over the Vienna protocol. Each public operation builds a device command and
 * hands it to Send, which chains it behind every earlier command through the shared queue task, so
 * commands go out one after another. Run sends the command's code and parameter and marks it
 * outstanding; the constructor routes each received protocol event to that command, which
 * completes its own task. Ruleset-dependent commands take their code and timeout from
 * DriverConfig, which is filled by LoadDeviceConfigAsync from three XML files read off the device,
 * or by SetDeviceConfigFromXML from strings. IsAuthenticated is set by a successful authentication
 * and cleared when the connection leaves the Connected state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.DeviceRemoting.Commands;
using MELTAZA.LANLEBEX.DeviceRemoting.ViennaRemoting;
using MELTAZA.LANLEBEX.DeviceRemoting.VirtualDevice;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE
{
    /// <summary>
    /// The driver of a UNE device. Commands go out one at a time: the next is sent only when the
    /// previous one has its answer, timed out or was cancelled, and each Vienna event goes to the
    /// command that is outstanding. Where a caller gives no timeout, the ruleset's timeout of the
    /// command is used, else 3 s.
    /// </summary>
    public class UneDeviceDriver : ViennaDevice, IUneDeviceDriver
    {
        /// <summary>
        /// Command code sent by AuthenticateAsync, together with the password bytes as its
        /// parameter.
        /// </summary>
        private const string AUTHENTICATE = "bf";
        /// <summary>
        /// The XML indexes go out as the first parameter byte of each read; index 2 also switches
        /// the command code to READ_XML3.
        /// </summary>
        private const byte XML1_INDEX = 0;
        private const byte XML2_INDEX = 1;
        private const byte SLIDERS_INDEX = 2;

        /// <summary>The timeout of a command that neither the caller nor the ruleset times.</summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Guards the swap of queue, so two callers racing into Send each chain behind a distinct
        /// predecessor rather than both behind the same one.
        /// </summary>
        private readonly object queueLock = new object();
        /// <summary>
        /// Tail of the command chain: a task that completes when the last queued command has
        /// finished. It starts completed, so the first command is sent at once.
        /// </summary>
        private Task queue = Task.CompletedTask;
        /// <summary>
        /// The command whose answer is awaited; protocol events that arrive while it is null are
        /// dropped.
        /// </summary>
        private IDeviceCommand outstanding;

        public UneDeviceDriver()
        {
            // Every Vienna event goes to whichever command is outstanding; the command itself
            // decides whether the event answers it.
            ViennaProtocolReceived += ev => outstanding?.OnProtocolEventReceived(ev);
        }

        public UneDevice DriverConfig { get; set; }

        public bool IsAuthenticated { get; private set; }

        public bool MuteStateSupportedByDevice => DriverConfig?.MuteState != null;

        public bool HeelheightStateSupportedByDevice => DriverConfig?.HeelheightState != null;

        public bool BluetoothEnabledSupportedByDevice => DriverConfig?.BluetoothToggleState != null;

        /// <summary>
        /// Mode returns null for an unknown index or a missing config, so both checks give false
        /// rather than throwing.
        /// </summary>
        public bool MuteStateSupportedByMode(int modeIndex) => Mode(modeIndex)?.Mute == true;

        public bool SleepModeSupportedByMode(int modeIndex) => Mode(modeIndex)?.DeepSleep == true;

        public Task<bool> AuthenticateAsync(byte[] password, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new AuthenticateDeviceCommand(AUTHENTICATE, password, timeout ?? DefaultTimeout, cancellationToken, () => IsAuthenticated = true));

        public Task<byte[]> RequestPasswordAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new RequestPasswordDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<int> GetBatteryPercentageAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetBatteryPercentageDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<DeviceChargingCommandResult> GetDeviceChargingAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetDeviceChargingDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<string> FirmwareVersionReadAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetFirmwareVersionDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<string> RulesetVersionReadAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetRulesetVersionDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<string> GetEmbeddedInterfaceVersion(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetEmbeddedInterfaceVersionDeviceCommand(CommandCodes.INFO_INTERFACE, null, timeout ?? DefaultTimeout, cancellationToken));

        public Task<DateTime> ServiceDateReadAsync(ServiceDate serviceDate, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetServiceDateDeviceCommand(serviceDate, timeout ?? DefaultTimeout, cancellationToken));

        /// <summary>
        /// Same command as ServiceDateReadAsync, fixed to ServiceDate.NextService.
        /// </summary>
        public Task<DateTime> NextServiceDateReadAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            ServiceDateReadAsync(ServiceDate.NextService, timeout, cancellationToken);

        public Task<int> GetRemoteXmlCount(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetRemoteXmlCount(timeout ?? DefaultTimeout, cancellationToken));

        public Task<byte> GetSleepModeCodeAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetSleepModeCodeDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<bool> ActivateSleepModeAsync(byte sleepModeCode, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new ActivateSleepModeDeviceCommand(sleepModeCode, timeout ?? DefaultTimeout, cancellationToken));

        public Task<bool> DeactivateBluetoothAfterLostConnection(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new DeactivateBluetoothDeviceCommand(timeout ?? DefaultTimeout, cancellationToken));

        public Task<bool> BeepForSetup(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new BeepCommand(BeepCommand.BeepType.Setup, timeout ?? DefaultTimeout, cancellationToken));

        public Task<bool> SetModeAsync(int index, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Config() runs before Send, so with no config loaded the call throws
            // DeviceConfigMissingException directly instead of returning a faulted task.
            var cmd = Config().ModesSwitchCmd;
            // The cast keeps only the low 8 bits, e.g. index 300 is sent as 44, so mode indexes
            // are expected to lie in 0–255.
            return Send(() => new StandardBooleanDeviceCommand(cmd.Cmd, new[] { (byte)index }, timeout ?? Default(cmd), cancellationToken));
        }

        public Task<int> GetModeAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = Config().ModesGetCmd;
            return Send(() => new GetModeDeviceCommand(cmd.Cmd, null, timeout ?? Default(cmd), cancellationToken));
        }

        public Task<int> GetSliderActualAsync(Slider slider, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = Config().SlidersGetActualCmd;
            return Send(() => new GetSliderActualDeviceCommand(cmd.Cmd, slider, timeout ?? Default(cmd), cancellationToken));
        }

        public Task<bool> GetSliderAdjustmentAsync(Slider slider, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = Config().SlidersGetAdjustCmd;
            return Send(() => new GetSliderAdjustmentDeviceCommand(cmd.Cmd, slider, timeout ?? Default(cmd), cancellationToken));
        }

        public Task<bool> SetSliderAdjustmentAsync(Slider slider, int value, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = Config().SlidersSetAdjustCmd;
            return Send(() => new SetSliderAdjustmentDeviceCommand(cmd.Cmd, slider, value, timeout ?? Default(cmd), cancellationToken));
        }

        /// <summary>
        /// Here the GetCmd is only read inside the factory, once the command's turn comes, and its
        /// ruleset timeout is used when the caller gives none.
        /// </summary>
        public Task<bool> GetStatusValueAsync(State state, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new GetStatusValueDeviceCommand(state, timeout ?? Default(state.GetCmd), cancellationToken));

        public Task<bool> ResetStatusValueAsync(State state, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            Send(() => new StandardBooleanDeviceCommand(state.ResetCmd.Cmd, state.ResetCmd.Parameter, timeout ?? Default(state.ResetCmd), cancellationToken));

        public Task<bool> GetMuteStateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = Config().MuteState.GetCmd;
            return Send(() => new GetMuteStateDeviceCommand(cmd.Cmd, cmd.Parameter, timeout ?? Default(cmd), cancellationToken));
        }

        public Task<bool> GetBluetoothEnabledAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = Config().BluetoothToggleState.GetCmd;
            return Send(() => new GetBluetoothEnabledDeviceCommand(cmd.Cmd, cmd.Parameter, timeout ?? Default(cmd), cancellationToken));
        }

        /// <summary>
        /// A toggle is the state's reset command; it needs a config, and that config must define
        /// MuteState.
        /// </summary>
        public Task<bool> ToggleMuteStateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            ResetStatusValueAsync(Config().MuteState, timeout, cancellationToken);

        public Task<bool> ToggleBluetoothEnabledAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            ResetStatusValueAsync(Config().BluetoothToggleState, timeout, cancellationToken);

        public Task<bool> ToggleHeelheightStateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken)) =>
            ResetStatusValueAsync(Config().HeelheightState, timeout, cancellationToken);

        /// <summary>
        /// Reads XML1, XML2 and the sliders XML in chunks, each from the offset after the last,
        /// until the device returns an empty chunk; progress goes from 0 to 100 as the files arrive.
        /// </summary>
        public async Task<UneDevice> LoadDeviceConfigAsync(Action<double> progress, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var files = new List<byte[]>();
            foreach (var index in new[] { XML1_INDEX, XML2_INDEX, SLIDERS_INDEX })
            {
                var file = new List<byte>();
                while (true)
                {
                    // The offset is the byte count read so far, as a 16-bit value in the machine's
                    // byte order. On a little-endian host, after 512 bytes it goes out as 0x00,
                    // 0x02.
                    var offset = BitConverter.GetBytes((ushort)file.Count);
                    // Each chunk is a separate queued command, so other callers' commands may run
                    // between the chunks of one file.
                    var chunk = await Send(() => new GetXmlDeviceCommand(index == SLIDERS_INDEX ? CommandCodes.READ_XML3 : CommandCodes.READ_XML12,
                        new[] { index, offset[0], offset[1] }, timeout ?? DefaultTimeout, cancellationToken));
                    // An empty chunk marks the end of a file. If the very first chunk is empty,
                    // the file is stored as an empty array.
                    if (chunk.Length == 0)
                    {
                        break;
                    }

                    file.AddRange(chunk);
                }

                files.Add(file.ToArray());
                // Reports once per completed file: about 33.3, 66.7, then 100.
                progress?.Invoke(100.0 * files.Count / 3);
            }

            // files[0] to files[2] are XML1, XML2 and the sliders XML, in the order of the index
            // array above.
            DriverConfig = XmlParser.CreateFromXml(files[0], files[1], files[2]);
            return DriverConfig;
        }

        public UneDevice SetDeviceConfigFromXML(string xml1, string xml2, string xmlSliders)
        {
            DriverConfig = XmlParser.CreateFromXml(xml1, xml2, xmlSliders);
            return DriverConfig;
        }

        /// <summary>
        /// Queues the command; it is sent once every command queued before it has finished.
        /// </summary>
        protected void SendSynced(IDeviceCommand command)
        {
            // Unlike Send, nothing waits for this command, and its timeout is not converted to
            // DeviceCommandTimeoutException.
            lock (queueLock)
            {
                // ContinueWith runs Run whether the previous command succeeded, failed or was
                // cancelled. Unwrap makes queue wait for the command's own completion, not just
                // for the start of Run.
                queue = queue.ContinueWith(_ => Run(command)).Unwrap();
            }
        }

        protected override void OnDeviceConnectionStateChanged(DeviceConnectionState state)
        {
            if (state != DeviceConnectionState.Connected)
            {
                // Any state other than Connected, including connecting, drops the authentication,
                // so a new link has to authenticate again.
                IsAuthenticated = false;
            }

            base.OnDeviceConnectionStateChanged(state);
        }

        /// <summary>
        /// Makes the command with <paramref name="create"/> once every command queued before it
        /// has finished, so that its timeout counts from its sending; a timeout faults the task
        /// with <see cref="DeviceCommandTimeoutException"/>.
        /// </summary>
        private async Task<T> Send<T>(Func<DeviceCommand<T>> create)
        {
            // RunContinuationsAsynchronously stops the next waiting command from running inline
            // inside SetResult in the finally block below.
            var turn = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Task previous;
            lock (queueLock)
            {
                // Takes the current tail and puts this call's turn in its place. The next caller
                // then waits for turn, which is set only in the finally block.
                previous = queue;
                queue = turn.Task;
            }

            // The previous task is a turn that is only ever set to a result, so this await does
            // not throw because an earlier command failed.
            await previous.ConfigureAwait(false);
            try
            {
                // The command is created only now, so a timeout that starts with the command does
                // not include the time spent waiting in the queue.
                var command = create();
                // Run's task comes from ContinueWith and completes even when the command faults;
                // the command's own result or fault surfaces on the next line.
                await Run(command).ConfigureAwait(false);
                return await command.Task.ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                throw new DeviceCommandTimeoutException();
            }
            finally
            {
                // Runs on success, fault and cancellation alike, so one failed command never
                // stalls the commands queued after it.
                turn.SetResult(true);
            }
        }

        private Task Run(IDeviceCommand command)
        {
            // Task is looked up by reflection because IDeviceCommand carries no typed task; the
            // property of the command's runtime type is read.
            var done = (Task)command.GetType().GetProperty(nameof(DeviceCommand<object>.Task)).GetValue(command);
            // A command that is already finished, for example cancelled before its turn, is not
            // sent, and the command is not marked outstanding.
            if (command.Finished)
            {
                return Task.CompletedTask;
            }

            outstanding = command;
            SendCommand(command.Command, command.Parameter);
            // The compare-exchange clears outstanding only if it still holds this command, so it
            // does not wipe out a command that has since taken its place.
            return done.ContinueWith(_ => Interlocked.CompareExchange(ref outstanding, null, command));
        }

        private UneDevice Config() => DriverConfig ?? throw new DeviceConfigMissingException();

        private Mode Mode(int index) =>
            DriverConfig?.Modes != null && DriverConfig.Modes.TryGetValue(index, out var mode) ? mode : null;

        /// <summary>
        /// A null command or a Timeout of 0 or less falls back to 3 s; a Timeout of 500 gives 0.5
        /// s.
        /// </summary>
        private static TimeSpan Default(Command command) =>
            command != null && command.Timeout > 0 ? TimeSpan.FromMilliseconds(command.Timeout) : DefaultTimeout;
    }
}
