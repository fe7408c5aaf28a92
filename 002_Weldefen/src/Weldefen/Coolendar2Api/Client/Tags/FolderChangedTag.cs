/*
 * Tag holding a changed Folder; unlike the calendar tags, it carries no sync flag.
 */
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    public class FolderChangedTag
    {
        public FolderChangedTag(Folder target)
        {
            Target = target;
        }

        public Folder Target { get; private set; }
    }
}
