using System;
using System.Net;
using System.Text.RegularExpressions;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts.Data
{
    /// <summary>
    /// Holds one field's rules; Check applies them in a fixed order and reports only the first rule
    /// that fails, so reordering the steps changes which message a caller sees.
    /// </summary>
    internal class DataConstraint
    {
        private const string emailRegularExpression = @"([\w-\.]+)@(([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})|(([\w-]+\.)+[a-zA-Z]{2,6}))";
        private const string exactEmailRegularExpression = @"^([\w-\.]+)@(([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})|(([\w-]+\.)+[a-zA-Z]{2,6}))$";

        private const bool DefaultNullable = true;
        private const bool DefaultAllowedStringsIgnoreCase = true;
        private const bool DefaultDeniedStringsIgnoreCase = true;
        private const bool DefaultOnlyNumber = false;
        private const bool DefaultOnlyInteger = false;
        private const bool DefaultOnlyEmail = false;
        private const bool DefaultOnlyIp = false;
        private const bool DefaultOnlyAscii = false;
        private const bool DefaultDenyAscii = false;
        private const bool DefaultAllowedCharactersIgnoreCase = true;
        private const bool DefaultDeniedCharactersIgnoreCase = true;

        private static Regex Email = new Regex(emailRegularExpression, RegexOptions.Singleline | RegexOptions.Compiled);
        private static Regex ExactEmail = new Regex(exactEmailRegularExpression, RegexOptions.Singleline | RegexOptions.Compiled);



        #region Properties

        public bool Nullable {
            get;
            set;
        }

        public string[] AllowedStrings {
            get;
            set;
        }

        public bool AllowedStringsIgnoreCase { 
            get;
            set;
        }

        public string[] DeniedStrings {
            get; set;
        }

        public bool DeniedStringsIgnoreCase {
            get; set;
        }

        public int? MaximumLength {
            get; set;
        }

        public int? MinimumLength {
            get; set;
        }

        public double? MaximumNumber {
            get; set;
        }

        public double? MinimumNumber {
            get; set;
        }

        public decimal? DecimalMaximumNumber {
            get; set;
        }

        public decimal? DecimalMinimumNumber {
            get; set;
        }

        public bool OnlyNumber {
            get; set;
        }

        public bool OnlyInteger {
            get; set;
        }

        public bool OnlyEmail {
            get; set;
        }

        public bool OnlyIp {
            get; set;
        }

        public char[] AllowedCharacters {
            get; set;
        }

        public bool AllowedCharactersIgnoreCase {
            get; set;
        }

        public char[] DeniedCharacters {
            get; set;
        }

        public bool DeniedCharactersIgnoreCase {
            get; set;
        }

        #endregion

        public DataConstraint()
        {
            Nullable = DefaultNullable;
            AllowedStrings = null;
            AllowedStringsIgnoreCase = DefaultAllowedStringsIgnoreCase;
            DeniedStrings = null;
            DeniedStringsIgnoreCase = DefaultDeniedStringsIgnoreCase;
            MaximumLength = null;
            MinimumLength = null;
            MaximumNumber = null;
            MinimumNumber = null;
            DecimalMaximumNumber = null;
            DecimalMinimumNumber = null;
            OnlyNumber = DefaultOnlyNumber;
            OnlyIp = DefaultOnlyIp;
            OnlyInteger = DefaultOnlyInteger;
            OnlyEmail = DefaultOnlyEmail;
            AllowedCharacters = null;
            AllowedCharactersIgnoreCase = DefaultAllowedCharactersIgnoreCase;
            DeniedCharacters = null;
            DeniedCharactersIgnoreCase = DefaultDeniedCharactersIgnoreCase;
        }

        private static bool IsInStrings(string value, string[] strings, bool ignoreCase)
        {
            // A null or blank value is never in the list, so a blank value is never denied here;
            // CheckAllowedStrings and CheckDeniedStrings pass blanks before reaching this anyway.
            if (value == null || value.Trim() == "") {
                return false;
            }
            if (ignoreCase) {
                // Both sides are lowered with the current culture, so "ABC" matches "abc"; a null
                // entry in strings throws here when ignoreCase is set.
                value = value.ToLower();
            }

            foreach (var s in strings) {
                if (ignoreCase) {
                    if (value == s.ToLower()) {
                        return true;
                    }
                } else {
                    if (value == s) {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool IsNullOrEmptyString(object value)
        {
            // ToString is used so that any object counts as empty when its text is only
            // whitespace, for example "  " or a type whose ToString returns "".
            return value == null || value.ToString().Trim() == "";
        }


        private static bool CheckNullable(object value)
        {
            if (value == null) {
                return false;
            }
            // We should check as string.
            if (value.ToString().Trim() == string.Empty) {
                return false;
            }

            return true;
        }

        private static bool CheckAllowedStrings(object value, string[] allowedStrings, bool ignoreCase)
        {
            // Blank values skip every rule after Nullable except the numeric range checks, so a
            // field that must be filled needs Nullable set to false as well.
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            return IsInStrings(value.ToString(), allowedStrings, ignoreCase);
        }

        private static bool CheckDeniedStrings(object value, string[] deniedStrings, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            return !IsInStrings(value.ToString(), deniedStrings, ignoreCase);
        }

        private static bool CheckMaximumLength(object value, int length)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            // Length counts UTF-16 code units of the untrimmed text, so " ab " has length 4.
            return value.ToString().Length <= length;
        }

        private static bool CheckMinimumLength(object value, int length)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            return value.ToString().Length >= length;
        }

        private static bool CheckMaximumNumber(object value, double number)
        {
            try {
                // A value that does not convert, such as "abc", passes the range check; only
                // OnlyNumber or OnlyInteger rejects it. An empty string also lands in the catch
                // and passes.
                return value == null || Convert.ToDouble(value) <= number;
            } catch(Exception) {
                return true;
            }
        }

        private static bool CheckMinimumNumber(object value, double number)
        {
            try {
                return value == null || Convert.ToDouble(value) >= number;
            } catch (Exception) {
                return true;
            }
        }

        private static bool CheckDecimalMaximumNumber(object value, decimal number)
        {
            try {
                // Decimal bounds avoid double rounding; with a maximum of 0.3, the value 0.1 + 0.2
                // as a double is just above 0.3, while as a decimal it is exactly 0.3.
                return value == null || Convert.ToDecimal(value) <= number;
            } catch (Exception) {
                return true;
            }
        }

        private static bool CheckDecimalMinimumNumber(object value, decimal number)
        {
            try {
                return value == null || Convert.ToDecimal(value) >= number;
            } catch (Exception) {
                return true;
            }
        }

        private static bool CheckOnlyNumber(object value)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            try {
                // The value must convert to both types, so a string above the decimal range, such
                // as "1e30", converts to double but fails here.
                Convert.ToDouble(value);
                Convert.ToDecimal(value);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        private static bool CheckOnlyInteger(object value)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            try {
                // Convert.ToInt64 on a string accepts only whole numbers, so "12" passes and
                // "12.5" fails; a double value such as 12.5 is rounded instead of rejected.
                Convert.ToInt64(value);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        private static bool CheckOnlyEmail(object value)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }

            // The anchored pattern is used so the whole value must be one address; the unanchored
            // Email field would accept an address with extra text around it.
            return ExactEmail.IsMatch(value.ToString());
        }

        private static bool CheckOnlyIp(object value)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            IPAddress ip;
            // TryParse accepts both IPv4 and IPv6 text.
            return IPAddress.TryParse(value.ToString(), out ip);
        }

        private static bool CheckAllowedCharacters(object value, char[] allowedCharacters, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            var s = value.ToString();
            if (ignoreCase) {
                s = s.ToLower();
            }

            for (int i = 0; i < s.Length; i++) {
                var match = false;

                for (int j = 0; j < allowedCharacters.Length; j++) {
                    if (ignoreCase) {
                        // Every character of the value must be in the list. With ignoreCase and
                        // allowed characters {'A','b'}, the value "aB" passes.
                        if (s[i] == char.ToLower(allowedCharacters[j])) {
                            match = true;
                            break;
                        }
                    } else {
                        if (s[i] == allowedCharacters[j]) {
                            match = true;
                            break;
                        }
                    }
                }

                if (match == false) {
                    return false;
                }
            }

            return true;
        }

        private static bool CheckDeniedCharacters(object value, char[] deniedCharacters, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            var s = value.ToString();
            if (ignoreCase) {
                s = s.ToLower();
            }

            foreach (var c in deniedCharacters) {
                if (ignoreCase) {
                    // A single denied character anywhere rejects the value; with ignoreCase,
                    // denying 'X' also rejects "x".
                    if (s.IndexOf(char.ToLower(c)) != -1) {
                        return false;
                    }
                } else {
                    if (s.IndexOf(c) != -1) {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool Check(string name, object value, out string errorMessage)
        {
            if (name == null) {
                // Every overload goes through here, and the name is formatted into each error
                // message.
                throw new ArgumentNullException("name");
            }


            // This is the only rule that rejects null or blank input; with the default Nullable of
            // true, an empty value passes every check.
            if (Nullable == false) {
                if (CheckNullable(value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameMustBeFilled, name);
                    return false;
                }
            }

            if (AllowedStrings != null) {
                if (CheckAllowedStrings(value, AllowedStrings, AllowedStringsIgnoreCase) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheUnallowedString, name, value);
                    return false;
                }
            }

            if (DeniedStrings != null) {
                if (CheckDeniedStrings(value, DeniedStrings, DeniedStringsIgnoreCase) == false) {
                    // Denied strings reuse the allowed-strings message, so the text cannot tell
                    // which of the two lists rejected the value.
                    errorMessage = String.Format(Resources.D_TheNameContainsTheUnallowedString, name, value);
                    return false;
                }
            }

            if (MaximumLength != null) {
                if (CheckMaximumLength(value, MaximumLength.Value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameCanNotExceedTheMaximumLength, name, MaximumLength.Value);
                    return false;
                }
            }

            if (MinimumLength != null) {
                if (CheckMinimumLength(value, MinimumLength.Value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameMustHaveAtLeastTheMinimumCharacters, name, MinimumLength.Value);
                    return false;
                }
            }

            if (MaximumNumber != null) {
                if (CheckMaximumNumber(value, MaximumNumber.Value) == false) {
                    // A double and a decimal bound with the same sense share one message; when
                    // both are set, the double bound is tested first.
                    errorMessage = String.Format(Resources.D_TheNameMustBeNumberLessThanOrEqualToTheValue, name, MaximumNumber.Value);
                    return false;
                }
            }

            if (MinimumNumber != null) {
                if (CheckMinimumNumber(value, MinimumNumber.Value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameMustBeNumberGreaterThanOrEqualToTheValue, name, MinimumNumber.Value);
                    return false;
                }
            }

            if (DecimalMaximumNumber != null) {
                if (CheckDecimalMaximumNumber(value, DecimalMaximumNumber.Value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameMustBeNumberLessThanOrEqualToTheValue, name, DecimalMaximumNumber.Value);
                    return false;
                }
            }

            if (DecimalMinimumNumber != null) {
                if (CheckDecimalMinimumNumber(value, DecimalMinimumNumber.Value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameMustBeNumberGreaterThanOrEqualToTheValue, name, DecimalMinimumNumber.Value);
                    return false;
                }
            }

            if (OnlyNumber) {
                if (CheckOnlyNumber(value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheNonNumber, name, value);
                    return false;
                }
            }

            if (OnlyInteger) {
                if (CheckOnlyInteger(value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheNonInteger, name, value);
                    return false;
                }
            }

            if (OnlyEmail) {
                if (CheckOnlyEmail(value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheInvalidEmail, name, value);
                    return false;
                }
            }

            if (OnlyIp) {
                if (CheckOnlyIp(value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheInvalidIp, name, value);
                    return false;
                }
            }

            if (AllowedCharacters != null) {
                if (CheckAllowedCharacters(value, AllowedCharacters, AllowedCharactersIgnoreCase) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheUnallowedCharacter, name, value);
                    return false;
                }
            }

            if (DeniedCharacters != null) {
                if (CheckDeniedCharacters(value, DeniedCharacters, DeniedCharactersIgnoreCase) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheUnallowedCharacter, name, value);
                    return false;
                }
            }

            // On success the out parameter holds "Success", not null; the two-argument overload
            // turns this into null.
            errorMessage = "Success";
            return true;
        }

        public string Check(string name, object value)
        {
            string errorMessage;

            if (Check(name, value, out errorMessage)) {
                return null;
            }
            return errorMessage;
        }

        public bool Check(object value)
        {
            string errorMessage;
            // "Unknown" only fills the unused message, so any string works here.
            return Check("Unknown", value, out errorMessage);
        }

        public void Validate(string name, object value)
        {
            string errorMessage;

            if (!Check(name, value, out errorMessage)) {
                // Callers get the same localized message as the message-returning overloads,
                // wrapped in an ArgumentException.
                throw new ArgumentException(errorMessage);
            }
        }

    }
}
