using PELBEDOR.Core.Portable.Constants;

namespace PELBEDOR.Core.Portable.Services
{
    public interface ITextParsingService
    {
        /// <summary>
        /// Creates an error string for invalid user inputs.
        /// </summary>
        /// <param name="rangeMinOrMax">Parameter of the slider read from the device</param>
        /// <param name="errType">Minimum or maximum</param>
        /// <returns>The error string as well as it formats the parameter</returns>
        string BuildMinOrMaxRangeErrorString(string rangeMinOrMax, UserParamsKeys.ErrorType errType);

        /// <summary>
        /// Builds error texts for input that is out of range or malformed.
        /// </summary>
        string BuildInvalidInputErrorString(string limitParam);

        string BuildInvalidStringInputError(string minLimit, string maxLimit);

        /// <summary>
        /// The PDF variant formats the same data for the export.
        /// </summary>
        string BuildOverallStepCountString(string stepCount, string initOperationDate);

        /// <summary>
        /// Pdf
        /// </summary>
        /// <param name="stepCount"></param>
        /// <param name="initOperationDate"></param>
        /// <returns></returns>
        string BuildOverallStepCountStringInPdf(string stepCount, string initOperationDate);
    }
}
