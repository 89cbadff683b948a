using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Exceptions;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE
{
    /// <summary>
    /// Represents the administrative UNE device driver. This class allows to configure and manage 
    /// the UNE device
    /// </summary>
    public class UneAdminDeviceDriver : UneDeviceDriver, IUneAdminDeviceDriver, IUneDeviceDriver
    {
        /// <summary>
        /// Executes the SetSliderActual command asynchronously
        /// </summary>
        /// <param name="slider">The slider</param>
        /// <param name="value">The value</param>
        /// <param name="timeout">The timeout value</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>Task resulting in the device's response value</returns>
        /// <exception cref="DeviceConfigMissingException"></exception>
        public Task<int> SetSliderActualAsync(Slider slider, int value, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Checked before the command is built, so a missing config throws synchronously and
            // nothing is sent.
            if (DriverConfig == null)
                throw new DeviceConfigMissingException();

            var cmd = new SetSliderActualDeviceCommand(slider, value, timeout, cancellationToken);
            SendSynced(cmd);

            // The returned task is the command's own task, so its result, timeout and cancellation
            // come from the command.
            return cmd.Task;
        }

        /// <summary>
        /// Executes the ConfigureDumpBytes command asynchronously.
        /// </summary>
        /// <param name="dumpBytes">The dump array</param>
        /// <param name="timeout">The timeout value</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task </returns>
        public Task ConfigureDumpBytes(byte[] dumpBytes, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = new ConfigureDumpBytesDeviceCommand(dumpBytes, timeout, cancellationToken);
            SendSynced(cmd);

            return cmd.Task;
        }

        /// <summary>
        /// Executes the ReadSingleDump command asynchronously.
        /// </summary>
        /// <param name="timeout">The timeout value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task resulting in the array of bytes representing the dump</returns>
        public Task<byte[]> ReadSingleDump(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = new ReadSingleDumpDeviceCommand(timeout, cancellationToken);
            SendSynced(cmd);

            return cmd.Task;
        }

        /// <summary>
        /// Executes the SetUserdata command asynchronously.
        /// </summary>
        /// <param name="userName">Username</param>
        /// <param name="appName">Name of the Application</param>
        /// <param name="timeout">The timeout value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if successfully written to stack</returns>
        public Task<bool> SetUserDataAsync(string userName, string appName, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = new SetUserdataDeviceCommand(userName, appName, timeout, cancellationToken);
            SendSynced(cmd);

            return cmd.Task;
        }

        /// <summary>
        /// Sends the WXMLXX command asynchronously.
        /// </summary>
        /// <param name="timeout">The timeout value.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True if successful</returns>
        public Task<bool> ConfirmXMLWrite(TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var cmd = new ConfirmXMLWriteDeviceCommand(timeout, cancellationToken);
            SendSynced(cmd);

            return cmd.Task;
        }

        /// <summary>
        /// The WriteXML commands asynchronously
        /// </summary>
        /// <param name="index">The sequence index</param>
        /// <param name="xmlData">The xml data bytes</param>
        /// <param name="timeout">The timeout for a single command</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>True if successful</returns>
        public async Task<bool> WriteXmlAsync(int index, byte[] xmlData, TimeSpan? timeout = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Offset into xmlData of the next 64-byte chunk; it advances by 64 even when the last
            // chunk is shorter.
            var bytesWritten = 0;

            // A do-while sends at least one chunk, so an empty array still sends one command
            // carrying only the 3-byte prefix.
            do
            {
                var cmd = new WriteXmlDeviceCommand(CommandCodes.WRITE_XML12, 
                    CreateXmlParameter(index, bytesWritten, xmlData), timeout, cancellationToken);
                
                SendSynced(cmd);

                // Cancellation is checked before and after awaiting, so a cancelled write returns
                // false instead of throwing here, and no further chunk is sent.
                if (cancellationToken.IsCancellationRequested)
                    return false;

                // A false reply from any chunk stops the sequence; the chunks already sent are not
                // undone.
                if (!await cmd.Task)
                    return false;

                if (cancellationToken.IsCancellationRequested)
                    return false;

                // A 150-byte array is sent as three chunks at offsets 0, 64 and 128, the last
                // holding 22 bytes.
                bytesWritten += 64;
            }
            while (bytesWritten < xmlData.Length);

            return true;
        }

        /// <summary>
        /// Builds one chunk as a 3-byte prefix followed by up to 64 data bytes. A null xmlData
        /// throws here on the first chunk.
        /// </summary>
        private static byte[] CreateXmlParameter(int xmlIndex, int beginIndex, byte[] xmlData)
        {
            // The offset is cast to ushort, so offsets above 65535 wrap. Its two bytes follow
            // BitConverter's platform byte order.
            var beginIndexData = BitConverter.GetBytes((ushort)beginIndex);
            // The prefix is the XML index, truncated to one byte, then the two offset bytes.
            var prefix = new byte[] {(byte) xmlIndex, beginIndexData[0], beginIndexData[1]};
            // Full 64-byte chunks until fewer remain, then only the remainder, so the copy never
            // reads past the end of xmlData.
            var writeSize = beginIndex + 64 <= xmlData.Length ? 
                64 :
                xmlData.Length - beginIndex;
            var dataSegment = new byte[writeSize];
            
            Array.Copy(xmlData, beginIndex, dataSegment, 0, writeSize);
            
            return prefix.Concat(dataSegment).ToArray();
        }
    }
}
