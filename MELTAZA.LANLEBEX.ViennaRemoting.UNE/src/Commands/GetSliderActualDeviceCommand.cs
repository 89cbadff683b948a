/*
 * Reads a slider's current value, sending the slider index as the parameter. On success the
 * decoded value is written into the slider's Act property rather than returned.
 */
using System;
using System.IO;
using System.Threading;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Constants;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Commands
{
    internal class GetSliderActualDeviceCommand : ErrorAwareDeviceCommand<int>
    {
        private readonly Slider slider;

        public GetSliderActualDeviceCommand(string command, Slider slider, TimeSpan? timeout, CancellationToken cancellationToken)
            : base(timeout, cancellationToken)
        {
            this.slider = slider;
            Command = command;
            Parameter = new[] { (byte) slider.Index };
        }

        protected override int OnSuccess(MemoryStream data)
        {
            var hexValue = new byte[4];
            data.Read(hexValue, 0, 4);
            // The four bytes are hex digits read as a signed 16-bit value: "0010" gives 16 and
            // "FFFE" gives -2. Non-hex text makes Convert throw FormatException.
            var actual = DataConverter.Signed16BitHexToInt(hexValue);
            slider.Act = actual;

            // The result is 0 on success and the first reply byte on error.
            return 0;
        }

        protected override int OnError(MemoryStream data)
        {
            return data.ReadByte();
        }
    }
}
