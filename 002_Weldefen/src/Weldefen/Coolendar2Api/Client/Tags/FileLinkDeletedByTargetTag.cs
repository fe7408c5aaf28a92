using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// Every link of the target is gone (the target was deleted).
    /// </summary>
    public class FileLinkDeletedByTargetTag
    {
        public FileLinkDeletedByTargetTag(FileLinkTarget target)
        {
            Target = target;
        }

        public FileLinkTarget Target { get; private set; }
    }
}
