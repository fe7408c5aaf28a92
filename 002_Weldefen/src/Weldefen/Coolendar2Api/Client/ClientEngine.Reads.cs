/*
 * Reads users, groups, calendars, schedules, topics, tasks, configs, public calendars and file
 * storage items. Each read runs through RunAsync under the Loading state and passes its result or
 * error to the callback. Reads by key take one of three routes: straight to the server, through
 * the engine's user and group lookup caches, or through the session's sync copy, which answers
 * only when it holds every key asked for. Configs are read from the sync copy once set and stored
 * there after a fetch. Filtered searches go straight to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2Api.Client
{
    public partial class ClientEngine
    {
        /// <summary>
        /// Holds users by key across reads. GetUserByKeyAsync fills it, and every access locks the
        /// dictionary itself. A sync poll removes the keys of users changed elsewhere, so the next
        /// read fetches those users again.
        /// </summary>
        private readonly Dictionary<int, User> userCache = new Dictionary<int, User>();
        /// <summary>
        /// Holds groups by key. It is locked, filled and cleared the same way as userCache.
        /// </summary>
        private readonly Dictionary<int, Group> groupCache = new Dictionary<int, Group>();

        #region Users and groups

        public void GetUserByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<User>>> callback, bool forceRefresh = false)
        {
            // Only keys the cache lacks are sent to GetUserByKey. Each returned user is stored
            // under its own Key.
            GetByKeyAsync(keys, userCache, p => p.Key, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetUserByKey(key, missing)));
        }

        public void GetUserAsync(UserFilter filter, Range range, Sort<UserSortTarget> sort, Action<AsyncEndedEventArgs<IList<User>>> callback, bool forceRefresh = false)
        {
            // A filtered search is answered only by the server and neither reads nor fills
            // userCache.
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetUser(key, filter, range, sort)));
        }

        public void GetUserExpandedStandingAsync(IList<int> userKeys, Action<AsyncEndedEventArgs<IList<UserExpandedStanding>>> callback, bool forceRefresh = false)
        {
            // Expanded standings are not cached anywhere. An empty key list returns an empty list
            // without a server call.
            GetByKeysFromServerAsync(userKeys, callback, keys => CallCore((core, key) => core.GetUserExpandedStanding(key, keys)));
        }

        public void GetGroupByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<Group>>> callback, bool forceRefresh = false)
        {
            // Same route as users: cached groups are reused, and only the missing keys reach
            // GetGroupByKey.
            GetByKeyAsync(keys, groupCache, p => p.Key, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetGroupByKey(key, missing)));
        }

        public void GetGroupAsync(GroupFilter filter, Range range, Sort<GroupSortTarget> sort, Action<AsyncEndedEventArgs<IList<Group>>> callback, bool forceRefresh = false)
        {
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetGroup(key, filter, range, sort)));
        }

        public void GetGroupPathAsync(IList<int> groupKeys, Action<AsyncEndedEventArgs<IList<GroupPath>>> callback, bool forceRefresh = false)
        {
            // Group paths are not cached. Every non-empty key list goes to the server.
            GetByKeysFromServerAsync(groupKeys, callback, keys => CallCore((core, key) => core.GetGroupPath(key, keys)));
        }

        #endregion

        #region Calendars, schedules, topics, tasks

        public void GetCalendarByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<Calendar>>> callback, bool forceRefresh = false)
        {
            // Answered from the sync copy's calendars when every key is there. Otherwise all the
            // keys are fetched from the server, and the fetched calendars are not put into the
            // copy.
            GetSyncedByKeyAsync(keys, c => c.Calendars, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetCalendarByKey(key, missing)));
        }

        /// <summary>
        /// Searches every calendar (an administrator's search); keyFilter, when given, includes
        /// and excludes calendars by key.
        /// </summary>
        public void GetCalendarExAsync(CalendarFilter filter, ScheduleCalendarFilter keyFilter, Range range, Sort<CalendarSortTarget> sort,
            Action<AsyncEndedEventArgs<IList<Calendar>>> callback, bool forceRefresh = false)
        {
            // keyFilter is passed to the server as given. The sync copy is not consulted for this
            // search.
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetCalendar(key, filter, keyFilter, range, sort)));
        }

        public void GetCalendarUserSettingAsync(IList<int> calendarKeys, Action<AsyncEndedEventArgs<IList<CalendarUserSetting>>> callback, bool forceRefresh = false)
        {
            // The copy keys settings by calendar key, so the calendar keys look the settings up
            // directly.
            GetSyncedByKeyAsync(calendarKeys, c => c.CalendarUserSettings, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetCalendarUserSetting(key, missing)));
        }

        public void GetScheduleByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<Schedule>>> callback, bool forceRefresh = false)
        {
            // Schedules follow the calendar route: the copy answers only when it holds every key.
            GetSyncedByKeyAsync(keys, c => c.Schedules, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetScheduleByKey(key, missing)));
        }

        public void GetRealScheduleAsync(RealScheduleFilter filter, Action<AsyncEndedEventArgs<IList<Schedule>>> callback, bool forceRefresh = false)
        {
            // The real-schedule search always asks the server. GetSyncRealScheduleAsync is the
            // read that answers from the copy instead.
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetRealSchedule(key, filter)));
        }

        public void GetScheduleUserSettingAsync(IList<int> scheduleKeys, Action<AsyncEndedEventArgs<IList<ScheduleUserSetting>>> callback, bool forceRefresh = false)
        {
            // Schedule settings are keyed by schedule key in the copy.
            GetSyncedByKeyAsync(scheduleKeys, c => c.ScheduleUserSettings, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetScheduleUserSetting(key, missing)));
        }

        public void GetRealTopicAsync(RealTopicFilter filter, Action<AsyncEndedEventArgs<IList<Topic>>> callback, bool forceRefresh = false)
        {
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetRealTopic(key, filter)));
        }

        public void GetTaskByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<Task>>> callback, bool forceRefresh = false)
        {
            // A task outside the sync period is missing from the copy, so a request that includes
            // it goes to the server in full.
            GetSyncedByKeyAsync(keys, c => c.Tasks, forceRefresh, callback,
                missing => CallCore((core, key) => core.GetTaskByKey(key, missing)));
        }

        public void GetTaskAsync(TaskFilter filter, Range range, Sort<TaskSortTarget> sort, Action<AsyncEndedEventArgs<IList<Task>>> callback, bool forceRefresh = false)
        {
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetTask(key, filter, range, sort)));
        }

        #endregion

        #region Configs and public calendars

        public void GetDataDisplayConfigAsync(Action<AsyncEndedEventArgs<DataDisplayConfig>> callback, bool forceRefresh = false)
        {
            // Answered from the copy's DataDisplayConfig once it is set. A fetch stores the
            // server's answer there for later reads and for GetCachedDataDisplayConfig.
            GetConfigAsync(c => c.DataDisplayConfig, (c, v) => c.DataDisplayConfig = v, forceRefresh, callback,
                () => CallCore((core, key) => core.GetDataDisplayConfig(key)));
        }

        public void GetDefaultColorConfigAsync(Action<AsyncEndedEventArgs<DefaultColorConfig>> callback, bool forceRefresh = false)
        {
            GetConfigAsync(c => c.DefaultColorConfig, (c, v) => c.DefaultColorConfig = v, forceRefresh, callback,
                () => CallCore((core, key) => core.GetDefaultColorConfig(key)));
        }

        public void GetPublicScheduleConfigAsync(Action<AsyncEndedEventArgs<PublicScheduleConfig>> callback, bool forceRefresh = false)
        {
            // The copy's PublicScheduleConfig is set by a whole load and by a config change during
            // sync, as well as by this read.
            GetConfigAsync(c => c.PublicScheduleConfig, (c, v) => c.PublicScheduleConfig = v, forceRefresh, callback,
                () => CallCore((core, key) => core.GetPublicScheduleConfig(key)));
        }

        public void GetPublicCalendarAsync(PublicCalendarFilter filter, Range range, Sort<PublicCalendarSortTarget> sort,
            Action<AsyncEndedEventArgs<IList<PublicCalendar>>> callback, bool forceRefresh = false)
        {
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetPublicCalendar(key, filter, range, sort)));
        }

        public void GetPublicCalendarByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<PublicCalendar>>> callback, bool forceRefresh = false)
        {
            // Public calendars belong to neither the sync copy nor a lookup cache, so every
            // non-empty read goes to the server.
            GetByKeysFromServerAsync(keys, callback, missing => CallCore((core, key) => core.GetPublicCalendarByKey(key, missing)));
        }

        public void GetPublicScheduleByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<PublicSchedule>>> callback, bool forceRefresh = false)
        {
            GetByKeysFromServerAsync(keys, callback, missing => CallCore((core, key) => core.GetPublicScheduleByKey(key, missing)));
        }

        public void GetRealPublicScheduleAsync(RealPublicScheduleFilter filter, Action<AsyncEndedEventArgs<IList<PublicSchedule>>> callback, bool forceRefresh = false)
        {
            RunAsync(ActionState.Loading, callback, () => CallCore((core, key) => core.GetRealPublicSchedule(key, filter)));
        }

        #endregion

        #region Files

        public void GetFileInfoByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<FileInfo>>> callback, bool forceRefresh = false)
        {
            // File infos are not cached. The read goes through the file storage service rather
            // than the core one.
            GetByKeysFromServerAsync(keys, callback, missing => CallFileStorage((fileStorage, key) => fileStorage.GetFileInfoByKey(key, missing)));
        }

        public void GetFileInfoAsync(FileInfoFilter filter, Range range, Sort<FileInfoSortTarget> sort,
            Action<AsyncEndedEventArgs<IList<FileInfo>>> callback, bool forceRefresh = false)
        {
            RunAsync(ActionState.Loading, callback, () => CallFileStorage((fileStorage, key) => fileStorage.GetFileInfo(key, filter, range, sort)));
        }

        public void GetFolderByKeyAsync(IList<int> keys, Action<AsyncEndedEventArgs<IList<Folder>>> callback, bool forceRefresh = false)
        {
            GetByKeysFromServerAsync(keys, callback, missing => CallFileStorage((fileStorage, key) => fileStorage.GetFolderByKey(key, missing)));
        }

        public void GetFileLinkByFileInfoKeyAsync(IList<int> fileInfoKeys, Action<AsyncEndedEventArgs<IList<FileLink>>> callback, bool forceRefresh = false)
        {
            // Links are looked up by file info key on the server. The copy's links are used only
            // by GetFileLinkByTargetAsync.
            GetByKeysFromServerAsync(fileInfoKeys, callback, keys => CallFileStorage((fileStorage, key) => fileStorage.GetFileLinkByFileInfoKey(key, keys)));
        }

        /// <summary>
        /// The links of the targets; answered from the copy when every target is in it.
        /// </summary>
        public void GetFileLinkByTargetAsync(IList<FileLinkTarget> targets, Action<AsyncEndedEventArgs<IList<FileLink>>> callback, bool forceRefresh = false)
        {
            // Thrown here, before RunAsync is called, so a null list fails at the call rather than
            // in the callback.
            if (targets == null) throw new ArgumentNullException("targets");

            RunAsync(ActionState.Loading, callback, () =>
            {
                // An empty target list gives an empty array without touching the copy or the
                // server.
                if (targets.Count == 0) return new FileLink[0];
                // session is read once into a local, so a sign-out on another thread cannot swap
                // it between the null check and the reads below.
                var current = session;
                if (!forceRefresh && current != null)
                {
                    // The copy is locked so a concurrent poll cannot change its dictionaries or
                    // its link list while they are searched.
                    lock (current.Cache)
                    {
                        // The copy answers only when every target's calendar, schedule or task is
                        // held in it. A single missing target sends the whole request to the
                        // server.
                        if (targets.All(p => IsTargetInCache(current.Cache, p)))
                        {
                            // Keeps the copy's links whose target matches any requested target by
                            // type and key. For example, targets Schedule 5 and Task 9 give the
                            // links of both, in the copy's order.
                            return current.Cache.FileLinks.Where(p => targets.Any(q => IsSameFileLinkTarget(p.Key.Target, q))).ToList();
                        }
                    }
                }
                // Reached on forceRefresh, when signed out, or when a target is missing from the
                // copy. The server's answer is not stored.
                return CallFileStorage((fileStorage, key) => fileStorage.GetFileLinkByTarget(key, targets));
            });
        }

        private static bool IsTargetInCache(SyncCache cache, FileLinkTarget target)
        {
            // A target counts as held when the copy has its calendar, schedule or task under that
            // key. Any other target type is never held, so it always sends the request to the
            // server.
            switch (target.Type)
            {
                case FileLinkTargetType.Calendar:
                    return cache.Calendars.ContainsKey(target.Key);
                case FileLinkTargetType.Schedule:
                    return cache.Schedules.ContainsKey(target.Key);
                case FileLinkTargetType.Task:
                    return cache.Tasks.ContainsKey(target.Key);
                default:
                    return false;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reads by key from the server; no keys, no call.
        /// </summary>
        private void GetByKeysFromServerAsync<T>(IList<int> keys, Action<AsyncEndedEventArgs<IList<T>>> callback, Func<IList<int>, IList<T>> fetch)
        {
            if (keys == null) throw new ArgumentNullException("keys");

            // An empty key list yields an empty array of T without calling fetch.
            RunAsync(ActionState.Loading, callback, () => keys.Count == 0 ? new T[0] : fetch(keys));
        }

        /// <summary>
        /// Reads by key through a lookup cache of the session: only keys it lacks (all of them with
        /// forceRefresh) go to the server. The result follows the order of the keys.
        /// </summary>
        private void GetByKeyAsync<T>(IList<int> keys, Dictionary<int, T> cache, Func<T, int> keyOf, bool forceRefresh,
            Action<AsyncEndedEventArgs<IList<T>>> callback, Func<IList<int>, IList<T>> fetch)
        {
            if (keys == null) throw new ArgumentNullException("keys");

            RunAsync(ActionState.Loading, callback, () =>
            {
                // Duplicate keys are dropped. Keys 3, 3, 7 therefore ask for, and return at most,
                // two items, in the order 3, 7.
                var distinctKeys = keys.Distinct().ToList();
                IList<int> missing;
                // The lock is released before the fetch so the server call does not block other
                // readers of the cache. With forceRefresh every distinct key is fetched again.
                lock (cache) missing = forceRefresh ? distinctKeys : distinctKeys.Where(p => !cache.ContainsKey(p)).ToList();
                // When every key is cached, no server call is made.
                var fetched = missing.Count == 0 ? new T[0] : fetch(missing);
                lock (cache)
                {
                    // Each fetched item is stored under the key keyOf reads from it. A newer
                    // answer replaces the cached item.
                    foreach (var item in fetched) cache[keyOf(item)] = item;
                    // Keys that neither the cache nor the server's answer holds are left out, so
                    // the result can be shorter than the distinct keys. For example, asking for 3
                    // and 7 when 7 is unknown gives one item.
                    return distinctKeys.Where(cache.ContainsKey).Select(p => cache[p]).ToList();
                }
            });
        }

        /// <summary>
        /// Reads by key from the sync copy when it holds every key, from the server otherwise.
        /// </summary>
        private void GetSyncedByKeyAsync<T>(IList<int> keys, Func<SyncCache, Dictionary<int, T>> select, bool forceRefresh,
            Action<AsyncEndedEventArgs<IList<T>>> callback, Func<IList<int>, IList<T>> fetch)
        {
            if (keys == null) throw new ArgumentNullException("keys");

            RunAsync(ActionState.Loading, callback, () =>
            {
                // An empty key list returns an empty array of T before the session or the server
                // is used.
                if (keys.Count == 0) return new T[0];
                // A local copy of session, so a sign-out during the read cannot change which copy
                // is locked and searched.
                var current = session;
                if (!forceRefresh && current != null)
                {
                    lock (current.Cache)
                    {
                        var items = select(current.Cache);
                        // When every key is held, the result follows the keys' order with
                        // duplicates dropped. One missing key sends all the keys, duplicates
                        // included, to the server.
                        if (keys.All(items.ContainsKey)) return keys.Distinct().Select(p => items[p]).ToList();
                    }
                }
                // The server's answer is returned as it is and is not added to the copy.
                return fetch(keys);
            });
        }

        /// <summary>
        /// Returns one config from the sync copy, or fetches it and stores it there. select reads
        /// and store writes the copy's field for T.
        /// </summary>
        private void GetConfigAsync<T>(Func<SyncCache, T> select, Action<SyncCache, T> store, bool forceRefresh,
            Action<AsyncEndedEventArgs<T>> callback, Func<T> fetch) where T : class
        {
            RunAsync(ActionState.Loading, callback, () =>
            {
                var current = session;
                // Unlike the reads by key, a config read needs a session, because its answer is
                // kept in that session's copy.
                if (current == null) throw new InvalidOperationException(ClientResources.S_NotSignedIn);
                if (!forceRefresh)
                {
                    lock (current.Cache)
                    {
                        var cached = select(current.Cache);
                        // A null field means the config has not been read yet, so the read falls
                        // through to the server.
                        if (cached != null) return cached;
                    }
                }
                // The fetch runs outside the lock. The answer is then stored in the copy of the
                // session read at the start, even if that session has since ended.
                var config = fetch();
                lock (current.Cache) store(current.Cache, config);
                return config;
            });
        }

        #endregion
    }
}
