using System;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE
{
    /// <summary>
    /// Extends the standard driver with calls that write to the device; these changes may not be
    /// reversible.
    /// </summary>
    public interface IUneAdminDeviceDriver : IUneDeviceDriver
    {
        /// <summary>Configures the dump bytes on the device.</summary>
        Task ConfigureDumpBytes(byte[] dumpBytes, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Activates the next dump on the device and waits for it to finish.</summary>
        Task<byte[]> ReadSingleDump(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>Sets the slider to the desired value.</summary>
        /// <param name="slider">The slider to adjust</param>
        /// <param name="value">Desired slider value.</param>
        /// <param name="timeout">The duration until this execution is cancelled (if not specified sensible defaults will be used).</param>
        /// <param name="cancellationToken">The cancellation token that lets the executor cancel this operation.</param>
        /// <exception cref="DeviceCommandTimeoutException">When command timed out.</exception>
        Task<int> SetSliderActualAsync(Slider slider, int value, TimeSpan? timeout = null,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Completes with the command result; false is reported when the device replies with an
        /// error.
        /// </summary>
        Task<bool> SetUserDataAsync(string userName, string appName, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// The index selects which XML block is written; the data is sent as given.
        /// </summary>
        Task<bool> WriteXmlAsync(int index, byte[] xmlData, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Called after the XML blocks have been written, to confirm the write to the device.
        /// </summary>
        Task<bool> ConfirmXMLWrite(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
