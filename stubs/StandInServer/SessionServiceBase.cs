// Part of the stand-in for Core.svc and FileStorage.svc: the session check, the visibility and
// edit rules, and the filter, sort and range helpers both services share.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    public abstract class SessionServiceBase
    {
        protected readonly DataStore Store;
        readonly Uri serviceUri;

        protected SessionServiceBase(DataStore store, Uri serviceUri)
        {
            this.Store = store;
            this.serviceUri = serviceUri;
        }

        protected sealed class Caller
        {
            public Session Session;
            public User User;
            public Identity Identity;
            public ISet<int> GroupKeys;
            public IList<ExpandedStanding> Standings;

            public int Key
            {
                get { return this.User.Key; }
            }
        }

        /// <summary>
        /// The caller of a session the store knows; call it holding the store's lock.
        /// </summary>
        protected Caller Authenticate(string sessionKey)
        {
            Session session;
            if (sessionKey == null || !this.Store.Sessions.TryGetValue(sessionKey, out session))
                throw Faults.Create(ServiceFaultCodes.SessionAborted, "The session has ended. Sign in again.");

            var user = this.Store.Users.First(p => p.Key == session.UserKey);
            return new Caller()
            {
                Session = session,
                User = user,
                Identity = new Identity(user, this.serviceUri),
                GroupKeys = this.Store.GroupKeysOf(user.Key),
                Standings = this.ExpandStandings(user.Key),
            };
        }

        protected IList<ExpandedStanding> ExpandStandings(int userKey)
        {
            return this.Store.Standings
                .Where(p => p.UserKey == userKey)
                .Select(p => new ExpandedStanding(true)
                {
                    GroupPath = this.Store.GroupPathOf(p.GroupKey).ToArray(),
                    RankPath = p.RankKey.HasValue ? this.Store.RankPathOf(p.RankKey.Value).ToArray() : null,
                    Priority = p.Priority,
                })
                .ToArray();
        }

        /// <summary>
        /// The authority the calendar gives the caller as its owner, shared user or member of a
        /// shared group; None for others.
        /// </summary>
        protected static Authority AuthorityOf(Calendar calendar, Caller caller)
        {
            if (calendar.OwnerKey == caller.Key)
                return Authority.ReadWrite;

            var authority = Authority.None;
            foreach (var shared in calendar.SharedUsers.Where(p => p.UserKey == caller.Key))
                authority |= shared.Authority;
            foreach (var shared in calendar.SharedGroups.Where(p => IsInGroup(caller, p.GroupKey)))
                authority |= shared.Authority;
            return authority;
        }

        /// <summary>
        /// The caller stands in the group or under it; everybody is in Authorizer.AllGroupKey.
        /// </summary>
        protected static bool IsInGroup(Caller caller, int groupKey)
        {
            return groupKey == Authorizer.AllGroupKey || caller.GroupKeys.Contains(groupKey);
        }

        protected static bool IsMember(Calendar calendar, Caller caller)
        {
            return (AuthorityOf(calendar, caller) & Authority.Read) != 0;
        }

        protected static bool CanRead(Calendar calendar, Caller caller)
        {
            return caller.User.IsAdmin || IsMember(calendar, caller);
        }

        /// <summary>
        /// The caller owns the schedule, it is shared with the caller or a group of the caller, or
        /// it stands in a calendar the caller is a member of.
        /// </summary>
        protected bool IsParticipant(Schedule schedule, Caller caller)
        {
            return schedule.OwnerKey == caller.Key
                || schedule.SharedUserKeys.Contains(caller.Key)
                || schedule.SharedGroupKeys.Any(p => IsInGroup(caller, p))
                || this.Store.Calendars.Any(p => schedule.CalendarKeys.Contains(p.Key) && IsMember(p, caller));
        }

        protected bool CanRead(Schedule schedule, Caller caller)
        {
            return caller.User.IsAdmin || this.IsParticipant(schedule, caller);
        }

        /// <summary>
        /// Whether the item has an occurrence within [start, end), its repeat expanded.
        /// </summary>
        protected static bool Occurs(RepeatableItem item, DateTimeOffset start, DateTimeOffset end)
        {
            return item.ExpandRepeat(
                PeriodOffset.GetLocalDateTime(item.IsAllDay, start).Value,
                PeriodOffset.GetLocalDateTime(item.IsAllDay, end).Value).Count > 0;
        }

        protected static IList<int> Keys(IList<int> keys)
        {
            return keys ?? new int[0];
        }

        protected static IEnumerable<T> Sorted<T, TTarget>(IEnumerable<T> items, Sort<TTarget> sort, Func<TTarget, Func<T, object>> keyOf)
            where TTarget : struct
        {
            var key = keyOf(sort != null ? sort.Target : default(TTarget));
            return sort != null && sort.Direction == ListSortDirection.Descending ? items.OrderByDescending(key) : items.OrderBy(key);
        }

        /// <summary>
        /// Every search word is found in one of the texts (ignoring case); no words match all.
        /// </summary>
        protected static bool Matches(string searchWords, params string[] texts)
        {
            return Query.Words(searchWords).All(w => texts.Any(t => Query.Contains(t, w)));
        }

        protected static string If(bool isTarget, string text)
        {
            return isTarget ? text : null;
        }
    }
}
