/*
 * Holds the cockpit app's language choices and a table that maps four-digit text codes to
 * translation keys, and offers a linear lookup by key. Each language entry pairs a name translated
 * into the current UI language with the language's name in itself. These translations are resolved
 * through the SimpleIoc container when an instance is created, so an ITranslator must already be
 * registered at that point. LookUpParameter takes either list and returns the entry whose Key
 * equals the given string.
 */
using System.Collections.Generic;
using PELBEDOR.Core.Portable.Services;
using GalaSoft.MvvmLight.Ioc;

namespace PELBEDOR.Core.Portable.Models
{
    public class CockpitAppConfigurationModel : ICockpitAppConfigurationModel
    {
        /// <summary>
        /// Resolved from the default container on each access; the CockpitAppLanguages initializer
        /// reads it once per entry.
        /// </summary>
        private static ITranslator Translator => SimpleIoc.Default.GetInstance<ITranslator>();
        public string CockpitAppLanguage { get; set; }

        /// <summary>
        /// Built once per instance, so the translated display keys keep the language that was
        /// active at construction even if the UI language changes later.
        /// </summary>
        public List<KeyValuePair<string, string>> CockpitAppLanguages { get; set; } = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>(Translator.Translate("str_german_language"), "deutsch"),
            new KeyValuePair<string, string>( Translator.Translate("str_english_language"), "english"),
            new KeyValuePair<string, string>(Translator.Translate("str_dutch_language"), "nederlands"),
            new KeyValuePair<string, string>(Translator.Translate("str_french_language"), "français"),
            new KeyValuePair<string, string>(Translator.Translate("str_italian_language"), "italiano"),
            new KeyValuePair<string, string>(Translator.Translate("str_spanish_language"), "español"),
            new KeyValuePair<string, string>(Translator.Translate("str_swedish_language"), "svenska"),
            new KeyValuePair<string, string>(Translator.Translate("str_turkish_language"), "türkçe"),
            new KeyValuePair<string, string>(Translator.Translate("str_portuguese_language"), "português"),
            new KeyValuePair<string, string>(Translator.Translate("str_russian_language"), "русский"),
            new KeyValuePair<string, string>(Translator.Translate("str_japanese_language"), "日本語"),
            new KeyValuePair<string, string>(Translator.Translate("str_chinese_language"), "中文"),
        };
        /// <summary>
        /// Key is a four-digit code and Value a translation key, e.g.
        /// LookUpParameter(CockpitAppTexts, "0012") returns the pair whose Value is
        /// "lbl_battery_state".
        /// </summary>
        public List<KeyValuePair<string, string>> CockpitAppTexts { get; set; } = new List<KeyValuePair<string, string>>
        {
            new KeyValuePair<string, string>("0001", "lbl_my_modes_tile01_heading"),
            new KeyValuePair<string, string>("0002", "lbl_my_modes_tile02_heading"),
            new KeyValuePair<string, string>("0003", "lbl_my_modes_tile03_heading"),
            new KeyValuePair<string, string>("0004", "lbl_my_modes_tile04_heading"),
            new KeyValuePair<string, string>("0010", "lbl_daily_steps"),
            new KeyValuePair<string, string>("0011", "lbl_overview_steps_overall"),
            new KeyValuePair<string, string>("0012", "lbl_battery_state"),
            new KeyValuePair<string, string>("0020", "sldr_flexion_resistance"),
            new KeyValuePair<string, string>("0021", "lbl_sitting_function"),
            new KeyValuePair<string, string>("0022", "lbl_standing_function"),
            new KeyValuePair<string, string>("0023", "sldr_my_gain"),
            new KeyValuePair<string, string>("0024", "sldr_signal_volume"),
            new KeyValuePair<string, string>("0025", "sldr_signal_frequency"),
            new KeyValuePair<string, string>("0054", "str_on"),
            new KeyValuePair<string, string>("0055", "str_off")
        };

        /// <summary>
        /// Scans the whole list without stopping early, so the last entry with a matching Key wins
        /// when keys repeat; with no match it returns the default pair, whose Key and Value are
        /// null.
        /// </summary>
        public KeyValuePair<string, string> LookUpParameter(List<KeyValuePair<string, string>> keyValuePairParams, string param)
        {
            KeyValuePair<string, string> kVP = new KeyValuePair<string, string>();
            foreach (var kvp in keyValuePairParams)
            {
                if (kvp.Key == param)
                {
                    kVP = kvp;
                }
            }

            return kVP;
        }
        public string ComponentName { get; set; }
    }
}
