/*
 * Stores a user's body measurements and supplies the picker tables and conversions used to enter
 * them in metric or imperial units. Each table pairs a display label with the number that a picker
 * selection stands for, and LookUpParameter finds an entry by that number. Typed text is parsed
 * with invariant culture, and weights given in pounds are divided back to kilograms. Feet-and-inch
 * and inch-and-fraction picks are summed into inches, and GetSelectedValues reverses this by
 * splitting inches into a whole-inch entry and the nearest fraction entry.
 * ConvertKneeToGroundDistance rounds typed distances to whole or half steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PELBEDOR.Core.Portable.Constants;
using PELBEDOR.Core.Portable.Services;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace PELBEDOR.Core.Portable.Models
{
    public class UserInformationModel : IUserInformationModel
    {
        private readonly ITranslator translator;

        /// <summary>
        /// Labels run from valgus 170° to varus 170°, but the values rise steadily from 170 to 190,
        /// so varus 178° is stored as 182 (360 minus 178); search by value, not by label.
        /// </summary>
        public List<KeyValuePair<string, int>> FrontAngles { get; set; } = new List<KeyValuePair<string, int>> {
        new KeyValuePair<string, int>("valgus 170°", 170),
        new KeyValuePair<string, int>("valgus 172°", 172),
        new KeyValuePair<string, int>("valgus 174°", 174),
        new KeyValuePair<string, int>("valgus 176°", 176),
        new KeyValuePair<string, int>("valgus 178°", 178),
        new KeyValuePair<string, int>("180°", 180),
        new KeyValuePair<string, int>("varus 178°", 182),
        new KeyValuePair<string, int>("varus 176°", 184),
        new KeyValuePair<string, int>("varus 174°", 186),
        new KeyValuePair<string, int>("varus 172°", 188),
        new KeyValuePair<string, int>("varus 170°", 190) };

        /// <summary>
        /// Labels and values match one to one, from 170 to 185 degrees.
        /// </summary>
        public List<KeyValuePair<string, int>> KneeExtensionAngles { get; set; } = new List<KeyValuePair<string, int>> {
        new KeyValuePair<string, int>("170°", 170),
        new KeyValuePair<string, int>("171°", 171),
        new KeyValuePair<string, int>("172°", 172),
        new KeyValuePair<string, int>("173°", 173),
        new KeyValuePair<string, int>("174°", 174),
        new KeyValuePair<string, int>("175°", 175),
        new KeyValuePair<string, int>("176°", 176),
        new KeyValuePair<string, int>("177°", 177),
        new KeyValuePair<string, int>("178°", 178),
        new KeyValuePair<string, int>("179°", 179),
        new KeyValuePair<string, int>("180°", 180),
        new KeyValuePair<string, int>("181°", 181),
        new KeyValuePair<string, int>("182°", 182),
        new KeyValuePair<string, int>("183°", 183),
        new KeyValuePair<string, int>("184°", 184),
        new KeyValuePair<string, int>("185°", 185) };

        /// <summary>
        /// Feet choices 4 to 6 combine with the inch entries through ParseBodyHeightToInches;
        /// picking 5 and 9 gives 69 inches.
        /// </summary>
        public List<KeyValuePair<string, int>> BodyHeightFeetPartEntries { get; set; } = new List<KeyValuePair<string, int>> {
        new KeyValuePair<string, int>("4", 4),
        new KeyValuePair<string, int>("5", 5),
        new KeyValuePair<string, int>("6", 6),
        };

        /// <summary>
        /// Twelve entries, 0 to 11, because the next inch rolls over into a foot.
        /// </summary>
        public List<KeyValuePair<string, int>> BodyHeightInchPartEntries { get; set; } = new List<KeyValuePair<string, int>> {
        new KeyValuePair<string, int>("0", 0),
        new KeyValuePair<string, int>("1", 1),
        new KeyValuePair<string, int>("2", 2),
        new KeyValuePair<string, int>("3", 3),
        new KeyValuePair<string, int>("4", 4),
        new KeyValuePair<string, int>("5", 5),
        new KeyValuePair<string, int>("6", 6),
        new KeyValuePair<string, int>("7", 7),
        new KeyValuePair<string, int>("8", 8),
        new KeyValuePair<string, int>("9", 9),
        new KeyValuePair<string, int>("10", 10),
        new KeyValuePair<string, int>("11", 11) };

        /// <summary>
        /// Fractions of an inch in sixteenths; only five steps are offered, and GetSelectedValues
        /// snaps any remainder to the nearest of them or rolls it up to the next whole inch.
        /// </summary>
        public List<KeyValuePair<string, double>> KneeToGroundDistanceFractionPartEntries { get; set; } = new List<KeyValuePair<string, double>> {
        new KeyValuePair<string, double>("0", 0d),
        new KeyValuePair<string, double>("3/16", 0.1875d),
        new KeyValuePair<string, double>("3/8", 0.375d),
        new KeyValuePair<string, double>("9/16", 0.5625d),
        new KeyValuePair<string, double>("13/16", 0.8125d)};

        /// <summary>
        /// Whole inches 13 to 23, combined with a fraction by ParseKneeToGroundDistanceToInches.
        /// </summary>
        public List<KeyValuePair<string, int>> KneeToGroundDistanceInchPartEntries { get; set; } = new List<KeyValuePair<string, int>> {
        new KeyValuePair<string, int>("13", 13),
        new KeyValuePair<string, int>("14", 14),
        new KeyValuePair<string, int>("15", 15),
        new KeyValuePair<string, int>("16", 16),
        new KeyValuePair<string, int>("17", 17),
        new KeyValuePair<string, int>("18", 18),
        new KeyValuePair<string, int>("19", 19),
        new KeyValuePair<string, int>("20", 20),
        new KeyValuePair<string, int>("21", 21),
        new KeyValuePair<string, int>("22", 22),
        new KeyValuePair<string, int>("23", 23)};

        public UserInformationModel(ITranslator translator)
        {
            this.translator = translator;
        }

        public Slider BodyHeight { get; set; }
        public int BodyHeightFeetPart { get; set; }
        public int BodyHeightInchPart { get; set; }
        public Slider BodyWeight { get; set; }
        public double BodyWeightLbs { get; set; }
        public Slider KneeExtensionAngle { get; set; }
        public Slider KneeToGroundDistance { get; set; }
        public int KneeToGroundDistanceInchPart { get; set; }
        public double KneeToGroundDistanceFractionPart { get; set; }
        public Slider FrontAngle { get; set; }
        public bool Bilateral { get; set; }

        public int AreUserParamsDefaults { get; set; }

        /// <summary>
        /// Rebuilt and translated again on each read; index 0 is the unilateral name and 1 the
        /// bilateral one.
        /// </summary>
        public List<string> BilateralFunctionNames
        {
            get
            {
                return new List<string> { this.translator.Translate("str_unilateral"), this.translator.Translate("str_bilateral")};
            }
        }

        /// <summary>
        /// Matches on Value rather than Key and scans to the end, so the last match wins; with no
        /// match it returns the default pair, whose label is null and value 0.
        /// </summary>
        public KeyValuePair<string, int> LookUpParameter(List<KeyValuePair<string, int>> keyValuePairParams, int param)
        {
            KeyValuePair<string, int> kVp = new KeyValuePair<string, int>();
            foreach (var kvp in keyValuePairParams)
            {
                if(kvp.Value == param)
                {
                    kVp = kvp;
                }
            }

            return kVp;
        }

        /// <summary>
        /// Strips only a trailing dot: "72." becomes "72", while "72.5" and "72" pass unchanged.
        /// IndexOf finds the first dot, so "1.2." stays as it is because that dot is not the last
        /// character.
        /// </summary>
        public string RemoveDecimalPoint(string text)
        {
            var lastIdxDot = text.IndexOf('.');
            if (lastIdxDot >= 0 && lastIdxDot == text.Length -1)
            {
                text = text.Remove(lastIdxDot);
            }
            return text;
        }

        /// <summary>
        /// Uses the current culture and throws on empty or non-numeric text.
        /// </summary>
        public int ToInt(string param)
        {
            return int.Parse(param);
        }

        // Converts string input into floating point numbers.
        public double ToDouble(string param)
        {
            // Only a decimal point is allowed, with no sign, group separator or surrounding
            // whitespace, so "-5", " 70" and "72,5" all throw.
            return double.Parse(param, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text is treated as kilograms only when pickerIdx equals the Kilograms member of
        /// WeightUnit; any other index reads it as pounds and divides by
        /// CommonConsts.KG_TO_LBS_FACTOR.
        /// </summary>
        public double GetBodyWeightInKg(int pickerIdx, string bodyWeightAct)
        {
            if (pickerIdx == (int)WeightUnit.Kilograms)
            {
                return this.ToDouble(bodyWeightAct);
            }
            return this.ToDouble(bodyWeightAct) / CommonConsts.KG_TO_LBS_FACTOR;
        }
        /// <summary>
        /// 5 feet and 9 inches give 12 * 5 + 9 = 69 inches.
        /// </summary>
        public double ParseBodyHeightToInches(int bhFeetPart, int bhInchPart)
        {
            return (12 * bhFeetPart) + bhInchPart;
        }
        /// <summary>
        /// 14 inches plus the 3/8 entry (0.375) give 14.375 inches.
        /// </summary>
        public double ParseKneeToGroundDistanceToInches(int ktgrndInchPart, double ktgrndFractionPart)
        {
            return ktgrndInchPart + ktgrndFractionPart;
        }

        /// <summary>
        /// Rounds a typed distance: fractions above 0 and below 0.3 drop, 0.3 to 0.5 become .5, and
        /// above 0.5 round up. Null returns null, and text that does not parse comes back with its
        /// commas turned into dots.
        /// </summary>
        public string ConvertKneeToGroundDistance(string param)
        {
            if (param == null)
            {
                return null;
            }

            // A comma is accepted as the decimal separator by turning it into a dot before
            // invariant parsing, so "16,7" is read as 16.7.
            string sanitizedParam = param.Replace(",", ".");

            decimal result;
            if (!decimal.TryParse(sanitizedParam, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return sanitizedParam;
            }

            // For positive input Floor and Truncate agree, e.g. 16.4 gives a whole part of 16 and
            // a fraction of 0.4, so the result is "16.5"; 16.7 gives "17" and 16.2 gives "16".
            decimal wholePart = Math.Floor(result);
            double fractionalPart = (double) (result - Math.Truncate(result));

            if (fractionalPart > 0 && fractionalPart < 0.3)
            {
                return wholePart.ToString(CultureInfo.InvariantCulture);
            }
            // Only a zero or negative fraction reaches this test; a whole value that does not end
            // in a dot, such as "16.0", returns as "16".
            if (fractionalPart <= 0.001 && sanitizedParam[sanitizedParam.Length - 1] != '.')
            {
                return wholePart.ToString(CultureInfo.InvariantCulture);
            }
            if (fractionalPart >= 0.3 && fractionalPart <= 0.5)
            {
                wholePart += 0.5M;
            }
            else if (fractionalPart > 0.5)
            {
                wholePart++;
            }
            else
            {
                // Only a whole number typed with a trailing separator, such as "16." or "16,",
                // reaches here, and it is returned exactly as typed.
                return param;
            }

            return wholePart.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inverse of ParseKneeToGroundDistanceToInches. For 14.9 the remainder is 0.9: rounding up
        /// is 0.1 away and 13/16 is 0.0875 away, so the result is 14 and 13/16. For 14.95 no
        /// fraction beats the 0.05 gap to the next inch, so the result is 15 and "0".
        /// </summary>
        public Tuple<KeyValuePair<string, int>, KeyValuePair<string, double>> GetSelectedValues(List<KeyValuePair<string, int>> intValues,
                                                                                                List<KeyValuePair<string, double>> fractionValues,
                                                                                                double inches)
        {
            int wholePart = (int)Math.Floor(inches);
            double roundedDistance = inches - wholePart;

            // Starting from the distance to the next whole inch means a fraction is chosen only
            // when it is strictly closer than rounding up.
            double minDiff = Math.Abs(1 - roundedDistance);
            KeyValuePair<string, double>? resultFraction = null;
            foreach (KeyValuePair<string, double> fraction in fractionValues)
            {
                double diff = Math.Abs(fraction.Value - roundedDistance);
                if (diff < minDiff)
                {
                    resultFraction = fraction;
                    minDiff = diff;
                }
            }

            // Rounding up won, so the remainder carries into the next inch and the first fraction
            // entry is used, which is "0" in the shown table; an empty fraction list throws here.
            if (resultFraction == null)
            {
                wholePart++;
                resultFraction = fractionValues.First();
            }

            // A null intValues gives a default pair, and so does a whole inch missing from the
            // table, e.g. 24 after carrying up from 23.95.
            return new Tuple<KeyValuePair<string, int>, KeyValuePair<string, double>>(intValues == null ? new KeyValuePair<string, int>() : this.LookUpParameter(intValues, wholePart), resultFraction.Value);

        }
    }
}
