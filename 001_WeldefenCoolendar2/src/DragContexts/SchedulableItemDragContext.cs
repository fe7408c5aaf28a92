/*
 * Carries dragged schedules and tasks, built from view models and serialized for drag and drop.
 * ToSchedulableItemDragContext collects every selected schedule and task when the dragged item is
 * part of a selection, and otherwise takes only the dragged item. Schedules become ScheduleInfo
 * snapshots holding the period, the schedule, its calendars with their user settings, and the
 * owner. GetObjectData writes each list as a count plus one serialized string per index. The
 * serialization constructor reads those same keys back into fixed-size arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.DragContexts
{
    [Serializable]
    public class SchedulableItemDragContext : DragContext
    {
        public static string Format = @"{74F38832-C28B-4966-94C6-62A5B002BCDF}";

        /// <summary>
        /// The given lists are stored as-is, not copied, so later changes the caller makes to them
        /// show through.
        /// </summary>
        internal SchedulableItemDragContext(IList<ScheduleInfo> scheduleInfos, IList<Task> tasks)
        {
            this.ScheduleInfos = scheduleInfos;
            this.Tasks = tasks;
        }

        internal SchedulableItemDragContext(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Entries are looked up by name, so reading tasks before schedule infos is independent
            // of write order. Only the key names and counts must match GetObjectData.
            this.Tasks = new Task[info.GetInt32("TaskCount")];

            for (int i = 0; i < this.Tasks.Count; i++)
            {
                this.Tasks[i] = ParseDataContract<Task>(info.GetString("TaskValue" + i));
            }

            this.ScheduleInfos = new ScheduleInfo[info.GetInt32("ScheduleInfoCount")];

            for (int i = 0; i < this.ScheduleInfos.Count; i++)
            {
                this.ScheduleInfos[i] = ParseDataContract<ScheduleInfo>(info.GetString("ScheduleInfoValue" + i));
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // For example, two tasks produce TaskCount = 2, TaskValue0 and TaskValue1, followed by
            // the ScheduleInfoCount entries in the same pattern.
            info.AddValue("TaskCount", this.Tasks.Count);

            for (int i = 0; i < this.Tasks.Count; i++)
            {
                info.AddValue("TaskValue" + i, SerializeDataContract<Task>(this.Tasks[i]));
            }

            info.AddValue("ScheduleInfoCount", this.ScheduleInfos.Count);

            for (int i = 0; i < this.ScheduleInfos.Count; i++)
            {
                info.AddValue("ScheduleInfoValue" + i, SerializeDataContract<ScheduleInfo>(this.ScheduleInfos[i]));
            }
        }

        public IList<ScheduleInfo> ScheduleInfos { get; private set; }

        public IList<Task> Tasks { get; private set; }

        /// <summary>
        /// Builds one ScheduleCalendarInfo per calendar view model, pairing the calendar with its
        /// user setting. A null period, schedule or calendar makes the constructors throw
        /// ArgumentNullException.
        /// </summary>
        static ScheduleInfo ToScheduleInfo(ScheduleViewModel scheduleViewModel)
        {
            List<ScheduleCalendarInfo> scheduleCalendarInfos = new List<ScheduleCalendarInfo>();

            foreach (var calendarViewModel in scheduleViewModel.CalendarViewModels)
            {
                scheduleCalendarInfos.Add(new ScheduleCalendarInfo(calendarViewModel.Calendar, calendarViewModel.CalendarUserSetting));
            }

            return new ScheduleInfo(scheduleViewModel.ActualPeriod, scheduleViewModel.Schedule, scheduleCalendarInfos, scheduleViewModel.ScheduleUserSetting, scheduleViewModel.Owner);
        }

        /// <summary>
        /// Without a collection, or when the target is not selected, only the target itself is
        /// packaged. A selected target with a collection drags the whole selection.
        /// </summary>
        public static SchedulableItemDragContext ToSchedulableItemDragContext(SchedulableItemViewModel targetViewModel, IEnumerable<SchedulableItemViewModel> targetCollection = null)
        {
            if (targetViewModel == null) throw new ArgumentNullException("targetViewModel");

            if (targetCollection != null && targetViewModel.IsSelected)
            {
                // The selection must hold at least one schedule or task, otherwise an
                // ArgumentException is thrown.
                if (!targetCollection.Any(p => p.IsSelected && (p.IsSchedule || p.IsTask)))
                {
                    throw new ArgumentException("targetCollection does not contain any selected Schedule or Task item.");
                }

                IList<ScheduleInfo> scheduleInfos = null;
                IList<Task> tasks = null;
                scheduleInfos = new List<ScheduleInfo>();
                tasks = new List<Task>();

                // Selected items that are neither a schedule nor a task match no branch and are
                // skipped without error.
                foreach (var selectedItem in targetCollection.Where(p => p.IsSelected))
                {
                    if (selectedItem.IsSchedule)
                    {
                        var scheduleViewModel = (ScheduleViewModel)selectedItem;

                        // Schedules are deduplicated by key and actual period together. The same
                        // schedule key with periods on two different days gives two entries, while
                        // a repeat with an equal period is added once.
                        if (!scheduleInfos.Any(p => p.Schedule.Key == scheduleViewModel.Key && p.ActualPeriod.Equals(scheduleViewModel.ActualPeriod)))
                        {
                            scheduleInfos.Add(ToScheduleInfo(scheduleViewModel));
                        }
                    }
                    else if (selectedItem.IsTask)
                    {
                        TaskViewModel taskViewModel = (TaskViewModel)selectedItem;

                        // Tasks are deduplicated by key alone.
                        if (!tasks.Any(p => p.Key == taskViewModel.Key))
                        {
                            tasks.Add(taskViewModel.Task);
                        }
                    }
                }

                return new SchedulableItemDragContext(scheduleInfos, tasks);
            }
            else if (targetViewModel.IsSchedule)
            {
                // A lone schedule gives a one-element schedule array and an empty task array.
                return new SchedulableItemDragContext(new[] { ToScheduleInfo((ScheduleViewModel)targetViewModel) }, EmptyArray<Task>.Value);
            }
            else if (targetViewModel.IsPublicSchedule)
            {
                throw new ArgumentException("targetViewModel can not be a PublicSchedule.");
            }
            else if (targetViewModel.IsTopic)
            {
                throw new ArgumentException("targetViewModel can not be a Topic.");
            }
            else
            {
                // Anything not matched above is cast to TaskViewModel, so a view model of any
                // other kind throws InvalidCastException here.
                return new SchedulableItemDragContext(EmptyArray<ScheduleInfo>.Value, new[] { ((TaskViewModel)targetViewModel).Task });
            }
        }

        /// <summary>
        /// A serializable snapshot of one schedule occurrence. The period, schedule and calendar
        /// list are required, while the user setting and owner may be null.
        /// </summary>
        [DataContract()]
        public class ScheduleInfo
        {
            public ScheduleInfo(Period actualPeriod, Schedule schedule, IList<ScheduleCalendarInfo> scheduleCalendars, ScheduleUserSetting scheduleUserSetting = null, User owner = null)
            {
                if (actualPeriod == null) throw new ArgumentNullException("actualPeriod");
                if (schedule == null) throw new ArgumentNullException("schedule");
                if (scheduleCalendars == null) throw new ArgumentNullException("scheduleCalendars");

                this.ActualPeriod = actualPeriod;
                this.Schedule = schedule;
                this.ScheduleCalendars = scheduleCalendars;
                this.ScheduleUserSetting = scheduleUserSetting;
                this.Owner = owner;
            }

            [DataMember()]
            public Period ActualPeriod { get; private set; }

            [DataMember()]
            public Schedule Schedule { get; private set; }

            [DataMember()]
            public IList<ScheduleCalendarInfo> ScheduleCalendars { get; private set; }

            [DataMember()]
            public ScheduleUserSetting ScheduleUserSetting { get; private set; }

            [DataMember()]
            public User Owner { get; private set; }
        }

        /// <summary>
        /// Pairs a required calendar with an optional per-user calendar setting.
        /// </summary>
        [DataContract()]
        public class ScheduleCalendarInfo
        {
            public ScheduleCalendarInfo(Calendar calendar, CalendarUserSetting calendarUserSetting = null)
            {
                if (calendar == null) throw new ArgumentNullException("calendar");

                this.Calendar = calendar;
                this.CalendarUserSetting = calendarUserSetting;
            }

            [DataMember()]
            public Calendar Calendar { get; private set; }

            [DataMember()]
            public CalendarUserSetting CalendarUserSetting { get; private set; }
        }
    }
}
