/*
 * Tag for an added topic, holding the Topic; a deletion comes as a TopicDeletedTag keyed by the
 * Topic itself.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class TopicAddedTag
    {
        public TopicAddedTag(Topic target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public Topic Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
