using System;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// This class is used to convert between RepeatIntervalType enum and Char value.
    /// </summary>
    public static class RepeatIntervalTypeHelper
    {
        #region From Char

        /// <summary>
        /// Convert from Char to RepeatIntervalType enum value.
        /// </summary>
        /// <param name="value">The char value to be converted.</param>
        /// <returns>The result RepeatIntervalType enum value.</returns>
        public static RepeatIntervalType ConvertFrom(char value)
        {
            // The codes are the uppercase initials of the interval kinds. This switch must stay
            // the exact inverse of ConvertToChar(RepeatIntervalType).
            switch (value)
            {
                case 'D': return RepeatIntervalType.Day;
                case 'W': return RepeatIntervalType.Week;
                case 'M': return RepeatIntervalType.Month;
                case 'Y': return RepeatIntervalType.Year;
            }

            // Lowercase initials such as 'd' are not accepted and throw like any other unknown
            // character.
            throw new ArgumentException("Unknown RepeatIntervalType Character: " + value);
        }

        /// <summary>
        /// Convert from Char to RepeatIntervalType enum value.
        /// </summary>
        /// <param name="value">The char value to be converted.</param>
        /// <returns>The result RepeatIntervalType enum value.</returns>
        public static RepeatIntervalType? ConvertFrom(char? value)
        {
            // A null code means no interval type and is returned as null without throwing.
            if (value == null)
            {
                return null;
            }

            return ConvertFrom(value.Value);
        }

        /// <summary>
        /// Convert from Char to RepeatIntervalType enum value.
        /// </summary>
        /// <param name="value">The char value to be converted.</param>
        /// <returns>The result RepeatIntervalType enum value.</returns>
        public static RepeatIntervalType? ConvertFrom(string value)
        {
            // An empty string is not treated as null. Its length is 0, so it throws below.
            if (value == null)
            {
                return null;
            }

            // Only a single character is a valid code. For example, "DW" throws instead of being
            // read as 'D'.
            if (value.Length != 1)
            {
                throw new ArgumentException("Unknown RepeatIntervalType Character: " + value);
            }

            return ConvertFrom(value[0]);
        }

        #endregion

        #region To Char

        /// <summary>
        /// Convert from RepeatIntervalType enum value to Char.
        /// </summary>
        /// <param name="value">The RepeatIntervalType value to be converted.</param>
        /// <returns>The result Char value.</returns>
        public static char ConvertToChar(RepeatIntervalType value)
        {
            // A new RepeatIntervalType member needs a matching case here and in ConvertFrom(char),
            // or conversions of it will throw.
            switch (value)
            {
                case RepeatIntervalType.Day: return 'D';
                case RepeatIntervalType.Week: return 'W';
                case RepeatIntervalType.Month: return 'M';
                case RepeatIntervalType.Year: return 'Y';
            }

            // Values outside the four listed members, for example an integer cast to the enum,
            // throw here.
            throw new ArgumentException("Unknown RepeatIntervalType: " + value);
        }

        /// <summary>
        /// Convert from RepeatIntervalType enum value to Char.
        /// </summary>
        /// <param name="value">The RepeatIntervalType value to be converted.</param>
        /// <returns>The result Char value.</returns>
        public static char? ConvertToChar(RepeatIntervalType? value)
        {
            if (value == null)
            {
                return null;
            }

            return ConvertToChar(value.Value);
        }

        /// <summary>
        /// Convert from RepeatIntervalType enum value to String.
        /// </summary>
        /// <param name="value">The RepeatIntervalType value to be converted.</param>
        /// <returns>The result String value.</returns>
        public static string ConvertToString(RepeatIntervalType value)
        {
            // The result always has length 1, which the string overload of ConvertFrom requires.
            return ConvertToChar(value).ToString();
        }

        /// <summary>
        /// Convert from RepeatIntervalType enum value to String.
        /// </summary>
        /// <param name="value">The RepeatIntervalType value to be converted.</param>
        /// <returns>The result String value.</returns>
        public static string ConvertToString(RepeatIntervalType? value)
        {
            if (value == null)
            {
                // Null is kept as null instead of an empty string, so it round-trips through
                // ConvertFrom(string).
                return null;
            }

            return ConvertToString(value.Value);
        }

        #endregion
    }
}
