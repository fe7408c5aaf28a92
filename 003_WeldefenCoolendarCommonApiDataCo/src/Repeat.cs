/*
 * Describes how a calendar item repeats (a day, week, month or year step, an interval count, an
 * optional subtype or weekday mask, an end date and skipped occurrence indices) and turns that
 * description into concrete occurrences. Expand, ExpandExceptions and IndexOf walk the same
 * series. Each starts from the first item's start and end and calls AddInterval repeatedly,
 * numbering occurrences from 0, so the Exceptions indices mean the same thing in all three.
 * AddInterval uses the static week-index helpers and FindNextDayOfWeek to land on the right day,
 * and it keeps each occurrence's clock time and length. The To...String methods build localized
 * text from resources and the current culture, while Validate, Normalize, Import and Equals check,
 * tidy, copy and compare the serialized fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Weldefen.CoolendarCommonApi.DataContracts.Data;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// Of this class's own members, only the six properties marked DataMember take part in the data
    /// contract; IntervalConstraint and the helper methods are not serialized.
    /// </summary>
    [DataContract]
    public class Repeat: DataContractBase, IEquatable<Repeat>
    {        
        #region Provides additional information for Interval.

        /// <summary>
        /// Shared rule read by ValidateInterval. The static constructor sets it once, before any
        /// instance or static member of Repeat is used.
        /// </summary>
        internal static DataConstraint IntervalConstraint { get; set; }

        #endregion
        #region Initializes a static members of the <see cref="Repeat"/> class.

        static Repeat()
        {
            IntervalConstraint = new DataConstraint();
            IntervalConstraint.Nullable = false;
            IntervalConstraint.OnlyNumber = true;
            IntervalConstraint.MinimumNumber = 1;
            // 32767 is the largest 16-bit signed value, so a valid Interval lies between 1 and
            // 32767 inclusive, and zero or negative steps are rejected.
            IntervalConstraint.MaximumNumber = 32767; // 0111111111111111
        }
        #endregion

        #region Initializes an instance of the `Repeat` class.

        /// <summary>
        /// Creates a new instance of the <see cref="Repeat"/> class.
        /// </summary>
        public Repeat()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Repeat"/> class.
        /// </summary>
        /// <param name="createDefault">
        ///     Whether to initialize the object to the default value.
        /// </param>
        public Repeat(bool createDefault)
            : base(createDefault)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Repeat"/> class.
        /// </summary>
        /// <param name="objectToImport">
        ///     The object to import to the current object.
        /// </param>
        public Repeat(Repeat objectToImport)
        {
            // Import throws ArgumentNullException for a null source, so passing null makes
            // construction fail instead of producing an empty Repeat.
            this.Import(objectToImport);
        }
        #endregion

        #region Reset the object hierarchy to default values.

        ///<summary>
        ///When overridden in a derived class, Reset the object hierarchy to default values.
        ///</summary>
        public override void ResetToDefaults()
        {
            // Base defaults are reset first. The values below then form a Day interval with no
            // subtype and no weekday mask, which is the combination ValidateIntervalType accepts
            // for Day.
            base.ResetToDefaults();

            this.EndDate = null;
            this.IntervalType = RepeatIntervalType.Day;
            this.IntervalSubtype = null;
            this.IntervalDayOfWeeks = null;
            // 10 lies inside the 1..32767 range enforced by IntervalConstraint, so a reset object
            // passes ValidateInterval.
            this.Interval = 10;
            // An empty array rather than null, so Expand and ExpandExceptions can call Contains
            // and Count without a null check.
            this.Exceptions = EmptyArray<int>.Value;
        }
        #endregion

        #region Gets or sets the end date where repetition stops.

        /// <summary>
        /// Stored as DateTimeOffset. The expansion methods do not read it; they take the repeat end
        /// as a DateTime parameter. ToEndDateString and ToString convert it through
        /// PeriodOffset.GetLocalDateTime.
        /// </summary>
        [DataMember]
        public DateTimeOffset? EndDate
        {
            get { return this.endDate; }
            set { SetProperty(ref this.endDate, value); }
        } DateTimeOffset? endDate;
        #endregion
        #region Gets or sets whether the interval is a day, week, month, or year interval.

        /// <summary>
        /// Selects the branch taken in AddInterval, ValidateIntervalType and ToIntervalString; a
        /// value outside Day, Week, Month and Year makes those switches throw.
        /// </summary>
        [DataMember]
        public RepeatIntervalType IntervalType
        {
            get { return this.intervalType; }
            set { SetProperty(ref this.intervalType, value); }
        } RepeatIntervalType intervalType;
        #endregion
        #region Gets or sets the subtype for month or year interval.

        /// <summary>
        /// Must be null for Day and Week. For Month and Year it must be one subtype of the matching
        /// family, as ValidateIntervalType checks. AddInterval reads .Value for Month and Year, so
        /// a null there throws InvalidOperationException.
        /// </summary>
        [DataMember]
        public RepeatIntervalSubtype? IntervalSubtype
        {
            get { return this.intervalSubtype; }
            set { SetProperty(ref this.intervalSubtype, value); }
        } RepeatIntervalSubtype? intervalSubtype;
        #endregion
        #region Gets or sets the day of a week bit array for interval.

        /// <summary>
        /// Seven characters of '0' or '1', one per weekday, with index 0 for Sunday through 6 for
        /// Saturday; this matches the (int)DayOfWeek indexing in AddInterval and
        /// GetIntervalDayOfWeeks. For example, "0101000" selects Monday and Wednesday. It is
        /// required for Week intervals and must be null for every other type.
        /// </summary>
        [DataMember]
        public string IntervalDayOfWeeks
        {
            get { return this.intervalDayOfWeeks; }
            set { SetProperty(ref this.intervalDayOfWeeks, value); }
        } string intervalDayOfWeeks;
        #endregion
        #region Gets or sets times between occurrences.

        /// <summary>
        /// Number of days, weeks, months or years between occurrences, depending on IntervalType;
        /// it must be 1..32767 to pass ValidateInterval.
        /// </summary>
        [DataMember]
        public int Interval
        {
            get { return this.interval; }
            set { SetProperty(ref this.interval, value); }
        } int interval;
        #endregion
        #region Gets or sets the exceptions.

        /// <summary>
        /// Zero-based positions in the full series to skip: the first item is 0 and each
        /// AddInterval step adds 1. Skipped positions still count, so later indices never shift
        /// when one is added.
        /// </summary>
        [DataMember]
        public IList<int> Exceptions
        {
            get { return this.exceptions; }
            set { SetProperty(ref this.exceptions, value); }
        } IList<int> exceptions;
        #endregion        

        #region Provides help methods for internal/private member.
        #region (internal/private) Gets an index of the given day in a given month.
        /// <summary>
        /// Gets an index of the given day in a given month.
        /// </summary>
        /// <param name="dateTime">The date time which represent a day in a month.</param>
        public static int GetWeekIndexInMonth(DateTime dateTime)
        {
            // Counts how many same-weekday dates come before this one in its month, stepping back
            // a week at a time until the month changes. n starts at -1 because the first pass
            // counts the date itself. Example: the 15th steps to the 8th and the 1st before
            // leaving the month, giving 2, the third such weekday; any day from the 1st to the 7th
            // gives 0.
            int currentMonth = dateTime.Month;
            int n = -1;
            while (dateTime.Month == currentMonth)
            {
                n += 1;
                dateTime = dateTime.AddDays(-7);
            }
            return n;
        }
        #endregion
        #region (internal/private) Gets an index of the given day in a given year.
        /// <summary>
        /// Gets an index of the given day in a given year.
        /// </summary>
        /// <param name="dateTime">The date time which represent a day in a year.</param>
        public static int GetWeekIndexInYear(DateTime dateTime)
        {
            // Same week-stepping as GetWeekIndexInMonth, bounded by the year instead: any date in
            // the first seven days of January gives 0, and the result is the zero-based count of
            // earlier same weekdays in that year.
            int currentYear = dateTime.Year;
            int n = -1;
            while (dateTime.Year == currentYear)
            {
                n += 1;
                dateTime = dateTime.AddDays(-7);
            }
            return n;
        }
        #endregion

        #region (internal/private) Gets a reverse index of the given day in a given month.
        /// <summary>
        /// Gets a reverse index of the given day in a given month.
        /// </summary>
        /// <param name="dateTime">The date time which represent a day in a month.</param>
        public static int GetReverseWeekIndexInMonth(DateTime dateTime)
        {
            // Mirrors GetWeekIndexInMonth by stepping forward, so it counts the same weekdays
            // after this date in the month; 0 means the last such weekday. Example: in a 30-day
            // month the 20th reaches the 27th and then leaves the month, giving 1, the second to
            // last.
            int currentMonth = dateTime.Month;
            int n = -1;
            while (dateTime.Month == currentMonth)
            {
                n += 1;
                dateTime = dateTime.AddDays(7);
            }
            return n;
        }
        #endregion
        #region (internal/private) Gets a reverse index of the given day in a given year.
        /// <summary>
        /// Gets a reverse index of the given day in a given year.
        /// </summary>
        /// <param name="dateTime">The date time which represent a day in a year.</param>
        public static int GetReverseWeekIndexInYear(DateTime dateTime)
        {
            // Forward-stepping count within the year: any date in the last seven days of December
            // gives 0.
            int currentYear = dateTime.Year;
            int n = -1;
            while (dateTime.Year == currentYear)
            {
                n += 1;
                dateTime = dateTime.AddDays(7);
            }
            return n;
        }
        #endregion

        #region (internal/private) Gets a string of weekday for an interval day of week.
        /// <summary>
        /// Gets a string of weekday for an interval day of week.
        /// </summary>
        /// <param name="dayOfWeek">
        ///     The <see cref="DayOfWeek"/> to convert.
        /// </param>
        /// <returns>
        ///     The string of weekday for an interval day of week.
        /// </returns>
        public static string GetIntervalDayOfWeeks(DayOfWeek dayOfWeek)
        {
            // Builds the single-weekday mask used by IntervalDayOfWeeks. The '1' sits at index
            // (int)dayOfWeek, so Sunday comes first; a value outside the seven named days reaches
            // the default and throws.
            switch(dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return "1000000";
                case DayOfWeek.Monday:
                    return "0100000";
                case DayOfWeek.Tuesday:
                    return "0010000";
                case DayOfWeek.Wednesday:
                    return "0001000";
                case DayOfWeek.Thursday:
                    return "0000100";
                case DayOfWeek.Friday:
                    return "0000010";
                case DayOfWeek.Saturday:
                    return "0000001";
                default:
                    throw new InvalidOperationException(string.Format("Unknown DayOfWeek '{0}'", dayOfWeek));
            }
        }
        #endregion
        #region (internal/private) Returns whether the two DateTime values are in the same week of year.
        /// <summary>
        /// Moves each date back to the Sunday on or before it (Sunday is 0 in DayOfWeek) and
        /// compares those Sundays by calendar date. Weeks therefore run Sunday through Saturday
        /// whatever the culture, and the time of day is ignored. The Week branch of AddInterval
        /// uses this.
        /// </summary>
        private static bool IsInSameWeek(DateTime left, DateTime right)
        {
            left = left.AddDays(-(int)left.DayOfWeek);
            right = right.AddDays(-(int)right.DayOfWeek);
            return (left.Year == right.Year) && (left.Month == right.Month) && (left.Day == right.Day);
        }
        #endregion
        #region (internal/private) Returns next-day or the same day of the given day of week starting from the given date time.
        /// <summary>
        /// Returns the date unchanged when it already falls on dayOfWeek, otherwise the first later
        /// match after at most six steps; the time of day is carried along.
        /// </summary>
        private static DateTime FindNextDayOfWeek(DayOfWeek dayOfWeek, DateTime dateTime)
        {
            var resultingDateTime = dateTime;
            while (resultingDateTime.DayOfWeek != dayOfWeek)
            {
                resultingDateTime = resultingDateTime.AddDays(1);
            }
            return resultingDateTime;
        }
        #endregion

        #region (internal/private) Adds an interval to two DateTime references by the repeat pattern.
        /// <summary>
        /// Advances one occurrence in place: startDate becomes the next start and endDate moves by
        /// the same amount, so the length is kept. firstItemStartDate anchors the month and year
        /// rules (which day, which nth weekday, which month), so callers pass the series' first
        /// start, not the current one. Every branch rebuilds the date from year, month, day and
        /// startDate's hour, minute and second, which drops milliseconds and gives
        /// DateTimeKind.Unspecified.
        /// </summary>
        private void AddInterval(DateTime firstItemStartDate, ref DateTime startDate, ref DateTime endDate)
        {
            // The next date is searched from the current occurrence's end rather than its start,
            // so a multi-day occurrence pushes the next one past its last day.
            var startDateFrom = endDate;

            // If both dates are on different days and the end time is not later than the start time,
            // the 'startDateFrom' is endDate minus '1 day'; otherwise the 'startDateFrom' is the endDate.
            // Note: On the perspective of user, 10:00 to 24:00 is equivalent to 10:00 to 00:00

            if (startDate.Date != endDate.Date)
            {
                // Example: 22:00 to 02:00 the next day has an end time not later than its start
                // time, so startDateFrom steps back to the start's day. A Day interval of 1 then
                // yields the next day at 22:00 instead of skipping a day.
                if (endDate.TimeOfDay <= startDate.TimeOfDay)
                {
                    startDateFrom = startDateFrom.AddDays(-1);
                }
            }

            switch(this.IntervalType)
            {
                case RepeatIntervalType.Day:
                    {
                        // Adds whole days to the anchor. Example: Mon 10:00 to Wed 12:00 with
                        // Interval 1 starts from Wed 12:00, becomes Thu with the start's 10:00,
                        // and the end moves three days to Sat 12:00.
                        var newStartDate = startDateFrom.AddDays(this.Interval);
                        newStartDate = new DateTime(newStartDate.Year, newStartDate.Month, newStartDate.Day, startDate.Hour, startDate.Minute, startDate.Second);
                        // The end moves by exactly the start's shift, which keeps the occurrence's
                        // length; the Week, Month and Year branches finish the same way.
                        endDate = endDate.Add(newStartDate - startDate);
                        startDate = newStartDate;
                        break;
                    }

                case RepeatIntervalType.Week:
                    {
                        // Index of the latest selected weekday in the Sunday-first mask, for
                        // example 3 for "0101000"; once a date reaches it, no selected day is left
                        // in that week. This needs a mask with at least one '1', as
                        // ValidateIntervalDayOfWeeks enforces, because the adjusting loop below
                        // stops only on a '1'.
                        var toLastDayOfWeekIndex = this.IntervalDayOfWeeks.LastIndexOf('1');
                        // True when the anchor (the current occurrence's end day) lies in the same
                        // Sunday-to-Saturday week as the current start.
                        var isInSameWeek = IsInSameWeek(startDate, startDateFrom);

                        var weeksToJump = 0;
                        // A jump is needed when the start or its anchor is already on or past the
                        // last selected weekday, or when the anchor lies in a later week than the
                        // start. In that last case the week already entered counts toward the
                        // interval, hence the decrement.
                        if (startDate.DayOfWeek >= (DayOfWeek)toLastDayOfWeekIndex ||
                            isInSameWeek && startDateFrom.DayOfWeek >= (DayOfWeek)toLastDayOfWeekIndex ||
                            !isInSameWeek)
                        {
                            // need to jump at least one week
                            weeksToJump = this.Interval;
                            if (!isInSameWeek)
                            {
                                weeksToJump -= 1;
                            }
                        }

                        var newStartDate = startDateFrom;
                        // With no jump, the next selected day lies later in the same week, so the
                        // search starts the day after the anchor.
                        if (weeksToJump == 0)
                        {
                            newStartDate = newStartDate.AddDays(1);
                        }
                        else
                        {
                            // Walks day by day and counts each Sunday reached, so the walk stops
                            // on the Sunday that begins the target week.
                            while (weeksToJump > 0)
                            {
                                newStartDate = newStartDate.AddDays(1);

                                if (newStartDate.DayOfWeek == DayOfWeek.Sunday)
                                {
                                    weeksToJump -= 1;
                                }
                            }
                        }

                        // adjust date 
                        while (this.IntervalDayOfWeeks[(int)newStartDate.DayOfWeek] != '1')
                        {
                            // Moves forward to the first weekday whose mask character is '1'.
                            // Example with mask "0101000" and Interval 2: after a Monday
                            // occurrence the next one is the Wednesday of the same week; from that
                            // Wednesday the walk reaches the second following Sunday and then its
                            // Monday, two weeks after the first Monday.
                            newStartDate = newStartDate.AddDays(1);
                        }

                        newStartDate = new DateTime(newStartDate.Year, newStartDate.Month, newStartDate.Day, startDate.Hour, startDate.Minute, startDate.Second);
                        endDate = endDate.Add(newStartDate - startDate);
                        startDate = newStartDate;
                        break;
                    }

                case RepeatIntervalType.Month:
                    {
                        // Months are counted as month boundaries crossed from the anchor; if the
                        // occurrence already ran into the next month, that month counts as one
                        // step.
                        var monthsToJump = this.Interval;
                        if (startDate.Month != startDateFrom.Month)
                        {
                            monthsToJump -= 1;
                        }

                        var newStartDate = startDateFrom;
                        // For a valid Interval this is reached only with Interval 1 when the
                        // occurrence ran into the next month; the subtype search then starts the
                        // day after the anchor.
                        if (monthsToJump == 0)
                        {
                            newStartDate = newStartDate.AddDays(1);
                        }
                        else
                        {
                            // Stops on the first day of the month reached after monthsToJump month
                            // changes; for example, Interval 3 from mid-month lands on the 1st
                            // three months later. Each subtype below searches forward from there.
                            while (monthsToJump > 0)
                            {
                                var previousStartDate = newStartDate;
                                newStartDate = newStartDate.AddDays(1);

                                if (previousStartDate.Month != newStartDate.Month)
                                {
                                    monthsToJump -= 1;
                                }
                            }
                        }

                        switch (this.IntervalSubtype.Value)
                        {
                            case RepeatIntervalSubtype.ExactDayInMonth:
                                // Walks forward to the first item's day of month. A month too
                                // short for that day is passed over, because the walk continues
                                // into the following month; for example, a series on the 31st
                                // moves from a 30-day month into the next one.
                                while (newStartDate.Day != firstItemStartDate.Day)
                                {
                                    newStartDate = newStartDate.AddDays(1);
                                }
                                break;

                            // nthDayOfWeek is zero-based, so a third Tuesday gives 2. The search
                            // takes the first matching weekday on or after the month start, then
                            // steps by weeks until its index within its own month matches.
                            case RepeatIntervalSubtype.NthDayOfWeekInMonth:
                                // Calculate nth in the month
                                var nthDayOfWeek = GetWeekIndexInMonth(firstItemStartDate);

                                // adjust day of week
                                newStartDate = FindNextDayOfWeek(firstItemStartDate.DayOfWeek, newStartDate);

                                // adjust nth in the month
                                while (GetWeekIndexInMonth(newStartDate) != nthDayOfWeek)
                                {
                                    // Seven-day steps keep the weekday fixed. If the target month
                                    // has no such nth weekday, such as a fifth Friday, the search
                                    // carries on into later months.
                                    newStartDate = newStartDate.AddDays(7);
                                }
                                break;

                            // Same search counted from the month end: 0 means the last such
                            // weekday of the month and 1 the second to last.
                            case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth:
                                // Calculate nth in the month
                                var reverseNthDayOfWeek = GetReverseWeekIndexInMonth(firstItemStartDate);

                                // adjust day of week
                                newStartDate = FindNextDayOfWeek(firstItemStartDate.DayOfWeek, newStartDate);

                                // Calculate nth in the month
                                while (GetReverseWeekIndexInMonth(newStartDate) != reverseNthDayOfWeek)
                                {
                                    newStartDate = newStartDate.AddDays(7);
                                }
                                break;

                            case RepeatIntervalSubtype.LastDayInMonth:
                                // When the month walk above ended on the 1st of the target month,
                                // one month later minus one day is that month's last day.
                                newStartDate = newStartDate.AddMonths(1);
                                newStartDate = newStartDate.AddDays(-1);
                                break;

                            default:
                                // Reached for a year-family subtype or an unnamed enum value;
                                // ValidateIntervalType rejects these combinations for Month.
                                throw new Exception(string.Format(Resources.S_InvalidIntervalSubtypeForMonthInterval, this.IntervalSubtype.Value));
                        }

                        newStartDate = new DateTime(newStartDate.Year, newStartDate.Month, newStartDate.Day, startDate.Hour, startDate.Minute, startDate.Second);
                        endDate = endDate.Add(newStartDate - startDate);
                        startDate = newStartDate;

                        break;
                    }

                case RepeatIntervalType.Year:
                    {
                        // Counted like months: each year boundary crossed from the anchor is one
                        // step, and an occurrence that ran into the next year has already used
                        // one.
                        var yearsToJump = this.Interval;                        
                        if (startDate.Year != startDateFrom.Year)
                        {
                            yearsToJump -= 1;
                        }

                        var newStartDate = startDateFrom;
                        if (yearsToJump == 0)
                        {
                            newStartDate = newStartDate.AddDays(1);
                        }
                        else
                        {
                            // Stops on 1 January of the target year, and each subtype below
                            // searches forward from there.
                            while (yearsToJump > 0)
                            {
                                var previousStartDate = newStartDate;
                                newStartDate = newStartDate.AddDays(1);

                                if (previousStartDate.Year != newStartDate.Year)
                                {
                                    yearsToJump -= 1;
                                }
                            }
                        }

                        switch (this.IntervalSubtype.Value)
                        {
                            case RepeatIntervalSubtype.ExactDayInYear:
                                // The month and day of repeat must be same as the start date.
                                while (newStartDate.Month != firstItemStartDate.Month || newStartDate.Day != firstItemStartDate.Day)
                                {
                                    // A series anchored on a leap day only matches in leap years,
                                    // since the walk passes through years that lack that day.
                                    newStartDate = newStartDate.AddDays(1);
                                }
                                break;

                            // Both the first item's month and its nth index must match, so the
                            // weekly steps run through the year until both hold in that month.
                            case RepeatIntervalSubtype.NthDayOfWeekInMonthInYear:
                                // Calculate nth in the month.
                                var nthDayOfWeek = GetWeekIndexInMonth(firstItemStartDate);

                                // Adjust day of week. 
                                newStartDate = FindNextDayOfWeek(firstItemStartDate.DayOfWeek, newStartDate);

                                // adjust month and day
                                while (newStartDate.Month != firstItemStartDate.Month || GetWeekIndexInMonth(newStartDate) != nthDayOfWeek)
                                {
                                    newStartDate = newStartDate.AddDays(7);
                                }
                                break;

                            // Same as the case above, with the index counted from the month end.
                            case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear:
                                // Calculate reverse nth in the month.
                                var reverseNthDayOfWeek = GetReverseWeekIndexInMonth(firstItemStartDate);

                                // adjust day of week
                                newStartDate = FindNextDayOfWeek(firstItemStartDate.DayOfWeek, newStartDate);

                                // adjust reverse-nth and month in year
                                while (newStartDate.Month != firstItemStartDate.Month || GetReverseWeekIndexInMonth(newStartDate) != reverseNthDayOfWeek)
                                {
                                    newStartDate = newStartDate.AddDays(7);
                                }                                                                
                                break;

                            case RepeatIntervalSubtype.LastDayInMonthInYear:
                                // When the year walk ended on 1 January, whole-month steps keep
                                // day 1 while reaching the first item's month, and adding one
                                // month minus one day then gives that month's last day.
                                while(newStartDate.Month != firstItemStartDate.Month)
                                {
                                    newStartDate = newStartDate.AddMonths(1);
                                }
                                newStartDate = newStartDate.AddMonths(1);
                                newStartDate = newStartDate.AddDays(-1);
                                break;

                            // Uses the zero-based position among the same weekdays of the whole
                            // year, such as the tenth Monday of the year, with no month
                            // constraint.
                            case RepeatIntervalSubtype.NthDayOfWeekInYear:
                                // Calculate nth in the year.
                                var nthDayOfWeekInYear = GetWeekIndexInYear(firstItemStartDate);

                                // Adjust day of week. 
                                newStartDate = FindNextDayOfWeek(firstItemStartDate.DayOfWeek, newStartDate);

                                // adjust nth in the year
                                while (GetWeekIndexInYear(newStartDate) != nthDayOfWeekInYear)
                                {
                                    newStartDate = newStartDate.AddDays(7);
                                }
                                break;

                            // The reverse index counts the same weekdays left until the year end;
                            // 0 is the last one in the year.
                            case RepeatIntervalSubtype.ReverseNthDayOfWeekInYear:
                                // Calculate reverse nth in the year.
                                var reverseNthDayOfWeekInYear = GetReverseWeekIndexInYear(firstItemStartDate);

                                // adjust day of week
                                newStartDate = FindNextDayOfWeek(firstItemStartDate.DayOfWeek, newStartDate);

                                // adjust reverse-nth in the year
                                while (GetReverseWeekIndexInYear(newStartDate) != reverseNthDayOfWeekInYear)
                                {
                                    newStartDate = newStartDate.AddDays(7);
                                }
                                break;

                            case RepeatIntervalSubtype.LastDayInYear:
                                // When the year walk ended on 1 January, one year later minus one
                                // day is 31 December of the target year.
                                newStartDate = newStartDate.AddYears(1);
                                newStartDate = newStartDate.AddDays(-1);
                                break;

                            default:
                                throw new Exception(string.Format(Resources.S_InvalidIntervalSubtypeForYearInterval, this.IntervalSubtype.Value));
                        }

                        newStartDate = new DateTime(newStartDate.Year, newStartDate.Month, newStartDate.Day, startDate.Hour, startDate.Minute, startDate.Second);
                        endDate = endDate.Add(newStartDate - startDate);
                        startDate = newStartDate;

                        break;
                    }

                default:
                    throw new ArgumentException("Unknown IntervalType '{0}'", this.IntervalType.ToString());
            }            
        }
        #endregion
        #endregion

        #region Gets the periods from the item by the current repeat information.

        /// <summary>
        /// Lists the occurrences that overlap the window from startDate to endDate, in series
        /// order, stopping at repeatEndDate. Both periods go through Period.ValidatePeriod first.
        /// Occurrences whose index is in Exceptions are left out but still use up an index, which
        /// keeps indices aligned with IndexOf and ExpandExceptions. The repeat end is passed in;
        /// the EndDate property is not read.
        /// </summary>
        public IList<Period> Expand(DateTime firstItemStartDate, DateTime firstItemEndDate, DateTime? repeatEndDate, DateTime startDate, DateTime endDate)
        {
            Period.ValidatePeriod(firstItemStartDate, firstItemEndDate);
            Period.ValidatePeriod(startDate, endDate);

            // The first item itself must end by the repeat end; otherwise the input is rejected
            // rather than yielding an empty list.
            if (repeatEndDate.HasValue && firstItemEndDate > repeatEndDate.Value)
            {
                throw new ArgumentException(Resources.S_RepeatEndDateMustBeGreaterThanOrEqualToFirstItemEndDate);
            }

            // These early exits return the shared empty array: a window ending at or before the
            // first start, or starting at or after the repeat end, can hold no occurrence.
            if (endDate <= firstItemStartDate)
            {
                return EmptyArray<Period>.Value;
            }

            if (repeatEndDate.HasValue && startDate >= repeatEndDate.Value)
            {
                return EmptyArray<Period>.Value;
            }

            var currentStartDate = firstItemStartDate;
            var currentEndDate = firstItemEndDate;
            var result = new List<Period>();

            var i = 0;
            // Starts only increase, so once one reaches the window end no later occurrence can
            // overlap. The walk always begins at index 0, so its cost grows with the distance
            // between the first item and the window.
            while (currentStartDate < endDate)
            {
                // Ends increase with the starts, so the first occurrence ending after the repeat
                // end closes the series.
                if (repeatEndDate.HasValue && currentEndDate > repeatEndDate.Value)
                    break;

                // Exceptions must not be null here; ResetToDefaults and Normalize set an empty
                // array when the list is absent.
                if (!this.Exceptions.Contains(i))
                {
                    // Together the four tests admit an occurrence that lies inside the window,
                    // starts inside it, ends inside it, or spans it. Example: with a window of
                    // 09:00-12:00, an occurrence of 11:00-13:00 passes the second test, while one
                    // ending exactly at 09:00 passes none, since the end must be after startDate.
                    var addToResult =
                        // startDate, endDate:
                        //    V         V
                        //    |-----|
                        (currentStartDate >= startDate && currentEndDate < endDate) ||

                        // startDate, endDate:
                        //    V         V
                        //     X--X
                        (currentStartDate >= startDate && currentStartDate < endDate) ||

                        // startDate, endDate:
                        //    V         V
                        //              X----X
                        (currentEndDate > startDate && currentEndDate <= endDate) ||

                        // startDate, endDate:
                        //    V         V
                        //    X------------X
                        (currentStartDate < startDate && currentEndDate > endDate);

                    if (addToResult)
                    {
                        if (!repeatEndDate.HasValue || currentEndDate <= repeatEndDate.Value)
                        {
                            result.Add(new Period
                            {
                                StartDate = currentStartDate,
                                EndDate = currentEndDate
                            });
                        }
                    }
                }
                // Advances even when the occurrence was skipped or outside the window, so i always
                // equals the occurrence's series position.
                this.AddInterval(firstItemStartDate, ref currentStartDate, ref currentEndDate);
                i += 1;
            }
            return result;
        }
        #endregion
        #region Gets the periods of the exceptions with index info.

        /// <summary>
        /// Returns each excepted index paired with the occurrence it would have produced, in
        /// ascending index order, by walking the series from the first item; no repeat end applies.
        /// The loop ends only once every entry of Exceptions has been matched, so each entry must
        /// be a distinct non-negative index, and Normalize removes duplicates. With an empty list
        /// it returns an empty result on the first pass.
        /// </summary>
        public IList<KeyValuePair<int, Period>> ExpandExceptions(DateTime firstItemStartDate, DateTime firstItemEndDate)
        {
            var currentStartDate = firstItemStartDate;
            var currentEndDate = firstItemEndDate;
            var result = new List<KeyValuePair<int, Period>>();

            var i = 0;
            while (true)
            {
                if (this.Exceptions.Contains(i))
                {
                    result.Add(new KeyValuePair<int, Period>(i, new Period
                    {
                        StartDate = currentStartDate,
                        EndDate = currentEndDate
                    }));
                }

                // Stops as soon as there is one period per exception entry; comparing counts means
                // the Exceptions list need not be sorted.
                if (this.Exceptions.Count == result.Count)
                {
                    break;
                }

                this.AddInterval(firstItemStartDate, ref currentStartDate, ref currentEndDate);
                i += 1;
            }
            return result;
        }
        #endregion
        #region Return an index of the given period in the periods.

        /// <summary>
        /// Finds an occurrence's series position by walking from the first item until one has
        /// exactly the same start and end, and returns that zero-based index, the value Exceptions
        /// stores. It returns -1 once the walk passes the repeat end or the period's end without a
        /// match. Exceptions are not consulted, so an excepted occurrence still yields its index.
        /// </summary>
        public int IndexOf(DateTime firstItemStartDate, DateTime firstItemEndDate, DateTime? repeatEndDate, Period period)
        {
            if (period == null)
            {
                throw new ArgumentNullException("period");
            }
            // Both bounds must be present, since the walk compares against them and uses EndDate
            // as its stopping point.
            if (period.StartDate == null)
            {
                throw new ArgumentNullException("period.StartDate");
            }
            if (period.EndDate == null)
            {
                throw new ArgumentNullException("period.EndDate");
            }

            var currentStartDate = firstItemStartDate;
            var currentEndDate = firstItemEndDate;

            var i = 0;
            while (true)
            {
                // Both bounds must be equal, so a period with the right start but a different
                // length is not found. The match is tested before the stop checks, so an
                // occurrence starting exactly at the repeat end can still be matched.
                if (currentStartDate == period.StartDate && currentEndDate == period.EndDate)
                {
                    return i;
                }

                if (repeatEndDate.HasValue && currentStartDate >= repeatEndDate.Value)
                {
                    return -1;
                }

                // Starts only grow, so once one reaches the period's end no later occurrence can
                // equal the period; this bounds the walk when no repeat end is given.
                if (currentStartDate >= period.EndDate)
                {
                    return -1;
                }

                this.AddInterval(firstItemStartDate, ref currentStartDate, ref currentEndDate);
                i += 1;
            }
        }
        #endregion        

        #region Provides methods to get more information of the repeat interval.
        #region Gets the user-friendly text of repeat end date by the given os dependent date time.

        /// <summary>
        /// Returns null when there is no end date, which ToString uses to omit the end text. The
        /// date from Period.GetUserFriendlyEndDate is printed with the current culture's short date
        /// pattern "d" for all-day items and with short date and time "g" otherwise.
        /// </summary>
        public static string ToEndDateString(bool isAllDay, DateTime? endDate)
        {
            if (endDate == null)
                return null;

            var friendlyEndDate = Period.GetUserFriendlyEndDate(isAllDay, endDate).Value;
            return string.Format(Resources.N_TheRepeatEndDate, friendlyEndDate.ToString(isAllDay ? "d" : "g"));
        }

        /// <summary>
        /// Gets the os dependent date time for repeat end date.
        /// </summary>
        public string ToEndDateString(bool isAllDay)
        {
            // EndDate is turned into a local DateTime by PeriodOffset.GetLocalDateTime before
            // formatting.
            return ToEndDateString(isAllDay, PeriodOffset.GetLocalDateTime(isAllDay, this.EndDate));
        }
        #endregion

        #region Gets the description of the repeat interval subtype.

        /// <summary>
        /// Builds the localized phrase for a subtype. With targetDate, ordinal positions are the
        /// zero-based week indices plus one, so a date on the 15th reads as the 3rd; weekday and
        /// month names come from the current culture's "dddd" and "MMMM" formats. Without
        /// targetDate, the literal "N" and generic resource texts are used for the number, weekday
        /// and month.
        /// </summary>
        public static string ToIntervalSubtypeString(RepeatIntervalSubtype intervalSubtype, DateTime? targetDate = null)
        {
            switch (intervalSubtype)
            {
                case RepeatIntervalSubtype.ExactDayInMonth:
                    return targetDate != null ? string.Format(Resources.N_TheNthDay, targetDate.Value.Day) : Resources.N_SpecificDay;
                case RepeatIntervalSubtype.NthDayOfWeekInMonth:
                    return string.Format(Resources.N_TheNthDayOfWeek, (targetDate != null ? (Repeat.GetWeekIndexInMonth(targetDate.Value) + 1).ToString() : "N"), (targetDate != null ? targetDate.Value.ToString("dddd") : Resources.N_SpecificDayOfWeek));
                case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth:
                    return string.Format(Resources.N_TheReverseNthDayOfWeek, (targetDate != null ? (Repeat.GetReverseWeekIndexInMonth(targetDate.Value) + 1).ToString() : "N"), (targetDate != null ? targetDate.Value.ToString("dddd") : Resources.N_SpecificDayOfWeek));
                case RepeatIntervalSubtype.LastDayInMonth:
                    return Resources.N_LastDay;
                case RepeatIntervalSubtype.ExactDayInYear:
                    // "M" is the month-day pattern, so only the month and day are shown.
                    return targetDate != null ? targetDate.Value.ToString("M") : Resources.N_SpecificDay;
                case RepeatIntervalSubtype.NthDayOfWeekInMonthInYear:
                    return string.Format(Resources.N_TheNthDayOfWeekInTheMonth, (targetDate != null ? targetDate.Value.ToString("MMMM") : Resources.N_SpecificMonth), (targetDate != null ? (Repeat.GetWeekIndexInMonth(targetDate.Value) + 1).ToString() : "N"), (targetDate != null ? targetDate.Value.ToString("dddd") : Resources.N_SpecificDayOfWeek));
                case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear:
                    return string.Format(Resources.N_TheReverseNthDayOfWeekInTheMonth, (targetDate != null ? targetDate.Value.ToString("MMMM") : Resources.N_SpecificMonth), (targetDate != null ? (Repeat.GetReverseWeekIndexInMonth(targetDate.Value) + 1).ToString() : "N"), (targetDate != null ? targetDate.Value.ToString("dddd") : Resources.N_SpecificDayOfWeek));
                case RepeatIntervalSubtype.LastDayInMonthInYear:
                    return string.Format(Resources.N_LastDayInTheMonth, (targetDate != null ? targetDate.Value.ToString("MMMM") : Resources.N_SpecificMonth));
                case RepeatIntervalSubtype.NthDayOfWeekInYear:
                    return string.Format(Resources.N_TheNthDayOfWeek, (targetDate != null ? (Repeat.GetWeekIndexInYear(targetDate.Value) + 1).ToString() : "N"), (targetDate != null ? targetDate.Value.ToString("dddd") : Resources.N_SpecificDayOfWeek));
                case RepeatIntervalSubtype.ReverseNthDayOfWeekInYear:
                    return string.Format(Resources.N_TheReverseNthDayOfWeek, (targetDate != null ? (Repeat.GetReverseWeekIndexInYear(targetDate.Value) + 1).ToString() : "N"), (targetDate != null ? targetDate.Value.ToString("dddd") : Resources.N_SpecificDayOfWeek));
                case RepeatIntervalSubtype.LastDayInYear:
                    return Resources.N_LastDay;
                default:
                    throw new Exception(string.Format("The RepeatIntervalSubtype {0} is not supported.", intervalSubtype));
            }
        }

        /// <summary>
        /// A null subtype is rejected with InvalidOperationException, since Day and Week repeats
        /// have no subtype to describe.
        /// </summary>
        public string ToIntervalSubtypeString(DateTime? targetDate = null)
        {
            if (this.IntervalSubtype == null)
            {
                throw new InvalidOperationException("IntervalSubtype can not be a null.");
            }

            return ToIntervalSubtypeString(this.IntervalSubtype.Value, targetDate);
        }
        #endregion
        #region Gets the description of the repeat interval day of weeks.

        /// <summary>
        /// Joins the current culture's weekday names for each '1' in the mask, in mask order
        /// starting from Sunday; for example, "0101000" gives "Monday, Wednesday" under an English
        /// culture.
        /// </summary>
        public static string ToIntervalDayOfWeeksString(string intervalDayOfWeeks)
        {
            if (intervalDayOfWeeks == null)
            {
                throw new ArgumentNullException("intervalDayOfWeeks");
            }
            
            // All zeros returns an empty string before validation, which would otherwise reject an
            // empty mask.
            if (intervalDayOfWeeks == "0000000")
            {
                return "";
            }

            ValidateIntervalDayOfWeeks(intervalDayOfWeeks);

            var sb = new StringBuilder();
            for(var i = 0; i < 7; i++)
            {
                if (intervalDayOfWeeks[i] != '0')
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(DateTimeFormatInfo.CurrentInfo.DayNames[i]);
                }
            }
            return sb.ToString();
        }
        #endregion

        #region Gets the description string of the repeat interval.

        /// <summary>
        /// Chooses the resource for the interval type and uses the shorter wording when interval is
        /// 1. Week text embeds the weekday list, so it needs a non-null mask. Month and Year text
        /// embeds the subtype phrase and throws ArgumentNullException without a subtype. The
        /// interval range is not checked here.
        /// </summary>
        public static string ToIntervalString(RepeatIntervalType intervalType, int interval, RepeatIntervalSubtype? intervalSubtype, string intervalDayOfWeeks, DateTime? targetDate = null)
        {
            switch (intervalType)
            {
                case RepeatIntervalType.Day:                    
                    if (interval == 1)
                    {
                        return Resources.N_EveryDay;
                    }
                    return string.Format(Resources.N_EveryTheNDays, interval);

                case RepeatIntervalType.Week:                    
                    if (interval == 1)
                    {
                        return string.Format(Resources.N_WeeklyOnTheDayOfWeeks, ToIntervalDayOfWeeksString(intervalDayOfWeeks));
                    }
                    return string.Format(Resources.N_EveryTheWeeksOnTheDayOfWeeks, interval, ToIntervalDayOfWeeksString(intervalDayOfWeeks));
                    
                case RepeatIntervalType.Month:
                    if (!intervalSubtype.HasValue)
                    {
                        throw new ArgumentNullException("intervalSubtype");
                    }

                    if (interval == 1)
                    {
                        return string.Format(Resources.N_MonthlyOnTheCondition, ToIntervalSubtypeString(intervalSubtype.Value, targetDate));
                    }
                    return string.Format(Resources.N_EveryTheMonthsOnTheCondition, interval, ToIntervalSubtypeString(intervalSubtype.Value, targetDate));
                
                case RepeatIntervalType.Year:
                    if (!intervalSubtype.HasValue)
                    {
                        throw new ArgumentNullException("intervalSubtype");
                    }

                    if (interval == 1)
                    {
                        return string.Format(Resources.N_AnnuallyOnTheCondition, ToIntervalSubtypeString(intervalSubtype.Value, targetDate));
                    }
                    return string.Format(Resources.N_EveryTheYearsOnTheCondition, interval, ToIntervalSubtypeString(intervalSubtype.Value, targetDate));

                default:
                    throw new ArgumentException(string.Format("The intervalType is not known.", intervalType));
            }
        }

        public string ToIntervalString(DateTime? targetDate = null)
        {
            return ToIntervalString(this.IntervalType, this.Interval, this.IntervalSubtype, this.IntervalDayOfWeeks, targetDate);
        }
        #endregion
        #region Gets the description string of this object.

        /// <summary>
        /// The interval description, followed by the end-date text after two spaces when an end
        /// date is given; a null endDate leaves only the interval text.
        /// </summary>
        public static string ToString(RepeatIntervalType intervalType, int interval, RepeatIntervalSubtype? intervalSubtype, string intervalDayOfWeeks, bool isAllday, DateTime? targetDate = null, DateTime? endDate = null)
        {
            string result = ToIntervalString(intervalType, interval, intervalSubtype, intervalDayOfWeeks, targetDate);

            string endDateText = ToEndDateString(isAllday, endDate);
            if (endDateText != null)
            {
                result += "  " + endDateText;
            }

            return result;
        }

        public string ToString(bool isAllday, DateTime? targetDate = null)
        {
            // EndDate is converted to local time the same way as in ToEndDateString(bool).
            return ToString(this.IntervalType, this.Interval, this.IntervalSubtype, this.IntervalDayOfWeeks, isAllday, targetDate, PeriodOffset.GetLocalDateTime(isAllday, this.EndDate));
        }
        #endregion
        #endregion

        #region Normalizes the exceptions.

        /// <summary>
        /// Removes duplicate exception indices, which ExpandExceptions relies on, and replaces a
        /// null list with an empty array so the expansion methods and Validate see a list.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            if (this.Exceptions != null)
            {
                this.Exceptions = this.Exceptions.Distinct().ToArray();
            }
            else
            {
                this.Exceptions = EmptyArray<int>.Value;
            }
        }
        #endregion
        #region Implements IEquatable<Repeat>.

        /// <summary>
        /// To import the properties from the given object to the current object.
        /// </summary>
        /// <param name="objectToImport">
        ///     The object to import.
        /// </param>
        public void Import(Repeat objectToImport)
        {
            // Null is rejected before any state is touched, so a failed import leaves this object
            // unchanged.
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            this.EndDate = objectToImport.EndDate;
            this.IntervalType = objectToImport.IntervalType;
            this.IntervalSubtype = objectToImport.IntervalSubtype;
            this.IntervalDayOfWeeks = objectToImport.IntervalDayOfWeeks;
            this.Interval = objectToImport.Interval;

            // LINQ ToArray creates a new array, so later changes to the source list do not reach
            // this object; a null list stays null rather than becoming empty.
            if (objectToImport.Exceptions != null)
            {
                this.Exceptions = objectToImport.Exceptions.ToArray();
            }
            else
            {
                this.Exceptions = null;
            }
        }


        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XORs only Interval with the exception count, which is 0 when Exceptions is null; for
            // example, Interval 10 with 3 exceptions gives 9.
            return this.Interval ^ (this.Exceptions != null ? this.Exceptions.Count : 0);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">
        ///     The object to compare with the current object.
        /// </param>
        /// <returns>
        ///     true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, so a non-Repeat object compares unequal.
            return this.Equals(obj as Repeat);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">
        ///     The object to compare with the current object.
        /// </param>
        /// <returns>
        ///     true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public bool Equals(Repeat other)
        {
            if (other == null)
            {
                return false;
            }
            // The base state and all six repeat settings must match; the exception lists are
            // compared through DataContractBase.Equals.
            return base.Equals(other) && 
                   this.EndDate == other.EndDate &&
                   this.IntervalType == other.IntervalType &&
                   this.IntervalSubtype == other.IntervalSubtype &&
                   this.IntervalDayOfWeeks == other.IntervalDayOfWeeks &&
                   this.Interval == other.Interval &&
                   DataContractBase.Equals(this.Exceptions, other.Exceptions);
        }
        #endregion

        #region Validates the **intervalType**, can throw an exception if the given interval type or interval subtype or interval day of weeks is invalid.

        /// <summary>
        /// Checks that the subtype and weekday mask suit the interval type. Year needs one of the
        /// seven year subtypes and Month one of the four month subtypes; any other type, Day and
        /// Week included, needs a null subtype. Only Week may and must carry a valid mask, and
        /// every other type needs a null mask. Each violation throws a plain Exception carrying a
        /// resource message.
        /// </summary>
        public static void ValidateIntervalType(RepeatIntervalType intervalType, RepeatIntervalSubtype? intervalSubtype, string intervalDayOfWeeks)
        {
            switch (intervalType)
            {
                case RepeatIntervalType.Year:
                    if (!intervalSubtype.HasValue)
                    {
                        throw new Exception(Properties.Resources.S_IntervalSubtypeMustBeNullForDayOrWeekInterval);
                    }

                    switch (intervalSubtype.Value)
                    {
                        case RepeatIntervalSubtype.ExactDayInYear:
                        case RepeatIntervalSubtype.NthDayOfWeekInMonthInYear:
                        case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear:
                        case RepeatIntervalSubtype.LastDayInMonthInYear:
                        case RepeatIntervalSubtype.NthDayOfWeekInYear:
                        case RepeatIntervalSubtype.ReverseNthDayOfWeekInYear:
                        case RepeatIntervalSubtype.LastDayInYear:
                            break;
                        default:
                            throw new Exception(string.Format(Resources.S_InvalidIntervalSubtypeForYearInterval, intervalSubtype.Value));
                    }
                    break;
                case RepeatIntervalType.Month:
                    if (!intervalSubtype.HasValue)
                    {
                        throw new Exception(Properties.Resources.S_IntervalSubtypeMustBeNullForDayOrWeekInterval);
                    }

                    switch (intervalSubtype.Value)
                    {
                        case RepeatIntervalSubtype.ExactDayInMonth:
                        case RepeatIntervalSubtype.NthDayOfWeekInMonth:
                        case RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth:
                        case RepeatIntervalSubtype.LastDayInMonth:
                            break;
                        default:
                            throw new Exception(string.Format(Resources.S_InvalidIntervalSubtypeForMonthInterval, intervalSubtype.Value));
                    }
                    break;
                default:
                    if (intervalSubtype.HasValue)
                    {
                        throw new Exception(Properties.Resources.S_IntervalSubtypeMustBeNullForDayOrWeekInterval);
                    }
                    break;
            }

            // This second pass checks the mask for the interval type, separately from the subtype
            // check above.
            switch (intervalType)
            {
                case RepeatIntervalType.Week:
                    ValidateIntervalDayOfWeeks(intervalDayOfWeeks);
                    break;
                default:
                    if (intervalDayOfWeeks != null)
                    {
                        throw new Exception(Properties.Resources.S_IntervalDayOfWeekMustBeNullForNonWeekInterval);
                    }
                    break;
            }
        }

        public void ValidateIntervalType()
        {
            Repeat.ValidateIntervalType(this.IntervalType, this.IntervalSubtype, this.IntervalDayOfWeeks);
        }
        #endregion
        #region Validates the **intervalDayOfWeeks** (For week interval), can throw an exception if the given value is invalid.

        /// <summary>
        /// Null, a length other than 7, any character besides '0' and '1', and all zeros are each
        /// rejected, so a valid mask names at least one weekday, as the Week branch of AddInterval
        /// needs.
        /// </summary>
        private static void ValidateIntervalDayOfWeeks(string intervalDayOfWeeks)
        {
            if (intervalDayOfWeeks == null)
            {
                throw new Exception(Properties.Resources.S_IntervalDayOfWeekCanNotBeNullForNonWeekInterval);
            }

            if (intervalDayOfWeeks.Length != 7 || intervalDayOfWeeks.Any(p => p != '0' && p != '1'))
            {
                throw new Exception(Properties.Resources.S_InvalidIntervalDayOfWeek);
            }

            if (intervalDayOfWeeks == "0000000")
            {
                throw new Exception(Properties.Resources.S_IntervalDayOfWeekCanNotBeEmpty);
            }
        }
        #endregion
        #region Validates the **interval** can throw an exception if the given value is invalid.

        /// <summary>
        /// Delegates to IntervalConstraint and labels errors with the localized Interval name; the
        /// valid values are 1 to 32767.
        /// </summary>
        public static void ValidateInterval(int interval)
        {
            IntervalConstraint.Validate(Resources.N_Interval, interval);
        }

        public void ValidateInterval()
        {
            ValidateInterval(this.Interval);
        }
        #endregion
        #region Validates the **exceptions** can throw an exception if the given value is invalid.

        /// <summary>
        /// Only a null list fails here; duplicate indices are removed by Normalize instead.
        /// </summary>
        public static void ValidateExceptions(IList<int> exceptions)
        {
            if (exceptions == null)
            {
                throw new ArgumentException(string.Format(Resources.S_TheNameCanNotBeNull, "Exceptions"));
            }
        }

        public void ValidateExceptions()
        {
            ValidateExceptions(this.Exceptions);
        }
        #endregion
        #region Implements DataContractBase.

        /// <summary>
        /// when overridden in a derived class validate the content of the object.
        /// </summary>
        /// <exception cref="ArgumentException">Repeat.Exceptions is null.</exception>
        public override void Validate()
        {
            // Base checks run first, then type and subtype, the interval range and the exceptions;
            // the first failure throws and skips the rest.
            base.Validate();
            this.ValidateIntervalType();
            this.ValidateInterval();
            this.ValidateExceptions();
        }
        #endregion
    }
}
