/*
 * Checks the shared data contracts' own logic. It covers expanding repeated schedules and topics
 * into periods within a time window, and the validation and normalization rules for all-day,
 * anniversary and holiday schedules, task due dates, reminder timings and filters. It also covers
 * importance overrides, file-link value equality and a serialize-then-parse round trip. Local
 * builds times in the machine's zone on days of a single month, while Seoul gives a fixed +9 hour
 * offset for cases that must hold in whatever zone the tests run.
 */
using System;
using System.Linq;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using Xunit;

namespace Weldefen.Coolendar2Api.Tests
{
    public class DataContractsTests
    {
        static readonly TimeSpan Seoul = TimeSpan.FromHours(9);

        static DateTimeOffset Local(int day, int hour)
        {
            return new DateTimeOffset(new DateTime(2024, 1, day, hour, 0, 0, DateTimeKind.Local));
        }

        [Fact]
        public void RepeatedScheduleExpandsWithinTheWindowWithoutExceptionsAndAfterItsEnd()
        {
            // A daily one-hour schedule from the 8th whose repeat ends on the 12th at 10:00, with
            // occurrence 2 excluded.
            var schedule = new Schedule(true)
            {
                Name = "Stand-up",
                StartDate = Local(8, 9),
                EndDate = Local(8, 10),
                Repeat = new Repeat(true) { IntervalType = RepeatIntervalType.Day, Interval = 1, Exceptions = new[] { 2 }, EndDate = Local(12, 10) }
            };
            schedule.Normalize();
            schedule.Validate();

            // The window starts at midnight of the 9th, after the first occurrence has ended, so
            // occurrence 0 falls outside it.
            var periods = schedule.ExpandRepeat(new DateTime(2024, 1, 9), new DateTime(2024, 1, 20));

            // The 8th is before the window, the 10th is exception 2, the 13th is after the repeat end.
            Assert.Equal(new[] { 9, 11, 12 }, periods.Select(p => p.StartDate.Value.Day));
            Assert.All(periods, p => Assert.Equal(TimeSpan.FromHours(1), p.EndDate.Value - p.StartDate.Value));
            // The index counts occurrences from the series start, not within the window. The 11th
            // is occurrence 3 (8th = 0, 9th = 1, 10th = 2), though it is the second period
            // returned.
            Assert.Equal(3, schedule.IndexOfExpandedRepeat(periods[1]));
        }

        [Fact]
        public void ScheduleWithoutRepeatGivesItselfOnlyWhenItOverlapsTheWindow()
        {
            var schedule = new Schedule(true) { Name = "Meeting", StartDate = Local(8, 9), EndDate = Local(8, 10) };

            // The overlap excludes the end: a window from 9:30 catches the 9-to-10 meeting, but
            // one starting exactly at 10:00 does not.
            Assert.Single(schedule.ExpandRepeat(new DateTime(2024, 1, 8, 9, 30, 0), new DateTime(2024, 1, 9)));
            Assert.Empty(schedule.ExpandRepeat(new DateTime(2024, 1, 8, 10, 0, 0), new DateTime(2024, 1, 9)));
            // A schedule without a repeat has no repeat text.
            Assert.Null(schedule.ToRepeatString());
        }

        [Fact]
        public void AllDayTopicKeepsItsDaysInAnyTimeZone()
        {
            // Midnight to midnight at +9 hours, repeating every 7 days.
            var topic = new Topic(true)
            {
                Type = TopicType.Leave,
                Name = "Leave",
                IsAllDay = true,
                StartDate = new DateTimeOffset(2024, 1, 8, 0, 0, 0, Seoul),
                EndDate = new DateTimeOffset(2024, 1, 9, 0, 0, 0, Seoul),
                Repeat = new Repeat(true) { IntervalType = RepeatIntervalType.Day, Interval = 7, Exceptions = new int[0] }
            };
            topic.Validate();

            // The window starts at noon of the 8th, inside the first day, and ends at midnight of
            // the 23rd, after the third occurrence has begun.
            var periods = topic.ExpandRepeat(new DateTime(2024, 1, 8, 12, 0, 0), new DateTime(2024, 1, 23));

            // All-day periods come back as the calendar days themselves, the 8th, 15th and 22nd,
            // with no conversion from +9 hours to the local zone, and each ends at the next
            // midnight.
            Assert.Equal(new[] { new DateTime(2024, 1, 8), new DateTime(2024, 1, 15), new DateTime(2024, 1, 22) }, periods.Select(p => p.StartDate.Value));
            Assert.Equal(new DateTime(2024, 1, 9), periods[0].EndDate.Value);
            Assert.Equal("Leave", topic.Type.ToLocalizedString());
        }

        [Fact]
        public void AllDayAnniversaryAndHolidayRulesAreValidatedAndNormalized()
        {
            var schedule = new Schedule(true)
            {
                Name = "Founding day",
                IsAllDay = true,
                IsAnniversary = true,
                IsHoliday = true,
                StartDate = new DateTimeOffset(2024, 1, 8, 14, 30, 0, Seoul),
                EndDate = new DateTimeOffset(2024, 1, 9, 0, 0, 0, Seoul),
            };
            // An all-day schedule starting at 14:30 is refused. Normalize moves the start to
            // midnight of the same day at the same offset, after which validation passes.
            Assert.Throws<ArgumentException>(() => schedule.Validate());

            schedule.Normalize();
            schedule.Validate();
            Assert.Equal(new DateTimeOffset(2024, 1, 8, 0, 0, 0, Seoul), schedule.StartDate);

            schedule.IsAllDay = false;
            // Anniversary and holiday require all-day, so turning all-day off makes validation
            // fail until Normalize clears both flags.
            Assert.Throws<ArgumentException>(() => schedule.Validate());
            schedule.Normalize();
            Assert.False(schedule.IsAnniversary || schedule.IsHoliday);

            var repeated = new Schedule(schedule) { Repeat = new Repeat(true) { EndDate = schedule.StartDate } };
            // A repeat whose end equals the schedule's start is refused.
            Assert.Throws<ArgumentException>(() => repeated.Validate());
        }

        [Fact]
        public void UserSettingsOverrideTheDefaultImportanceOnlyWhenSet()
        {
            var schedule = new Schedule(true) { DefaultIsImportant = true };
            // With no setting, or with a setting whose IsImportant is unset, the default applies;
            // only an explicit value overrides it.
            Assert.True(schedule.GetActualIsImportant(null));
            Assert.True(schedule.GetActualIsImportant(new ScheduleUserSetting(true)));
            Assert.False(schedule.GetActualIsImportant(new ScheduleUserSetting(true) { IsImportant = false }));

            var calendar = new Calendar(true);
            Assert.True(calendar.GetActualIsImportant(new CalendarUserSetting(true) { IsImportant = true }));
        }

        [Fact]
        public void TaskDueDateIsAnAllDayEnd()
        {
            var task = new Task(true) { Content = "Report", DueDate = new DateTimeOffset(2024, 1, 9, 18, 0, 0, Seoul) };
            // A due date at 18:00 fails validation until Normalize runs.
            Assert.Throws<ArgumentException>(() => task.Validate());

            task.Normalize();
            task.Validate();

            // After Normalize, the local due date is midnight of the 9th. As an all-day end it is
            // exclusive, so the date shown to the user is one day earlier, the 8th.
            Assert.Equal(new DateTime(2024, 1, 9), task.LocalDueDate);
            Assert.Equal(new DateTime(2024, 1, 8), RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate));
            Assert.Null(RawTask.GetLocalUserFriendlyDueDate(null));
        }

        [Fact]
        public void RemindTimingConvertsItsUnitsAndLimitsItsRange()
        {
            // Minutes per unit are 1, 60, 1440 and 10080, so 2 weeks give 20160. An undefined unit
            // value is refused.
            Assert.Equal(45, RemindTiming.GetTimeInMinute(RemindTimingTimeType.Minute, 45));
            Assert.Equal(120, RemindTiming.GetTimeInMinute(RemindTimingTimeType.Hour, 2));
            Assert.Equal(4320, RemindTiming.GetTimeInMinute(RemindTimingTimeType.Day, 3));
            Assert.Equal(20160, RemindTiming.GetTimeInMinute(RemindTimingTimeType.Week, 2));
            Assert.Equal("2 hour(s) before", RemindTiming.ToString(RemindTimingTimeType.Hour, 2));
            Assert.Throws<ArgumentException>(() => RemindTiming.GetTimeInMinute((RemindTimingTimeType)9, 1));

            // 4 weeks passes validation, while 5 weeks and a negative time fail.
            new RemindTiming(true) { Time = 4, TimeType = RemindTimingTimeType.Week }.Validate();
            Assert.Throws<ArgumentException>(() => new RemindTiming(true) { Time = 5, TimeType = RemindTimingTimeType.Week }.Validate());
            Assert.Throws<ArgumentException>(() => new RemindTiming(true) { Time = -1 }.Validate());
            // Two default timings compare equal, so equality is by value.
            Assert.Equal(new RemindTiming(true), new RemindTiming(true));
        }

        [Fact]
        public void FiltersRejectEmptySearchTargetsLongWordsAndReversedPeriods()
        {
            // A 101-character search text, refused by every filter below.
            var longWords = new string('w', 101);

            new CalendarFilter(true) { SearchWords = "team" }.Validate();
            Assert.Throws<ArgumentException>(() => new CalendarFilter(true) { SearchTargets = CalendarSearchTargets.None }.Validate());
            Assert.Throws<ArgumentException>(() => new CalendarFilter(true) { SearchWords = longWords }.Validate());

            new UserFilter(true) { SearchTargets = UserSearchTargets.LoginName | UserSearchTargets.Name }.Validate();
            Assert.Throws<ArgumentException>(() => new UserFilter(true) { SearchTargets = UserSearchTargets.None }.Validate());
            Assert.Throws<ArgumentException>(() => new UserFilter(true) { SearchWords = longWords }.Validate());

            Assert.Throws<ArgumentException>(() => new FileInfoFilter(true) { SearchWords = longWords }.Validate());
            // A period whose end comes before its start fails, and for the real-topic filter an
            // end equal to the start fails too.
            Assert.Throws<ArgumentException>(() => new TaskFilter(true) { StartDate = Local(9, 0), EndDate = Local(8, 0) }.Validate());
            Assert.Throws<ArgumentException>(() => new RealTopicFilter(true) { StartDate = Local(9, 0), EndDate = Local(9, 0) }.Validate());
            Assert.Throws<ArgumentException>(() => new RealScheduleFilter(true) { StartDate = Local(9, 0), EndDate = Local(8, 0) }.Validate());

            // Key 2 is both included and excluded, so the schedule filter refuses this calendar
            // filter.
            var calendarFilter = new ScheduleCalendarFilter(true) { IncludedKeys = new[] { 1, 2 }, ExcludedKeys = new[] { 2, 3 } };
            Assert.Throws<ArgumentException>(() => new RealScheduleFilter(true) { CalendarFilter = calendarFilter }.Validate());

            var filter = new TaskFilter(true) { SearchWords = "  weekly   report " };
            // Normalize trims the search words and collapses runs of blanks.
            filter.Normalize();
            Assert.Equal("weekly report", filter.SearchWords);
        }

        [Fact]
        public void ScheduleCalendarFilterPassesSchedulesOfAnIncludedAndNotExcludedCalendar()
        {
            var filter = new ScheduleCalendarFilter(true) { IncludedKeys = new[] { 1 }, ExcludedKeys = new[] { 2 } };

            // With included keys, a schedule passes if any of its calendars is included, even when
            // another is excluded, and a schedule in no calendar fails. With only excluded keys, a
            // schedule in no calendar passes.
            Assert.True(filter.IsMatch(new[] { 1, 2 }));
            Assert.False(filter.IsMatch(new[] { 2, 3 }));
            Assert.False(filter.IsMatch(new int[0]));
            Assert.True(new ScheduleCalendarFilter(true) { ExcludedKeys = new[] { 2 } }.IsMatch(new int[0]));
        }

        [Fact]
        public void FileLinkKeysCompareByValueAndLinksIgnoringTheirCreateDate()
        {
            Func<FileLink> newLink = () => new FileLink(true)
            {
                OwnerKey = 3,
                Key = new FileLinkKey(true) { FileInfoKey = 5, Target = new FileLinkTarget(true) { Type = FileLinkTargetType.Task, Key = 8 } }
            };
            var link = newLink();
            // The copy differs only in its CreateDate, which is one day later.
            var other = new FileLink(newLink()) { CreateDate = link.CreateDate.AddDays(1) };

            Assert.Equal(link.Key, other.Key);
            Assert.Equal(link.Key.GetHashCode(), other.Key.GetHashCode());
            Assert.True(link.EqualsExceptCreateDate(other));
            // Plain Equals still compares CreateDate.
            Assert.False(link.Equals(other));

            link.Key.Target.Type = FileLinkTargetType.Unknown;
            // An Unknown target type fails validation.
            Assert.Throws<ArgumentException>(() => link.Validate());
        }

        [Fact]
        public void ContractsRoundTripThroughTheSerializer()
        {
            var calendar = new Calendar(true)
            {
                Key = 4,
                Name = "Team",
                DefaultColorValue = 0xFF112233,
                SharedUsers = new[] { new CalendarSharedUser(true) { UserKey = 2, Authority = Authority.ReadWrite } },
            };

            // Serialize then Parse gives a calendar equal by value, including the nested share's
            // authority.
            var parsed = DataContractBase.Parse<Calendar>(calendar.Serialize());

            Assert.Equal(calendar, parsed);
            Assert.Equal(Authority.ReadWrite, parsed.SharedUsers[0].Authority);
            // Create authority on a shared group makes the calendar fail validation.
            Assert.Throws<ArgumentException>(() => new Calendar(calendar) { SharedGroups = new[] { new CalendarSharedGroup(true) { Authority = Authority.Create } } }.Validate());
        }
    }
}
