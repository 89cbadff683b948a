using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;
using System;
using System.Collections.Generic;

namespace PELBEDOR.Core.Portable.Models
{
    public interface IUserInformationModel
    {
        /// <summary>
        /// Metric values live in the Slider. The feet, inch and fraction parts are imperial picker
        /// selections for the same quantity.
        /// </summary>
        Slider BodyHeight { get; set; }

        int BodyHeightFeetPart { get; set; }

        int BodyHeightInchPart { get; set; }

        Slider BodyWeight { get; set; }

        /// <summary>
        /// Body weight in pounds. One kilogram equals 2.20462 pounds, per CommonConsts.
        /// </summary>
        double BodyWeightLbs { get; set; }

        Slider KneeExtensionAngle { get; set; }

        Slider KneeToGroundDistance { get; set; }

        int KneeToGroundDistanceInchPart { get; set; }

        /// <summary>
        /// Fractional inch part that is added to the whole-inch part.
        /// </summary>
        double KneeToGroundDistanceFractionPart { get; set; }

        Slider FrontAngle { get; set; }

        /// <summary>
        /// Integer flag for whether the user parameters still hold defaults.
        /// </summary>
        int AreUserParamsDefaults { get; set; }

        bool Bilateral { get; set; }

        List<string> BilateralFunctionNames { get; }

        /// <summary>
        /// Each list maps picker labels to the values they stand for.
        /// </summary>
        List<KeyValuePair<string, int>> FrontAngles { get; set; }

        List<KeyValuePair<string, int>> KneeExtensionAngles { get; set; }

        List<KeyValuePair<string, int>> BodyHeightFeetPartEntries { get; set; }

        List<KeyValuePair<string, int>> BodyHeightInchPartEntries { get; set; }

        List<KeyValuePair<string, double>> KneeToGroundDistanceFractionPartEntries { get; set; }

        List<KeyValuePair<string, int>> KneeToGroundDistanceInchPartEntries { get; set; }

        /// <summary>
        /// Finds the entry whose value equals param.
        /// </summary>
        KeyValuePair<string, int> LookUpParameter(List<KeyValuePair<string, int>> keyValuePairParams, int param);

        /// <summary>
        /// Return the KeyValuePair of the values that corresponds to the specified inches
        /// </summary>
        /// <param name="intValues">Possible integer part of inches</param>
        /// <param name="fractionValues">Possible fractional part of inches</param>
        /// <param name="inches">Inches to get the KeyValuePair from</param>
        /// <returns></returns>
        Tuple<KeyValuePair<string, int>, KeyValuePair<string, double>> GetSelectedValues(List<KeyValuePair<string, int>> intValues, List<KeyValuePair<string, double>> fractionValues, double inches);

        /// <summary>
        /// Remove the decimal point from given text
        /// </summary>
        /// <param name="text">String to remove the decimal point from</param>
        /// <returns></returns>
        string RemoveDecimalPoint(string text);

        /// <summary>
        /// Parse helpers for picker and text input.
        /// </summary>
        int ToInt(string param);

        double ToDouble(string param);

        /// <summary>
        /// Get the body weight in kg
        /// </summary>
        /// <param name="pickerIdx">the selected index of the picker</param>
        /// <param name="bodyWeightAct">the body weight actual value</param>
        /// <returns></returns>
        double GetBodyWeightInKg(int pickerIdx, string bodyWeightAct);

        /// <summary>
        /// Parse the body height from feet and inches to a double in inch
        /// </summary>
        /// <param name="bhFeetPart">the curren selected value indx of the body height feet picker</param>
        /// <param name="bhInchPart">the curren selected value indx of the body height inch picker</param>
        /// <returns></returns>
        double ParseBodyHeightToInches(int bhFeetPart, int bhInchPart);

        /// <summary>
        /// Parse the knee ti ground distance from inches and fractional inches to a double in inch
        /// </summary>
        /// <param name="ktgrndInchPart">the curren selected value indx of the knee to ground dist chop picker</param>
        /// <param name="ktgrndFractionPart">the curren selected value indx of the knee to dist fraction picker</param>
        /// <returns></returns>
        double ParseKneeToGroundDistanceToInches(int ktgrndInchPart, double ktgrndFractionPart);

        /// <summary>
        /// Converts a knee-to-ground distance text into the other unit.
        /// </summary>
        string ConvertKneeToGroundDistance(string param);
    }
}
