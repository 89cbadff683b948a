using System;
using System.Threading;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.Models;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IPelbedorDeviceService
    {
        /// <summary>
        /// Marks operation without a connected device.
        /// </summary>
        bool InDemoMode { get; set; }

        /// <summary>
        /// Timeouts default to null, leaving the duration to the implementation.
        /// </summary>
        Task<uint> GetOverallStepCountAsync(TimeSpan? timeout = default, CancellationToken cancellationToken = default);

        Task<DateTime> GetLastServiceDateAsync(TimeSpan? timeout = default, CancellationToken cancellationToken = default);

        Task<DateTime> GetInitialOperationDateAsync(TimeSpan? timeout = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Checks interface compatibility with the connected device.
        /// </summary>
        Task<bool> CheckCiCompatibility();

        /// <summary>
        /// Sets the value of a slider on the device
        /// </summary>
        /// <param name="sliderId ">the identifier string of the slider</param>
        /// <param name="value">the value to be written to the slider</param>
        /// <param name="onFailure">Action that is called with parameters in case the write operation fails with maximum number of 3 tries.</param>
        Task<bool> SetSliderValueAsync(string sliderId, int value, TimeSpan? timeout = default, Action<string, int?, Exception> onFailure = null);

        /// <summary>
        /// Boolean variant for on/off sliders. onFailure behaves as for the int overload.
        /// </summary>
        Task<bool> SetSliderValueAsync(string sliderId, bool value, TimeSpan? timeout = default, Action<string, int?, Exception> onFailure = null);

        /// <summary>
        /// Returns the whole Slider, while the next two methods return only its adjust value or its
        /// enabled flag.
        /// </summary>
        Task<MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model.Slider> GetSliderValueAsync(string sliderId, TimeSpan? timeout = default);

        Task<int> GetSliderAdjustAsync(string sliderId, TimeSpan? timeout = default);

        Task<bool> GetSliderEnabledValueAsync(string sliderId, TimeSpan? timeout = default);

        /// <summary>
        /// Changes the level while orthosis mode.
        /// </summary>
        /// <param name="index">New mode that has to be changed.</param>
        /// <param name="oldValue">not used.</param>
        /// <param name="onFailure">Action that is called with parameters in case the write operation fails with maximum number of 3 tries.</param>
        Task<bool> SetModeAsync(int index, int oldValue = 0, TimeSpan? timeout = default, Action<string, int?, Exception> onFailure = null);

        /// <summary>
        /// Configurates the calibration dump on the device. Configuration is required only one time when the app is launched.
        /// When it the dump is already configured, the next configuration call will just be skipped.
        /// </summary>
        Task ConfigurateCalibrationDumpAsync();

        /// <summary>
        /// Return the product name
        /// </summary>
        /// <returns></returns>
        string GetProductName();

        /// <summary>
        /// Reads the orthosis calibration state from the connected device.
        /// </summary>
        Task<ICalibrationParametersModel> ReadCalibrationStateAsync();

        /// <summary>
        /// Gets the caracteristics for an orthosis identification number (OI).
        /// This OI should be passed to SetModeAsync method to get the corresponding orthosis set up.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        Task<int> GetModeAsync(TimeSpan? timeout = default);

        /// <summary>
        /// Gets the version of the loaded ruleset.
        /// </summary>
        Task<string> GetRulesetVersionAsync();

        /// <summary>
        /// Version strings of the firmware and the embedded interface.
        /// </summary>
        Task<string> GetFwVersionAsync(TimeSpan? timeout = null);

        Task<string> GetEmbeddedInterfaceVersionAsync(TimeSpan? timeout = null);

        /// <summary>
        /// Loads the device configuration into DriverConfig.
        /// </summary>
        Task LoadConfig(TimeSpan? timeout = null, CancellationToken cancellationToken = default);

        Task<bool> DeviceProtocolAuthenticateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// These flags report progress through authentication and configuration.
        /// </summary>
        bool IsAuthenticated { get; }

        bool IsConfigured { get; }

        bool CanSendCommands { get; }

        MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model.UneDevice DriverConfig { get; set; }

        /// <summary>
        /// Combined sequence. authenticationFailed is invoked when authentication fails.
        /// </summary>
        Task<bool> AuthenticateAndLoadConfig(TimeSpan? timeout = default, CancellationToken cancellationToken = default, Action authenticationFailed = null);

        Task SetUserDataAsync(string userName, TimeSpan? timeout = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Check if mode is in safety mode
        /// </summary>
        /// <param name="modeId">the id to proof</param>
        bool IsModeSafetyMode(int modeId);

        /// <summary>
        /// index selects which XML slot is written. ConfirmXmlWrite commits the writes.
        /// </summary>
        Task<bool> WriteXmlAsync(int index, byte[] xmlData, TimeSpan? timeout = default, CancellationToken cancellationToken = default);

        Task<bool> ConfirmXmlWrite(TimeSpan? timeout = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets the ServiceStrategy Rule (Number 24)
        /// </summary>
        Task<bool> WriteServiceStrategy(byte rule, TimeSpan? timeout = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Call the EI beep function for setup beep
        /// </summary>
        /// <returns></returns>
        Task<bool> BeepForSetup();
    }
}
