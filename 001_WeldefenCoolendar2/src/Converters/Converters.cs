/*
 * Value converters for XAML bindings: formatting a date with a format string passed as the
 * converter parameter, and naming a repeat interval subtype for a date through the common API's
 * Repeat helper. ConverterHelper adds JavaScript-like truthiness checks over single values and
 * sequences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Weldefen.Coolendar2.Converters
{
    #region DateTimeToStringConverter
    [ValueConversion(typeof(DateTime?), typeof(string))]
    public class DateTimeToStringConverter : IValueConverter
    {
        /// <summary>
        /// The converter parameter is the date format string, e.g. a parameter of "yyyy/MM/dd"
        /// yields text in that pattern; null values map to null text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (value == null)
            {
                return null;
            }

            // A boxed DateTime also matches this nullable check, so plain DateTime values take
            // this branch.
            if (value is DateTime?)
            {
                var dateTime = (DateTime?)value;

                if (dateTime.HasValue == false)
                {
                    return null;
                }

                return dateTime.Value.ToString(parameter.ToString());
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString(parameter.ToString());
            }

            // Any value that is not a date causes an exception rather than a fallback string.
            throw new ArgumentException("The value is not a DateTime? type.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input becomes null through the 'as' cast and fails parsing, so
            // ConvertBack returns null instead of throwing.
            if (DateTime.TryParse(value as string, out DateTime result) == false)
            {
                return null;
            }

            return result;
        }
    }
    #endregion

    public static class ConverterHelper
    {
        #region FalsyValueToFalse
        /// <summary>
        /// Treats null, integer 0, boolean false and any value whose text is empty as false;
        /// everything else is true, e.g. a double 0.0 prints "0" and counts as true.
        /// </summary>
        public static bool FalsyValueToFalse(object value)
        {
            if (value == null)
            {
                return false;
            }
            else if (value is int && (int)value == 0)
            {
                return false;
            }
            else if (value is bool && (bool)value == false)
            {
                return false;
            }
            else if (value.ToString() == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when every value is truthy; an empty sequence gives true. It stops at the
        /// first falsy value.
        /// </summary>
        public static bool AnyFalsyValueToFalse(IEnumerable<object> values)
        {
            if (values == null)
            {
                throw new ArgumentException(nameof(values));
            }

            foreach (var value in values)
            {
                if (FalsyValueToFalse(value) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True as soon as one value is truthy; an empty sequence gives false.
        /// </summary>
        public static bool AnyTruthyValueToTrue(IEnumerable<object> values)
        {
            if (values == null)
            {
                throw new ArgumentException(nameof(values));
            }

            foreach (var value in values)
            {
                if (FalsyValueToFalse(value))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }

    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateToRepeatIntervalSubtypeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be the name of a RepeatIntervalSubtype member; a non-string
            // parameter is rejected before parsing.
            if ((parameter is string) == false)
            {
                throw new ArgumentNullException("The parameter is not a string type.");
            }

            DateTime? date = (value == null) ? null : (DateTime?)value;
            // Parsing ignores case; a name matching no member makes Enum.Parse throw.
            var intervalSubtype = (CoolendarCommonApi.DataContracts.RepeatIntervalSubtype)Enum.Parse(typeof(CoolendarCommonApi.DataContracts.RepeatIntervalSubtype), (string)parameter, true/*ignoreCase*/);
            return CoolendarCommonApi.DataContracts.Repeat.ToIntervalSubtypeString(intervalSubtype, date);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
