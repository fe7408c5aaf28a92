/*
 * Keeps the session's copy of the signed-in user's calendars, schedules, topics, tasks, settings,
 * file links and configs for a period from 45 days before today to 90 days after it. LoadSyncSet
 * builds a fresh copy from the whole set on the server. PollChanges asks for the changes since the
 * copy's revision, reads the named items back through ApplyChanges and merges them with
 * SyncCache.Apply, announcing each difference. Kinds the copy does not hold are reread and
 * announced by AnnounceOtherChanges. When the connection is lost, isConnected is cleared and a
 * background thread retries with a growing countdown until the server answers, the session ends,
 * or it signs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

// The engine tests shorten the sync interval.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Weldefen.Coolendar2Api.Tests")]

namespace Weldefen.Coolendar2Api.Client
{
    public partial class ClientEngine
    {
        /// <summary>
        /// The sync period reaches this many days before and after today.
        /// </summary>
        private const int SyncDaysBefore = 45;
        /// <summary>
        /// Combined with SyncDaysBefore, the period runs from midnight 45 days before today to
        /// midnight after the 90th day ahead.
        /// </summary>
        private const int SyncDaysAfter = 90;
        /// <summary>
        /// The first countdown before a reconnect attempt. Each failure adds this much again,
        /// capped by MaxRecoveryDelaySeconds: 10, 20, 30 and so on, up to 60.
        /// </summary>
        private const int RecoveryDelaySeconds = 10;
        private const int MaxRecoveryDelaySeconds = 60;

        internal TimeSpan SyncInterval = TimeSpan.FromSeconds(10);
        private Timer syncTimer;
        /// <summary>
        /// 1 while PollChanges runs. A poll that finds it set returns without doing anything.
        /// </summary>
        private int isPolling;
        /// <summary>
        /// Set by TryConnectAsync to cut a recovery countdown short. It resets automatically, so
        /// one signal ends one wait.
        /// </summary>
        private readonly AutoResetEvent recoverNow = new AutoResetEvent(false);

        /// <summary>
        /// Whether the period lies within the period the engine keeps a copy of; the GetSync*
        /// calls answer for it and changes in it arrive by sync.
        /// </summary>
        public static bool IsInSyncPeriod(PeriodOffset period)
        {
            if (period == null) throw new ArgumentNullException("period");
            // A period open at either end never counts as inside.
            if (!period.StartDate.HasValue || !period.EndDate.HasValue) return false;

            DateTimeOffset start, end;
            GetSyncPeriod(DateTime.Today, out start, out end);
            // Both ends must lie inside. For example, a period ending at midnight 91 days ahead is
            // inside, while one ending a minute later is not.
            return start <= period.StartDate.Value && period.EndDate.Value <= end;
        }

        private static void GetSyncPeriod(DateTime today, out DateTimeOffset start, out DateTimeOffset end)
        {
            // Built from local midnight, so the offset is the local one.
            start = new DateTimeOffset(today.AddDays(-SyncDaysBefore));
            // The extra day makes the end the midnight after the last day, so the whole 90th day
            // is covered.
            end = new DateTimeOffset(today.AddDays(SyncDaysAfter + 1));
        }

        #region Sync reads

        public void GetSyncCalendarAsync(Action<AsyncEndedEventArgs<IList<Calendar>>> callback, bool forceRefresh = false)
        {
            GetSyncAsync(c => c.Calendars.Values.ToList(), callback, forceRefresh);
        }

        public void GetSyncCalendarUserSettingAsync(Action<AsyncEndedEventArgs<IList<CalendarUserSetting>>> callback, bool forceRefresh = false)
        {
            GetSyncAsync(c => c.CalendarUserSettings.Values.ToList(), callback, forceRefresh);
        }

        public void GetSyncRealScheduleAsync(Action<AsyncEndedEventArgs<IList<Schedule>>> callback, bool forceRefresh = false)
        {
            GetSyncAsync(c => c.Schedules.Values.ToList(), callback, forceRefresh);
        }

        public void GetSyncRealScheduleUserSettingAsync(Action<AsyncEndedEventArgs<IList<ScheduleUserSetting>>> callback, bool forceRefresh = false)
        {
            GetSyncAsync(c => c.ScheduleUserSettings.Values.ToList(), callback, forceRefresh);
        }

        public void GetSyncRealTopicAsync(Action<AsyncEndedEventArgs<IList<Topic>>> callback, bool forceRefresh = false)
        {
            GetSyncAsync(c => c.Topics.Values.ToList(), callback, forceRefresh);
        }

        public void GetSyncTaskAsync(Action<AsyncEndedEventArgs<IList<Task>>> callback, bool forceRefresh = false)
        {
            GetSyncAsync(c => c.Tasks.Values.ToList(), callback, forceRefresh);
        }

        public void GetSyncFileLinkAsync(Action<AsyncEndedEventArgs<IList<FileLink>>> callback, bool forceRefresh = false)
        {
            // File links are kept as a list rather than by key, so the whole list is copied.
            GetSyncAsync(c => c.FileLinks.ToList(), callback, forceRefresh);
        }

        public DefaultColorConfig GetCachedDefaultColorConfig()
        {
            var current = session;
            // Returns the copy's config without a server call. It is null when signed out or when
            // the config has not been read yet.
            return current == null ? null : current.Cache.DefaultColorConfig;
        }

        public DataDisplayConfig GetCachedDataDisplayConfig()
        {
            var current = session;
            return current == null ? null : current.Cache.DataDisplayConfig;
        }

        private void GetSyncAsync<T>(Func<SyncCache, IList<T>> select, Action<AsyncEndedEventArgs<IList<T>>> callback, bool forceRefresh)
        {
            RunAsync(ActionState.Loading, callback, () =>
            {
                if (forceRefresh)
                {
                    // forceRefresh replaces the whole copy with a fresh load before reading. Call
                    // hands LoadSyncSet the session.
                    Call(s => { LoadSyncSet(s); return true; });
                }
                var current = session;
                // session is read after any reload, so the answer comes from the new copy.
                if (current == null) throw new InvalidOperationException(ClientResources.S_NotSignedIn);
                lock (current.Cache)
                {
                    // select copies the values with ToList under the lock, so the caller's list
                    // does not follow later merges.
                    return select(current.Cache);
                }
            });
        }

        #endregion

        #region Loading and polling

        /// <summary>
        /// Reads the whole sync set of the session's user for today's sync period.
        /// </summary>
        private static void LoadSyncSet(Session target)
        {
            var today = DateTime.Today;
            DateTimeOffset start, end;
            GetSyncPeriod(today, out start, out end);
            // No change list, so the whole set for the period is read. Apply below treats it as
            // complete and takes its revision.
            var syncSet = target.CallCore(core => core.GetSyncSet(target.Key, start, end, null));
            var cache = new SyncCache(today);
            // A first load announces nothing.
            cache.Apply(syncSet, null, (tagType, tag) => { });
            // The old copy is replaced only once the new one is fully built, so readers never see
            // a half-filled copy.
            target.Cache = cache;
        }

        /// <summary>
        /// Asks the server for the changes since the last poll and applies those made elsewhere
        /// to the copy, announcing each with IsSync set.
        /// </summary>
        private void PollChanges()
        {
            var current = session;
            // No polling while signed out or while the recovery thread owns the connection.
            if (current == null || !isConnected) return;
            if (Interlocked.Exchange(ref isPolling, 1) == 1) return;
            try
            {
                if (current.Cache.Today != DateTime.Today)
                {
                    // The sync period moved with the date: read the whole set again.
                    Call(s => { LoadSyncSet(s); return true; });
                    // The fresh set brings its own revision, so no changes are read this round.
                    return;
                }
                var changeSet = CallCore((core, key) => core.GetChanges(key, current.Cache.Revision));
                // Changes marked as made by this caller are dropped, along with entries at or
                // below the copy's revision, which the copy already reflects.
                var changes = (changeSet.Changes ?? new ChangeEntry[0]).Where(p => !p.IsByCaller && p.Revision > current.Cache.Revision).ToList();
                if (changes.Count > 0)
                {
                    // Synchronizing is shown only when there is something to apply, and the
                    // finally block always ends it.
                    BeginAction(ActionState.Synchronizing, true);
                    try
                    {
                        ApplyChanges(changes, true);
                    }
                    finally
                    {
                        EndAction(ActionState.Synchronizing, true);
                    }
                }
                lock (current.Cache)
                {
                    // The revision takes the server's value even when every change was filtered
                    // out, and it never goes back. For example, copy 40 and server 45 give 45,
                    // while copy 50 and server 45 keep 50.
                    current.Cache.Revision = Math.Max(current.Cache.Revision, changeSet.Revision);
                }
            }
            catch (Exception ex)
            {
                // A lost connection starts the recovery and an ended session signs out, in Call;
                // the error is reported here since no caller waits for it.
                OnError(ex);
            }
            finally
            {
                Interlocked.Exchange(ref isPolling, 0);
            }
        }

        /// <summary>
        /// Reads the items the changes name from the sync set and brings the copy up to date.
        /// With isSync the differences are announced; users, groups, folders and files, which
        /// the copy does not hold, are announced from their own reads.
        /// </summary>
        private void ApplyChanges(IList<ChangeEntry> changes, bool isSync)
        {
            var current = session;
            if (current == null) return;
            // The copy's own Today is used, not the current date, so the part read falls in the
            // same period as the rest of the copy.
            var today = current.Cache.Today;
            DateTimeOffset start, end;
            GetSyncPeriod(today, out start, out end);
            // Only the items the changes name are read, for the same period.
            var syncSet = CallCore((core, key) => core.GetSyncSet(key, start, end, changes));
            // Announcements are gathered under the lock and raised after it is released, so event
            // handlers never run while the copy is locked.
            var announcements = new List<Tuple<TagType, object>>();
            lock (current.Cache)
            {
                current.Cache.Apply(syncSet, changes, (tagType, tag) => announcements.Add(Tuple.Create(tagType, tag)));
            }
            // A write made here updates the copy without any announcement.
            if (!isSync) return;

            foreach (var announcement in announcements)
            {
                OnStateChanged(announcement.Item1, announcement.Item2);
            }
            // Runs only for sync, so writes made here announce nothing about users, groups,
            // folders or files.
            AnnounceOtherChanges(changes);
        }

        /// <summary>
        /// For each kind the copy does not hold, keys that were not deleted are read again and
        /// announced with the fresh item. Deleted folders and file infos are announced by key
        /// alone.
        /// </summary>
        private void AnnounceOtherChanges(IList<ChangeEntry> changes)
        {
            var userKeys = KeysOf(changes, ChangeTargetType.User, false);
            if (userKeys.Count > 0)
            {
                // The cached users are dropped before the read so the next GetUserByKeyAsync
                // fetches them. This read does not refill the cache.
                lock (userCache) foreach (var key in userKeys) userCache.Remove(key);
                foreach (var user in CallCore((core, key) => core.GetUserByKey(key, userKeys)))
                {
                    OnStateChanged(TagType.UserChanged, user);
                }
            }
            var groupKeys = KeysOf(changes, ChangeTargetType.Group, false);
            if (groupKeys.Count > 0)
            {
                // Dropped from groupCache for the same reason as users.
                lock (groupCache) foreach (var key in groupKeys) groupCache.Remove(key);
                foreach (var group in CallCore((core, key) => core.GetGroupByKey(key, groupKeys)))
                {
                    OnStateChanged(TagType.GroupChanged, group);
                }
            }
            var folderKeys = KeysOf(changes, ChangeTargetType.Folder, false);
            if (folderKeys.Count > 0)
            {
                // Folders are not cached, so each changed folder is read and announced.
                foreach (var folder in CallFileStorage((fileStorage, key) => fileStorage.GetFolderByKey(key, folderKeys)))
                {
                    OnStateChanged(TagType.FolderChanged, new FolderChangedTag(folder));
                }
            }
            foreach (var key in KeysOf(changes, ChangeTargetType.Folder, true))
            {
                OnStateChanged(TagType.FolderDeleted, new FolderDeletedTag(key));
            }
            var fileInfoKeys = KeysOf(changes, ChangeTargetType.FileInfo, false);
            if (fileInfoKeys.Count > 0)
            {
                // Only file infos whose upload is complete are announced, as Uploaded. The others
                // stay silent.
                foreach (var fileInfo in CallFileStorage((fileStorage, key) => fileStorage.GetFileInfoByKey(key, fileInfoKeys)).Where(p => p.IsUploaded))
                {
                    OnStateChanged(TagType.Uploaded, new UploadedTag(fileInfo.Key));
                }
            }
            foreach (var key in KeysOf(changes, ChangeTargetType.FileInfo, true))
            {
                RemoveFileLinksOfFileInfo(key);
                // One tag per deleted file info, carrying its key.
                OnStateChanged(TagType.FileLinkDeletedByFileInfoKey, new FileLinkDeletedByFileInfoKeyTag(key));
            }
        }

        private static IList<int> KeysOf(IList<ChangeEntry> changes, ChangeTargetType targetType, bool isDeleted)
        {
            // Several entries for the same key count once.
            return changes.Where(p => p.TargetType == targetType && p.IsDeleted == isDeleted).Select(p => p.Key).Distinct().ToList();
        }

        /// <summary>
        /// Brings the copy up to date after a write made here, without announcing: the write
        /// announces what the server answered.
        /// </summary>
        private void ApplyOwnChanges(ChangeTargetType targetType, IEnumerable<int> keys)
        {
            // The entries carry only a type and a key, so Apply replaces or removes exactly those
            // items. isSync false keeps the update silent.
            ApplyChanges(keys.Select(p => new ChangeEntry { TargetType = targetType, Key = p }).ToList(), false);
        }

        #endregion

        #region Connection recovery

        /// <summary>
        /// While the connection is lost, ends the countdown and tries to reconnect at once.
        /// </summary>
        public void TryConnectAsync()
        {
            // Does nothing when signed out or already connected.
            if (session != null && !isConnected) recoverNow.Set();
        }

        /// <summary>
        /// Marks the session disconnected and retries it in the background, counting down to each
        /// attempt; a session the server ended signs out.
        /// </summary>
        private void OnConnectionLost(Session target)
        {
            // Checked and cleared under syncRoot, so only the first failure for the current
            // session starts a recovery thread. A stale session is ignored.
            lock (syncRoot)
            {
                if (session != target || !isConnected) return;
                isConnected = false;
            }
            OnStateChanged(new StateChangedEventArgs(StateType.Connection));
            // A background thread, so it does not keep the process alive.
            new Thread(() => RecoverConnection(target)) { IsBackground = true, Name = "ClientEngine recovery" }.Start();
        }

        private void RecoverConnection(Session target)
        {
            var failureCount = 0;
            while (session == target)
            {
                // For example, failureCount 0 gives 10 seconds, 2 gives 30, and 5 or more gives
                // 60.
                var delay = Math.Min(RecoveryDelaySeconds * (failureCount + 1), MaxRecoveryDelaySeconds);
                for (var countDown = delay; countDown > 0 && session == target; countDown--)
                {
                    OnStateChanged(new StateChangedEventArgs(StateType.ConnectionRecovery, TagType.ConnectionRecovering, new ConnectionRecoveringTag(countDown, failureCount)));
                    // Each second announces the seconds left and the failures so far. A
                    // TryConnectAsync signal ends the wait at once.
                    if (recoverNow.WaitOne(1000)) break;
                }
                if (session != target) break;
                // A countdown of 0 tells listeners an attempt is under way.
                OnStateChanged(new StateChangedEventArgs(StateType.ConnectionRecovery, TagType.ConnectionRecovering, new ConnectionRecoveringTag(0, failureCount)));
                try
                {
                    // A GetChanges call at the copy's revision serves as the probe. Its answer is
                    // discarded, and the next poll reads the changes.
                    target.CallCore(core => core.GetChanges(target.Key, target.Cache.Revision));
                }
                catch (Exception ex) when (IsConnectionError(ex))
                {
                    // A connection failure lengthens the next countdown and tries again.
                    failureCount++;
                    continue;
                }
                catch (Exception ex)
                {
                    // The server answered but refused the session: it ended.
                    EndSession(target);
                    OnStateChanged(new StateChangedEventArgs(StateType.ConnectionRecovery));
                    OnError(new SessionAbortedException(ex.Message));
                    return;
                }
                // Checked under syncRoot again, so a session that ended between the probe and here
                // is never marked connected.
                lock (syncRoot)
                {
                    if (session != target) break;
                    isConnected = true;
                }
                OnStateChanged(new StateChangedEventArgs(StateType.Connection));
                break;
            }
            // The notice of the recovery clears: connected again or signed out.
            OnStateChanged(new StateChangedEventArgs(StateType.ConnectionRecovery));
        }

        #endregion

        /// <summary>
        /// The engine's copy of the signed-in user's data within the sync period.
        /// </summary>
        private sealed class SyncCache
        {
            /// <summary>
            /// today fixes the period the copy was read for. PollChanges reloads once the date
            /// moves past it.
            /// </summary>
            public SyncCache(DateTime today)
            {
                Today = today;
            }

            public DateTime Today { get; private set; }

            /// <summary>
            /// The server revision the copy reflects. Polls ask for changes after it.
            /// </summary>
            public long Revision { get; set; }

            public readonly Dictionary<int, Calendar> Calendars = new Dictionary<int, Calendar>();
            public readonly Dictionary<int, CalendarUserSetting> CalendarUserSettings = new Dictionary<int, CalendarUserSetting>();
            public readonly Dictionary<int, Schedule> Schedules = new Dictionary<int, Schedule>();
            public readonly Dictionary<int, ScheduleUserSetting> ScheduleUserSettings = new Dictionary<int, ScheduleUserSetting>();
            public readonly Dictionary<int, Topic> Topics = new Dictionary<int, Topic>();
            public readonly Dictionary<int, Task> Tasks = new Dictionary<int, Task>();
            /// <summary>
            /// Link keys combine a file info key with a target, so links are kept in a list and
            /// matched with IsSameFileLinkKey.
            /// </summary>
            public readonly List<FileLink> FileLinks = new List<FileLink>();
            public DefaultColorConfig DefaultColorConfig;
            public DataDisplayConfig DataDisplayConfig;
            public PublicScheduleConfig PublicScheduleConfig;

            /// <summary>
            /// Takes in the set the server sent for the changes (all of it when changes is null):
            /// what it holds is added or replaced, what the changes name and it lacks is removed.
            /// Each difference goes to announce as its tag.
            /// </summary>
            public void Apply(SyncSet syncSet, IList<ChangeEntry> changes, Action<TagType, object> announce)
            {
                // Only the whole set tells the revision it reflects; a part read after a poll may
                // be newer than changes still to come.
                if (changes == null) Revision = syncSet.Revision;

                // Calendars announce CalendarChanged whether a calendar was added or changed.
                Merge(Calendars, syncSet.Calendars, p => p.Key, changes, ChangeTargetType.Calendar,
                    p => announce(TagType.CalendarChanged, new CalendarChangedTag(p, true)),
                    (old, p) => announce(TagType.CalendarChanged, new CalendarChangedTag(p, true)),
                    (key, p) => announce(TagType.CalendarDeleted, new CalendarDeletedTag(key, true)));
                // A removed calendar setting is dropped without any announcement, and the same
                // goes for schedule settings below.
                Merge(CalendarUserSettings, syncSet.CalendarUserSettings, p => p.CalendarKey, changes, ChangeTargetType.CalendarUserSetting,
                    p => announce(TagType.CalendarUserSettingChanged, new CalendarUserSettingChangedTag(p, true)),
                    (old, p) => announce(TagType.CalendarUserSettingChanged, new CalendarUserSettingChangedTag(p, true)),
                    (key, p) => { });
                Merge(Schedules, syncSet.Schedules, p => p.Key, changes, ChangeTargetType.Schedule,
                    p => announce(TagType.ScheduleAdded, new ScheduleAddedTag(p, true)),
                    (old, p) => announce(TagType.ScheduleChanged, new ScheduleChangedTag(p, true)),
                    (key, p) => announce(TagType.ScheduleDeleted, new ScheduleDeletedTag(key, true)));
                Merge(ScheduleUserSettings, syncSet.ScheduleUserSettings, p => p.ScheduleKey, changes, ChangeTargetType.ScheduleUserSetting,
                    p => announce(TagType.ScheduleUserSettingChanged, new ScheduleUserSettingChangedTag(p, true)),
                    (old, p) => announce(TagType.ScheduleUserSettingChanged, new ScheduleUserSettingChangedTag(p, true)),
                    (key, p) => { });
                // A changed topic is announced as removed and added again.
                Merge(Topics, syncSet.Topics, p => p.Key, changes, ChangeTargetType.Topic,
                    p => announce(TagType.TopicAdded, new TopicAddedTag(p, true)),
                    (old, p) =>
                    {
                        // The delete tag carries the old topic object rather than a key, as it
                        // does on removal.
                        announce(TagType.TopicDeleted, new TopicDeletedTag(old, true));
                        announce(TagType.TopicAdded, new TopicAddedTag(p, true));
                    },
                    (key, p) => announce(TagType.TopicDeleted, new TopicDeletedTag(p, true)));
                Merge(Tasks, syncSet.Tasks, p => p.Key, changes, ChangeTargetType.Task,
                    p => announce(TagType.TaskAdded, new TaskAddedTag(p, true)),
                    (old, p) => announce(TagType.TaskChanged, new TaskChangedTag(p, true)),
                    (key, p) => announce(TagType.TaskDeleted, new TaskDeletedTag(key, true)));
                // A set with no link list counts as an empty one.
                MergeFileLinks(syncSet.FileLinks ?? new FileLink[0], changes, announce);

                // A whole load takes each config silently. During sync, only a config named by a
                // change is replaced and then announced.
                if (changes == null || changes.Any(p => p.TargetType == ChangeTargetType.DefaultColorConfig))
                {
                    DefaultColorConfig = syncSet.DefaultColorConfig;
                    if (changes != null) announce(TagType.DefaultColorConfigChanged, new DefaultColorConfigChangedTag(DefaultColorConfig));
                }
                if (changes == null || changes.Any(p => p.TargetType == ChangeTargetType.DataDisplayConfig))
                {
                    DataDisplayConfig = syncSet.DataDisplayConfig;
                    if (changes != null) announce(TagType.DataDisplayConfig, new DataDisplayConfigChangedTag(DataDisplayConfig));
                }
                if (changes == null || changes.Any(p => p.TargetType == ChangeTargetType.PublicScheduleConfig))
                {
                    PublicScheduleConfig = syncSet.PublicScheduleConfig;
                    // A public schedule config change is announced as
                    // SchedulableItemFilterRelated, with no tag.
                    if (changes != null) announce(TagType.SchedulableItemFilterRelated, null);
                }
            }

            private static void Merge<T>(Dictionary<int, T> items, IList<T> received, Func<T, int> keyOf,
                IList<ChangeEntry> changes, ChangeTargetType targetType,
                Action<T> added, Action<T, T> changed, Action<int, T> deleted)
            {
                received = received ?? new T[0];
                // With the whole set, every held key is checked, so items missing from the set are
                // removed. With changes, only the keys of this type that they name are checked.
                var asked = changes == null
                    ? items.Keys.ToList()
                    : changes.Where(p => p.TargetType == targetType).Select(p => p.Key).Distinct().ToList();
                foreach (var item in received)
                {
                    var key = keyOf(item);
                    T old;
                    var isKnown = items.TryGetValue(key, out old);
                    // A received item replaces a held one and is announced as changed even when
                    // nothing in it differs.
                    items[key] = item;
                    if (isKnown) changed(old, item); else added(item);
                }
                // For example, if changes name schedules 4 and 8 and the server returns only 4,
                // then 4 is announced changed and 8 is removed and announced deleted. A named key
                // that is not held is ignored.
                foreach (var key in asked.Where(p => items.ContainsKey(p) && !received.Any(q => keyOf(q) == p)))
                {
                    var item = items[key];
                    items.Remove(key);
                    deleted(key, item);
                }
            }

            private void MergeFileLinks(IList<FileLink> received, IList<ChangeEntry> changes, Action<TagType, object> announce)
            {
                var asked = changes == null
                    ? FileLinks.Select(p => p.Key).ToList()
                    : changes.Where(p => p.TargetType == ChangeTargetType.FileLink && p.FileLinkKey != null).Select(p => p.FileLinkKey).ToList();
                foreach (var fileLink in received)
                {
                    // A linear search by link key, since the list has no index.
                    var index = FileLinks.FindIndex(p => IsSameFileLinkKey(p.Key, fileLink.Key));
                    if (index >= 0)
                    {
                        FileLinks[index] = fileLink;
                        announce(TagType.FileLinkChanged, new FileLinkChangedTag(fileLink, true));
                    }
                    else
                    {
                        FileLinks.Add(fileLink);
                        announce(TagType.FileLinkAdded, new FileLinkAddedTag(fileLink, true));
                    }
                }
                foreach (var key in asked.Where(p => !received.Any(q => IsSameFileLinkKey(q.Key, p))))
                {
                    // A deletion is announced only when a link was actually removed.
                    if (FileLinks.RemoveAll(p => IsSameFileLinkKey(p.Key, key)) > 0)
                    {
                        announce(TagType.FileLinkDeleted, new FileLinkDeletedTag(key, true));
                    }
                }
            }
        }

        private static bool IsSameFileLinkKey(FileLinkKey x, FileLinkKey y)
        {
            // Two link keys are equal when both the file info key and the target match.
            return x.FileInfoKey == y.FileInfoKey && IsSameFileLinkTarget(x.Target, y.Target);
        }

        private static bool IsSameFileLinkTarget(FileLinkTarget x, FileLinkTarget y)
        {
            // Two targets are equal when both the type and the key match.
            return x.Type == y.Type && x.Key == y.Key;
        }
    }
}
