/*
 * Writes a new current value to a slider and, on success, copies that value into the slider's Act
 * property. The result is 0 on success and the first reply byte on error.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class SetSliderActualDeviceCommand : ErrorAwareDeviceCommand<int>
    {
        private readonly int value;
        private readonly Slider slider;

        public SetSliderActualDeviceCommand(Slider slider, int value, TimeSpan? timeout, CancellationToken cancellationToken)
            : base(timeout, cancellationToken)
        {
            Command = CommandCodes.SET_ACTUAL_CODE;
            // The value becomes four hex characters, so -2 is sent as "FFFE" and 16 as "0010".
            // Values outside -32768..32767 throw OverflowException here, before anything is sent.
            var rawValue = DataConverter.TextToBytes(DataConverter.IntToSigned16BitHex(value));
            // Parameter is the slider index byte followed by the four text bytes, five bytes in
            // all.
            Parameter = new byte[rawValue.Length + 1];
            Parameter[0] = (byte) slider.Index;
            Array.Copy(rawValue, 0, Parameter, 1, rawValue.Length);
            this.slider = slider;
            this.value = value;
        }

        protected override int OnSuccess(MemoryStream data)
        {
            slider.Act = value;
            return 0;
        }

        protected override int OnError(MemoryStream data)
        {
            return data.ReadByte();
        }
    }
}
