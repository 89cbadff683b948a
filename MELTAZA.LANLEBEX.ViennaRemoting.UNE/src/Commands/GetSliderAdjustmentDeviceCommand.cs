/*
 * Sends the given command code with the slider's index as a one-byte parameter, decodes four hex
 * characters from the reply and stores them in slider.Adj; the error path returns false and leaves
 * slider.Adj untouched.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    /// <summary>
    /// Writes the read value into slider.Adj and reports success as true.
    /// </summary>
    internal class GetSliderAdjustmentDeviceCommand : ErrorAwareDeviceCommand<bool>
    {
        private readonly Slider slider;

        public GetSliderAdjustmentDeviceCommand(string command, Slider slider, TimeSpan? timeout, CancellationToken cancellationToken)
            : base(timeout, cancellationToken)
        {
            this.slider = slider;
            Command = command;
            Parameter = new[] { (byte) slider.Index };
        }

        protected override bool OnSuccess(MemoryStream data)
        {
            var hexValue = new byte[4];
            // A short reply fills fewer than four bytes, leaving the remaining positions zero
            // before decoding.
            data.Read(hexValue, 0, 4);
            // Four hex characters decoded as signed 16-bit, e.g. "0010" is 16.
            var adjust = DataConverter.Signed16BitHexToInt(hexValue);
            // This is the only write to slider.Adj, so it keeps its previous value after an error.
            slider.Adj = adjust;

            return true;
        }

        protected override bool OnError(MemoryStream data)
        {
            return false;
        }
    }
}
