// Stands in for the Coolendar2 server's FileStorage.svc (the client library's IFileStorage):
// file infos, folders, file links, and uploads and downloads in chunks, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class FileStorageService : SessionServiceBase, IFileStorage
    {
        /// <summary>
        /// Bytes received so far of the files being uploaded, by file info key.
        /// </summary>
        readonly Dictionary<int, long> receivedLengths = new Dictionary<int, long>();

        public FileStorageService(DataStore store, Uri serviceUri)
            : base(store, serviceUri)
        {
        }

        public IList<FileInfo> GetFileInfoByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.FileInfos.Where(p => Keys(keys).Contains(p.Key)).ToList();
            }
        }

        /// <summary>
        /// The administrator searches every file, others their own.
        /// </summary>
        public IList<FileInfo> GetFileInfo(string sessionKey, FileInfoFilter filter, Range range, Sort<FileInfoSortTarget> sort)
        {
            Faults.Check(filter);
            Faults.Check(range);
            Faults.Check(sort);

            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var files = this.Store.FileInfos.Where(p => p.OwnerKey == caller.Key || caller.User.IsAdmin);
                if (filter != null)
                {
                    files = files
                        .Where(p => filter.OwnerKeys == null || filter.OwnerKeys.Contains(p.OwnerKey))
                        .Where(p => !filter.IsUploaded.HasValue || p.IsUploaded == filter.IsUploaded.Value)
                        .Where(p => !filter.IsLinked.HasValue || this.Store.FileLinks.Any(l => l.Key.FileInfoKey == p.Key) == filter.IsLinked.Value)
                        .Where(p => Matches(filter.SearchWords, p.Name));
                }
                files = Sorted(files, sort, target =>
                    target == FileInfoSortTarget.Name ? p => p.Name :
                    target == FileInfoSortTarget.Size ? p => p.Size :
                    target == FileInfoSortTarget.LastWriteDateTime ? (Func<FileInfo, object>)(p => p.CreateDate) : p => p.Key);
                return Query.Page(files, range).ToList();
            }
        }

        public IList<Folder> GetFolderByKey(string sessionKey, IList<int> keys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.Folders.Where(p => Keys(keys).Contains(p.Key)).ToList();
            }
        }

        public IList<FileLink> GetFileLinkByFileInfoKey(string sessionKey, IList<int> fileInfoKeys)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                return this.Store.FileLinks.Where(p => Keys(fileInfoKeys).Contains(p.Key.FileInfoKey)).ToList();
            }
        }

        public IList<FileLink> GetFileLinkByTarget(string sessionKey, IList<FileLinkTarget> targets)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                var asked = targets ?? new FileLinkTarget[0];
                return this.Store.FileLinks.Where(p => asked.Any(t => t != null && t.Type == p.Key.Target.Type && t.Key == p.Key.Target.Key)).ToList();
            }
        }

        /// <summary>
        /// Links a file to an item the caller may edit; a link already there is replaced. A file not
        /// uploaded yet is linked by its uploader only, who links it before the upload starts.
        /// </summary>
        public void AddFileLink(string sessionKey, IList<FileLink> fileLinks)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var added = new List<FileLink>();
                foreach (var given in Faults.Require(fileLinks, "file links"))
                {
                    var link = new FileLink(Faults.Require(given, "file link"));
                    Faults.Check(link);
                    if (!this.Store.FileInfos.Any(p => p.Key == link.Key.FileInfoKey && (p.IsUploaded || p.OwnerKey == caller.Key)))
                        throw Faults.NotFound("file", link.Key.FileInfoKey);
                    if (!this.CanEditTarget(caller, this.TargetOf(link.Key.Target)))
                        throw Faults.AccessDenied("attach files to this item");

                    link.OwnerKey = caller.Key;
                    link.CreateDate = DateTimeOffset.Now;
                    added.Add(link);
                }

                foreach (var link in added)
                {
                    this.Store.FileLinks.RemoveAll(p => CoreService.SameKey(p.Key, link.Key));
                    this.Store.FileLinks.Add(link);
                    this.Store.AddChange(caller.Session, ChangeTargetType.FileLink, 0, link.Key, false);
                }
            }
        }

        public void DeleteFileLink(string sessionKey, IList<FileLinkKey> keys)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var deleted = new List<FileLink>();
                foreach (var key in Faults.Require(keys, "keys"))
                {
                    var link = this.Store.FileLinks.FirstOrDefault(p => CoreService.SameKey(p.Key, key));
                    if (link == null)
                        throw Faults.NotFound("file link of the file", key == null ? null : (object)key.FileInfoKey);
                    if (!Authorizer.CanDeleteFileLink(caller.Identity, this.TargetOf(link.Key.Target), link))
                        throw Faults.AccessDenied("remove this attachment");
                    deleted.Add(link);
                }

                foreach (var link in deleted)
                {
                    this.Store.FileLinks.Remove(link);
                    this.Store.AddChange(caller.Session, ChangeTargetType.FileLink, 0, link.Key, true);
                }
            }
        }

        /// <summary>
        /// The calendar, schedule, task or folder a link points at.
        /// </summary>
        object TargetOf(FileLinkTarget target)
        {
            object item = null;
            switch (target.Type)
            {
                case FileLinkTargetType.Calendar:
                    item = this.Store.Calendars.FirstOrDefault(p => p.Key == target.Key);
                    break;
                case FileLinkTargetType.Schedule:
                    item = this.Store.Schedules.FirstOrDefault(p => p.Key == target.Key);
                    break;
                case FileLinkTargetType.Task:
                    item = this.Store.Tasks.FirstOrDefault(p => p.Key == target.Key);
                    break;
                case FileLinkTargetType.Folder:
                    item = this.Store.Folders.FirstOrDefault(p => p.Key == target.Key);
                    break;
            }
            if (item == null)
                throw Faults.NotFound(target.Type.ToString().ToLowerInvariant(), target.Key);
            return item;
        }

        bool CanEditTarget(Caller caller, object target)
        {
            var calendar = target as Calendar;
            if (calendar != null)
                return Authorizer.CanDeleteCalendar(caller.Identity, calendar);
            var schedule = target as Schedule;
            if (schedule != null)
                return Authorizer.CanEditSchedule(caller.Identity, schedule);
            var task = target as Task;
            if (task != null)
                return task.OwnerKey == caller.Key;
            var folder = target as Folder;
            return folder != null && (folder.OwnerKey == caller.Key || caller.User.IsAdmin);
        }

        public FileInfo BeginUpload(string sessionKey, string name, long size)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                if (size > this.Store.Metadata.MaxReceivedFileSize)
                    throw Faults.Create(ServiceFaultCodes.InvalidArgument, string.Format("The file {0} is larger than the {1} bytes the server accepts.", name, this.Store.Metadata.MaxReceivedFileSize));

                var file = new FileInfo(true) { OwnerKey = caller.Key, Name = name, Size = size };
                Faults.Check(file);
                file.Key = this.Store.NewKey();
                this.Store.FileInfos.Add(file);
                this.Store.FileContents[file.Key] = new byte[size];
                this.receivedLengths[file.Key] = 0;
                return file;
            }
        }

        /// <summary>
        /// Chunks arrive in order; one sent again is accepted.
        /// </summary>
        public void UploadChunk(string sessionKey, int fileInfoKey, long offset, byte[] data)
        {
            lock (this.Store.SyncRoot)
            {
                var file = this.UploadingFile(this.Authenticate(sessionKey), fileInfoKey);
                data = data ?? new byte[0];
                long received = this.receivedLengths[file.Key];
                if (offset < 0 || offset > received || offset + data.Length > file.Size)
                    throw Faults.Create(ServiceFaultCodes.InvalidArgument, string.Format("The part at {0} does not fit the file {1}.", offset, file.Name));

                Array.Copy(data, 0, this.Store.FileContents[file.Key], offset, data.Length);
                this.receivedLengths[file.Key] = Math.Max(received, offset + data.Length);
            }
        }

        public FileInfo EndUpload(string sessionKey, int fileInfoKey)
        {
            lock (this.Store.SyncRoot)
            {
                var caller = this.Authenticate(sessionKey);
                var file = this.UploadingFile(caller, fileInfoKey);
                if (this.receivedLengths[file.Key] != file.Size)
                    throw Faults.Create(ServiceFaultCodes.InvalidArgument, string.Format("The upload of {0} is not complete.", file.Name));

                var uploaded = new FileInfo(file) { IsUploaded = true };
                this.Store.FileInfos[this.Store.FileInfos.IndexOf(file)] = uploaded;
                this.receivedLengths.Remove(file.Key);
                this.Store.AddChange(caller.Session, ChangeTargetType.FileInfo, file.Key, null, false);
                return uploaded;
            }
        }

        FileInfo UploadingFile(Caller caller, int fileInfoKey)
        {
            var file = this.Store.FileInfos.FirstOrDefault(p => p.Key == fileInfoKey && !p.IsUploaded);
            if (file == null || !this.receivedLengths.ContainsKey(fileInfoKey))
                throw Faults.NotFound("upload", fileInfoKey);
            if (file.OwnerKey != caller.Key)
                throw Faults.AccessDenied("upload to another user's file");
            return file;
        }

        public byte[] Download(string sessionKey, int fileInfoKey, long offset, int count)
        {
            lock (this.Store.SyncRoot)
            {
                this.Authenticate(sessionKey);
                var file = this.Store.FileInfos.FirstOrDefault(p => p.Key == fileInfoKey && p.IsUploaded);
                if (file == null)
                    throw Faults.NotFound("file", fileInfoKey);
                if (offset < 0 || count < 0)
                    throw Faults.Create(ServiceFaultCodes.InvalidArgument, string.Format("The part at {0} does not fit the file {1}.", offset, file.Name));

                var content = this.Store.FileContents[file.Key];
                var length = (int)Math.Max(0, Math.Min(count, content.LongLength - offset));
                var part = new byte[length];
                if (length > 0)
                    Array.Copy(content, offset, part, 0, length);
                return part;
            }
        }
    }
}
