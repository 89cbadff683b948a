using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE
{
    //Note: This is the standard device driver interface for the UNE/Meridium. The AdminDeviceDriver has MehtodsThat will do changes to the device, and these changes may become irreversible! 

    public interface IUneDeviceDriver
    {
        /// <summary>Device configuration</summary>
        UneDevice DriverConfig { get; set; }

        /// <summary>Indicating that the mute state delivered by the device is subject to the selected mode</summary>
        bool MuteStateSupportedByDevice { get; }

        /// <summary>Indicating that the device will report a different mute state based on the selected mode</summary>
        bool MuteStateSupportedByMode(int modeIndex);

        /// <summary>Indicating that the device has recognized that it has been authenticated properly.</summary>
        bool IsAuthenticated { get; }


        /// <summary>Indicating that the device reports the Heelheight state.</summary>
        bool HeelheightStateSupportedByDevice { get; }

        /// <summary>Indicating that the device delivers Bluetooth State Information</summary>
        bool BluetoothEnabledSupportedByDevice { get; }


        /// <summary>
        /// Reports whether the mode at the given index supports sleep mode; it does not contact the
        /// device.
        /// </summary>
        bool SleepModeSupportedByMode(int modeIndex);

        /// <summary>Authenticates this application/user for use.</summary>
        /// <param name="password">The password to be used with the comand.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the authentication was successful, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> AuthenticateAsync(byte[] password, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the battery charge level in percent (0 - 100).</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The battery charge level</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<int> GetBatteryPercentageAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the slider setup values of the device.</summary>
        /// <param name="slider">The slider to retrieve information on.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the slider setup was read, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> GetSliderAdjustmentAsync(Slider slider, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Returns the current device slider values.</summary>
        /// <param name="slider">The slider to read from</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>Slider current value</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<int> GetSliderActualAsync(Slider slider, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Reads the firmware information from the device.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The firmware information.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<string> FirmwareVersionReadAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the specified service date.</summary>
        /// <param name="serviceDate">The <see cref="ServiceDate"/> that should be read.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The value for the specified service.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<DateTime> ServiceDateReadAsync(ServiceDate serviceDate, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the next service date.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The next service date.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<DateTime> NextServiceDateReadAsync(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));


        /// <summary>Gets the embedded interface version.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The embedded interface version.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<string> GetEmbeddedInterfaceVersion(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Reads the ruleset version from the device.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The ruleset version.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<string> RulesetVersionReadAsync(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the configured mode.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The current mode.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        Task<int> GetModeAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the mute state.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the mute state is activated, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        Task<bool> GetMuteStateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the status value.</summary>
        /// <param name="state">The status of the service mebu</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        /// The status value.
        /// </returns>
        Task<bool> GetStatusValueAsync(State state, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the raw bytes from the device reply, which can be passed to AuthenticateAsync.
        /// </summary>
        Task<byte[]> RequestPasswordAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Returns whether the device accepted the reset for the given state.
        /// </summary>
        Task<bool> ResetStatusValueAsync(State state, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Loads the general device configuration.</summary>
        /// <param name="progress">Receives progress information in the range of [0.0 (start)...100.0 (ready)]</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The general device configuration</returns>
        Task<UneDevice> LoadDeviceConfigAsync(Action<double> progress, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Set the Device Config from recent xmls</summary>
        /// <param name="xml1">first Xml</param>
        /// <param name="xml2">second Xml</param>
        /// <param name="xmlSliders">Sliders Xml</param>
        /// <returns>Modified Device Config</returns>

        UneDevice SetDeviceConfigFromXML(String xml1, String xml2, String xmlSliders);


        /// <summary>Activates the mode with the specified index.</summary>
        /// <param name="index">The index of the mode to activate.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the settings were successfully activated, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> SetModeAsync(int index, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Sets the slider setup values on the device.</summary>
        /// <param name="slider">The slider to setup.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the slider was successfully set, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> SetSliderAdjustmentAsync(Slider slider, int value, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Activates the sleep mode described by the specified code.</summary>
        /// <param name="sleepModeCode">The sleep mode code.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the sleep code was successfully activated, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> ActivateSleepModeAsync(byte sleepModeCode, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the sleep mode code</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The sleep mode code.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<byte> GetSleepModeCodeAsync(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Toggles the heelheight state.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the heelheight state was toggled, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> ToggleHeelheightStateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Toggles the mute state.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the mute state was toggled, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> ToggleMuteStateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Toggles the bluetooth state.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the Bluetooth state was toggled, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> ToggleBluetoothEnabledAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the Bluetooth state.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> if the bluetooth state is activated, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> GetBluetoothEnabledAsync(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Configures the device to deactivate the bluetooth connection after the connection was shut down.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>
        ///   <c>true</c> once the bluetooth connection deactivation was configured, otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<bool> DeactivateBluetoothAfterLostConnection(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Gets the remote XML count out of the boards RTDB.
        /// </summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The remote xml count.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<int> GetRemoteXmlCount(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));


        /// <summary>Gets the charging direction of the device.</summary>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <returns>The device charging state.</returns>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<DeviceChargingCommandResult> GetDeviceChargingAsync(TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns whether the device acknowledged the beep request.
        /// </summary>
        Task<bool> BeepForSetup(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
