using System.Collections.Generic;
using System.Linq;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// What the signed-in user may do with an item. An item's owner and an administrator may
    /// edit and delete it; schedules can be written into a calendar by its owner and by the users
    /// and groups it is shared with the Create authority. Without an identity nothing is allowed.
    /// The server applies the same rules.
    /// </summary>
    public static class Authorizer
    {
        /// <summary>
        /// The key of the group that stands for all users.
        /// </summary>
        public const int AllGroupKey = -1;

        private static bool IsOwnerOrAdmin(Identity identity, int ownerKey)
        {
            return identity != null && (identity.IsAdmin || identity.Key == ownerKey);
        }

        public static bool CanEditSchedule(Identity identity, Schedule schedule)
        {
            return schedule != null && IsOwnerOrAdmin(identity, schedule.OwnerKey);
        }

        public static bool CanDeleteSchedule(Identity identity, Schedule schedule)
        {
            return schedule != null && IsOwnerOrAdmin(identity, schedule.OwnerKey);
        }

        public static bool CanDeleteCalendar(Identity identity, Calendar calendar)
        {
            return calendar != null && IsOwnerOrAdmin(identity, calendar.OwnerKey);
        }

        /// <summary>
        /// A link may be removed by whoever attached the file, by an administrator, and by the
        /// owner of the item it is attached to when that item (a calendar, schedule, task or
        /// folder) is given.
        /// </summary>
        public static bool CanDeleteFileLink(Identity identity, object target, FileLink fileLink)
        {
            if (fileLink == null || identity == null)
                return false;

            if (IsOwnerOrAdmin(identity, fileLink.OwnerKey))
                return true;

            var targetOwnerKey = GetOwnerKey(target);
            return targetOwnerKey.HasValue && targetOwnerKey.Value == identity.Key;
        }

        public static bool CanDeleteFileLink(Identity identity, object target, IList<FileLink> fileLinks)
        {
            return fileLinks != null && fileLinks.All(p => CanDeleteFileLink(identity, target, p));
        }

        private static int? GetOwnerKey(object target)
        {
            if (target is Calendar)
                return ((Calendar)target).OwnerKey;
            if (target is Schedule)
                return ((Schedule)target).OwnerKey;
            if (target is RawTask)
                return ((RawTask)target).OwnerKey;
            if (target is Folder)
                return ((Folder)target).OwnerKey;
            return null;
        }

        /// <summary>
        /// Whether the user may put schedules into the calendar: as its owner, as a user it is
        /// shared with for Create, or through a group shared for Create that the user stands in
        /// (directly or under it) or the all-users group. Null standings count as no group.
        /// </summary>
        public static bool CanBeScheduleCalendar(Identity identity, IList<ExpandedStanding> standings, Calendar calendar)
        {
            if (identity == null || calendar == null)
                return false;

            if (calendar.OwnerKey == identity.Key)
                return true;

            if (calendar.SharedUsers != null && calendar.SharedUsers.Any(p => p.UserKey == identity.Key && (p.Authority & Authority.Create) == Authority.Create))
                return true;

            if (calendar.SharedGroups == null)
                return false;

            var groupKeys = new HashSet<int> { AllGroupKey };
            if (standings != null)
            {
                foreach (var standing in standings.Where(p => p.GroupPath != null))
                    groupKeys.UnionWith(standing.GroupPath.Select(p => p.Key));
            }

            return calendar.SharedGroups.Any(p => groupKeys.Contains(p.GroupKey) && (p.Authority & Authority.Create) == Authority.Create);
        }

        /// <summary>
        /// Whether the user may put a schedule into every one of the calendars.
        /// </summary>
        public static bool CanBeScheduleCalendar(Identity identity, IList<ExpandedStanding> standings, IList<Calendar> calendars)
        {
            return calendars != null && calendars.All(p => CanBeScheduleCalendar(identity, standings, p));
        }
    }
}
