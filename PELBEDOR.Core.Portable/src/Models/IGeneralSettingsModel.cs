using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using System;

namespace PELBEDOR.Core.Portable.Models
{
    public interface IGeneralSettingsModel
    {
        /// <summary>
        /// Each Slider holds a device slider read through IPelbedorDeviceService.
        /// </summary>
        Slider FeedbackVolume { get; set; }

        Slider FeedbackPitch { get; set; }

        Slider FlexionResistanceInSecurityMode { get; set; }

        DateTime InitialOpertionDate { get; set; }

        /// <summary>
        /// Total step count reported by the device.
        /// </summary>
        uint OverallStepCount { get; set; }

        DateTime LastServiceDate { get; set; }
    }
}
