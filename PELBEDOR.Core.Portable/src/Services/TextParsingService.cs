/*
 * Builds user-facing error and step-count texts by loading translated templates and replacing
 * their %name% placeholders with the given values.
 */
using PELBEDOR.Core.Portable.Constants;

namespace PELBEDOR.Core.Portable.Services {
    public class TextParsingService : ITextParsingService {
        private readonly ITranslator translator;

        public TextParsingService(ITranslator translator) {
            this.translator = translator;
        }

        /// <summary>
        /// Min uses the %rangeMin% template and Max the %rangeMax% one; any other error type
        /// returns an empty string. With Min and "10", each %rangeMin% in the translation becomes
        /// 10.
        /// </summary>
        public string BuildMinOrMaxRangeErrorString(string rangeMinOrMax, UserParamsKeys.ErrorType errType) {
            string errorString = string.Empty;

            switch (errType) {
                case UserParamsKeys.ErrorType.Min:
                    errorString = translator.Translate("err_user_min_parameter");
                    errorString = errorString.Replace("%rangeMin%", rangeMinOrMax);
                    break;
                case UserParamsKeys.ErrorType.Max:
                    errorString = translator.Translate("err_user_max_parameter");
                    errorString = errorString.Replace("%rangeMax%", rangeMinOrMax);
                    break;
            }

            return errorString;
        }

        public string BuildInvalidInputErrorString(string limitParam) {
            return translator.Translate("err_invalid_input").Replace("%characters%", limitParam);
        }

        public string BuildInvalidStringInputError(string minLimit, string maxLimit) {
            return translator.Translate("err_invalid_string_input").Replace("%minLimit%", minLimit).Replace("%maxLimit%", maxLimit);
        }

        public string BuildOverallStepCountString(string stepCount, string initOperationDate) {
            // The two translations are joined with ": " before the replacements, so %steps% and
            // %date% are filled wherever they occur in either part.
            return (translator.Translate("lbl_overview_steps_overall") + ": " + translator.Translate("str_since")).Replace("%steps%", stepCount).Replace("%date%", initOperationDate);
        }

        public string BuildOverallStepCountStringInPdf(string stepCount, string initOperationDate) {
            // Same as the on-screen text but without the leading label, leaving only the
            // translated since-phrase.
            return translator.Translate("str_since").Replace("%steps%", stepCount).Replace("%date%", initOperationDate);
        }
    }
}
