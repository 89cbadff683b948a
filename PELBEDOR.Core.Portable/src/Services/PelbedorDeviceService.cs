/*
 * Wraps a UNE device driver with the app's rules for sliders, modes, versions, calibration dumps,
 * service dates and configuration loading. The expected sequence is AuthenticateAndLoadConfig: it
 * requests a password, authenticates, then loads the device XML. Slider lookups read the driver's
 * DriverConfig, so they need that configuration loaded first. While InDemoMode is set, many calls
 * return fixed values without touching the device, and the configuration comes from embedded XML
 * resources. Several calls use the TimeOut property when no timeout is passed. Failures are
 * reported to App Center and then, depending on the method, rethrown, converted, handed to an
 * onFailure callback or turned into a default return value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Parser;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using MELTAZA.LANLEBEX.Core.Trace;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Exceptions;
using GalaSoft.MvvmLight.Ioc;
using PELBEDOR.Core.Portable.Models;

namespace PELBEDOR.Core.Portable.Services
{
    public class PelbedorDeviceService : IPelbedorDeviceService
    {
        /// <summary>
        /// Every device call goes through this driver, and DriverConfig is read from and written to
        /// it, so the service keeps no copy of the configuration.
        /// </summary>
        readonly IUneDeviceDriverFull driver;
        /// <summary>
        /// One instance for the service's lifetime: ReadCalibrationStateAsync overwrites and
        /// returns this same object on every call, so a result obtained earlier changes too.
        /// </summary>
        private readonly CalibrationParametersModel currentCalibrationParameters;

        private readonly ITrace trace;
        /// <summary>
        /// Default used by several methods only when their timeout argument is null; a timeout
        /// passed by the caller always wins, and with both null the driver receives null.
        /// </summary>
        public TimeSpan? TimeOut { get; set; }
        /// <summary>
        /// True only when the driver reports authentication and, if the driver is a
        /// UneDeviceDriver, also simple authentication; other driver types skip the second check.
        /// </summary>
        public bool IsAuthenticated => driver.IsAuthenticated
                                       && (!(driver is UneDeviceDriver)
                                           || driver.IsSimpleAuthenticated);

        public bool IsConfigured => driver.DriverConfig != null;
        public bool CanSendCommands => IsConfigured && IsAuthenticated;

        public bool InDemoMode { get; set; }

        public UneDevice DriverConfig
        {
            get => driver.DriverConfig;
            set => driver.DriverConfig = value;
        }

        public PelbedorDeviceService(IUneDeviceDriverFull driver)
        {
            this.driver = driver;
            InDemoMode = false;
            currentCalibrationParameters = new CalibrationParametersModel();
            // The logger is resolved from the MvvmLight default container, so an ITrace must be
            // registered before this constructor runs.
            trace = SimpleIoc.Default.GetInstance<ITrace>();
        }

        public async Task<bool> SetSliderValueAsync(string sliderId, int value, TimeSpan? timeout = null, Action<string, int?, Exception> onFailure = null)
        {
            // The lookup runs before the try block, so a failure here reaches the caller even when
            // onFailure is given.
            var slider = FindSlider(sliderId);

            // Demo mode only stores the value on the configured slider, which must exist because
            // slider.Act is written directly.
            if (InDemoMode) { slider.Act = value; return true; }

            int? oldValue = null;

            try
            {

                if (timeout == null)
                {
                    if (TimeOut != null)
                    {
                        timeout = TimeOut;
                    }

                }
                // Captured before the write so that onFailure receives the value the slider had
                // before this attempt.
                oldValue = slider.Act;
                var result = await driver.SetSliderActualAsync(slider, value, timeout).ConfigureAwait(false);
                // The driver reports success as 0. Any other code becomes a SliderException, which
                // the catch below handles like any driver error.
                if (result == 0)
                {
                    return true;
                }
                throw new SliderException(result);
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
                // Without a callback the error is rethrown after tracking. With one, the callback
                // gets the slider id, the previous value and the error, and false is returned.
                if (onFailure == null)
                {
                    throw;
                }
                onFailure(sliderId, oldValue, error);
                return false;
            }
        }

        /// <summary>
        /// Boolean sliders are written as 1 for true and 0 for false through the int overload, with
        /// the same timeout and failure handling.
        /// </summary>
        public async Task<bool> SetSliderValueAsync(string sliderId, bool value, TimeSpan? timeout = null, Action<string, int?, Exception> onFailure = null)
            => await SetSliderValueAsync(sliderId, value ? 1 : 0, timeout, onFailure).ConfigureAwait(false);

        public async Task<Slider> GetSliderValueAsync(string sliderId, TimeSpan? timeout = null)
        {
            // Demo mode returns a new zeroed Slider rather than the configured one, so
            // GetSliderEnabledValueAsync reads false.
            if (InDemoMode)
            {
                return new Slider()
                {
                    Act = 0,
                    Min = 0,
                    Max = 0
                };
            }
            if (timeout == null)
            {
                if (TimeOut != null)
                {
                    timeout = TimeOut;
                }
            }

            var slider = FindSlider(sliderId);
            // There is no try here: driver exceptions and the SliderException for a non-zero
            // result reach the caller. On success the configured Slider instance itself is
            // returned.
            var result = await driver.GetSliderActualAsync(slider, timeout);
            if (result == 0)
            {
                return slider;
            }

            throw new SliderException(result);
        }

        public async Task<int> GetSliderAdjustAsync(string sliderId, TimeSpan? timeout = null)
        {

            if (InDemoMode)
            {
                return -2;
            }

            // Unlike its neighbours, this method does not use TimeOut; the timeout argument goes
            // to the driver exactly as given.
            try
            {
                var slider = FindSlider(sliderId);
                var result = await driver.GetSliderAdjustmentAsync(slider, timeout);
                // Only a true driver result yields slider.Adj. A false result falls through to the
                // final return of 0, the same value that every caught failure produces.
                if (result)
                {
                    return slider.Adj;
                }
            }
            catch (TaskCanceledException taskCanceledException)
            {
                Analytics.TrackEvent("GetSliderAdjustAsync TaskCanceledException " + taskCanceledException.Message);
                Crashes.TrackError(taskCanceledException);
                return 0;
            }
            catch (TimeoutException timeoutException)
            {
                Analytics.TrackEvent("GetSliderAdjustAsync TimeoutException " + timeoutException.Message);
                Crashes.TrackError(timeoutException);
                trace.LogError("GetSliderAdjustmentAsync timed out.");
            }
            catch (Exception genericEx)
            {
                Analytics.TrackEvent("GetSliderAdjustAsync " + genericEx.Message);
                Crashes.TrackError(genericEx);
                trace.LogException(genericEx, null);
            }
            return 0;
        }

        /// <summary>
        /// Only an Act of exactly 1 counts as enabled. Any other value, including the demo slider's
        /// 0, gives false, and exceptions from GetSliderValueAsync propagate.
        /// </summary>
        public async Task<bool> GetSliderEnabledValueAsync(string sliderId, TimeSpan? timeout = null)
        {
            var result = await GetSliderValueAsync(sliderId, timeout);
            return result.Act == 1;
        }

        /// <summary>
        /// In demo mode both date getters return DateTime.Now; otherwise the driver reads the
        /// requested ServiceDate entry.
        /// </summary>
        public Task<DateTime> GetLastServiceDateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => InDemoMode ? Task.FromResult(DateTime.Now) : driver.ServiceDateReadAsync(ServiceDate.LastService, timeout, cancellationToken);

        public Task<DateTime> GetInitialOperationDateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => InDemoMode ? Task.FromResult(DateTime.Now) : driver.ServiceDateReadAsync(ServiceDate.InitialOperation, timeout, cancellationToken);

        /// <summary>
        /// No error escapes this method: it is tracked, passed to onFailure as CHANGE_MODE with the
        /// oldValue the caller supplied, and reported as false. A connection that cannot send
        /// commands returns false without invoking onFailure.
        /// </summary>
        public async Task<bool> SetModeAsync(int index, int oldValue = 0, TimeSpan? timeout = null, Action<string, int?, Exception> onFailure = null)
        {
            try
            {
                if (InDemoMode)
                {
                    return true;
                }

                if (!CanSendCommands)
                {
                    return false;
                }

                if (timeout == null)
                {
                    if (TimeOut != null)
                    {
                        timeout = TimeOut;
                    }
                }

                return await driver.SetModeAsync(index, timeout);

            }
            catch (Exception error)
            {
                Analytics.TrackEvent("SetModeAsync " + error.Message);
                Crashes.TrackError(error);
                onFailure?.Invoke("CHANGE_MODE", oldValue, error);
                return false;
            }
        }

        /// <summary>
        /// Returns 1 in demo mode and -1 only when commands cannot be sent. A -1 from the driver
        /// becomes UnknownCommandException instead of being passed on.
        /// </summary>
        public async Task<int> GetModeAsync(TimeSpan? timeout = null)
        {

            if (InDemoMode)
            {
                return 1;
            }


            if (!CanSendCommands)
            {
                return -1;
            }

            if (timeout == null)
            {
                if (TimeOut != null)
                {
                    timeout = TimeOut;
                }
            }

            var result = await driver.GetModeAsync(timeout);
            if (result != -1)
            {
                return result;
            }

            throw new UnknownCommandException();
        }

        /// <summary>
        /// A driver failure is tracked and rethrown as a NotImplementedException that carries only
        /// the original message, not the original exception. The two version getters below follow
        /// the same pattern.
        /// </summary>
        public async Task<string> GetRulesetVersionAsync()
        {
            try
            {
                if (InDemoMode)
                {
                    return "1.0";
                }
                return await driver.RulesetVersionReadAsync();
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("GetRulesetVersionAsync " + e.Message);
                Crashes.TrackError(e);
                throw new NotImplementedException(e.Message);
            }
        }


        public async Task<string> GetFwVersionAsync(TimeSpan? timeout = null)
        {
            try
            {
                if (InDemoMode)
                {
                    return "1.0";
                }
                return await driver.FirmwareVersionReadAsync();

            }
            catch (Exception e)
            {
                Analytics.TrackEvent("GetFwVersionAsync " + e.Message);
                Crashes.TrackError(e);
                throw new NotImplementedException(e.Message);
            }
        }

        public async Task<string> GetEmbeddedInterfaceVersionAsync(TimeSpan? timeout = null)
        {
            try
            {
                if (InDemoMode)
                {
                    return "2";
                }
                return await driver.GetEmbeddedInterfaceVersion();
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("GetEmbeddedInterfaceVersionAsync " + e.Message);
                Crashes.TrackError(e);
                throw new NotImplementedException(e.Message);
            }
        }


        public string GetProductName()
        {
            try
            {
                if (InDemoMode)
                {
                    return "DEMO";
                }
                return driver.DriverConfig.Name;
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("GetProductName " + e.Message);
                Crashes.TrackError(e);
                throw new NotImplementedException(e.Message);
            }
        }
        /// <summary>
        /// Mode ids of -1 or below, or 6 or above, count as safety modes: for example, -1 and 6
        /// give true, while 0 through 5 give false.
        /// </summary>
        public bool IsModeSafetyMode(int modeId)
        {
            return modeId <= -1 || modeId >= 6;
        }

        /// <summary>
        /// Compatible means the ruleset, XML1 and XML2 all have major version 1, and the embedded
        /// interface version parses to an integer from 2 to 15 inclusive.
        /// </summary>
        public async Task<bool> CheckCiCompatibility()
        {
            if (!CanSendCommands)
            {
                return false;
            }
            if (DriverConfig == null)
            {
                return false;
            }

            var rulesetVersion = await GetRulesetVersionAsync();
            // The major version is the text before the first dot, so "1.4" gives "1". A version
            // without a dot makes IndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            var ruleSetMajorVersion = rulesetVersion.Substring(0, rulesetVersion.IndexOf(".", StringComparison.Ordinal));

            var xml1MajorVersion = DriverConfig.Xml1Version.Substring(0, DriverConfig.Xml1Version.IndexOf(".", StringComparison.Ordinal));
            var xml2MajorVersion = DriverConfig.Xml2Version.Substring(0, DriverConfig.Xml2Version.IndexOf(".", StringComparison.Ordinal));
            var embeddedInterfaceVersion = await GetEmbeddedInterfaceVersionAsync();

            // int.Parse throws FormatException on a non-numeric interface version, and the version
            // getters rethrow their failures, so this method can throw instead of returning false.
            return ruleSetMajorVersion == "1"
                   && xml1MajorVersion == "1"
                   && xml2MajorVersion == "1"
                   && int.Parse(embeddedInterfaceVersion) >= 2
                   && int.Parse(embeddedInterfaceVersion) <= 15;
        }

        public async Task<bool> WriteServiceStrategy(byte rule, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            if (InDemoMode)
            {
                return true;
            }

            return await driver.WriteServiceStrategy(rule, timeout, cancellationToken);
        }

        /// <summary>
        /// Runs in demo mode too. A false answer or any exception disconnects the driver;
        /// exceptions are tracked and swallowed, so the caller just sees false.
        /// </summary>
        public async Task<bool> BeepForSetup()
        {
            bool result = false;
            try
            {
                result = await driver.BeepForSetup();
                if (!result)
                {
                    await driver.DisconnectAsync();
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("BeepForSetup " + ex.Message);
                Crashes.TrackError(ex);
                await driver.DisconnectAsync();
            }
            return result;
        }

        public async Task ConfigurateCalibrationDumpAsync()
        {
            if (InDemoMode)
            {
                return;
            }

            // ReadCalibrationStateAsync reads each dump as two Int16 values, roll at byte 0 and
            // joint angle at byte 2, which matches the order of these two IDs.
            var param = new byte[] { PelbedorDeviceDriverConstants.DUMP_DDD_ROLL_ID, PelbedorDeviceDriverConstants.DUMP_JOINT_ANGLE_ID };
            await driver.ConfigureDumpBytes(param);
        }

        public async Task<ICalibrationParametersModel> ReadCalibrationStateAsync()
        {
            if (InDemoMode)
            {
                currentCalibrationParameters.RollAngle = 0;
                currentCalibrationParameters.JointAngle = 0;
                return currentCalibrationParameters;
            }
            // BitConverter uses the machine's byte order: on a little-endian platform the bytes
            // 0x10, 0x00 at offset 0 give a roll angle of 16. A dump shorter than four bytes makes
            // ToInt16 throw.
            var dump = await driver.ReadSingleDump();
            currentCalibrationParameters.RollAngle = BitConverter.ToInt16(dump, 0);
            currentCalibrationParameters.JointAngle = BitConverter.ToInt16(dump, 2);
            return currentCalibrationParameters;
        }

        /// <summary>
        /// Authentication must succeed before configuration is loaded. On failure the
        /// authenticationFailed callback runs and false is returned without loading anything. Only
        /// a timeout during loading becomes XmlReadtimeoutException; other errors propagate.
        /// </summary>
        public async Task<bool> AuthenticateAndLoadConfig(TimeSpan? timeout = null, CancellationToken cancellationToken = default, Action authenticationFailed = null)
        {
            if (InDemoMode)
            {
                LoadDemoConfig();
                return true;
            }

            var successfullyAuthenticated = await DeviceProtocolAuthenticateAsync(timeout, cancellationToken);
            if (!successfullyAuthenticated)
            {
                authenticationFailed?.Invoke();
                return false;
            }
            try
            {
                await LoadConfig(timeout, cancellationToken);
            }
            catch (TimeoutException e)
            {
                Analytics.TrackEvent("AuthenticateAndLoadConfig " + e.Message);
                Crashes.TrackError(e);
                throw new XmlReadtimeoutException();
            }
            return true;
        }

        /// <summary>
        /// Silently does nothing when not authenticated. The remote XML count is only logged, and
        /// LoadDeviceConfigAsync is then called with a null first argument.
        /// </summary>
        public async Task LoadConfig(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            if (!IsAuthenticated)
            {
                return;
            }

            var xmlVersion = await driver.GetRemoteXmlCount(timeout, cancellationToken);
            trace.LogInfo("XML version" + xmlVersion);
            await driver.LoadDeviceConfigAsync(null, timeout, cancellationToken);
        }

        /// <summary>
        /// Two steps in order: a password is requested from the driver and then sent back to
        /// authenticate. The driver's boolean result is returned as is.
        /// </summary>
        public async Task<bool> DeviceProtocolAuthenticateAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            var currentUserPassword = await driver.RequestPasswordAsync(timeout, cancellationToken);
            return await driver.AuthenticateAsync(currentUserPassword, timeout, cancellationToken);
        }

        /// <summary>
        /// Parses the three embedded resources, XML1, XML2 and the slider file, into DriverConfig.
        /// A parse error is logged, tracked and rethrown, leaving DriverConfig unchanged.
        /// </summary>
        private void LoadDemoConfig()
        {
            trace.LogInfo("Loading DEMO device configuration");

            var xml1 = ReadFile("PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary_xml1.XML");
            trace.LogInfo("Loaded DEMO XML1");
            var xml2 = ReadFile("PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary_xml2.XML");
            trace.LogInfo("Loaded DEMO XML2");
            var sliders = ReadFile("PELBEDOR.Core.Portable.Resources.RulesetBackupFiles.pelbedor_rulesetlibrary_slider.xml");
            trace.LogInfo("Loaded DEMO Sliders");

            try
            {
                driver.DriverConfig = XmlParser.CreateFromXml(xml1, xml2, sliders);
                trace.LogInfo("Created DEMO config");
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("LoadDemoConfig Error parsing xml file " + e.Message);
                Crashes.TrackError(e);
                trace.LogInfo("Error parsing xml file");
                trace.LogException(e, null);
                throw;
            }
        }

        /// <summary>
        /// Demo mode skips the call; otherwise the user name is sent with a fixed second string,
        /// using TimeOut when no timeout is passed.
        /// </summary>
        public async Task SetUserDataAsync(string userName, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            if (InDemoMode)
            {
                return;
            }

            if (timeout == null)
            {
                if (TimeOut != null)
                {
                    timeout = TimeOut;
                }
            }
            await driver.SetUserDataAsync(userName, "cbracesetup_v1.2", timeout, cancellationToken).ConfigureAwait(false);
        }

        public async Task<bool> WriteXmlAsync(int index, byte[] xmlData, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default)
        {
            if (InDemoMode) { return true; }
            return await driver.WriteXmlAsync(index, xmlData, timeout, cancellationToken);
        }

        public async Task<bool> ConfirmXmlWrite(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            if (InDemoMode) { return true; }
            return await driver.ConfirmXMLWrite(timeout, cancellationToken);
        }

        /// <summary>
        /// GetManifestResourceStream returns null for an unknown resource name, which makes the
        /// StreamReader constructor throw ArgumentNullException.
        /// </summary>
        private static string ReadFile(string name)
        {
            using (var resource = new StreamReader(typeof(PelbedorDeviceService).GetTypeInfo().Assembly.GetManifestResourceStream(name)))
            {
                return resource.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns the first slider whose Code matches by ordinal, case-sensitive comparison, or
        /// null if none matches. A null DriverConfig throws NullReferenceException.
        /// </summary>
        private Slider FindSlider(string code)
            => driver.DriverConfig.AllSliders.Values.FirstOrDefault(e => e.Code.Equals(code));



        /// <summary>
        /// Demo mode returns 100. Otherwise a State is built for this call from the given command
        /// and the OneInt display mode. After the driver reads into it, its string form is parsed
        /// as uint, so non-numeric text throws FormatException.
        /// </summary>
        public async Task<uint> GetOverallStepCountAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            if (InDemoMode)
            {
                return 100;
            }

            State requestOverallStepCountState = new State()
            {
                DisplayMode = State.DisplayModes.OneInt,
                GetCmd = new Command() { Cmd = "bd", Parameter = new byte[] { 0x04 } }
            };
            await driver.GetStatusValueAsync(requestOverallStepCountState, timeout ?? TimeOut, cancellationToken);
            return uint.Parse(requestOverallStepCountState.ToString());
        }
    }
}
