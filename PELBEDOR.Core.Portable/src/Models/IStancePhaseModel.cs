using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using System.Collections.Generic;

namespace PELBEDOR.Core.Portable.Models
{
    public interface IStancePhaseModel
    {
        /// <summary>
        /// Stance-phase sliders. StandingFunctionType is an index into StandingFunctionTypeNames.
        /// </summary>
        Slider StancePhaseFlexResistance { get; set; }

        Slider SittingFunction { get; set; }

        Slider StandingFunction { get; set; }

        int StandingFunctionType { get; set; }

        /// <summary>
        /// Defines if the sitting func was set one time to deactivated by the user when entcouraged by App
        /// </summary>
        bool SittingFuncWasDeactivatedByTheUser { get; set; }

        /// <summary>
        /// Defines if the standing func was set one time to deactivated by the user when encouraged by App
        /// </summary>
        bool StandingFuncWasDeactivatedByTheUser { get; set; }

        /// <summary>
        /// Build string for seate func display
        /// </summary>
        string StandingFunctionDisplayString { get; }

        /// <summary>
        /// Build string for seate func display
        /// </summary>
        string SittingFunctionDisplayString { get; }

        /// <summary>
        /// String representation of the value of SittingFrictionConfiguration in Picker
        /// </summary>
        List<string> StandingFunctionTypeNames { get; }

        /// <summary>
        /// Acoustic feedback during the swing phase.
        /// </summary>
        bool FeedbackSwpEnabled { get; set; }
    }
}
