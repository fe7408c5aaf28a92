// Stands in for the Coolendar2 server's Core.svc (the client library's ICore): sign-in, users
// and groups, calendars, schedules, topics, tasks, user settings, configs, public calendars and
// the change feed, over the in-memory data store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CoreService : SessionServiceBase, ICore
    {
        public CoreService(DataStore store, Uri serviceUri)
            : base(store, serviceUri)
        {
        }

        #region Sign-in

        public SignInResult SignIn(string userId, string password, bool isAutoSignIn)
        {
            lock (this.Store.SyncRoot)
            {
                var user = this.Store.Users.FirstOrDefault(p => string.Equals(p.Id, userId, StringComparison.OrdinalIgnoreCase));
                string stored;
                if (user == null || !user.IsAvailable || !this.Store.Passwords.TryGetValue(user.Key, out stored) || stored != password)
                    throw Faults.Create(ServiceFaultCodes.SignInFailed, "The ID or password is wrong.");

                return this.StartSession(user, isAutoSignIn);
            }
        }

        /// <summary>
        /// A ticket serves once; the sign-in hands out a fresh one when asked.
        /// </summary>
        public SignInResult SignInWithTicket(string ticket, bool isAutoSignIn)
        {
            lock (this.Store.SyncRoot)
            {
                int userKey;
                if (ticket == null || !this.Store.Tickets.TryGetValue(ticket, out userKey))
                    throw Faults.Create(ServiceFaultCodes.SignInFailed, "The saved sign-in is no longer valid. Sign in with your ID and password.");
                this.Store.Tickets.Remove(ticket);

                var user = this.Store.Users.First(p => p.Key == userKey);
                if (!user.IsAvailable)
                    throw Faults.Create(ServiceFaultCodes.SignInFailed, "The ID or password is wrong.");

                return this.StartSession(user, isAutoSignIn);
            }
        }

        SignInResult StartSession(User user, bool isAutoSignIn)
        {
            var session = new Session() { Key = Guid.NewGuid().ToString("N"), UserKey = user.Key };
            this.Store.Sessions.Add(session.Key, session);

            string ticket = null;
            if (isAutoSignIn)
            {
                ticket = Guid.NewGuid().ToString("N");
                this.Store.Tickets.Add(ticket, user.Key);
            }

            Console.WriteLine("core: {0} signed in", user.Id);
            return new SignInResult() { SessionKey = session.Key, Ticket = ticket, User = user };
        }

        public void SignOut(string sessionKey)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                this.Store.Sessions.Remove(sessionKey);
                Console.WriteLine("core: {0} signed out", caller.User.Id);
            }
        }

        public CoreMetadata GetCoreMetadata(string sessionKey)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Metadata;
            }
        }

        #endregion

        #region Change feed and sync set

        public ChangeSet GetChanges(string sessionKey, long afterRevision)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return new ChangeSet()
                {
                    Revision = this.Store.Revision,
                    Changes = this.Store.Changes
                        .Where(p => p.Entry.Revision > afterRevision && (!p.UserKey.HasValue || p.UserKey.Value == caller.Key))
                        .Select(p => new ChangeEntry()
                        {
                            Revision = p.Entry.Revision,
                            TargetType = p.Entry.TargetType,
                            Key = p.Entry.Key,
                            FileLinkKey = p.Entry.FileLinkKey,
                            IsDeleted = p.Entry.IsDeleted,
                            IsByCaller = p.SessionKey == sessionKey,
                        })
                        .ToList(),
                };
            }
        }

        public SyncSet GetSyncSet(string sessionKey, DateTimeOffset startDate, DateTimeOffset endDate, IList<ChangeEntry> changes)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);

                Func<ChangeTargetType, int, bool> isAsked = (targetType, key) =>
                    changes == null || changes.Any(p => p.TargetType == targetType && p.Key == key);
                Func<ChangeTargetType, bool> isConfigAsked = targetType =>
                    changes == null || changes.Any(p => p.TargetType == targetType);

                var calendars = this.Store.Calendars.Where(p => IsMember(p, caller)).ToList();
                var schedules = this.Store.Schedules.Where(p => this.IsParticipant(p, caller) && Occurs(p, startDate, endDate)).ToList();
                var topics = this.Store.Topics.Where(p => Occurs(p, startDate, endDate)).ToList();
                var tasks = this.Store.Tasks.Where(p => p.OwnerKey == caller.Key).ToList();
                var fileLinks = this.Store.FileLinks.Where(p =>
                    (p.Key.Target.Type == FileLinkTargetType.Calendar && calendars.Any(c => c.Key == p.Key.Target.Key)) ||
                    (p.Key.Target.Type == FileLinkTargetType.Schedule && schedules.Any(s => s.Key == p.Key.Target.Key)) ||
                    (p.Key.Target.Type == FileLinkTargetType.Task && tasks.Any(t => t.Key == p.Key.Target.Key)));

                return new SyncSet()
                {
                    Revision = this.Store.Revision,
                    Calendars = calendars.Where(p => isAsked(ChangeTargetType.Calendar, p.Key)).ToList(),
                    CalendarUserSettings = calendars.Where(p => isAsked(ChangeTargetType.CalendarUserSetting, p.Key)).Select(p => this.SettingOf(caller, p)).ToList(),
                    Schedules = schedules.Where(p => isAsked(ChangeTargetType.Schedule, p.Key)).ToList(),
                    ScheduleUserSettings = schedules.Where(p => isAsked(ChangeTargetType.ScheduleUserSetting, p.Key)).Select(p => this.SettingOf(caller, p)).ToList(),
                    Topics = topics.Where(p => isAsked(ChangeTargetType.Topic, p.Key)).ToList(),
                    Tasks = tasks.Where(p => isAsked(ChangeTargetType.Task, p.Key)).ToList(),
                    FileLinks = fileLinks.Where(p => changes == null || changes.Any(c => c.TargetType == ChangeTargetType.FileLink && SameKey(c.FileLinkKey, p.Key))).ToList(),
                    DefaultColorConfig = isConfigAsked(ChangeTargetType.DefaultColorConfig) ? this.DefaultColorConfigOf(caller) : null,
                    DataDisplayConfig = isConfigAsked(ChangeTargetType.DataDisplayConfig) ? this.DataDisplayConfigOf(caller) : null,
                    PublicScheduleConfig = isConfigAsked(ChangeTargetType.PublicScheduleConfig) ? this.PublicScheduleConfigOf(caller) : null,
                };
            }
        }

        internal static bool SameKey(FileLinkKey left, FileLinkKey right)
        {
            return left != null && right != null && left.FileInfoKey == right.FileInfoKey
                && left.Target.Type == right.Target.Type && left.Target.Key == right.Target.Key;
        }

        #endregion

        #region Users and groups

        public IList<User> GetUserByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Users.Where(p => Keys(keys).Contains(p.Key)).ToList();
            }
        }

        public IList<User> GetUser(string sessionKey, UserFilter filter, Range range, Sort<UserSortTarget> sort)
        {
            Faults.Check(filter);
            Faults.Check(range);
            Faults.Check(sort);

            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                var users = this.Store.Users.Where(p => filter == null || Matches(filter.SearchWords,
                    If((filter.SearchTargets & UserSearchTargets.Name) != 0, p.Name),
                    If((filter.SearchTargets & UserSearchTargets.LoginName) != 0, p.Id),
                    If((filter.SearchTargets & UserSearchTargets.Description) != 0, p.Description)));
                users = Sorted(users, sort, target =>
                    target == UserSortTarget.Name ? p => p.Name :
                    target == UserSortTarget.Id ? (Func<User, object>)(p => p.Id) : p => p.Key);
                return Query.Page(users, range).ToList();
            }
        }

        public IList<UserExpandedStanding> GetUserExpandedStanding(string sessionKey, IList<int> userKeys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Users
                    .Where(p => Keys(userKeys).Contains(p.Key))
                    .Select(p => new UserExpandedStanding(true) { UserKey = p.Key, Standings = this.ExpandStandings(p.Key) })
                    .ToList();
            }
        }

        public IList<Group> GetGroupByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Groups.Where(p => Keys(keys).Contains(p.Key)).ToList();
            }
        }

        /// <summary>
        /// The children of the filter's ParentKey; the root groups when it is null, the all-users group
        /// or int.MaxValue, the root key that clients send to a server of version 2.0.18 or lower, as this one declares.
        /// </summary>
        public IList<Group> GetGroup(string sessionKey, GroupFilter filter, Range range, Sort<GroupSortTarget> sort)
        {
            Faults.Check(filter);
            Faults.Check(range);
            Faults.Check(sort);

            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                var parentKey = filter != null && filter.ParentKey != Authorizer.AllGroupKey && filter.ParentKey != int.MaxValue ? filter.ParentKey : null;
                var groups = Sorted(this.Store.Groups.Where(p => p.ParentKey == parentKey), sort, target =>
                    target == GroupSortTarget.Name ? p => p.Name :
                    target == GroupSortTarget.Priority ? (Func<Group, object>)(p => p.Priority) : p => p.Key);
                return Query.Page(groups, range).ToList();
            }
        }

        public IList<GroupPath> GetGroupPath(string sessionKey, IList<int> groupKeys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Groups
                    .Where(p => Keys(groupKeys).Contains(p.Key))
                    .Select(p => new GroupPath(true) { GroupKey = p.Key, Groups = this.Store.GroupPathOf(p.Key).ToArray() })
                    .ToList();
            }
        }

        #endregion

        #region Calendars

        public IList<Calendar> GetCalendarByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return this.Store.Calendars.Where(p => Keys(keys).Contains(p.Key) && CanRead(p, caller)).ToList();
            }
        }

        public IList<Calendar> GetCalendar(string sessionKey, CalendarFilter filter, ScheduleCalendarFilter keyFilter, Range range, Sort<CalendarSortTarget> sort)
        {
            Faults.Check(filter);
            Faults.Check(keyFilter);
            Faults.Check(range);
            Faults.Check(sort);

            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var calendars = this.Store.Calendars
                    .Where(p => CanRead(p, caller))
                    .Where(p => keyFilter == null || keyFilter.IsMatch(new[] { p.Key }))
                    .Where(p => filter == null || filter.OwnerKeys == null || filter.OwnerKeys.Contains(p.OwnerKey))
                    .Where(p => filter == null || Matches(filter.SearchWords,
                        If((filter.SearchTargets & CalendarSearchTargets.Name) != 0, p.Name),
                        If((filter.SearchTargets & CalendarSearchTargets.Description) != 0, p.Description)));
                calendars = Sorted(calendars, sort, target =>
                    target == CalendarSortTarget.Name ? p => p.Name :
                    target == CalendarSortTarget.CreateDate ? (Func<Calendar, object>)(p => p.CreateDate) : p => p.Key);
                return Query.Page(calendars, range).ToList();
            }
        }

        /// <summary>
        /// A calendar without owner (-1) becomes the caller's; only the administrator adds one
        /// for somebody else.
        /// </summary>
        public IList<int> AddCalendar(string sessionKey, IList<Calendar> calendars)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var added = new List<Calendar>();
                foreach (var given in Faults.Require(calendars, "calendars"))
                {
                    var calendar = new Calendar(Faults.Require(given, "calendar"));
                    if (calendar.OwnerKey == -1)
                        calendar.OwnerKey = caller.Key;
                    Faults.Check(calendar);
                    if (calendar.OwnerKey != caller.Key && !caller.User.IsAdmin)
                        throw Faults.AccessDenied("add a calendar for another user");
                    this.CheckCommunity(calendar);

                    calendar.Key = this.Store.NewKey();
                    calendar.CreateDate = DateTimeOffset.Now;
                    added.Add(calendar);
                }

                foreach (var calendar in added)
                {
                    this.Store.Calendars.Add(calendar);
                    this.Store.AddChange(caller.Session, ChangeTargetType.Calendar, calendar.Key, null, false);
                }
                return added.Select(p => p.Key).ToList();
            }
        }

        /// <summary>
        /// The owner and the administrator edit a calendar (Authorizer's rule for deleting it).
        /// </summary>
        public void EditCalendar(string sessionKey, IList<Calendar> calendars)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var edited = new List<Calendar>();
                foreach (var given in Faults.Require(calendars, "calendars"))
                {
                    var calendar = new Calendar(Faults.Require(given, "calendar"));
                    Faults.Check(calendar);
                    var stored = this.Store.Calendars.FirstOrDefault(p => p.Key == calendar.Key);
                    if (stored == null)
                        throw Faults.NotFound("calendar", calendar.Key);
                    if (!Authorizer.CanDeleteCalendar(caller.Identity, stored))
                        throw Faults.AccessDenied("edit the calendar " + stored.Name);
                    this.CheckCommunity(calendar);

                    calendar.CreateDate = stored.CreateDate;
                    edited.Add(calendar);
                }

                foreach (var calendar in edited)
                {
                    this.Store.Calendars[this.Store.Calendars.FindIndex(p => p.Key == calendar.Key)] = calendar;
                    this.Store.AddChange(caller.Session, ChangeTargetType.Calendar, calendar.Key, null, false);
                }
            }
        }

        /// <summary>
        /// The schedules stay (they keep their other calendars); the calendar's settings and file
        /// links go with it.
        /// </summary>
        public void DeleteCalendar(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var deleted = Keys(keys).Distinct().Select(key => this.Store.Calendars.FirstOrDefault(p => p.Key == key) ?? throw Faults.NotFound("calendar", key)).ToList();
                foreach (var calendar in deleted.Where(p => !Authorizer.CanDeleteCalendar(caller.Identity, p)))
                    throw Faults.AccessDenied("delete the calendar " + calendar.Name);

                foreach (var calendar in deleted)
                {
                    this.Store.Calendars.Remove(calendar);
                    foreach (var schedule in this.Store.Schedules.Where(p => p.CalendarKeys.Contains(calendar.Key)).ToList())
                    {
                        var changed = new Schedule(schedule) { CalendarKeys = schedule.CalendarKeys.Where(p => p != calendar.Key).ToArray() };
                        this.Store.Schedules[this.Store.Schedules.IndexOf(schedule)] = changed;
                        this.Store.AddChange(caller.Session, ChangeTargetType.Schedule, schedule.Key, null, false);
                    }
                    foreach (var key in this.Store.CalendarUserSettings.Keys.Where(p => p.Item2 == calendar.Key).ToList())
                        this.Store.CalendarUserSettings.Remove(key);
                    this.DeleteFileLinksOf(caller, FileLinkTargetType.Calendar, calendar.Key);
                    this.Store.AddChange(caller.Session, ChangeTargetType.Calendar, calendar.Key, null, true);
                }
            }
        }

        void CheckCommunity(Calendar calendar)
        {
            if (!this.Store.Users.Any(p => p.Key == calendar.OwnerKey))
                throw Faults.NotFound("user", calendar.OwnerKey);
            foreach (var shared in calendar.SharedUsers.Where(s => !this.Store.Users.Any(p => p.Key == s.UserKey)))
                throw Faults.NotFound("user", shared.UserKey);
            foreach (var shared in calendar.SharedGroups.Where(s => s.GroupKey != Authorizer.AllGroupKey && !this.Store.Groups.Any(p => p.Key == s.GroupKey)))
                throw Faults.NotFound("group", shared.GroupKey);
        }

        public IList<CalendarUserSetting> GetCalendarUserSetting(string sessionKey, IList<int> calendarKeys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return this.Store.Calendars.Where(p => Keys(calendarKeys).Contains(p.Key) && CanRead(p, caller)).Select(p => this.SettingOf(caller, p)).ToList();
            }
        }

        public void SetCalendarUserSetting(string sessionKey, IList<CalendarUserSetting> settings)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var set = Faults.Require(settings, "settings").Select(p => new CalendarUserSetting(Faults.Require(p, "setting"))).ToList();
                foreach (var setting in set)
                {
                    Faults.Check(setting);
                    if (!this.Store.Calendars.Any(p => p.Key == setting.CalendarKey && CanRead(p, caller)))
                        throw Faults.NotFound("calendar", setting.CalendarKey);
                }

                foreach (var setting in set)
                {
                    this.Store.CalendarUserSettings[Tuple.Create(caller.Key, setting.CalendarKey)] = setting;
                    this.Store.AddChange(caller.Session, ChangeTargetType.CalendarUserSetting, setting.CalendarKey, null, false, caller.Key);
                }
            }
        }

        CalendarUserSetting SettingOf(Caller caller, Calendar calendar)
        {
            CalendarUserSetting setting;
            if (this.Store.CalendarUserSettings.TryGetValue(Tuple.Create(caller.Key, calendar.Key), out setting))
                return setting;
            return new CalendarUserSetting(true) { CalendarKey = calendar.Key };
        }

        #endregion

        #region Schedules and topics

        public IList<Schedule> GetScheduleByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return this.Store.Schedules.Where(p => Keys(keys).Contains(p.Key) && this.CanRead(p, caller)).ToList();
            }
        }

        public IList<Schedule> GetRealSchedule(string sessionKey, RealScheduleFilter filter)
        {
            Faults.Check(Faults.Require(filter, "filter"));

            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return this.Store.Schedules
                    .Where(p => this.IsParticipant(p, caller))
                    .Where(p => filter.CalendarFilter == null || filter.CalendarFilter.IsMatch(p.CalendarKeys))
                    .Where(p => Occurs(p, filter.StartDate, filter.EndDate))
                    .OrderBy(p => p.StartDate)
                    .ToList();
            }
        }

        /// <summary>
        /// A schedule without owner (-1) becomes the caller's; each of its calendars must be one
        /// the owner may put schedules in (Authorizer.CanBeScheduleCalendar).
        /// </summary>
        public IList<int> AddSchedule(string sessionKey, IList<Schedule> schedules)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var added = new List<Schedule>();
                foreach (var given in Faults.Require(schedules, "schedules"))
                {
                    var schedule = new Schedule(Faults.Require(given, "schedule"));
                    if (schedule.OwnerKey == -1)
                        schedule.OwnerKey = caller.Key;
                    Faults.Check(schedule);
                    if (schedule.OwnerKey != caller.Key && !caller.User.IsAdmin)
                        throw Faults.AccessDenied("add a schedule for another user");
                    this.CheckScheduleCalendars(caller, schedule.CalendarKeys);

                    schedule.Key = this.Store.NewKey();
                    schedule.CreateDate = DateTimeOffset.Now;
                    added.Add(schedule);
                }

                foreach (var schedule in added)
                {
                    this.Store.Schedules.Add(schedule);
                    this.Store.AddChange(caller.Session, ChangeTargetType.Schedule, schedule.Key, null, false);
                }
                return added.Select(p => p.Key).ToList();
            }
        }

        public void EditSchedule(string sessionKey, IList<Schedule> schedules)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var edited = new List<Schedule>();
                foreach (var given in Faults.Require(schedules, "schedules"))
                {
                    var schedule = new Schedule(Faults.Require(given, "schedule"));
                    Faults.Check(schedule);
                    var stored = this.Store.Schedules.FirstOrDefault(p => p.Key == schedule.Key);
                    if (stored == null)
                        throw Faults.NotFound("schedule", schedule.Key);
                    if (!Authorizer.CanEditSchedule(caller.Identity, stored))
                        throw Faults.AccessDenied("edit the schedule " + stored.Name);
                    this.CheckScheduleCalendars(caller, schedule.CalendarKeys.Except(stored.CalendarKeys).ToList());

                    schedule.CreateDate = stored.CreateDate;
                    edited.Add(schedule);
                }

                foreach (var schedule in edited)
                {
                    this.Store.Schedules[this.Store.Schedules.FindIndex(p => p.Key == schedule.Key)] = schedule;
                    this.Store.AddChange(caller.Session, ChangeTargetType.Schedule, schedule.Key, null, false);
                }
            }
        }

        void CheckScheduleCalendars(Caller caller, IList<int> calendarKeys)
        {
            foreach (var key in calendarKeys)
            {
                var calendar = this.Store.Calendars.FirstOrDefault(p => p.Key == key);
                if (calendar == null)
                    throw Faults.NotFound("calendar", key);
                if (!Authorizer.CanBeScheduleCalendar(caller.Identity, caller.Standings, calendar))
                    throw Faults.AccessDenied("put schedules in the calendar " + calendar.Name);
            }
        }

        public void DeleteSchedule(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var deleted = Keys(keys).Distinct().Select(key => this.Store.Schedules.FirstOrDefault(p => p.Key == key) ?? throw Faults.NotFound("schedule", key)).ToList();
                foreach (var schedule in deleted.Where(p => !Authorizer.CanDeleteSchedule(caller.Identity, p)))
                    throw Faults.AccessDenied("delete the schedule " + schedule.Name);

                foreach (var schedule in deleted)
                {
                    this.Store.Schedules.Remove(schedule);
                    foreach (var key in this.Store.ScheduleUserSettings.Keys.Where(p => p.Item2 == schedule.Key).ToList())
                        this.Store.ScheduleUserSettings.Remove(key);
                    this.DeleteFileLinksOf(caller, FileLinkTargetType.Schedule, schedule.Key);
                    this.Store.AddChange(caller.Session, ChangeTargetType.Schedule, schedule.Key, null, true);
                }
            }
        }

        public IList<ScheduleUserSetting> GetScheduleUserSetting(string sessionKey, IList<int> scheduleKeys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return this.Store.Schedules.Where(p => Keys(scheduleKeys).Contains(p.Key) && this.CanRead(p, caller)).Select(p => this.SettingOf(caller, p)).ToList();
            }
        }

        public void SetScheduleUserSetting(string sessionKey, IList<ScheduleUserSetting> settings)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var set = Faults.Require(settings, "settings").Select(p => new ScheduleUserSetting(Faults.Require(p, "setting"))).ToList();
                foreach (var setting in set)
                {
                    Faults.Check(setting);
                    if (!this.Store.Schedules.Any(p => p.Key == setting.ScheduleKey && this.CanRead(p, caller)))
                        throw Faults.NotFound("schedule", setting.ScheduleKey);
                }

                foreach (var setting in set)
                {
                    this.Store.ScheduleUserSettings[Tuple.Create(caller.Key, setting.ScheduleKey)] = setting;
                    this.Store.AddChange(caller.Session, ChangeTargetType.ScheduleUserSetting, setting.ScheduleKey, null, false, caller.Key);
                }
            }
        }

        ScheduleUserSetting SettingOf(Caller caller, Schedule schedule)
        {
            ScheduleUserSetting setting;
            if (this.Store.ScheduleUserSettings.TryGetValue(Tuple.Create(caller.Key, schedule.Key), out setting))
                return setting;
            return new ScheduleUserSetting(true) { ScheduleKey = schedule.Key };
        }

        public IList<Topic> GetRealTopic(string sessionKey, RealTopicFilter filter)
        {
            Faults.Check(Faults.Require(filter, "filter"));

            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Topics.Where(p => Occurs(p, filter.StartDate, filter.EndDate)).OrderBy(p => p.StartDate).ToList();
            }
        }

        #endregion

        #region Tasks

        public IList<Task> GetTaskByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                return this.Store.Tasks.Where(p => Keys(keys).Contains(p.Key) && (p.OwnerKey == caller.Key || caller.User.IsAdmin)).ToList();
            }
        }

        /// <summary>
        /// The caller's tasks; StartDate and EndDate bound the due date.
        /// </summary>
        public IList<Task> GetTask(string sessionKey, TaskFilter filter, Range range, Sort<TaskSortTarget> sort)
        {
            Faults.Check(filter);
            Faults.Check(range);
            Faults.Check(sort);

            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var tasks = this.Store.Tasks.Where(p => p.OwnerKey == caller.Key);
                if (filter != null)
                {
                    tasks = tasks
                        .Where(p => !filter.StartDate.HasValue || (p.DueDate.HasValue && p.DueDate.Value >= filter.StartDate.Value))
                        .Where(p => !filter.EndDate.HasValue || (p.DueDate.HasValue && p.DueDate.Value < filter.EndDate.Value))
                        .Where(p => !filter.IsImportant.HasValue || p.IsImportant == filter.IsImportant.Value)
                        .Where(p => !filter.IsCompleted.HasValue || p.IsCompleted == filter.IsCompleted.Value)
                        .Where(p => Matches(filter.SearchWords, p.Content));
                }
                tasks = Sorted(tasks, sort, target =>
                    target == TaskSortTarget.CreateDate ? p => p.CreateDate :
                    target == TaskSortTarget.DueDate ? p => p.DueDate :
                    target == TaskSortTarget.IsImportant ? (Func<Task, object>)(p => p.IsImportant) : p => p.Key);
                return Query.Page(tasks, range).ToList();
            }
        }

        public IList<int> AddTask(string sessionKey, IList<Task> tasks)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var added = new List<Task>();
                foreach (var given in Faults.Require(tasks, "tasks"))
                {
                    var task = new Task(Faults.Require(given, "task"));
                    if (task.OwnerKey == -1)
                        task.OwnerKey = caller.Key;
                    Faults.Check(task);
                    if (task.OwnerKey != caller.Key)
                        throw Faults.AccessDenied("add a task for another user");

                    task.Key = this.Store.NewKey();
                    task.CreateDate = DateTimeOffset.Now;
                    added.Add(task);
                }

                foreach (var task in added)
                {
                    this.Store.Tasks.Add(task);
                    this.Store.AddChange(caller.Session, ChangeTargetType.Task, task.Key, null, false);
                }
                return added.Select(p => p.Key).ToList();
            }
        }

        public void EditTask(string sessionKey, IList<Task> tasks)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var edited = new List<Task>();
                foreach (var given in Faults.Require(tasks, "tasks"))
                {
                    var task = new Task(Faults.Require(given, "task"));
                    Faults.Check(task);
                    var stored = this.Store.Tasks.FirstOrDefault(p => p.Key == task.Key);
                    if (stored == null)
                        throw Faults.NotFound("task", task.Key);
                    if (stored.OwnerKey != caller.Key || task.OwnerKey != caller.Key)
                        throw Faults.AccessDenied("edit another user's task");

                    task.CreateDate = stored.CreateDate;
                    edited.Add(task);
                }

                foreach (var task in edited)
                {
                    this.Store.Tasks[this.Store.Tasks.FindIndex(p => p.Key == task.Key)] = task;
                    this.Store.AddChange(caller.Session, ChangeTargetType.Task, task.Key, null, false);
                }
            }
        }

        public void DeleteTask(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var deleted = Keys(keys).Distinct().Select(key => this.Store.Tasks.FirstOrDefault(p => p.Key == key) ?? throw Faults.NotFound("task", key)).ToList();
                if (deleted.Any(p => p.OwnerKey != caller.Key))
                    throw Faults.AccessDenied("delete another user's task");

                foreach (var task in deleted)
                {
                    this.Store.Tasks.Remove(task);
                    this.DeleteFileLinksOf(caller, FileLinkTargetType.Task, task.Key);
                    this.Store.AddChange(caller.Session, ChangeTargetType.Task, task.Key, null, true);
                }
            }
        }

        void DeleteFileLinksOf(Caller caller, FileLinkTargetType targetType, int targetKey)
        {
            foreach (var link in this.Store.FileLinks.Where(p => p.Key.Target.Type == targetType && p.Key.Target.Key == targetKey).ToList())
            {
                this.Store.FileLinks.Remove(link);
                this.Store.AddChange(caller.Session, ChangeTargetType.FileLink, 0, link.Key, true);
            }
        }

        #endregion

        #region Configs

        public DefaultColorConfig GetDefaultColorConfig(string sessionKey)
        {
            lock (this.Store.SyncRoot)
                return this.DefaultColorConfigOf(this.Authenticate(sessionKey));
        }

        public void SetDefaultColorConfig(string sessionKey, DefaultColorConfig config)
        {
            Faults.Check(Faults.Require(config, "config"));
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                this.Store.DefaultColorConfigs[caller.Key] = config;
                this.Store.AddChange(caller.Session, ChangeTargetType.DefaultColorConfig, 0, null, false, caller.Key);
            }
        }

        public DataDisplayConfig GetDataDisplayConfig(string sessionKey)
        {
            lock (this.Store.SyncRoot)
                return this.DataDisplayConfigOf(this.Authenticate(sessionKey));
        }

        public void SetDataDisplayConfig(string sessionKey, DataDisplayConfig config)
        {
            Faults.Check(Faults.Require(config, "config"));
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                this.Store.DataDisplayConfigs[caller.Key] = config;
                this.Store.AddChange(caller.Session, ChangeTargetType.DataDisplayConfig, 0, null, false, caller.Key);
            }
        }

        public PublicScheduleConfig GetPublicScheduleConfig(string sessionKey)
        {
            lock (this.Store.SyncRoot)
                return this.PublicScheduleConfigOf(this.Authenticate(sessionKey));
        }

        public void SetPublicScheduleConfig(string sessionKey, PublicScheduleConfig config)
        {
            Faults.Check(Faults.Require(config, "config"));
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                this.Store.PublicScheduleConfigs[caller.Key] = config;
                this.Store.AddChange(caller.Session, ChangeTargetType.PublicScheduleConfig, 0, null, false, caller.Key);
            }
        }

        DefaultColorConfig DefaultColorConfigOf(Caller caller)
        {
            DefaultColorConfig config;
            return this.Store.DefaultColorConfigs.TryGetValue(caller.Key, out config) ? config : new DefaultColorConfig(true);
        }

        DataDisplayConfig DataDisplayConfigOf(Caller caller)
        {
            DataDisplayConfig config;
            return this.Store.DataDisplayConfigs.TryGetValue(caller.Key, out config) ? config : new DataDisplayConfig(true);
        }

        PublicScheduleConfig PublicScheduleConfigOf(Caller caller)
        {
            PublicScheduleConfig config;
            return this.Store.PublicScheduleConfigs.TryGetValue(caller.Key, out config) ? config : new PublicScheduleConfig(true);
        }

        #endregion

        #region Public calendars

        /// <summary>
        /// The available public calendars only.
        /// </summary>
        public IList<PublicCalendar> GetPublicCalendar(string sessionKey, PublicCalendarFilter filter, Range range, Sort<PublicCalendarSortTarget> sort)
        {
            Faults.Check(filter);
            Faults.Check(range);
            Faults.Check(sort);

            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                var calendars = this.Store.PublicCalendars.Where(p => p.IsAvailable);
                if (filter != null)
                {
                    calendars = calendars
                        .Where(p => filter.CultureCodes == null || filter.CultureCodes.Contains(p.CultureCode))
                        .Where(p => !filter.IsRecommended.HasValue || p.IsRecommended == filter.IsRecommended.Value)
                        .Where(p => Matches(filter.SearchWords,
                            If((filter.SearchTargets & PublicCalendarSearchTargets.Name) != 0, p.Name),
                            If((filter.SearchTargets & PublicCalendarSearchTargets.Description) != 0, p.Description)));
                }
                calendars = Sorted(calendars, sort, target => target == PublicCalendarSortTarget.Name ? p => p.Name : (Func<PublicCalendar, object>)(p => p.Key));
                return Query.Page(calendars, range).ToList();
            }
        }

        public IList<PublicCalendar> GetPublicCalendarByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.PublicCalendars.Where(p => Keys(keys).Contains(p.Key)).ToList();
            }
        }

        public IList<PublicSchedule> GetPublicScheduleByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.PublicSchedules.Where(p => Keys(keys).Contains(p.Key)).ToList();
            }
        }

        /// <summary>
        /// The public schedules of the filter's calendars with occurrences in its period, each a
        /// RealPublicSchedule carrying those occurrences.
        /// </summary>
        public IList<PublicSchedule> GetRealPublicSchedule(string sessionKey, RealPublicScheduleFilter filter)
        {
            Faults.Check(Faults.Require(filter, "filter"));

            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                var result = new List<PublicSchedule>();
                foreach (var schedule in this.Store.PublicSchedules.Where(p => filter.PublicCalenarKeys == null || p.PublicCalendarKeys.Any(filter.PublicCalenarKeys.Contains)))
                {
                    var periods = schedule.ExpandRepeat(
                        PeriodOffset.GetLocalDateTime(schedule.IsAllDay, filter.StartDate).Value,
                        PeriodOffset.GetLocalDateTime(schedule.IsAllDay, filter.EndDate).Value);
                    if (periods.Count == 0)
                        continue;

                    var real = new RealPublicSchedule();
                    real.Import(schedule);
                    real.ExpandedPeriods = periods.Select(p => new PeriodOffset(p)).ToArray();
                    result.Add(real);
                }
                return result;
            }
        }

        #endregion
    }
}
