/*
 * Carries out every change the client makes to calendars, schedules, tasks, user settings, configs
 * and file links. Each public write checks its argument on the caller's thread, then queues its
 * work through RunAsync under ActionState.Saving. That work sends the change through CallCore or
 * CallFileStorage, passes the affected keys to ApplyOwnChanges or ApplyChanges, and then raises
 * StateChanged tags. Adds, edits and setting writes read the written items back from the server
 * and announce those copies, while deletes announce only keys. Any exception on the way, including
 * a failed read-back after the server accepted the write, reaches the callback as a failed result
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Writes: each goes to the server, brings the copy up to date and announces what the server
    /// holds afterwards (IsSync false).
    /// </summary>
    public partial class ClientEngine
    {
        #region Calendars

        /// <summary>
        /// Adds calendars; the result is their new keys.
        /// </summary>
        public void AddCalendarAsync(IList<Calendar> calendars, Action<AsyncEndedEventArgs<IList<int>>> callback = null)
        {
            WriteAsync(calendars, callback, () =>
            {
                var keys = CallCore((core, key) => core.AddCalendar(key, calendars));
                // Adds are announced through AnnounceCalendars, so a new calendar raises
                // CalendarChanged, the same tag an edit gives.
                AnnounceCalendars(keys);
                return keys;
            });
        }

        public void EditCalendarAsync(IList<Calendar> calendars, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(calendars, callback, () =>
            {
                CallCore((core, key) => { core.EditCalendar(key, calendars); return true; });
                // EditCalendar returns nothing, so the keys to refresh and announce come from the
                // edited items themselves.
                AnnounceCalendars(calendars.Select(p => p.Key).ToList());
            });
        }

        public void DeleteCalendarAsync(IList<int> keys, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(keys, callback, () =>
            {
                CallCore((core, key) => { core.DeleteCalendar(key, keys); return true; });
                // Nothing is read back here because the server no longer holds these calendars;
                // only the keys go to ApplyOwnChanges and the tags.
                ApplyOwnChanges(ChangeTargetType.Calendar, keys);
                foreach (var key in keys)
                {
                    // For each key the calendar's own tag goes out before the tag for its file
                    // links, e.g. keys {3, 8} give CalendarDeleted 3, FileLinkDeletedByTarget for
                    // calendar 3, then the same pair for 8.
                    OnStateChanged(TagType.CalendarDeleted, new CalendarDeletedTag(key, false));
                    AnnounceTargetDeleted(FileLinkTargetType.Calendar, key);
                }
            });
        }

        /// <summary>
        /// Shared by add and edit: passes the keys to ApplyOwnChanges, then fetches all those
        /// calendars in one GetCalendarByKey call and raises one CalendarChanged per calendar
        /// returned.
        /// </summary>
        private void AnnounceCalendars(IList<int> keys)
        {
            ApplyOwnChanges(ChangeTargetType.Calendar, keys);
            foreach (var calendar in CallCore((core, key) => core.GetCalendarByKey(key, keys)))
            {
                OnStateChanged(TagType.CalendarChanged, new CalendarChangedTag(calendar, false));
            }
        }

        public void SetCalendarUserSettingAsync(IList<CalendarUserSetting> settings, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(settings, callback, () =>
            {
                CallCore((core, key) => { core.SetCalendarUserSetting(key, settings); return true; });
                // Settings are keyed by calendar, so the calendar keys of the written settings
                // pick both the change entries and the settings read back.
                var calendarKeys = settings.Select(p => p.CalendarKey).ToList();
                ApplyOwnChanges(ChangeTargetType.CalendarUserSetting, calendarKeys);
                foreach (var setting in CallCore((core, key) => core.GetCalendarUserSetting(key, calendarKeys)))
                {
                    OnStateChanged(TagType.CalendarUserSettingChanged, new CalendarUserSettingChangedTag(setting, false));
                }
            });
        }

        #endregion

        #region Schedules

        /// <summary>
        /// Adds schedules; the result is their new keys.
        /// </summary>
        public void AddScheduleAsync(IList<Schedule> schedules, Action<AsyncEndedEventArgs<IList<int>>> callback = null)
        {
            WriteAsync(schedules, callback, () =>
            {
                // Unlike calendars, schedules get a ScheduleAdded tag of their own, built from the
                // server's copy read back by the new keys.
                var keys = CallCore((core, key) => core.AddSchedule(key, schedules));
                ApplyOwnChanges(ChangeTargetType.Schedule, keys);
                foreach (var schedule in CallCore((core, key) => core.GetScheduleByKey(key, keys)))
                {
                    OnStateChanged(TagType.ScheduleAdded, new ScheduleAddedTag(schedule, false));
                }
                return keys;
            });
        }

        public void EditScheduleAsync(IList<Schedule> schedules, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(schedules, callback, () =>
            {
                CallCore((core, key) => { core.EditSchedule(key, schedules); return true; });
                // The keys come from the edited schedules, since EditSchedule returns nothing.
                var keys = schedules.Select(p => p.Key).ToList();
                ApplyOwnChanges(ChangeTargetType.Schedule, keys);
                foreach (var schedule in CallCore((core, key) => core.GetScheduleByKey(key, keys)))
                {
                    OnStateChanged(TagType.ScheduleChanged, new ScheduleChangedTag(schedule, false));
                }
            });
        }

        public void DeleteScheduleAsync(IList<int> keys, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(keys, callback, () =>
            {
                CallCore((core, key) => { core.DeleteSchedule(key, keys); return true; });
                ApplyOwnChanges(ChangeTargetType.Schedule, keys);
                foreach (var key in keys)
                {
                    OnStateChanged(TagType.ScheduleDeleted, new ScheduleDeletedTag(key, false));
                    // Each deleted schedule also clears its file links from the cached copy and
                    // announces that.
                    AnnounceTargetDeleted(FileLinkTargetType.Schedule, key);
                }
            });
        }

        public void SetScheduleUserSettingAsync(IList<ScheduleUserSetting> settings, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(settings, callback, () =>
            {
                CallCore((core, key) => { core.SetScheduleUserSetting(key, settings); return true; });
                // Settings are keyed by schedule, so those keys drive both the change entries and
                // the read-back.
                var scheduleKeys = settings.Select(p => p.ScheduleKey).ToList();
                ApplyOwnChanges(ChangeTargetType.ScheduleUserSetting, scheduleKeys);
                foreach (var setting in CallCore((core, key) => core.GetScheduleUserSetting(key, scheduleKeys)))
                {
                    OnStateChanged(TagType.ScheduleUserSettingChanged, new ScheduleUserSettingChangedTag(setting, false));
                }
            });
        }

        #endregion

        #region Tasks

        /// <summary>
        /// Adds tasks; the result is their new keys.
        /// </summary>
        public void AddTaskAsync(IList<Task> tasks, Action<AsyncEndedEventArgs<IList<int>>> callback = null)
        {
            WriteAsync(tasks, callback, () =>
            {
                // Tasks follow the schedule pattern: new keys, change entries, read-back, one
                // TaskAdded per task returned.
                var keys = CallCore((core, key) => core.AddTask(key, tasks));
                ApplyOwnChanges(ChangeTargetType.Task, keys);
                foreach (var task in CallCore((core, key) => core.GetTaskByKey(key, keys)))
                {
                    OnStateChanged(TagType.TaskAdded, new TaskAddedTag(task, false));
                }
                return keys;
            });
        }

        public void EditTaskAsync(IList<Task> tasks, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(tasks, callback, () =>
            {
                CallCore((core, key) => { core.EditTask(key, tasks); return true; });
                var keys = tasks.Select(p => p.Key).ToList();
                ApplyOwnChanges(ChangeTargetType.Task, keys);
                foreach (var task in CallCore((core, key) => core.GetTaskByKey(key, keys)))
                {
                    OnStateChanged(TagType.TaskChanged, new TaskChangedTag(task, false));
                }
            });
        }

        public void DeleteTaskAsync(IList<int> keys, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(keys, callback, () =>
            {
                CallCore((core, key) => { core.DeleteTask(key, keys); return true; });
                ApplyOwnChanges(ChangeTargetType.Task, keys);
                foreach (var key in keys)
                {
                    OnStateChanged(TagType.TaskDeleted, new TaskDeletedTag(key, false));
                    AnnounceTargetDeleted(FileLinkTargetType.Task, key);
                }
            });
        }

        #endregion

        #region Configs

        public void SetDefaultColorConfigAsync(DefaultColorConfig config, Action<AsyncEndedEventArgs> callback = null)
        {
            // The write and the announce are passed as delegates so SetConfigAsync can run the
            // cache update between them.
            SetConfigAsync(config, callback, ChangeTargetType.DefaultColorConfig,
                () => CallCore((core, key) => { core.SetDefaultColorConfig(key, config); return true; }),
                cache => OnStateChanged(TagType.DefaultColorConfigChanged, new DefaultColorConfigChangedTag(cache.DefaultColorConfig)));
        }

        public void SetDataDisplayConfigAsync(DataDisplayConfig config, Action<AsyncEndedEventArgs> callback = null)
        {
            // The tag carries the config taken from the cache after the update, not the argument
            // passed in.
            SetConfigAsync(config, callback, ChangeTargetType.DataDisplayConfig,
                () => CallCore((core, key) => { core.SetDataDisplayConfig(key, config); return true; }),
                cache => OnStateChanged(TagType.DataDisplayConfig, new DataDisplayConfigChangedTag(cache.DataDisplayConfig)));
        }

        public void SetPublicScheduleConfigAsync(PublicScheduleConfig config, Action<AsyncEndedEventArgs> callback = null)
        {
            // This config has no tag of its own; listeners get SchedulableItemFilterRelated with a
            // null tag.
            SetConfigAsync(config, callback, ChangeTargetType.PublicScheduleConfig,
                () => CallCore((core, key) => { core.SetPublicScheduleConfig(key, config); return true; }),
                cache => OnStateChanged(TagType.SchedulableItemFilterRelated, null));
        }

        /// <summary>
        /// Writes the config, reads it back into the copy with the sync set and announces it from
        /// there, so a listener reading the cached config sees the new one.
        /// </summary>
        private void SetConfigAsync(object config, Action<AsyncEndedEventArgs> callback, ChangeTargetType targetType, Action write, Action<SyncCache> announce)
        {
            // Checked before queueing, so a null config throws on the caller's thread and the
            // callback never runs.
            if (config == null) throw new ArgumentNullException("config");

            RunAsync(ActionState.Saving, callback, () =>
            {
                write();
                // A config is named here by its target type alone, with no key, so a single entry
                // covers it.
                ApplyChanges(new[] { new ChangeEntry { TargetType = targetType } }, false);
                var current = session;
                // The session is read again after the write; a sign-out or an aborted session in
                // between leaves it null, and the callback gets this error although the server
                // already holds the config.
                if (current == null) throw new InvalidOperationException(ClientResources.S_NotSignedIn);
                announce(current.Cache);
            });
        }

        #endregion

        #region File links

        public void AddFileLinkAsync(IList<FileLink> fileLinks, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(fileLinks, callback, () =>
            {
                // File links go to the file storage service, not Core.
                CallFileStorage((fileStorage, key) => { fileStorage.AddFileLink(key, fileLinks); return true; });
                // One change entry per added link, each naming the link by its full key.
                ApplyChanges(fileLinks.Select(p => new ChangeEntry { TargetType = ChangeTargetType.FileLink, FileLinkKey = p.Key }).ToList(), false);
                var targets = fileLinks.Select(p => p.Key.Target).ToList();
                // The server returns every link of the touched targets, including ones that
                // already existed, so only links matching an added key are announced; adding one
                // link to schedule 5, which already has two, returns three and raises a single
                // FileLinkAdded.
                var stored = CallFileStorage((fileStorage, key) => fileStorage.GetFileLinkByTarget(key, targets));
                foreach (var fileLink in stored.Where(p => fileLinks.Any(q => IsSameFileLinkKey(p.Key, q.Key))))
                {
                    OnStateChanged(TagType.FileLinkAdded, new FileLinkAddedTag(fileLink, false));
                }
            });
        }

        public void DeleteFileLinkAsync(IList<FileLinkKey> keys, Action<AsyncEndedEventArgs> callback = null)
        {
            WriteAsync(keys, callback, () =>
            {
                CallFileStorage((fileStorage, key) => { fileStorage.DeleteFileLink(key, keys); return true; });
                // Deleted links are reported by key only; none is read back.
                ApplyChanges(keys.Select(p => new ChangeEntry { TargetType = ChangeTargetType.FileLink, FileLinkKey = p }).ToList(), false);
                foreach (var key in keys)
                {
                    OnStateChanged(TagType.FileLinkDeleted, new FileLinkDeletedTag(key, false));
                }
            });
        }

        /// <summary>
        /// A deleted target takes its links with it.
        /// </summary>
        private void AnnounceTargetDeleted(FileLinkTargetType targetType, int key)
        {
            // Builds the target that cached links are compared against, so links of the deleted
            // item leave the copy without a call to the file storage service.
            var target = new FileLinkTarget(true) { Type = targetType, Key = key };
            var current = session;
            // When signed out the cache is skipped, but the tag below still goes out.
            if (current != null)
            {
                lock (current.Cache) current.Cache.FileLinks.RemoveAll(p => IsSameFileLinkTarget(p.Key.Target, target));
            }
            OnStateChanged(TagType.FileLinkDeletedByTarget, new FileLinkDeletedByTargetTag(target));
        }

        /// <summary>
        /// Drops every cached link pointing at the given file info under the cache lock; unlike
        /// AnnounceTargetDeleted it raises no tag, and it does nothing when signed out.
        /// </summary>
        private void RemoveFileLinksOfFileInfo(int fileInfoKey)
        {
            var current = session;
            if (current == null) return;
            lock (current.Cache) current.Cache.FileLinks.RemoveAll(p => p.Key.FileInfoKey == fileInfoKey);
        }

        #endregion

        private void WriteAsync<TItem>(IList<TItem> items, Action<AsyncEndedEventArgs> callback, Action work)
        {
            // A null list throws here, on the caller's thread, before anything is queued, so the
            // callback is not called.
            if (items == null) throw new ArgumentNullException("items");

            RunAsync(ActionState.Saving, callback, () =>
            {
                // An empty list still runs through RunAsync: the Saving state is counted in and
                // out and the callback gets success, but the server is never called.
                if (items.Count > 0) work();
            });
        }

        private void WriteAsync<TItem>(IList<TItem> items, Action<AsyncEndedEventArgs<IList<int>>> callback, Func<IList<int>> work)
        {
            if (items == null) throw new ArgumentNullException("items");

            // For adds an empty list yields an empty key array as the successful result.
            RunAsync(ActionState.Saving, callback, () => items.Count > 0 ? work() : new int[0]);
        }
    }
}
