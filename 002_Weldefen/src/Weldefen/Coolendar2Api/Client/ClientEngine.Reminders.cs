/*
 * Checks the synced copy for schedules and topics whose start, or tasks whose due day, lies a
 * reminder lead time inside the window since the previous check. Everything due is raised as one
 * Reminding state change. StartReminders runs the check on a timer every RemindInterval. Each
 * check's window runs from the previous check's time to now, so successive windows do not overlap,
 * and for a fixed set of timings an occurrence falls in at most one of them. A flag set with
 * Interlocked keeps two checks from running at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Reminders: when a reminder time before a synced schedule's or topic's start, or before a
    /// task's due day, is reached, <see cref="StateType.Reminding" /> is announced with a
    /// <see cref="RemindingTag" />.
    /// </summary>
    public partial class ClientEngine
    {
        /// <summary>
        /// The timer's first delay and its repeat period. It is read when StartReminders creates
        /// the timer.
        /// </summary>
        internal TimeSpan RemindInterval = TimeSpan.FromSeconds(30);
        private IList<RemindTiming> remindTimings = new RemindTiming[0];
        /// <summary>
        /// Start of the next check's window. It begins at construction, so reminder times already
        /// past then are never announced.
        /// </summary>
        private DateTime lastRemindCheck = DateTime.Now;
        private Timer remindTimer;
        /// <summary>
        /// 1 while a check runs and 0 otherwise, switched only with Interlocked.
        /// </summary>
        private int isReminding;

        /// <summary>
        /// The reminder times in use; none by default.
        /// </summary>
        public IList<RemindTiming> RemindTimings
        {
            get { return remindTimings; }
            // Stored as a new array of RemindTiming objects built from the given ones. Null stores
            // an empty array, which turns reminders off.
            set { remindTimings = (value ?? new RemindTiming[0]).Select(p => new RemindTiming(p)).ToArray(); }
        }

        private void StartReminders()
        {
            // Each tick passes the current local time, which becomes the end of that check's
            // window.
            remindTimer = new Timer(s => CheckReminders(DateTime.Now), null, RemindInterval, RemindInterval);
        }

        /// <summary>
        /// Announces the items whose reminder time lies after the last check and not after now.
        /// </summary>
        internal void CheckReminders(DateTime now)
        {
            // A tick that arrives while a check is still running returns at once. lastRemindCheck
            // does not move, so the next check's window covers that time.
            if (Interlocked.Exchange(ref isReminding, 1) == 1) return;
            try
            {
                var from = lastRemindCheck;
                // The window moves on before any early return, so time spent signed out or with no
                // timing in use is never reminded later.
                lastRemindCheck = now;
                var current = session;
                // Lead times in minutes of the timings in use, for example 15 and 60.
                var minutes = remindTimings.Where(p => p.IsInUse).Select(p => RemindTiming.GetTimeInMinute(p.TimeType, p.Time)).Distinct().ToList();
                if (current == null || minutes.Count == 0 || now <= from) return;

                // An occurrence is due when its start minus some lead time lies after from and not
                // after now. For example, with a 15-minute lead, a 10:00 start is due at the first
                // check whose window contains 9:45.
                Func<DateTime, bool> isDue = start => minutes.Any(m => from < start.AddMinutes(-m) && start.AddMinutes(-m) <= now);
                // Occurrences are expanded from the window start up to now plus the longest lead
                // plus one minute. That reaches every start whose reminder time can be at most
                // now.
                var windowEnd = now.AddMinutes(minutes.Max()).AddMinutes(1);
                var schedules = new List<RemindingTagSchedule>();
                var tasks = new List<RemindingTagTask>();
                var topics = new List<RemindingTagTopic>();
                lock (current.Cache)
                {
                    foreach (var schedule in current.Cache.Schedules.Values)
                    {
                        ScheduleUserSetting setting;
                        current.Cache.ScheduleUserSettings.TryGetValue(schedule.Key, out setting);
                        schedules.AddRange(schedule.ExpandRepeat(from, windowEnd)
                            .Where(p => isDue(p.StartDate.Value))
                            .Select(p => new RemindingTagSchedule(schedule, setting, p)));
                    }
                    foreach (var topic in current.Cache.Topics.Values)
                    {
                        topics.AddRange(topic.ExpandRepeat(from, windowEnd)
                            .Where(p => isDue(p.StartDate.Value))
                            .Select(p => new RemindingTagTopic(topic, p)));
                    }
                    // Completed tasks are skipped. A task counts back from the start of its local
                    // due day, so a 60-minute lead reminds at 23:00 the evening before.
                    tasks.AddRange(current.Cache.Tasks.Values
                        .Where(p => !p.IsCompleted && p.LocalDueDate.HasValue && isDue(p.LocalDueDate.Value.Date))
                        .Select(p => new RemindingTagTask(p)));
                }
                // Nothing is raised when no item is due.
                if (schedules.Count + tasks.Count + topics.Count > 0)
                {
                    OnStateChanged(new StateChangedEventArgs(StateType.Reminding, TagType.Reminding, new RemindingTag(schedules, tasks, topics)));
                }
            }
            finally
            {
                Interlocked.Exchange(ref isReminding, 0);
            }
        }
    }
}
