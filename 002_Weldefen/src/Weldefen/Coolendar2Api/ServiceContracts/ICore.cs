using System;
using System.Collections.Generic;
using System.ServiceModel;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2Api.ServiceContracts
{
    /// <summary>
    /// Core.svc: sign-in, users and groups, calendars, schedules, topics, tasks, user settings,
    /// configs, public calendars and the change feed. Every call but the sign-ins takes the
    /// session key that a sign-in returned; a session the server no longer knows fails with
    /// the fault code <see cref="ServiceFaultCodes.SessionAborted" />.
    /// </summary>
    [ServiceContract(Namespace = ServiceNamespaces.Coolendar2, SessionMode = SessionMode.NotAllowed)]
    public interface ICore
    {
        [OperationContract]
        SignInResult SignIn(string userId, string password, bool isAutoSignIn);

        [OperationContract]
        SignInResult SignInWithTicket(string ticket, bool isAutoSignIn);

        [OperationContract]
        void SignOut(string sessionKey);

        [OperationContract]
        CoreMetadata GetCoreMetadata(string sessionKey);

        /// <summary>
        /// Changes after <paramref name="afterRevision" /> that concern the caller (another
        /// user's settings are left out).
        /// </summary>
        [OperationContract]
        ChangeSet GetChanges(string sessionKey, long afterRevision);

        /// <summary>
        /// The signed-in user's sync set within the period: calendars the user owns or shares,
        /// their schedules, topics, the user's tasks, the user settings, file links of those
        /// items and the configs. With <paramref name="changes" /> given, only the items they
        /// name that are still in the set.
        /// </summary>
        [OperationContract]
        SyncSet GetSyncSet(string sessionKey, DateTimeOffset startDate, DateTimeOffset endDate, IList<ChangeEntry> changes);

        [OperationContract]
        IList<User> GetUserByKey(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<User> GetUser(string sessionKey, UserFilter filter, Range range, Sort<UserSortTarget> sort);

        [OperationContract]
        IList<UserExpandedStanding> GetUserExpandedStanding(string sessionKey, IList<int> userKeys);

        [OperationContract]
        IList<Group> GetGroupByKey(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<Group> GetGroup(string sessionKey, GroupFilter filter, Range range, Sort<GroupSortTarget> sort);

        [OperationContract]
        IList<GroupPath> GetGroupPath(string sessionKey, IList<int> groupKeys);

        [OperationContract]
        IList<Calendar> GetCalendarByKey(string sessionKey, IList<int> keys);

        /// <summary>
        /// Every calendar the filter matches (an administrator's search); keyFilter, when given,
        /// keeps only the included keys and drops the excluded ones before range and sort.
        /// </summary>
        [OperationContract]
        IList<Calendar> GetCalendar(string sessionKey, CalendarFilter filter, ScheduleCalendarFilter keyFilter, Range range, Sort<CalendarSortTarget> sort);

        [OperationContract]
        IList<int> AddCalendar(string sessionKey, IList<Calendar> calendars);

        [OperationContract]
        void EditCalendar(string sessionKey, IList<Calendar> calendars);

        [OperationContract]
        void DeleteCalendar(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<CalendarUserSetting> GetCalendarUserSetting(string sessionKey, IList<int> calendarKeys);

        [OperationContract]
        void SetCalendarUserSetting(string sessionKey, IList<CalendarUserSetting> settings);

        [OperationContract]
        IList<Schedule> GetScheduleByKey(string sessionKey, IList<int> keys);

        /// <summary>
        /// Schedules with an occurrence in the filter's period (repeats taken into account).
        /// </summary>
        [OperationContract]
        IList<Schedule> GetRealSchedule(string sessionKey, RealScheduleFilter filter);

        [OperationContract]
        IList<int> AddSchedule(string sessionKey, IList<Schedule> schedules);

        [OperationContract]
        void EditSchedule(string sessionKey, IList<Schedule> schedules);

        [OperationContract]
        void DeleteSchedule(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<ScheduleUserSetting> GetScheduleUserSetting(string sessionKey, IList<int> scheduleKeys);

        [OperationContract]
        void SetScheduleUserSetting(string sessionKey, IList<ScheduleUserSetting> settings);

        /// <summary>
        /// Topics with an occurrence in the filter's period (repeats taken into account).
        /// </summary>
        [OperationContract]
        IList<Topic> GetRealTopic(string sessionKey, RealTopicFilter filter);

        [OperationContract]
        IList<Task> GetTaskByKey(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<Task> GetTask(string sessionKey, TaskFilter filter, Range range, Sort<TaskSortTarget> sort);

        [OperationContract]
        IList<int> AddTask(string sessionKey, IList<Task> tasks);

        [OperationContract]
        void EditTask(string sessionKey, IList<Task> tasks);

        [OperationContract]
        void DeleteTask(string sessionKey, IList<int> keys);

        [OperationContract]
        DefaultColorConfig GetDefaultColorConfig(string sessionKey);

        [OperationContract]
        void SetDefaultColorConfig(string sessionKey, DefaultColorConfig config);

        [OperationContract]
        DataDisplayConfig GetDataDisplayConfig(string sessionKey);

        [OperationContract]
        void SetDataDisplayConfig(string sessionKey, DataDisplayConfig config);

        [OperationContract]
        PublicScheduleConfig GetPublicScheduleConfig(string sessionKey);

        [OperationContract]
        void SetPublicScheduleConfig(string sessionKey, PublicScheduleConfig config);

        [OperationContract]
        IList<PublicCalendar> GetPublicCalendar(string sessionKey, PublicCalendarFilter filter, Range range, Sort<PublicCalendarSortTarget> sort);

        [OperationContract]
        IList<PublicCalendar> GetPublicCalendarByKey(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<PublicSchedule> GetPublicScheduleByKey(string sessionKey, IList<int> keys);

        /// <summary>
        /// Public schedules with an occurrence in the filter's period (repeats taken into account).
        /// </summary>
        [OperationContract]
        IList<PublicSchedule> GetRealPublicSchedule(string sessionKey, RealPublicScheduleFilter filter);
    }
}
