/*
 * Tag for a changed file link, holding the changed link and whether the change came by sync or
 * locally.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class FileLinkChangedTag
    {
        public FileLinkChangedTag(FileLink target, bool isSync)
        {
            Target = target;
            IsSync = isSync;
        }

        public FileLink Target { get; private set; }

        public bool IsSync { get; private set; }
    }
}
