/*
 * Supplies translated choices for weight and length units and stores the selected positions in
 * those lists, so index 0 is kilograms or metric and 1 is pounds or feet/inches.
 */
using System.Collections.Generic;
using PELBEDOR.Core.Portable.Services;

namespace PELBEDOR.Core.Portable.Models {
    public class AppSettingsModel : IAppSettingsModel {
        private readonly ITranslator translator;

        public AppSettingsModel(ITranslator translator) {
            this.translator = translator;
        }

        /// <summary>
        /// Both option lists are rebuilt on every read, so their labels follow the current
        /// translation.
        /// </summary>
        public List<string> WeightUnitOptions => new List<string>() { translator.Translate("str_kg"), translator.Translate("str_lbs") };

        public List<string> LengthUnitOptions => new List<string>() {
            translator.Translate("str_length_metric"),
            string.Concat(translator.Translate("str_length_imperial_ft"), " / ", translator.Translate("str_length_imperial_in")) };

        public int WeightUnitIndex { get; set; }
        public int LengthUnitIndex { get; set; }
    }
}
