/*
 * Tag for a changed task, holding the Task as changed and whether the change came by sync.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class TaskChangedTag
    {
        public TaskChangedTag(Task target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public Task Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
