/*
 * Tag for a deleted calendar, carrying only its key and whether the deletion came by sync.
 */
namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class CalendarDeletedTag
    {
        public CalendarDeletedTag(int key, bool isSync)
        {
            Key = key;
            IsSync = isSync;
        }

        public int Key { get; private set; }

        public bool IsSync { get; private set; }
    }
}
