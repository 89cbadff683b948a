/*
 * Keeps the app's current language code and the culture that translations read through the static
 * CurrentCulture. The first read of Language picks a default, and setting it switches the culture
 * and raises the event. SetCulture is the only place that writes the code and the cultures.
 */
using System;
using System.Globalization;
using System.Linq;

namespace MELTAZA.LANLEBEX.StandardControls.Localization
{
    /// <summary>
    /// Keeps the app's language. It starts with the system's language if the app has it, else
    /// with the first of the list; translations follow <see cref="Language"/>.
    /// </summary>
    public class Localizer : ILocalize
    {
        /// <summary>
        /// Stays { "en" } until LanguageListSet replaces it.
        /// </summary>
        private string[] languages = { "en" };
        private string language;

        public event EventHandler LanguageChangedProgrammatically;

        /// <summary>
        /// The culture the translations use; null until a language is known.
        /// </summary>
        internal static CultureInfo CurrentCulture { get; private set; }

        public string Language
        {
            get
            {
                // Reading Language can set the UI culture as a side effect.
                if (language == null) SetCulture(DefaultLanguage());
                return language;
            }
            set
            {
                // Comparing through the getter means the first set may pick the default first.
                // Null or the same code returns without raising the event.
                if (value == null || value == Language) return;
                SetCulture(value);
                LanguageChangedProgrammatically?.Invoke(this, EventArgs.Empty);
            }
        }

        public void LanguageListSet(string[] isoCodes)
        {
            languages = isoCodes;
            // Falls back without raising the event. For example, "fr" with the list { "de", "en" }
            // and a "de" system gives "de".
            if (language != null && !languages.Contains(language)) SetCulture(DefaultLanguage());
        }

        public string Language_GetISOCodeByCaption(string caption) =>
            languages.FirstOrDefault(iso => string.Equals(Language_GetCaptionByISOCode(iso), caption, StringComparison.OrdinalIgnoreCase));

        public string Language_GetCaptionByISOCode(string isoCode) =>
            isoCode == null ? null : new CultureInfo(isoCode).NativeName.ToLowerInvariant();

        public CultureInfo GetCurrentCultureInfo() => new CultureInfo(Language);

        private string DefaultLanguage()
        {
            var system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // An empty list gives "en".
            return languages.Contains(system) ? system : languages.FirstOrDefault() ?? "en";
        }

        private void SetCulture(string isoCode)
        {
            language = isoCode;
            CurrentCulture = new CultureInfo(isoCode);
            // Sets the culture both for threads started later and for the calling thread.
            CultureInfo.DefaultThreadCurrentUICulture = CurrentCulture;
            CultureInfo.CurrentUICulture = CurrentCulture;
        }
    }
}
