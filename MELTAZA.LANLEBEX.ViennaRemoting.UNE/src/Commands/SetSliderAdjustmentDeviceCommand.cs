/*
 * Sends a new adjustment value for one slider. Only once the device acknowledges it does the value
 * go into the slider's Adj. An error reply leaves the slider unchanged and yields false.
 */
using System;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    /// <summary>Device Command for slider adjustment</summary>
    internal class SetSliderAdjustmentDeviceCommand :
        ErrorAwareDeviceCommand<bool>
    {
        private readonly Slider slider;
        private readonly int value;
        public SetSliderAdjustmentDeviceCommand(string command, Slider slider, int value, TimeSpan? timeout, CancellationToken cancellationToken) : base(timeout, cancellationToken)
        {
            this.slider = slider;
            this.value = value;
            Command = command;
            var parameters = DataConverter.TextToBytes(DataConverter.IntToSigned16BitHex(value), false);
            // The parameter is one leading byte holding the slider index, followed by the bytes of
            // the value's signed 16-bit hex text.
            Parameter = new byte[parameters.Length + 1];
            Parameter[0] = (byte) slider.Index;
            Array.Copy(parameters, 0, Parameter, 1, parameters.Length);
        }

        protected override bool OnSuccess(System.IO.MemoryStream data)
        {
            // The model changes only after the ACK, so a rejected command keeps the previous Adj.
            slider.Adj = value;
            return true;
        }

        protected override bool OnError(System.IO.MemoryStream data)
        {
            return false;
        }
    }
}
