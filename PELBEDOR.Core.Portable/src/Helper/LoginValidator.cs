/*
 * Checks login input. A valid password has at least 8 characters, with at least one uppercase
 * ASCII letter, one lowercase ASCII letter and one digit. A valid username has 1 to 25 characters.
 * The Get methods return the class-level limits, while the validators use local constants with the
 * same values, so changing a limit means editing both places to keep them in agreement. Letters
 * and digits are counted with Regex over ASCII ranges, so letters such as accented ones count as
 * neither upper nor lower case.
 */
using System.Text.RegularExpressions;

namespace PELBEDOR.Core.Portable.Helper
{
    public static class LoginValidator
    {
        private const int MIN_PASSWORD_LENGTH = 8;
        private const int UPPER_CASE_LENGTH = 1;
        private const int LOWER_CASE_LENGTH = 1;
        private const int NON_ALPHA_LENGTH = 0;
        private const int NUMERIC_LENGTH = 1;
        private const int MIN_USERNAME_LENGTH = 1;
        private const int MAX_USERNAME_LENGTH = 25;
        private const int MIN_UNLOCKPIN_LENGTH = 6;

        /// <summary>
        /// Validate the password using min length, uppercase, lowercase and non-alphanumeric criteria
        /// </summary>
        /// <param name="password">The password</param>
        /// <returns>bool</returns>
        public static bool IsValidPassword(string password)
        {
            const byte MIN_PASSWORD_LENGTH = 8;
            const byte UPPER_CASE_LENGTH = 1;
            const byte LOWER_CASE_LENGTH = 1;
            const int NON_ALPHA_LENGTH = 0;
            const int NUMERIC_LENGTH = 1;

            // A null password is not checked for and throws on the Length access instead of
            // returning false.
            if (password.Length < MIN_PASSWORD_LENGTH)
            {
                return false;
            }

            if (UpperCaseCount(password) < UPPER_CASE_LENGTH)
            {
                return false;
            }

            if (LowerCaseCount(password) < LOWER_CASE_LENGTH)
            {
                return false;
            }

            if (NumericCount(password) < NUMERIC_LENGTH)
            {
                return false;
            }

            if (NonAlphaCount(password) < NON_ALPHA_LENGTH)
            {
                return false;
            }

            // The checks run in order and the first one that fails returns false, e.g. "Passw0rd"
            // (8 characters, P, asswrd, 0) passes, while "password1" fails at the uppercase check.
            return true;
        }

        /// <summary>
        /// Validate the username by min and max length
        /// </summary>
        /// <param name="username">The username</param>
        /// <returns>bool</returns>
        public static bool IsValidUsername(string username)
        {
            const int MIN_USERNAME_LENGTH = 1;
            // Length counts UTF-16 code units, so a character stored as a surrogate pair uses two
            // of the 25 allowed.
            if (username.Length < MIN_USERNAME_LENGTH)
            {
                return false;
            }

            const int MAX_USERNAME_LENGTH = 25;
            if (username.Length > MAX_USERNAME_LENGTH)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the minimum password length
        /// </summary>
        /// <returns>integer</returns>
        public static int GetMinimumLength()
        {
            return MIN_PASSWORD_LENGTH;
        }

        /// <summary>
        /// Get the minimum username length
        /// </summary>
        /// <returns></returns>
        public static int GetMinimumUsernameLength()
        {
            return MIN_USERNAME_LENGTH;
        }

        /// <summary>
        /// Get the maximum username length
        /// </summary>
        /// <returns></returns>
        public static int GetMaximumUsernameLength()
        {
            return MAX_USERNAME_LENGTH;
        }

        /// <summary>
        /// Get the minimum unlock pin length
        /// </summary>
        /// <returns></returns>
        public static int GetMinimumUnlockPinLength()
        {
            return MIN_UNLOCKPIN_LENGTH;
        }

        private static int UpperCaseCount(string password)
        {
            // Matches only A to Z, e.g. "Äb" gives 0 uppercase and 1 lowercase.
            return Regex.Matches(password, "[A-Z]").Count;
        }

        private static int LowerCaseCount(string password)
        {
            return Regex.Matches(password, "[a-z]").Count;
        }

        private static int NumericCount(string password)
        {
            return Regex.Matches(password, "[0-9]").Count;
        }

        private static int NonAlphaCount(string password)
        {
            // Counts each character that is not an ASCII letter, digit, dot or underscore.
            return Regex.Matches(password, "[^0-9a-zA-Z\\._]").Count;
        }
    }
}
