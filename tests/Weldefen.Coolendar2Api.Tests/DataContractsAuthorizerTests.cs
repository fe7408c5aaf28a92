/*
 * Checks the authorizer's rules on who may edit or delete schedules, calendars and file links, and
 * who may put schedules into a calendar. It uses five identities on one service address, one of
 * them an administrator, and a calendar owned by the first identity. That calendar is shared
 * read-write with user 2, read-only with user 3, and read-write with group 20.
 */
using System;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Xunit;

namespace Weldefen.Coolendar2Api.Tests
{
    public class DataContractsAuthorizerTests
    {
        static readonly Uri ServiceUri = new Uri("http://localhost:22900/coolendar2/Core.svc");

        /// <summary>
        /// The key, id and name are all derived from the key, so the identities differ only by key
        /// and the admin flag.
        /// </summary>
        static Identity NewIdentity(int key, bool isAdmin = false)
        {
            return new Identity(new User(true) { Key = key, Id = "u" + key, Name = "User " + key, IsAdmin = isAdmin }, ServiceUri);
        }

        static readonly Identity Owner = NewIdentity(1);
        static readonly Identity SharedUser = NewIdentity(2);
        static readonly Identity Reader = NewIdentity(3);
        static readonly Identity Admin = NewIdentity(4, true);
        static readonly Identity Stranger = NewIdentity(5);

        static Calendar NewCalendar()
        {
            return new Calendar(true)
            {
                Key = 10,
                OwnerKey = Owner.Key,
                Name = "Team",
                SharedUsers = new[]
                {
                    new CalendarSharedUser(true) { UserKey = SharedUser.Key, Authority = Authority.ReadWrite },
                    new CalendarSharedUser(true) { UserKey = Reader.Key, Authority = Authority.Read },
                },
                SharedGroups = new[] { new CalendarSharedGroup(true) { GroupKey = 20, Authority = Authority.ReadWrite } }
            };
        }

        /// <summary>
        /// Builds a single standing whose group path runs through the given keys, so (20, 21)
        /// stands for membership in group 21 under group 20.
        /// </summary>
        static ExpandedStanding[] StandingUnder(params int[] groupKeys)
        {
            return new[] { new ExpandedStanding(true) { GroupPath = Array.ConvertAll(groupKeys, p => new Group(true) { Key = p }) } };
        }

        [Fact]
        public void OwnerAndAdministratorMayEditAndDeleteOthersMayNot()
        {
            var schedule = new Schedule(true) { OwnerKey = Owner.Key };
            var calendar = NewCalendar();

            Assert.True(Authorizer.CanEditSchedule(Owner, schedule));
            Assert.True(Authorizer.CanDeleteSchedule(Admin, schedule));
            // A read-write share of the calendar doesn't extend to editing a schedule owned by
            // someone else.
            Assert.False(Authorizer.CanEditSchedule(SharedUser, schedule));
            Assert.False(Authorizer.CanDeleteSchedule(Stranger, schedule));
            // A null identity is refused.
            Assert.False(Authorizer.CanDeleteSchedule(null, schedule));

            Assert.True(Authorizer.CanDeleteCalendar(Owner, calendar));
            Assert.True(Authorizer.CanDeleteCalendar(Admin, calendar));
            Assert.False(Authorizer.CanDeleteCalendar(SharedUser, calendar));
        }

        [Fact]
        public void SchedulesGoIntoCalendarsOfTheOwnerAndOfCreateShares()
        {
            var calendar = NewCalendar();

            Assert.True(Authorizer.CanBeScheduleCalendar(Owner, null, calendar));
            Assert.True(Authorizer.CanBeScheduleCalendar(SharedUser, null, calendar));
            // Read-only sharing isn't enough to add a schedule, and being an administrator doesn't
            // help here, unlike for deletion.
            Assert.False(Authorizer.CanBeScheduleCalendar(Reader, null, calendar));
            Assert.False(Authorizer.CanBeScheduleCalendar(Admin, null, calendar));
            // Standing in group 21 alone isn't covered by the share with group 20.
            Assert.False(Authorizer.CanBeScheduleCalendar(Stranger, StandingUnder(21), calendar));
            // A member of a subgroup of the shared group 20.
            Assert.True(Authorizer.CanBeScheduleCalendar(Stranger, StandingUnder(20, 21), calendar));

            // Shared read-write with the all-groups key, the calendar lets any identity add
            // schedules.
            var sharedWithAll = new Calendar(calendar) { SharedGroups = new[] { new CalendarSharedGroup(true) { GroupKey = Authorizer.AllGroupKey, Authority = Authority.ReadWrite } } };
            Assert.True(Authorizer.CanBeScheduleCalendar(Stranger, null, sharedWithAll));
            // With several calendars, the answer holds only if every calendar allows it, so adding
            // the group-20 calendar makes the stranger fail.
            Assert.False(Authorizer.CanBeScheduleCalendar(Stranger, null, new[] { sharedWithAll, calendar }));
        }

        [Fact]
        public void FileLinksAreDeletedByTheirOwnerAnAdministratorOrTheTargetsOwner()
        {
            var fileLink = new FileLink(true) { OwnerKey = SharedUser.Key };
            var calendar = NewCalendar();

            Assert.True(Authorizer.CanDeleteFileLink(SharedUser, null, fileLink));
            Assert.True(Authorizer.CanDeleteFileLink(Admin, null, fileLink));
            // The calendar's owner may delete a link only when that calendar is passed as the
            // link's target.
            Assert.True(Authorizer.CanDeleteFileLink(Owner, calendar, fileLink));
            Assert.False(Authorizer.CanDeleteFileLink(Owner, null, fileLink));
            // With several links, the identity must be allowed for each one; owning one of them
            // isn't enough.
            Assert.False(Authorizer.CanDeleteFileLink(Stranger, calendar, new[] { fileLink, new FileLink(true) { OwnerKey = Stranger.Key } }));
        }
    }
}
