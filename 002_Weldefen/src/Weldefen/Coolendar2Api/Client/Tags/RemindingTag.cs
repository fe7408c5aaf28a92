using System.Collections.Generic;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// Announced with StateType.Reminding: the items whose reminder time was reached.
    /// </summary>
    public class RemindingTag
    {
        public RemindingTag(IList<RemindingTagSchedule> schedules, IList<RemindingTagTask> tasks, IList<RemindingTagTopic> topics)
        {
            Schedules = schedules;
            Tasks = tasks;
            Topics = topics;
        }

        public IList<RemindingTagSchedule> Schedules { get; private set; }

        public IList<RemindingTagTask> Tasks { get; private set; }

        public IList<RemindingTagTopic> Topics { get; private set; }
    }

    /// <summary>
    /// A schedule to remind of, with the occurrence (Period) the reminder is for.
    /// </summary>
    public class RemindingTagSchedule
    {
        public RemindingTagSchedule(Schedule schedule, ScheduleUserSetting scheduleUserSetting, Period period)
        {
            Schedule = schedule;
            ScheduleUserSetting = scheduleUserSetting;
            Period = period;
        }

        public Schedule Schedule { get; private set; }

        public ScheduleUserSetting ScheduleUserSetting { get; private set; }

        public Period Period { get; private set; }
    }

    public class RemindingTagTask
    {
        public RemindingTagTask(Task task)
        {
            Task = task;
        }

        public Task Task { get; private set; }
    }

    /// <summary>
    /// A topic to remind of, with the occurrence (Period) the reminder is for.
    /// </summary>
    public class RemindingTagTopic
    {
        public RemindingTagTopic(Topic topic, Period period)
        {
            Topic = topic;
            Period = period;
        }

        public Topic Topic { get; private set; }

        public Period Period { get; private set; }
    }
}
