using System;
using System.ComponentModel;
using System.Linq;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;
using Xunit;

namespace Weldefen.DataContracts.Tests
{
    public class PeriodTests
    {
        static readonly TimeSpan Seoul = TimeSpan.FromHours(9);

        [Fact]
        public void PeriodAndPeriodOffsetValidateTheirRange()
        {
            var start = new DateTime(2024, 1, 1, 10, 0, 0);
            new Period { StartDate = start, EndDate = start.AddMinutes(1) }.Validate();
            new Period { StartDate = start }.Validate();
            var equal = Assert.Throws<ArgumentException>(() => new Period { StartDate = start, EndDate = start }.Validate());
            Assert.Equal("The end date must be greater than the start date.", equal.Message);

            var offsetStart = new DateTimeOffset(start, Seoul);
            new PeriodOffset { EndDate = offsetStart }.Validate();
            // The instants are compared: 10:00 +08:00 is an hour after 10:00 +09:00.
            PeriodOffset.ValidatePeriod(offsetStart, new DateTimeOffset(start, TimeSpan.FromHours(8)));
            Assert.Throws<ArgumentException>(() => PeriodOffset.ValidatePeriod(offsetStart, new DateTimeOffset(start, TimeSpan.FromHours(10))));
        }

        [Fact]
        public void PeriodOffsetConvertsToAndFromLocalTime()
        {
            Pinned.CultureAndZone();
            var utc = new DateTimeOffset(2024, 3, 9, 20, 0, 0, TimeSpan.Zero);

            Assert.Equal(new DateTime(2024, 3, 10, 5, 0, 0), PeriodOffset.GetLocalDateTime(false, utc));
            // An all-day value keeps the day it has in its own offset.
            Assert.Equal(new DateTime(2024, 3, 9, 20, 0, 0), PeriodOffset.GetLocalDateTime(true, utc));
            Assert.Null(PeriodOffset.GetLocalDateTime(true, null));

            var period = new Period(new PeriodOffset { StartDate = utc, EndDate = utc.AddHours(1) });
            Assert.Equal(new DateTime(2024, 3, 10, 5, 0, 0), period.StartDate);
            var back = new PeriodOffset(period);
            Assert.Equal(utc, back.StartDate);
            Assert.Equal(Seoul, back.StartDate.Value.Offset);
            Assert.Equal(new PeriodOffset { StartDate = utc, EndDate = utc.AddHours(1) }, back);

            Assert.Equal(new DateTime(2024, 3, 9), Period.GetUserFriendlyEndDate(true, new DateTime(2024, 3, 10)));
            Assert.Equal(new DateTime(2024, 3, 10), Period.GetEndDate(true, new DateTime(2024, 3, 9)));
            Assert.Equal(new DateTime(2024, 3, 10), Period.GetUserFriendlyEndDate(false, new DateTime(2024, 3, 10)));
        }

        [Fact]
        public void PeriodOffsetsWithTheSameInstantsAreEqualAndDistinct()
        {
            var a = new DateTimeOffset(2024, 1, 1, 9, 0, 0, Seoul);
            var periods = new[]
            {
                new PeriodOffset { StartDate = a, EndDate = a.AddHours(1) },
                new PeriodOffset { StartDate = a.ToUniversalTime(), EndDate = a.AddHours(1).ToUniversalTime() },
                new PeriodOffset { StartDate = a, EndDate = a.AddHours(2) },
            };

            Assert.Equal(2, periods.Distinct().Count());
            Assert.NotEqual(new PeriodOffset { StartDate = a }, (object)new Period { StartDate = a.DateTime });
        }

        [Fact]
        public void FrozenDataRefusesChangesAndCopiesAreNotFrozen()
        {
            var sort = new Sort<PublicCalendarSortTarget>(true) { Target = PublicCalendarSortTarget.Name, Direction = ListSortDirection.Descending };
            sort.Freeze();

            var error = Assert.Throws<InvalidOperationException>(() => sort.Direction = ListSortDirection.Ascending);
            Assert.Equal("The action is not allowed for frozen data.", error.Message);
            Assert.Throws<InvalidOperationException>(() => sort.Import(new Sort<PublicCalendarSortTarget>(true)));

            var copy = new Sort<PublicCalendarSortTarget>(sort);
            copy.Direction = ListSortDirection.Ascending;
            Assert.Equal(ListSortDirection.Descending, sort.Direction);
            Assert.Throws<ArgumentException>(() => new Sort<PublicCalendarSortTarget>(true) { Target = (PublicCalendarSortTarget)99 }.Validate());
        }

        [Fact]
        public void SerializeAndParseRoundTripTheValues()
        {
            var repeat = new Repeat(true)
            {
                IntervalType = RepeatIntervalType.Week,
                IntervalDayOfWeeks = "0100010",
                Interval = 2,
                EndDate = new DateTimeOffset(2024, 5, 1, 0, 0, 0, Seoul),
                Exceptions = new[] { 3, 7 }
            };
            repeat.Freeze();

            var parsed = DataContractBase.Parse<Repeat>(repeat.Serialize());

            Assert.Equal(repeat, parsed);
            parsed.Interval = 3;
            Assert.NotEqual(repeat, new Repeat(repeat) { Exceptions = new[] { 7, 3 } });
            Assert.Throws<ArgumentNullException>(() => DataContractBase.Parse<Repeat>(null));
        }

        [Fact]
        public void ListsCompareElementByElement()
        {
            Assert.True(DataContractBase.Equals<int>(null, (int[])null));
            Assert.True(DataContractBase.Equals(new[] { 1, 2 }.ToList(), new[] { 1, 2 }));
            Assert.False(DataContractBase.Equals(new[] { 1, 2 }.ToList(), new[] { 2, 1 }));
            Assert.False(DataContractBase.Equals(new[] { 1 }.ToList(), null));
            Assert.False(DataContractBase.Equals(new[] { 1 }.ToList(), new[] { 1, 1 }));
        }

        [Fact]
        public void RangeIsClampedByNormalizeAndCheckedByItsConstraints()
        {
            var range = new Range(true);
            Assert.Equal(Range.DefaultCount, range.Count);

            range.Index = -5;
            var error = Assert.Throws<ArgumentException>(() => range.Validate());
            Assert.Equal("The value of Index must be greater than or equal to 0.", error.Message);

            range.Count = -1;
            range.Normalize();
            range.Validate();
            Assert.Equal(0, range.Index);
            Assert.Equal(0, range.Count);
        }

        [Fact]
        public void SearchWordsAreNormalizedAndLimited()
        {
            Assert.Null(Filter.NormalizeSearchWords(" \t "));
            Assert.Equal("team meeting", Filter.NormalizeSearchWords("  team \t meeting "));

            Filter.ValidateSearchWords(null);
            Filter.ValidateSearchWords(new string('a', 100));
            var error = Assert.Throws<ArgumentException>(() => Filter.ValidateSearchWords(new string('a', 101)));
            Assert.Equal("Search words can not exceed 100 characters.", error.Message);
        }
    }
}
