/*
 * Reports a Bluetooth-state query as a bool through the error-aware base class. A matching ACK is
 * checked for two marker bytes. A reply shorter than five bytes, or the device's error reply,
 * yields false.
 */
using System;
using System.IO;
using System.Threading;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class GetBluetoothEnabledDeviceCommand :
        ErrorAwareDeviceCommand<bool>
    {
        public GetBluetoothEnabledDeviceCommand(string command, byte[] parameter, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            Command = command;
            Parameter = parameter;
        }

        protected override bool OnSuccess(MemoryStream data)
        {
            if (data.Length < 5) return false;
            var buffer = new byte[5];
            data.Read(buffer, 0, 5);
            // The five bytes are read from where the base class's command match left the stream,
            // not from 0. Bytes 1 and 2 must be ASCII 'O' and 'N'.
            return buffer[1] == 0x4F && buffer[2] == 0x4E;
        }

        protected override bool OnError(MemoryStream data)
        {
            // An error reply completes the task with false, the same value a negative answer
            // gives.
            return false;
        }
    }
}
