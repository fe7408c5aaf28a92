using System;
using System.IO;
using System.Threading;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;
using FileInfo = Weldefen.Coolendar2Api.DataContracts.FileInfo;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Uploads and downloads through FileStorage.svc, in chunks, with progress and cancellation.
    /// </summary>
    public partial class ClientEngine
    {
        /// <summary>
        /// Creates a file info on the server for a file still to be uploaded; the result carries
        /// its key for <see cref="UploadFileAsync" />. Refused above the metadata's MaxReceivedFileSize.
        /// </summary>
        public void AddFileInfoAsync(string name, long size, Action<AsyncEndedEventArgs<FileInfo>> callback = null)
        {
            if (name == null) throw new ArgumentNullException("name");

            RunAsync(ActionState.Saving, callback, () => CallFileStorage((fileStorage, key) => fileStorage.BeginUpload(key, name, size)));
        }

        /// <summary>
        /// Sends the local file's bytes for the file info; progress gets the bytes sent so far.
        /// Announces <see cref="TagType.Uploaded" /> when the server holds them all.
        /// </summary>
        public void UploadFileAsync(int fileInfoKey, string filePath, Action<long> progressChanged = null,
            CancellationToken cancellationToken = default(CancellationToken), Action<AsyncEndedEventArgs> callback = null)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");

            RunAsync(ActionState.Uploading, callback, () =>
            {
                using (var stream = File.OpenRead(filePath))
                {
                    var buffer = new byte[ServiceBindings.ChunkSize];
                    long offset = 0;
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var chunk = new byte[read];
                        Array.Copy(buffer, chunk, read);
                        var chunkOffset = offset;
                        CallFileStorage((fileStorage, key) => { fileStorage.UploadChunk(key, fileInfoKey, chunkOffset, chunk); return true; });
                        offset += read;
                        if (progressChanged != null) progressChanged(offset);
                    }
                }
                var fileInfo = CallFileStorage((fileStorage, key) => fileStorage.EndUpload(key, fileInfoKey));
                if (!fileInfo.IsUploaded) throw new InvalidOperationException(ClientResources.S_FileIncomplete);
                OnStateChanged(TagType.Uploaded, new UploadedTag(fileInfoKey));
            });
        }

        /// <summary>
        /// Downloads the whole file to the local path, replacing a file there.
        /// </summary>
        public void DownloadFileAsync(int fileInfoKey, string filePath, Action<long> progressChanged = null,
            CancellationToken cancellationToken = default(CancellationToken), Action<AsyncEndedEventArgs> callback = null)
        {
            DownloadFileAsync(fileInfoKey, filePath, 0, progressChanged, cancellationToken, callback);
        }

        /// <summary>
        /// Writes the file's bytes to the local path, from offset on: 0 replaces a file there, more
        /// appends to the part downloaded before. Progress gets the bytes in the file so far. The
        /// bytes written stay when it fails or is cancelled, so a later call can go on from them.
        /// </summary>
        public void DownloadFileAsync(int fileInfoKey, string filePath, long offset, Action<long> progressChanged = null,
            CancellationToken cancellationToken = default(CancellationToken), Action<AsyncEndedEventArgs> callback = null)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (offset < 0) throw new ArgumentOutOfRangeException("offset");

            RunAsync(ActionState.Downloading, callback, () =>
            {
                using (var stream = new FileStream(filePath, offset == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write))
                {
                    stream.SetLength(offset);
                    stream.Seek(offset, SeekOrigin.Begin);
                    var position = offset;
                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var chunkOffset = position;
                        var chunk = CallFileStorage((fileStorage, key) => fileStorage.Download(key, fileInfoKey, chunkOffset, ServiceBindings.ChunkSize));
                        if (chunk == null || chunk.Length == 0) break;
                        stream.Write(chunk, 0, chunk.Length);
                        position += chunk.Length;
                        if (progressChanged != null) progressChanged(position);
                    }
                }
            });
        }
    }
}
