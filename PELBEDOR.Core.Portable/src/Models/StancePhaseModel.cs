/*
 * Holds stance-phase Slider settings and builds localized on/off text for the sitting and standing
 * functions through the injected translator. A function counts as on only when its Slider's Act
 * equals 1; any other value shows as off. The standing text also appends the type name that
 * StandingFunctionType selects from StandingFunctionTypeNames.
 */
using System.Collections.Generic;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using PELBEDOR.Core.Portable.Services;

namespace PELBEDOR.Core.Portable.Models
{
    public class StancePhaseModel : IStancePhaseModel
    {
        private readonly ITranslator translator;

        public StancePhaseModel(ITranslator translator)
        {
            this.translator = translator;
        }
        public Slider StancePhaseFlexResistance { get; set; }

        public Slider SittingFunction { get; set; }
        public Slider StandingFunction { get; set; }

        /// <summary>
        /// Index into StandingFunctionTypeNames: 0 selects the intuitive name and 1 the deliberate
        /// one; any other value makes the standing display text "&lt;invalid value&gt;".
        /// </summary>
        public int StandingFunctionType { get; set; }

        public bool SittingFuncWasDeactivatedByTheUser { get; set; }
        public bool StandingFuncWasDeactivatedByTheUser { get; set; }

        /// <summary>
        /// The range check comes first, so an out-of-range type returns the placeholder without
        /// reading StandingFunction; with Act 1 and type 1 the result is the translated "on"
        /// followed by the deliberate name in parentheses.
        /// </summary>
        private string GetStandingFunctionDisplayString()
        {
            if (this.StandingFunctionType >= 0 && this.StandingFunctionType < this.StandingFunctionTypeNames.Count)
            {
                return (this.StandingFunction.Act == 1 ? this.translator.Translate("str_on") : this.translator.Translate("str_off"))
                    + " (" + this.StandingFunctionTypeNames[this.StandingFunctionType] + ")";
            }
            else
            {
                return "<invalid value>";
            }
        }

        public string StandingFunctionDisplayString
        {
            get
            {
                return this.GetStandingFunctionDisplayString();
            }
        }

        /// <summary>
        /// Any Act other than 1 counts as off.
        /// </summary>
        public string SittingFunctionDisplayString
        {

            get
            {
                if (this.SittingFunction.Act == 1)
                {
                    return this.translator.Translate("str_on");
                }
                else
                {
                    return this.translator.Translate("str_off");
                }
            }
        }

        /// <summary>
        /// Builds a new list and translates again on every read, so the names follow the
        /// translator's current language.
        /// </summary>
        public List<string> StandingFunctionTypeNames
        {
            get
            {
                return new List<string> { this.translator.Translate("cb_standing_type_intuitive"), this.translator.Translate("cb_standing_type_deliberate") };
            }
        }

        public bool FeedbackSwpEnabled { get; set; }
    }
}
