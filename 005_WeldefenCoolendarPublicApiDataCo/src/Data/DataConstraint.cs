/*
 * Checks one value against a set of rules and reports the first rule it breaks. A caller sets the
 * public properties on a DataConstraint, then calls Check or Validate. The main Check runs the
 * private Check* helpers in a fixed order, runs each only when its property is set, and stops at
 * the first failure with a message formatted from the project resources. Most helpers let null or
 * whitespace-only input pass, so emptiness is judged by the Nullable rule alone. The other Check
 * overloads and Validate all wrap the out-parameter Check.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts.Data
{
    #region Using Directives

    using System;
    using System.Text.RegularExpressions;
    using System.Net;
    using Weldefen.CoolendarPublicApi.DataContracts.Data;

    #endregion


    /// <summary>
    /// Constraint of a data.
    /// </summary>
    internal class DataConstraint
    {
        #region Constants

        private const string emailRegularExpression = @"([\w-\.]+)@(([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})|(([\w-]+\.)+[a-zA-Z]{2,6}))";
        private const string exactEmailRegularExpression = @"^([\w-\.]+)@(([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})|(([\w-]+\.)+[a-zA-Z]{2,6}))$";

        /// <summary>
        /// With these defaults a new instance accepts any value, because every optional rule starts
        /// off. The ignore-case flags start true, so string and character lists compare without
        /// regard to case.
        /// </summary>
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

        #endregion


        #region Properties

        /// <summary>
        /// Nullable (Empty, "" is considered as null)
        /// </summary>
        public bool Nullable
        {
            // When false, Check rejects null and any value whose ToString() is empty or only
            // whitespace, before any other rule runs.
            get;
            set;
        }

        /// <summary>
        /// Allowed strings
        /// </summary>
        public string[] AllowedStrings
        {
            // A non-null value turns on a whitelist: a non-empty value must equal one of these
            // entries, with case handled by AllowedStringsIgnoreCase. Null and whitespace-only
            // values skip this rule.
            get;
            set;
        }

        /// <summary>
        /// Case ignorable with AllowedStrings
        /// </summary>
        public bool AllowedStringsIgnoreCase
        {
            get;
            set;
        }

        /// <summary>
        /// Denied strings
        /// </summary>
        public string[] DeniedStrings
        {
            get;
            set;
        }

        /// <summary>
        /// Case ignorable with DeniedStrings
        /// </summary>
        public bool DeniedStringsIgnoreCase
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum length ('null' for unbounded max value)
        /// </summary>
        public int? MaximumLength
        {
            // Compared against value.ToString().Length, not the trimmed length, and skipped for
            // null or whitespace-only values.
            get;
            set;
        }

        /// <summary>
        /// Minimum length ('null' for unbounded min value)
        /// </summary>
        public int? MinimumLength
        {
            get;
            set;
        }

        /// <summary>
        /// Maximum number ('null' for unbounded max value)
        /// </summary>
        public double? MaximumNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Minimum number ('null' for unbounded min value)
        /// </summary>
        public double? MinimumNumber
        {
            get;
            set;
        }
        /// <summary>
        /// Upper bound applied through Convert.ToDecimal, so decimal values avoid binary rounding;
        /// for example 0.3 compares exactly. Both this and MaximumNumber can be set, and both then
        /// run.
        /// </summary>
        public decimal? DecimalMaximumNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Minimum number ('null' for unbounded min value)
        /// </summary>
        public decimal? DecimalMinimumNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Only valid number
        /// </summary>
        public bool OnlyNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Only valid integer
        /// </summary>
        public bool OnlyInteger
        {
            get;
            set;
        }

        /// <summary>
        /// Only valid email
        /// </summary>
        public bool OnlyEmail
        {
            get;
            set;
        }

        /// <summary>
        /// Only valid ip address.
        /// </summary>
        public bool OnlyIp
        {
            get;
            set;
        }

        /// <summary>
        /// Allowed characters (Allow all characters if null)
        /// </summary>
        public char[] AllowedCharacters
        {
            // Null turns the rule off. When set, every character of the value's text must appear
            // in this array, so an empty array rejects any non-empty value.
            get;
            set;
        }

        /// <summary>
        /// Case ignorable with AllowedCharacters
        /// </summary>
        public bool AllowedCharactersIgnoreCase
        {
            get;
            set;
        }

        /// <summary>
        /// Denied characters
        /// </summary>
        public char[] DeniedCharacters
        {
            get;
            set;
        }

        /// <summary>
        /// Case ignorable with DeniedCharacters
        /// </summary>
        public bool DeniedCharactersIgnoreCase
        {
            get;
            set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DataConstraint class.
        /// </summary>
        public DataConstraint()
        {
            // Applies the defaults from the constants; all limits and lists start as null, which
            // means "no rule" in Check.
            this.Nullable = DefaultNullable;
            this.AllowedStrings = null;
            this.AllowedStringsIgnoreCase = DefaultAllowedStringsIgnoreCase;
            this.DeniedStrings = null;
            this.DeniedStringsIgnoreCase = DefaultDeniedStringsIgnoreCase;
            this.MaximumLength = null;
            this.MinimumLength = null;
            this.MaximumNumber = null;
            this.MinimumNumber = null;
            this.DecimalMaximumNumber = null;
            this.DecimalMinimumNumber = null;
            this.OnlyNumber = DefaultOnlyNumber;
            this.OnlyIp = DefaultOnlyIp;
            this.OnlyInteger = DefaultOnlyInteger;
            this.OnlyEmail = DefaultOnlyEmail;
            this.AllowedCharacters = null;
            this.AllowedCharactersIgnoreCase = DefaultAllowedCharactersIgnoreCase;
            this.DeniedCharacters = null;
            this.DeniedCharactersIgnoreCase = DefaultDeniedCharactersIgnoreCase;
        }

        #endregion


        #region Methods

        #region Base Unit

        /// <summary>
        /// Returns true only on an exact match, comparing the whole string and not substrings. With
        /// ignoreCase, both sides are lowered with the current culture: "ABC" against {"abc"} gives
        /// true. Null or whitespace-only input returns false here, though the callers have already
        /// let such input pass.
        /// </summary>
        private static bool IsInStrings (string value, string[] strings, bool ignoreCase)
        {
            if (value == null)
            {
                return (false);
            }

            if (value.Trim() == "")
            {
                return false;
            }

            if (ignoreCase)
            {
                value = value.ToLower();
            }
            
            // The strings array is walked in order, and the first equal entry ends the search.
            foreach (string tempString in strings)
            {
                if (ignoreCase)
                { 
                    if (value == tempString.ToLower())
                    {
                        return (true);
                    }
                }
                else
                {
                    if (value == tempString)
                    {
                        return (true);
                    }
                }
            }

            return (false);
        }

        #endregion


        #region Check Unit

        /// <summary>
        /// An object counts as empty when it is null or its ToString() trims to "". For example, a
        /// boxed 0 is not empty, because its text is "0".
        /// </summary>
        private static bool IsNullOrEmptyString (object value)
        {
            if (value == null)
            {
                return (true);
            }

            if (value.ToString().Trim() == "")
            {
                return (true);
            }

            return (false);
        }

        /// <summary>
        /// Returns true when the value is present. Check treats false as "must be filled", so null,
        /// "" and "   " all fail.
        /// </summary>
        private static bool CheckNullable (object value)
        {
            if (value == null)
            {
                return (false);
            }

            if (value.ToString().Trim() == string.Empty)
            {
                return (false);
            }

            return true;
        }

        /// <summary>
        /// Empty values pass, so a whitelist never forces a value to be filled in; that is the
        /// Nullable rule's job.
        /// </summary>
        private static bool CheckAllowedStrings (object value, string[] allowedStrings, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            return DataConstraint.IsInStrings(value.ToString(), allowedStrings, ignoreCase);
        }

        private static bool CheckDeniedStrings (object value, string[] deniedStrings, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            // Reverses the lookup, so a value that equals a denied entry fails. Check reuses the
            // "unallowed string" message for this rule as well.
            return DataConstraint.IsInStrings(value.ToString(), deniedStrings, ignoreCase) == false;
        }

        private static bool CheckMaximumLength (object value, int length)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            // Counts UTF-16 code units, so the limit applies to string length and not to visible
            // characters. With a limit of 2, "abc" has length 3 and fails.
            return value.ToString().Length <= length;
        }

        private static bool CheckMinimumLength (object value, int length)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            return value.ToString().Length >= length;
        }

        /// <summary>
        /// Unlike the length checks, only null is skipped here. An empty or non-numeric string
        /// makes Convert throw, and the catch turns that into a pass.
        /// </summary>
        private static bool CheckMaximumNumber (object value, double number)
        {
            try
            {
                if (value == null)
                {
                    return true;
                }

                return Convert.ToDouble(value) <= number;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private static bool CheckMinimumNumber (object value, double number)
        {
            try
            {
                if (value == null)
                {
                    return true;
                }

                return Convert.ToDouble(value) >= number;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Same flow as CheckMaximumNumber, but with decimal conversion. Decimal overflow, such as
        /// 1e30 as a double, throws and therefore passes.
        /// </summary>
        private static bool CheckDecimalMaximumNumber(object value, decimal number)
        {
            try
            {
                if (value == null)
                {
                    return true;
                }

                return Convert.ToDecimal(value) <= number;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private static bool CheckDecimalMinimumNumber(object value, decimal number)
        {
            try
            {
                if (value == null)
                {
                    return true;
                }

                return Convert.ToDecimal(value) >= number;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// A value must convert both to double and to decimal. For example "1e5" parses as a
        /// double, but Convert.ToDecimal rejects the exponent, so the value fails.
        /// </summary>
        private static bool CheckOnlyNumber (object value)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            try
            {
                Convert.ToDouble(value);
                Convert.ToDecimal(value);
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Strings must parse as a whole Int64, so "1.5" fails and " 42 " passes, since surrounding
        /// whitespace is allowed. A boxed double such as 1.5 is rounded by Convert rather than
        /// rejected, so it passes.
        /// </summary>
        private static bool CheckOnlyInteger (object value)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            try
            {
                Convert.ToInt64(value);
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        private static bool CheckOnlyEmail (object value)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            // Uses the anchored regex, so the whole text must be one address. Leading or trailing
            // spaces make it fail, because the text is not trimmed.
            return DataConstraint.ExactEmail.IsMatch (value.ToString());
        }

        private static bool CheckOnlyIp (object value)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            IPAddress address;

            // IPAddress.TryParse accepts both IPv4 and IPv6 text; the parsed address is discarded,
            // and only success matters.
            return IPAddress.TryParse(value.ToString(), out address);
        }

        /// <summary>
        /// Each character of the value must match some entry in the allowed array. With ignoreCase,
        /// both sides are lowered, so with {'a','b'} "AB" passes and "abc" fails on 'c'. The nested
        /// loops cost value length times array length.
        /// </summary>
        private static bool CheckAllowedCharacters (object value, char[] allowedCharacters, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            string temp = value.ToString();

            if (ignoreCase)
            {
                temp = temp.ToLower();
            }

            for (int index = 0; index < temp.Length; index++)
            {
                bool isAllowedChar = false;
                for (int charIndex = 0; charIndex < allowedCharacters.Length; charIndex++)
                {
                    if (ignoreCase)
                    {
                        if (temp[index] == char.ToLower(allowedCharacters[charIndex]))
                        {
                            isAllowedChar = true;
                            break;
                        }
                    }
                    else
                    {
                        if (temp[index] == allowedCharacters[charIndex])
                        {
                            isAllowedChar = true;
                            break;
                        }
                    }
                }

                // One unmatched character is enough to reject the whole value.
                if (isAllowedChar == false)
                {
                    return (false);
                }
            }

            return (true);
        }

        /// <summary>
        /// Fails if any denied character occurs anywhere in the text. With ignoreCase and {'X'},
        /// "box" is lowered and both sides compare as 'x', so the value fails.
        /// </summary>
        private static bool CheckDeniedCharacters (object value, char[] deniedCharacters, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value))
            {
                return (true);
            }

            string temp = value.ToString();

            if (ignoreCase)
            {
                temp = temp.ToLower();
            }

            foreach (char deniedChar in deniedCharacters)
            {
                if (ignoreCase)
                {
                    if (temp.IndexOf(char.ToLower(deniedChar)) != -1)
                    {
                        return (false);
                    }
                }
                else
                {
                    if (temp.IndexOf(deniedChar) != -1)
                    {
                        return (false);
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// Check whether the string is valid or not.
        /// </summary>
        /// <param name="name">Variable name</param>
        /// <param name="value">Value to check</param>
        /// <param name="errorMessage">Error message</param>
        /// <returns>Value to check (Value to validate)</returns>
        public bool Check (string name, object value, out string errorMessage)
        {
            // Only the name is required; a null value is valid input and is judged by the rules
            // below.
            if (name == null)
            {
                throw (new ArgumentNullException("name"));
            }

            // The rules run in this order, and the first failure sets errorMessage and returns
            // false. A value breaking several rules is reported only for the earliest one, so
            // reordering these blocks changes which message callers see.
            if (this.Nullable == false)
            {
                if (CheckNullable(value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameMustBeFilled, name);

                    return (false);
                }
            }

            // Each block runs only when its property is non-null or true, so unset rules cost
            // nothing and never fail.
            if (this.AllowedStrings != null)
            {
                if (CheckAllowedStrings(value, this.AllowedStrings, this.AllowedStringsIgnoreCase) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheUnallowedString, name, value);

                    return (false);
                }
            }

            if (this.DeniedStrings != null)
            {
                if (CheckDeniedStrings(value, this.DeniedStrings, this.DeniedStringsIgnoreCase) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheUnallowedString, name, value);

                    return (false);
                }
            }

            // Length checks come before numeric checks. A numeric string such as "12345" with
            // MaximumLength 3 reports the length message, even if it would also break a number
            // bound.
            if (this.MaximumLength != null)
            {
                if (CheckMaximumLength(value, this.MaximumLength.Value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameCanNotExceedTheMaximumLength, name, this.MaximumLength.Value);
                    
                    return (false);
                }
            }

            if (this.MinimumLength != null)
            {
                if (CheckMinimumLength(value, this.MinimumLength.Value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameMustHaveAtLeastTheMinimumCharacters, name, this.MinimumLength.Value);

                    return (false);
                }
            }

            if (this.MaximumNumber != null)
            {
                if (CheckMaximumNumber(value, this.MaximumNumber.Value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameMustBeNumberLessThanOrEqualToTheValue, name, this.MaximumNumber.Value);
                    
                    return (false);
                }
            }

            if (this.MinimumNumber != null)
            {
                if (CheckMinimumNumber(value, this.MinimumNumber.Value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameMustBeNumberGreaterThanOrEqualToTheValue, name, this.MinimumNumber.Value);

                    return (false);
                }
            }

            // The double and decimal bounds are checked independently and share the same resource
            // messages, so a caller cannot tell from the text which one failed.
            if (this.DecimalMaximumNumber != null)
            {
                if (CheckDecimalMaximumNumber(value, this.DecimalMaximumNumber.Value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameMustBeNumberLessThanOrEqualToTheValue, name, this.DecimalMaximumNumber.Value);

                    return (false);
                }
            }

            if (this.DecimalMinimumNumber != null)
            {
                if (CheckDecimalMinimumNumber(value, this.DecimalMinimumNumber.Value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameMustBeNumberGreaterThanOrEqualToTheValue, name, this.DecimalMinimumNumber.Value);

                    return (false);
                }
            }


            // Format checks run after the bounds, so a non-numeric value that silently passed the
            // bounds is caught here when OnlyNumber or OnlyInteger is set.
            if (this.OnlyNumber == true)
            {
                if (CheckOnlyNumber(value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheNonNumber, name, value);

                    return (false);
                }
            }

            if (this.OnlyInteger == true)
            {
                if (CheckOnlyInteger(value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheNonInteger, name, value);

                    return (false);
                }
            }

            if (this.OnlyEmail == true)
            {
                if (CheckOnlyEmail(value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheInvalidEmail, name, value);

                    return (false);
                }
            }

            if (this.OnlyIp == true)
            {
                if (CheckOnlyIp(value) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheInvalidIp, name, value);

                    return (false);
                }
            }

            if (this.AllowedCharacters != null)
            {
                if (CheckAllowedCharacters (value, this.AllowedCharacters, this.AllowedCharactersIgnoreCase) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheUnallowedCharacter, name, value);

                    return (false);
                }
            }

            if (this.DeniedCharacters != null)
            {
                if (CheckDeniedCharacters (value, this.DeniedCharacters, this.DeniedCharactersIgnoreCase) == false)
                {
                    errorMessage = string.Format(Properties.Resources.D_TheNameContainsTheUnallowedCharacter, name, value);

                    return (false);
                }
            }

            // The out parameter is always assigned; on success it holds "Success" and not null,
            // unlike the two-argument overload's return value.
            errorMessage = "Success";

            return(true);
        }

        /// <summary>
        /// Check whether the string is valid or not.
        /// </summary>
        /// <param name="name">Variable name</param>
        /// <param name="value">Value to check</param>
        /// <returns>Error message ('null' if the string is valid)</returns>
        public string Check (string name, object value)
        {
            // Turns the bool form into a message-or-null result: null means valid, and any other
            // string is the first failure's message.
            string errorMessage;

            if (this.Check (name, value, out errorMessage) == false)
            {
                return (errorMessage);
            }
            else
            {
                return (null);
            }
        }

        /// <summary>
        /// Check whether the string is valid or not.
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <returns>Value to check (Value to validate)</returns>
        public bool Check(object value)
        {
            // The message is discarded, and "Unknown" stands in as the name that the resource
            // messages require.
            string errorMessage;

            return Check("Unknown", value, out errorMessage);
        }

        /// <summary>
        /// Throw an exception if the string is invalid.
        /// </summary>
        /// <param name="name">Variable name</param>
        /// <param name="value">Value to check</param>
        public void Validate (string name, object value)
        {
            // For callers that prefer exceptions: the first failure's message becomes the
            // ArgumentException text, and success returns silently.
            string errorMessage;

            if (this.Check(name, value, out errorMessage) == false)
            {
                throw (new ArgumentException(errorMessage));
            }
        }

        #endregion


        #region Regular Expression

        /// <summary>
        /// Compiled once for the whole type on first use; each instance and call shares these Regex
        /// objects.
        /// </summary>
        private static Regex Email = new Regex(emailRegularExpression, RegexOptions.Compiled | RegexOptions.Singleline);
        private static Regex ExactEmail = new Regex(exactEmailRegularExpression, RegexOptions.Compiled | RegexOptions.Singleline);

        #endregion

        #endregion
    }
}
