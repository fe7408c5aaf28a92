using System;
using System.Linq;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;
using Xunit;

namespace Weldefen.DataContracts.Tests
{
    public class PublicScheduleTests
    {
        static readonly TimeSpan NewYork = TimeSpan.FromHours(-5);

        static PublicSchedule NewHoliday(Repeat repeat)
        {
            return new PublicSchedule(true)
            {
                Name = "Children's Day",
                StartDate = new DateTimeOffset(2024, 5, 5, 0, 0, 0, NewYork),
                EndDate = new DateTimeOffset(2024, 5, 6, 0, 0, 0, NewYork),
                IsAllDay = true,
                IsAnniversary = true,
                IsHoliday = true,
                PublicCalendarKeys = new[] { 1 },
                Repeat = repeat
            };
        }

        static Repeat Yearly()
        {
            return new Repeat(true) { IntervalType = RepeatIntervalType.Year, Interval = 1, IntervalSubtype = RepeatIntervalSubtype.ExactDayInYear };
        }

        [Fact]
        public void YearlyHolidayExpandsOnItsOwnDateAndDescribesItsRepeat()
        {
            Pinned.CultureAndZone();
            var holiday = NewHoliday(Yearly());
            holiday.Normalize();
            holiday.Validate();

            var periods = holiday.ExpandRepeat(new DateTime(2024, 1, 1), new DateTime(2027, 1, 1));

            Assert.Equal(new[] { new DateTime(2024, 5, 5), new DateTime(2025, 5, 5), new DateTime(2026, 5, 5) }, periods.Select(p => p.StartDate.Value).ToArray());
            Assert.All(periods, p => Assert.Equal(TimeSpan.FromDays(1), p.EndDate.Value - p.StartDate.Value));
            Assert.Equal("Annually on the May 05.", holiday.ToRepeatString());
            Assert.Null(NewHoliday(null).ToRepeatString());
        }

        [Theory]
        [InlineData(0, 1, 0)]
        [InlineData(3, 4, 0)]
        [InlineData(0, 4, 1)]
        [InlineData(2, 3, 1)]
        [InlineData(0, 2, 1)]
        public void ScheduleWithoutRepeatGivesOnePeriodOnlyWhenItOverlapsTheWindow(int startUtcHour, int endUtcHour, int expected)
        {
            Pinned.CultureAndZone();
            var schedule = NewHoliday(null);
            schedule.IsAllDay = false;
            schedule.StartDate = new DateTimeOffset(2024, 5, 5, startUtcHour, 0, 0, TimeSpan.Zero);
            schedule.EndDate = new DateTimeOffset(2024, 5, 5, endUtcHour, 0, 0, TimeSpan.Zero);

            // The window is 10:00-12:00 in Seoul, 01:00-03:00 UTC.
            var periods = schedule.ExpandRepeat(new DateTime(2024, 5, 5, 10, 0, 0), new DateTime(2024, 5, 5, 12, 0, 0));

            Assert.Equal(expected, periods.Count);
            if (expected == 1)
            {
                Assert.Equal(new DateTime(2024, 5, 5, 9 + startUtcHour, 0, 0), periods[0].StartDate);
            }
        }

        [Fact]
        public void RepeatEndMustNotPrecedeTheScheduleAndHasNoTimeWhenAllDay()
        {
            var daily = new Repeat(true) { IntervalType = RepeatIntervalType.Day, Interval = 1, EndDate = new DateTimeOffset(2024, 5, 8, 0, 0, 0, NewYork) };
            var holiday = NewHoliday(daily);
            holiday.Validate();
            Assert.Equal(new[] { 5, 6, 7 }, holiday.ExpandRepeat(new DateTime(2024, 5, 1), new DateTime(2024, 6, 1)).Select(p => p.StartDate.Value.Day).ToArray());

            daily.EndDate = holiday.EndDate.AddHours(-1);
            var early = Assert.Throws<ArgumentException>(() => holiday.Validate());
            Assert.Equal("Repeat end date must be greater than or equal to schedule end date.", early.Message);

            daily.EndDate = new DateTimeOffset(2024, 5, 8, 18, 30, 0, NewYork);
            var timed = Assert.Throws<ArgumentException>(() => holiday.Validate());
            Assert.Equal("All-day schedule repeat end date can not have time value.", timed.Message);
            holiday.Normalize();
            holiday.Validate();
            Assert.Equal(new DateTimeOffset(2024, 5, 8, 0, 0, 0, NewYork), daily.EndDate);

            holiday.IsAllDay = holiday.IsAnniversary = holiday.IsHoliday = false;
            daily.EndDate = new DateTimeOffset(2024, 5, 8, 18, 30, 0, NewYork);
            holiday.Validate();
        }

        [Fact]
        public void ValidateChecksFlagsPeriodAndCalendarKeys()
        {
            Action<Action<PublicSchedule>, string> invalid = (change, message) =>
            {
                var schedule = NewHoliday(null);
                change(schedule);
                Assert.Equal(message, Assert.Throws<ArgumentException>(() => schedule.Validate()).Message);
            };
            invalid(s => s.IsAllDay = false, "Anniversary must be an all-day schedule.");
            invalid(s => s.IsAnniversary = false, "Holiday must be an all-day schedule or anniversary schedule.");
            invalid(s => s.StartDate = s.StartDate.AddHours(3), "All-day schedule start date can not have time value.");
            invalid(s => s.PublicCalendarKeys = new int[0], "A public schedule must belong to at least one public calendar.");
            invalid(s => s.PublicCalendarKeys = null, "PublicCalendarKeys can not be null.");
            invalid(s => s.Name = " ", "Public schedule name must be filled.");

            var schedule2 = NewHoliday(null);
            schedule2.IsAllDay = false;
            schedule2.PublicCalendarKeys = new[] { 2, 1, 2 };
            schedule2.Normalize();
            schedule2.Validate();
            Assert.False(schedule2.IsAnniversary);
            Assert.False(schedule2.IsHoliday);
            Assert.Equal(new[] { 2, 1 }, schedule2.PublicCalendarKeys);
        }

        [Fact]
        public void RealPublicScheduleDropsDuplicatePeriodsAndRoundTrips()
        {
            var start = new DateTimeOffset(2024, 5, 5, 0, 0, 0, NewYork);
            var real = new RealPublicSchedule(true)
            {
                PublicCalendarKeys = new[] { 1 },
                ExpandedPeriods = new[]
                {
                    new PeriodOffset { StartDate = start, EndDate = start.AddDays(1) },
                    new PeriodOffset { StartDate = start.ToUniversalTime(), EndDate = start.AddDays(1).ToUniversalTime() }
                }
            };
            real.Normalize();
            Assert.Single(real.ExpandedPeriods);

            Assert.Equal(real, DataContractBase.Parse<RealPublicSchedule>(real.Serialize()));
        }

        [Fact]
        public void FiltersRejectEmptySearchTargetsAndNormalizeTheirWords()
        {
            var culture = new CultureFilter(true) { SearchWords = "  korean  " };
            culture.Normalize();
            culture.Validate();
            Assert.Equal("korean", culture.SearchWords);
            culture.SearchTargets = CultureSearchTargets.None;
            Assert.Equal("Search targets can not be zero.", Assert.Throws<ArgumentException>(() => culture.Validate()).Message);

            var calendar = new PublicCalendarFilter(true) { CultureCodes = new[] { "EN-us", " ", "en-US", "ko-kr" } };
            calendar.Normalize();
            calendar.Validate();
            Assert.Equal(new[] { "en-US", "ko-KR" }, calendar.CultureCodes);
            calendar.SearchTargets = PublicCalendarSearchTargets.None;
            Assert.Throws<ArgumentException>(() => calendar.Validate());

            Assert.Throws<ArgumentException>(() => new PublicScheduleFilter(true) { SearchWords = new string('w', 101) }.Validate());
        }

        [Fact]
        public void CultureAddressAndPasswordValidateTheirValues()
        {
            var culture = new Culture(true) { Code = " ko-kr " };
            culture.Normalize();
            culture.Validate();
            Assert.Equal("ko-KR", culture.Code);
            culture.Code = "not a culture";
            Assert.ThrowsAny<ArgumentException>(() => culture.Validate());
            culture.Normalize();
            Assert.Equal("Culture code must be filled.", Assert.Throws<ArgumentException>(() => culture.Validate()).Message);

            new Address(true) { Value = "HTTPS://example.com/calendar" }.Validate();
            Assert.Equal("Unsupported address scheme: FTP.", Assert.Throws<ArgumentException>(() => new Address(true) { Value = "ftp://example.com" }.Validate()).Message);
            Assert.Throws<UriFormatException>(() => new Address(true) { Value = "example.com" }.Validate());
            Assert.Equal("Address value must be filled.", Assert.Throws<ArgumentException>(() => new Address(true) { Value = null }.Validate()).Message);

            new Password(true) { Value = "secret" }.Validate();
            Assert.Equal("Password must be filled.", Assert.Throws<ArgumentException>(() => new Password(true) { Value = "" }.Validate()).Message);
            Assert.Equal("Password can not exceed the maximum length 4096.", Assert.Throws<ArgumentException>(() => new Password(true) { Value = new string('p', 4097) }.Validate()).Message);
        }
    }
}
