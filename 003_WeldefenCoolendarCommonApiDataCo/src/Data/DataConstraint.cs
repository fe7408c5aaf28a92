/*
 * Holds optional rules for one input value and checks them in a fixed order: required, maximum
 * length, maximum and minimum number, numbers only, denied characters. Check stops at the first
 * rule that fails and formats that rule's localized message with the value's display name, and
 * Validate turns such a failure into an exception. A null or blank value passes every rule except
 * the required one, so a rule demands input only together with Nullable set to false. Filter keeps
 * one static instance whose only rule is a 100-character limit for search words.
 */
using System;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts.Data
{
    internal class DataConstraint
    {
        /// <summary>
        /// Defaults: a value may be empty, need not be numeric, and denied characters match
        /// regardless of case.
        /// </summary>
        private const bool DefaultNullable = true;
        private const bool DefaultOnlyNumber = false;
        private const bool DefaultDeniedCharactersIgnoreCase = true;

        #region Properties

        /// <summary>
        /// When false, Check fails a null value or one whose text is only whitespace.
        /// </summary>
        public bool Nullable {
            get;
            set;
        }

        /// <summary>
        /// Each limit below that is null makes Check skip its rule.
        /// </summary>
        public int? MaximumLength {
            get; set;
        }

        public double? MaximumNumber {
            get; set;
        }

        public double? MinimumNumber {
            get; set;
        }

        public bool OnlyNumber {
            get; set;
        }

        /// <summary>
        /// Null skips the rule; otherwise each listed character is searched for in the value's
        /// text.
        /// </summary>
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
            MaximumLength = null;
            MaximumNumber = null;
            MinimumNumber = null;
            OnlyNumber = DefaultOnlyNumber;
            DeniedCharacters = null;
            DeniedCharactersIgnoreCase = DefaultDeniedCharactersIgnoreCase;
        }

        /// <summary>
        /// Blank means null or text that is empty after trimming, such as "  "; the optional rules
        /// let blank values pass.
        /// </summary>
        private static bool IsNullOrEmptyString(object value)
        {
            return value == null || value.ToString().Trim() == "";
        }


        /// <summary>
        /// Returns false for exactly the values IsNullOrEmptyString accepts, so the required rule
        /// is its plain negation.
        /// </summary>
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

        private static bool CheckMaximumLength(object value, int length)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            // Counts the untrimmed text, so with a limit of 3, "ab " (3 characters) passes and "
            // abc" (4) fails, while blank text passes whatever its length.
            return value.ToString().Length <= length;
        }

        private static bool CheckMaximumNumber(object value, double number)
        {
            try {
                // A value that does not convert, such as "abc", passes the range check; only
                // OnlyNumber rejects it. An empty string also lands in the catch and passes.
                return value == null || Convert.ToDouble(value) <= number;
            } catch(Exception) {
                return true;
            }
        }

        private static bool CheckMinimumNumber(object value, double number)
        {
            try {
                // Mirrors the maximum check: null and values that do not convert pass, so with a
                // minimum of 1 the string "0" fails but "x" passes.
                return value == null || Convert.ToDouble(value) >= number;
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
                // Both conversions must succeed in the current culture's format: "1e3" converts to
                // a double but not to a decimal, whose string parsing takes no exponent, so it is
                // rejected.
                Convert.ToDouble(value);
                Convert.ToDecimal(value);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        private static bool CheckDeniedCharacters(object value, char[] deniedCharacters, bool ignoreCase)
        {
            if (IsNullOrEmptyString(value)) {
                return true;
            }
            var s = value.ToString();
            if (ignoreCase) {
                // With ignoreCase both the text and each denied character are lowered, so a denied
                // 'A' rejects "cat"; without it only an exact match counts.
                s = s.ToLower();
            }

            foreach (var c in deniedCharacters) {
                if (ignoreCase) {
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

        /// <summary>
        /// Rules run in declaration order and the first failure wins, so a value that is both too
        /// long and non-numeric reports only the length; on success errorMessage is the fixed text
        /// "Success".
        /// </summary>
        public bool Check(string name, object value, out string errorMessage)
        {
            if (name == null) {
                // The name is formatted into each error message.
                throw new ArgumentNullException("name");
            }


            if (Nullable == false) {
                if (CheckNullable(value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameMustBeFilled, name);
                    return false;
                }
            }

            if (MaximumLength != null) {
                if (CheckMaximumLength(value, MaximumLength.Value) == false) {
                    errorMessage = String.Format(Resources.D_TheNameCanNotExceedTheMaximumLength, name, MaximumLength.Value);
                    return false;
                }
            }

            if (MaximumNumber != null) {
                if (CheckMaximumNumber(value, MaximumNumber.Value) == false) {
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

            if (OnlyNumber) {
                if (CheckOnlyNumber(value) == false) {
                    // These last two messages show the rejected value itself next to the name; the
                    // earlier ones show the limit instead.
                    errorMessage = String.Format(Resources.D_TheNameContainsTheNonNumber, name, value);
                    return false;
                }
            }

            if (DeniedCharacters != null) {
                if (CheckDeniedCharacters(value, DeniedCharacters, DeniedCharactersIgnoreCase) == false) {
                    errorMessage = String.Format(Resources.D_TheNameContainsTheUnallowedCharacter, name, value);
                    return false;
                }
            }

            errorMessage = "Success";
            return true;
        }

        public void Validate(string name, object value)
        {
            string errorMessage;

            if (!Check(name, value, out errorMessage)) {
                // Callers get the localized message of the first failing rule, wrapped in an
                // ArgumentException.
                throw new ArgumentException(errorMessage);
            }
        }

    }
}
