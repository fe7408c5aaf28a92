using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// A topic went away; Key is the topic itself, as views match topics by value.
    /// </summary>
    public class TopicDeletedTag
    {
        public TopicDeletedTag(Topic key, bool isSync)
        {
            Key = key;
            IsSync = isSync;
        }

        public Topic Key { get; private set; }

        public bool IsSync { get; private set; }
    }
}
