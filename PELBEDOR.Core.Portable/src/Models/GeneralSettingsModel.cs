/*
 * Plain data holder for general settings: feedback volume, feedback pitch and flexion resistance
 * in security mode as Slider values, plus the initial operation date, overall step count and last
 * service date.
 */
using System;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public class GeneralSettingsModel : IGeneralSettingsModel
    {
        public Slider FeedbackVolume { get; set; }
        public Slider FeedbackPitch { get; set; }
        public Slider FlexionResistanceInSecurityMode { get; set; }
        public DateTime InitialOpertionDate { get; set; }
        public uint OverallStepCount { get; set; }
        public DateTime LastServiceDate { get; set; }

    }
}
