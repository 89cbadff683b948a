using System.Collections.Generic;

namespace PELBEDOR.Core.Portable.Models
{
    public interface ICockpitAppConfigurationModel
    {
        /// <summary>
        /// List of language names with keys. Key value is used to set the language on the device.
        /// </summary>
        List<KeyValuePair<string, string>> CockpitAppLanguages { get; set; }

        /// <summary>
        /// List of text parameters. Key value is used to read the configured text from the device.
        /// </summary>
        List<KeyValuePair<string, string>> CockpitAppTexts { get; set; }

        /// <summary>
        /// Language of the Cockpit Application. Displayed on the picker.
        /// </summary>
        string CockpitAppLanguage { get; set; }

        /// <summary>
        /// Name of the component.
        /// </summary>
        string ComponentName { get; set; }

        /// <summary>
        /// Looks for a parameter in the keyValuePairs and returns it. If not present returns a new instnace of the parameter in the pair.
        /// </summary>
        /// <param name="keyValuePairParams"></param>
        /// <param name="param"></param>
        KeyValuePair<string, string> LookUpParameter(List<KeyValuePair<string, string>> keyValuePairParams, string param);
    }
}
