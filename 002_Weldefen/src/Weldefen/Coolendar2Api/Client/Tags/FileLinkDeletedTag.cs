/*
 * Tag for one removed file link, identified by its FileLinkKey rather than an object, plus the
 * sync flag.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class FileLinkDeletedTag
    {
        public FileLinkDeletedTag(FileLinkKey key, bool isSync)
        {
            Key = key;
            IsSync = isSync;
        }

        public FileLinkKey Key { get; private set; }

        public bool IsSync { get; private set; }
    }
}
