namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// Every link to the file is gone (the file was deleted).
    /// </summary>
    public class FileLinkDeletedByFileInfoKeyTag
    {
        public FileLinkDeletedByFileInfoKeyTag(int fileInfoKey)
        {
            FileInfoKey = fileInfoKey;
        }

        public int FileInfoKey { get; private set; }
    }
}
