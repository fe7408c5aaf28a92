using System.Collections.Generic;
using System.ServiceModel;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.ServiceContracts
{
    /// <summary>
    /// FileStorage.svc: file infos, folders, file links, and uploads and downloads in chunks of
    /// at most <see cref="ServiceBindings.ChunkSize" /> bytes. Takes the session key of Core.svc.
    /// </summary>
    [ServiceContract(Namespace = ServiceNamespaces.Coolendar2, SessionMode = SessionMode.NotAllowed)]
    public interface IFileStorage
    {
        [OperationContract]
        IList<FileInfo> GetFileInfoByKey(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<FileInfo> GetFileInfo(string sessionKey, FileInfoFilter filter, Range range, Sort<FileInfoSortTarget> sort);

        [OperationContract]
        IList<Folder> GetFolderByKey(string sessionKey, IList<int> keys);

        [OperationContract]
        IList<FileLink> GetFileLinkByFileInfoKey(string sessionKey, IList<int> fileInfoKeys);

        [OperationContract]
        IList<FileLink> GetFileLinkByTarget(string sessionKey, IList<FileLinkTarget> targets);

        [OperationContract]
        void AddFileLink(string sessionKey, IList<FileLink> fileLinks);

        [OperationContract]
        void DeleteFileLink(string sessionKey, IList<FileLinkKey> keys);

        /// <summary>
        /// Creates a file info that is not uploaded yet; refused above the metadata's
        /// MaxReceivedFileSize.
        /// </summary>
        [OperationContract]
        FileInfo BeginUpload(string sessionKey, string name, long size);

        [OperationContract]
        void UploadChunk(string sessionKey, int fileInfoKey, long offset, byte[] data);

        /// <summary>
        /// Marks the file uploaded once all its bytes arrived.
        /// </summary>
        [OperationContract]
        FileInfo EndUpload(string sessionKey, int fileInfoKey);

        /// <summary>
        /// Up to <paramref name="count" /> bytes from <paramref name="offset" />; fewer at the end.
        /// </summary>
        [OperationContract]
        byte[] Download(string sessionKey, int fileInfoKey, long offset, int count);
    }
}
