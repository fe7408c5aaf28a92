/*
 * Tag for a newly added schedule, holding the Schedule and whether it arrived by sync rather than
 * locally.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class ScheduleAddedTag
    {
        public ScheduleAddedTag(Schedule target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public Schedule Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
