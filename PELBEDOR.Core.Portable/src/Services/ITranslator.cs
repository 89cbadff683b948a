using System.Globalization;

namespace PELBEDOR.Core.Portable.Services
{
    public interface ITranslator
    {
        /// <summary>
        /// Receives value from translations by id and language from settings 
        /// </summary>
        /// <param name="translationId">id of translation</param>
        /// <returns>translation</returns>
        string Translate(string translationId);

        /// <summary>
        /// Receives value from translations by id and language from configuration
        /// </summary>
        /// <param name="translationId">id of translation</param>
        /// <param name="lng">language of translation</param>
        /// <returns>translation</returns>
        string TranslateToLng(string translationId, CultureInfo lng);
    }
}
