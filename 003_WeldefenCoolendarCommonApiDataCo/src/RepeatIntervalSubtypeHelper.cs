using System;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// This class is used to convert between RepeatIntervalSubtype enum and Char value.
    /// </summary>
    public static class RepeatIntervalSubtypeHelper
    {
        #region From Char

        /// <summary>
        /// Convert from Char to RepeatIntervalSubtype enum value.
        /// </summary>
        /// <param name="value">The char value to be converted.</param>
        /// <returns>The result RepeatIntervalSubtype enum value.</returns>
        public static RepeatIntervalSubtype ConvertFrom(char value)
        {
            // Digits '0'-'3' are the month-based subtypes and letters 'A'-'G' the year-based ones.
            // This table must stay the exact inverse of ConvertToChar, or stored codes will no
            // longer round-trip.
            switch (value)
            {
                case '0': return RepeatIntervalSubtype.ExactDayInMonth;
                case '1': return RepeatIntervalSubtype.NthDayOfWeekInMonth;
                case '2': return RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth;
                case '3': return RepeatIntervalSubtype.LastDayInMonth;
                case 'A': return RepeatIntervalSubtype.ExactDayInYear;
                case 'B': return RepeatIntervalSubtype.NthDayOfWeekInMonthInYear;
                case 'C': return RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear;
                case 'D': return RepeatIntervalSubtype.LastDayInMonthInYear;
                case 'E': return RepeatIntervalSubtype.NthDayOfWeekInYear;
                case 'F': return RepeatIntervalSubtype.ReverseNthDayOfWeekInYear;
                case 'G': return RepeatIntervalSubtype.LastDayInYear;
            }

            // Any other character, including lowercase 'a'-'g', is rejected rather than mapped to
            // a default.
            throw new ArgumentException("Unknown RepeatIntervalSubtype Character: " + value);
        }

        /// <summary>
        /// Convert from Char to RepeatIntervalSubtype enum value.
        /// </summary>
        /// <param name="value">The char value to be converted.</param>
        /// <returns>The result RepeatIntervalSubtype enum value.</returns>
        public static RepeatIntervalSubtype? ConvertFrom(char? value)
        {
            // A null code stands for "no subtype", so it passes through as null instead of
            // throwing.
            if (value == null)
            {
                return null;
            }

            return ConvertFrom(value.Value);
        }

        /// <summary>
        /// Convert from Char to RepeatIntervalSubtype enum value.
        /// </summary>
        /// <param name="value">The char value to be converted.</param>
        /// <returns>The result RepeatIntervalSubtype enum value.</returns>
        public static RepeatIntervalSubtype? ConvertFrom(string value)
        {
            // Only null maps to null. An empty string fails the length check below and throws.
            if (value == null)
            {
                return null;
            }

            // A multi-character value such as "AB" is rejected instead of being cut down to its
            // first character.
            if (value.Length != 1)
            {
                throw new ArgumentException("Unknown RepeatIntervalSubtype Character: " + value);
            }

            return ConvertFrom(value[0]);
        }

        #endregion

        #region To Char

        /// <summary>
        /// Convert from RepeatIntervalSubtype enum value to Char.
        /// </summary>
        /// <param name="value">The RepeatIntervalSubtype value to be converted.</param>
        /// <returns>The result Char value.</returns>
        public static char ConvertToChar(RepeatIntervalSubtype value)
        {
            // Each subtype has exactly one code, and no two subtypes share a code. A new enum
            // member needs a case here and in ConvertFrom(char).
            switch (value)
            {
                case RepeatIntervalSubtype.ExactDayInMonth: return '0';
                case RepeatIntervalSubtype.NthDayOfWeekInMonth: return '1';
                case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth: return '2';
                case RepeatIntervalSubtype.LastDayInMonth: return '3';
                case RepeatIntervalSubtype.ExactDayInYear: return 'A';
                case RepeatIntervalSubtype.NthDayOfWeekInMonthInYear: return 'B';
                case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear: return 'C';
                case RepeatIntervalSubtype.LastDayInMonthInYear: return 'D';
                case RepeatIntervalSubtype.NthDayOfWeekInYear: return 'E';
                case RepeatIntervalSubtype.ReverseNthDayOfWeekInYear: return 'F';
                case RepeatIntervalSubtype.LastDayInYear: return 'G';
            }

            // Enum values outside the listed members, for example a cast integer, end up here.
            throw new ArgumentException("Unknown RepeatIntervalSubtype: " + value);
        }

        /// <summary>
        /// Convert from RepeatIntervalSubtype enum value to Char.
        /// </summary>
        /// <param name="value">The RepeatIntervalSubtype value to be converted.</param>
        /// <returns>The result Char value.</returns>
        public static char? ConvertToChar(RepeatIntervalSubtype? value)
        {
            if (value == null)
            {
                return null;
            }

            return ConvertToChar(value.Value);
        }

        /// <summary>
        /// Convert from RepeatIntervalSubtype enum value to String.
        /// </summary>
        /// <param name="value">The RepeatIntervalSubtype value to be converted.</param>
        /// <returns>The result String value.</returns>
        public static string ConvertToString(RepeatIntervalSubtype value)
        {
            // This is always a one-character string, so ConvertFrom(string) reads it back into the
            // same value.
            return ConvertToChar(value).ToString();
        }

        /// <summary>
        /// Convert from RepeatIntervalSubtype enum value to String.
        /// </summary>
        /// <param name="value">The RepeatIntervalSubtype value to be converted.</param>
        /// <returns>The result String value.</returns>
        public static string ConvertToString(RepeatIntervalSubtype? value)
        {
            if (value == null)
            {
                // Null stays null rather than becoming an empty string, so the string overload of
                // ConvertFrom maps it back to null.
                return null;
            }

            return ConvertToString(value.Value);
        }

        #endregion
    }
}
