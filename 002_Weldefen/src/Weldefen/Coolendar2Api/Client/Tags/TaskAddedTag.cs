/*
 * Tag for a newly added task, holding the Task and whether it arrived by sync rather than locally.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class TaskAddedTag
    {
        public TaskAddedTag(Task target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public Task Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
