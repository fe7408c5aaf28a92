/*
 * Tag for a deleted folder, carrying only its key, with no sync flag.
 */
namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class FolderDeletedTag
    {
        public FolderDeletedTag(int key)
        {
            Key = key;
        }

        public int Key { get; private set; }
    }
}
