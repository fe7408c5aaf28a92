using System;
using System.Linq;
using Weldefen.CoolendarCommonApi.DataContracts;
using Xunit;

namespace Weldefen.DataContracts.Tests
{
    /// <summary>
    /// These tests pin the dates that Repeat.Expand, ExpandExceptions and IndexOf produce, and the
    /// text of Validate and ToString. Each occurrence keeps the time of day and the duration of the
    /// first one.
    /// </summary>
    public class RepeatTests
    {
        /// <summary>
        /// The params array is empty, not null, when no exceptions are passed. Validate rejects
        /// null Exceptions, so every repeat built here passes that check.
        /// </summary>
        static Repeat NewRepeat(RepeatIntervalType type, int interval, RepeatIntervalSubtype? subtype = null, string days = null, params int[] exceptions)
        {
            return new Repeat(true)
            {
                IntervalType = type,
                Interval = interval,
                IntervalSubtype = subtype,
                IntervalDayOfWeeks = days,
                Exceptions = exceptions
            };
        }

        static DateTime D(string s)
        {
            // The invariant culture keeps parsing independent of the machine's culture.
            return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        }

        static string[] Starts(System.Collections.Generic.IEnumerable<Period> periods)
        {
            return periods.Select(p => p.StartDate.Value.ToString("yyyy-MM-dd HH:mm")).ToArray();
        }

        [Fact]
        public void ExpandGivesEveryOtherDayInTheWindow()
        {
            var repeat = NewRepeat(RepeatIntervalType.Day, 2);
            repeat.Validate();

            var periods = repeat.Expand(D("2024-01-01 10:00"), D("2024-01-01 11:00"), null, D("2024-01-01 00:00"), D("2024-01-08 00:00"));

            Assert.Equal(new[] { "2024-01-01 10:00", "2024-01-03 10:00", "2024-01-05 10:00", "2024-01-07 10:00" }, Starts(periods));
            Assert.All(periods, p => Assert.Equal(TimeSpan.FromHours(1), p.EndDate.Value - p.StartDate.Value));
        }

        [Theory]
        [InlineData(RepeatIntervalType.Week, 1, null, "0101000", "2024-01-01", "2024-01-01,2024-01-03,2024-01-08,2024-01-10")]
        [InlineData(RepeatIntervalType.Week, 2, null, "0101000", "2024-01-01", "2024-01-01,2024-01-03,2024-01-15,2024-01-17")]
        [InlineData(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.ExactDayInMonth, null, "2024-01-15", "2024-01-15,2024-02-15,2024-03-15")]
        [InlineData(RepeatIntervalType.Month, 2, RepeatIntervalSubtype.ExactDayInMonth, null, "2024-01-15", "2024-01-15,2024-03-15,2024-05-15")]
        [InlineData(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.NthDayOfWeekInMonth, null, "2024-01-09", "2024-01-09,2024-02-13,2024-03-12")]
        [InlineData(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth, null, "2024-01-31", "2024-01-31,2024-02-28,2024-03-27")]
        [InlineData(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.LastDayInMonth, null, "2024-01-31", "2024-01-31,2024-02-29,2024-03-31")]
        [InlineData(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.ExactDayInYear, null, "2024-02-22", "2024-02-22,2025-02-22,2026-02-22")]
        [InlineData(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.NthDayOfWeekInMonthInYear, null, "2024-11-13", "2024-11-13,2025-11-12,2026-11-11")]
        [InlineData(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear, null, "2024-04-22", "2024-04-22,2025-04-21,2026-04-20")]
        [InlineData(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.LastDayInMonthInYear, null, "2024-02-29", "2024-02-29,2025-02-28,2026-02-28")]
        [InlineData(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.NthDayOfWeekInYear, null, "2024-01-19", "2024-01-19,2025-01-17,2026-01-16")]
        [InlineData(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.ReverseNthDayOfWeekInYear, null, "2024-12-23", "2024-12-23,2025-12-22,2026-12-21")]
        [InlineData(RepeatIntervalType.Year, 2, RepeatIntervalSubtype.LastDayInYear, null, "2024-12-31", "2024-12-31,2026-12-31,2028-12-31")]
        public void ExpandFollowsEachIntervalTypeAndSubtype(RepeatIntervalType type, int interval, RepeatIntervalSubtype? subtype, string days, string first, string expected)
        {
            var repeat = NewRepeat(type, interval, subtype, days);
            repeat.Validate();
            var expectedDates = expected.Split(',');
            var firstStart = D(first + " 10:00");
            // The window ends at 23:00 on the last expected date. The last 10:00 to 11:00
            // occurrence fits inside it, and the next one falls outside.
            var windowEnd = D(expectedDates.Last() + " 23:00");

            var periods = repeat.Expand(firstStart, firstStart.AddHours(1), null, firstStart, windowEnd);

            Assert.Equal(expectedDates.Select(d => d + " 10:00").ToArray(), Starts(periods));
        }

        [Fact]
        public void ExpandOfAnItemEndingAtMidnightStartsTheNextOneTheFollowingDay()
        {
            // 10:00 to 24:00 is the same day for the user, so the next one starts on Jan 2.
            var repeat = NewRepeat(RepeatIntervalType.Day, 1);

            var periods = repeat.Expand(D("2024-01-01 10:00"), D("2024-01-02 00:00"), null, D("2024-01-01 00:00"), D("2024-01-03 00:00"));

            Assert.Equal(new[] { "2024-01-01 10:00", "2024-01-02 10:00" }, Starts(periods));
            // The second occurrence ends exactly at the window end and is still returned.
            Assert.Equal(D("2024-01-03 00:00"), periods[1].EndDate);
        }

        [Fact]
        public void ExceptionsAreSkippedByExpandAndListedByExpandExceptionsAndIndexOf()
        {
            // Exceptions are zero-based occurrence indexes. Here 1 and 3 drop Jan 2 and Jan 4.
            var repeat = NewRepeat(RepeatIntervalType.Day, 1, null, null, 1, 3);
            var start = D("2024-01-01 10:00");
            var end = D("2024-01-01 11:00");

            Assert.Equal(new[] { "2024-01-01 10:00", "2024-01-03 10:00", "2024-01-05 10:00" },
                Starts(repeat.Expand(start, end, null, D("2024-01-01 00:00"), D("2024-01-06 00:00"))));

            var exceptions = repeat.ExpandExceptions(start, end);
            Assert.Equal(new[] { 1, 3 }, exceptions.Select(e => e.Key).ToArray());
            Assert.Equal(new[] { "2024-01-02 10:00", "2024-01-04 10:00" }, Starts(exceptions.Select(e => e.Value)));

            // Indexes count skipped occurrences too, so Jan 3 is index 2. A period whose start
            // does not match an occurrence gets -1.
            Assert.Equal(2, repeat.IndexOf(start, end, null, new Period { StartDate = D("2024-01-03 10:00"), EndDate = D("2024-01-03 11:00") }));
            Assert.Equal(-1, repeat.IndexOf(start, end, null, new Period { StartDate = D("2024-01-03 09:00"), EndDate = D("2024-01-03 11:00") }));
            // The repeat ends Jan 2 11:00, so Jan 5 is never produced.
            Assert.Equal(-1, repeat.IndexOf(start, end, D("2024-01-02 11:00"), new Period { StartDate = D("2024-01-05 10:00"), EndDate = D("2024-01-05 11:00") }));
        }

        [Fact]
        public void RepeatEndDateStopsTheExpansion()
        {
            var repeat = NewRepeat(RepeatIntervalType.Day, 1);
            var start = D("2024-01-01 10:00");
            var end = D("2024-01-01 11:00");
            var window = new[] { D("2024-01-01 00:00"), D("2024-01-10 00:00") };

            // An occurrence ending exactly at the repeat end is kept; one ending after it is not.
            Assert.Equal(3, repeat.Expand(start, end, D("2024-01-03 11:00"), window[0], window[1]).Count);
            // The Jan 3 occurrence ends at 11:00, after the 10:30 repeat end, so only two remain.
            Assert.Equal(2, repeat.Expand(start, end, D("2024-01-03 10:30"), window[0], window[1]).Count);
            // An occurrence that ends exactly at the window start is not returned.
            Assert.Empty(repeat.Expand(start, end, D("2024-01-03 11:00"), D("2024-01-03 11:00"), window[1]));
            Assert.Empty(repeat.Expand(start, end, null, D("2023-12-01 00:00"), start));
            // A repeat end before the first occurrence ends is an argument error. So is a window
            // whose start is after its end.
            Assert.Throws<ArgumentException>(() => repeat.Expand(start, end, D("2024-01-01 10:30"), window[0], window[1]));
            Assert.Throws<ArgumentException>(() => repeat.Expand(start, end, null, window[1], window[0]));
        }

        [Fact]
        public void ValidateRejectsInconsistentIntervalSettings()
        {
            // Assert.Throws matches the exact type. The interval and weekday rules throw plain
            // Exception, while the Interval range and null Exceptions throw ArgumentException.
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Day, 1, RepeatIntervalSubtype.ExactDayInMonth).Validate());
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Month, 1).Validate());
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.ExactDayInYear).Validate());
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.LastDayInMonth).Validate());
            // A weekday mask needs at least one set day and exactly seven characters. It is
            // required for weeks and refused for days.
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Week, 1, null, "0000000").Validate());
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Week, 1, null, "01010").Validate());
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Week, 1).Validate());
            Assert.Throws<Exception>(() => NewRepeat(RepeatIntervalType.Day, 1, null, "0100000").Validate());

            var interval = Assert.Throws<ArgumentException>(() => NewRepeat(RepeatIntervalType.Day, 0).Validate());
            Assert.Equal("The value of Interval must be greater than or equal to 1.", interval.Message);
            // 32768 is out of range.
            Assert.Throws<ArgumentException>(() => NewRepeat(RepeatIntervalType.Day, 32768).Validate());
            var exceptions = Assert.Throws<ArgumentException>(() => new Repeat(true) { Exceptions = null }.Validate());
            Assert.Equal("Exceptions can not be null", exceptions.Message);
        }

        [Fact]
        public void NormalizeRemovesDuplicateExceptions()
        {
            var repeat = NewRepeat(RepeatIntervalType.Day, 1, null, null, 2, 2, 5);
            // Duplicates are dropped and first-seen order is kept. A null list becomes empty.
            repeat.Normalize();
            Assert.Equal(new[] { 2, 5 }, repeat.Exceptions);

            repeat.Exceptions = null;
            repeat.Normalize();
            Assert.Empty(repeat.Exceptions);
        }

        [Fact]
        public void ToStringDescribesTheIntervalAndTheRepeatEnd()
        {
            // The expected text depends on the culture and time zone this call sets.
            Pinned.CultureAndZone();

            Assert.Equal("Every day", NewRepeat(RepeatIntervalType.Day, 1).ToString(false));
            Assert.Equal("Every the 3 day(s).", NewRepeat(RepeatIntervalType.Day, 3).ToString(false));
            Assert.Equal("Weekly on the Monday, Wednesday.", NewRepeat(RepeatIntervalType.Week, 1, null, "0101000").ToString(false));
            Assert.Equal("Every the 2 week(s) on the Sunday.", NewRepeat(RepeatIntervalType.Week, 2, null, "1000000").ToString(false));
            // The date passed in supplies the day, weekday and month named in the text.
            Assert.Equal("Monthly on the day 15.", NewRepeat(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.ExactDayInMonth).ToString(false, D("2024-01-15 10:00")));
            Assert.Equal("Every the 3 month(s) on the Tuesday #2.", NewRepeat(RepeatIntervalType.Month, 3, RepeatIntervalSubtype.NthDayOfWeekInMonth).ToString(false, D("2024-01-09 10:00")));
            Assert.Equal("Monthly on the Wednesday #1 from the end.", NewRepeat(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.ReverseNthDayOfWeekInMonth).ToString(false, D("2024-01-31 10:00")));
            Assert.Equal("Monthly on the last day.", NewRepeat(RepeatIntervalType.Month, 1, RepeatIntervalSubtype.LastDayInMonth).ToString(false));
            Assert.Equal("Annually on the February 22.", NewRepeat(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.ExactDayInYear).ToString(false, D("2024-02-22 10:00")));
            Assert.Equal("Annually on the Wednesday #2 of November.", NewRepeat(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.NthDayOfWeekInMonthInYear).ToString(false, D("2024-11-13 10:00")));
            Assert.Equal("Every the 2 year(s) on the Monday #2 from the end of April.", NewRepeat(RepeatIntervalType.Year, 2, RepeatIntervalSubtype.ReverseNthDayOfWeekInMonthInYear).ToString(false, D("2024-04-22 10:00")));
            Assert.Equal("Annually on the last day of specific month.", NewRepeat(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.LastDayInMonthInYear).ToString(false));
            Assert.Equal("Annually on the Friday #3.", NewRepeat(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.NthDayOfWeekInYear).ToString(false, D("2024-01-19 10:00")));
            // Without a date, these subtypes fall back to generic wording.
            Assert.Equal("Annually on the specific day of week #N from the end.", NewRepeat(RepeatIntervalType.Year, 1, RepeatIntervalSubtype.ReverseNthDayOfWeekInYear).ToString(false));

            // An all-day repeat ending at midnight is shown as ending the day before, in the date
            // it has in its own offset.
            var ending = NewRepeat(RepeatIntervalType.Day, 1);
            ending.EndDate = new DateTimeOffset(2024, 2, 1, 0, 0, 0, TimeSpan.FromHours(-5));
            Assert.Equal("Every day  The repeat end date is 01/31/2024.", ending.ToString(true));
            ending.EndDate = new DateTimeOffset(2024, 2, 1, 3, 30, 0, TimeSpan.Zero);
            // With false, the time is shown and the date is not moved back a day.
            Assert.Equal("Every day  The repeat end date is 02/01/2024 12:30.", ending.ToString(false));
        }
    }
}
