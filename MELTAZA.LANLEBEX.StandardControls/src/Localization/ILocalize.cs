using System;
using System.Globalization;

namespace MELTAZA.LANLEBEX.StandardControls.Localization
{
    /// <summary>
    /// The app's language: one of a list of ISO codes, each also known by its native caption
    /// (e.g. "deutsch" for "de").
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Raised when code sets <see cref="Language"/> to another language.
        /// </summary>
        event EventHandler LanguageChangedProgrammatically;

        /// <summary>
        /// The ISO code of the current language.
        /// </summary>
        string Language { get; set; }

        /// <summary>
        /// Sets the ISO codes of the languages the app has.
        /// </summary>
        void LanguageListSet(string[] isoCodes);

        /// <summary>
        /// The ISO code of the language with this native caption; null if the app has none.
        /// </summary>
        string Language_GetISOCodeByCaption(string caption);

        string Language_GetCaptionByISOCode(string isoCode);

        CultureInfo GetCurrentCultureInfo();
    }
}
