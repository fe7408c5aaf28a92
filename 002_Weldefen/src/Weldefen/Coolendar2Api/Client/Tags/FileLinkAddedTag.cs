/*
 * Tag for a newly added file link, holding the link itself and whether it arrived by sync.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class FileLinkAddedTag
    {
        public FileLinkAddedTag(FileLink target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public FileLink Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
