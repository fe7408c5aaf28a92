namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// The file's bytes are all on the server.
    /// </summary>
    public class UploadedTag
    {
        public UploadedTag(int fileInfoKey)
        {
            FileInfoKey = fileInfoKey;
        }

        public int FileInfoKey { get; private set; }
    }
}
