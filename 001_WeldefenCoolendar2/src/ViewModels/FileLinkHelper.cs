/*
 * Resolves the objects that file links point to and turns a link into display text.
 * LoadTargetAsync splits the links by target type and fetches calendars, schedules, tasks and
 * folders one after another through App.Engine. Each request starts from the previous one's
 * completion, and the first failure is reported once and ends the chain. The four result lists are
 * bundled into a LoadTargetResult. FileLinkToString takes those lists apart to look up a link's
 * name or content, or to build a localized fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weldefen.Coolendar2Api.DataContracts;
using System.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Properties;
using Weldefen.CoolendarCommonApi.Collections;

namespace Weldefen.Coolendar2.ViewModels
{
    public static class FileLinkHelper
    {
        /// <summary>
        /// Returns true on success. On failure it forwards the error to the callback, when there is
        /// one, and returns false so the caller stops the chain.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadTargetResult>> callback)
        {
            if (e.IsSuccess)
                return true;
            if (callback != null)
                callback(new AsyncEndedEventArgs<LoadTargetResult>(e.Error));
            return false;
        }

        public static void LoadTargetAsync(IList<FileLink> fileLinks,
            Action<AsyncEndedEventArgs<LoadTargetResult>> callback = null,
            bool forceRefresh = false)
        {
            if (fileLinks == null)
                throw new ArgumentNullException("fileLinks");

            // An empty list skips every engine call but still completes on a thread-pool thread
            // with the shared Empty result, so on this path the callback is not invoked
            // synchronously.
            if (!fileLinks.Any())
            {
                if (callback != null)
                    ThreadPool.QueueUserWorkItem(s =>
                        callback(new AsyncEndedEventArgs<LoadTargetResult>(null, LoadTargetResult.Empty)));
                return;
            }

            // For example, links to Calendar 5, Task 9 and Task 12 give calendar keys [5],
            // schedule keys [], task keys [9, 12] and folder keys []. Each engine call is still
            // made, even with an empty key array.
            var calendarKeys = fileLinks.Where(p => p.Key.Target.Type == FileLinkTargetType.Calendar).Select(p => p.Key.Target.Key).ToArray();
            App.Engine.GetCalendarByKeyAsync(calendarKeys, e =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback))
                    return;
                var calendars = e.Result;

                // The keys for the next type are computed inside the previous completion, so the
                // four requests run strictly in sequence.
                var scheduleKeys = fileLinks.Where(p => p.Key.Target.Type == FileLinkTargetType.Schedule).Select(p => p.Key.Target.Key).ToArray();
                App.Engine.GetScheduleByKeyAsync(scheduleKeys, e2 =>
                {
                    if (!CheckAsyncEndedEventArgs(e2, callback))
                        return;
                    var schedules = e2.Result;

                    var taskKeys = fileLinks.Where(p => p.Key.Target.Type == FileLinkTargetType.Task).Select(p => p.Key.Target.Key).ToArray();
                    App.Engine.GetTaskByKeyAsync(taskKeys, e3 =>
                    {
                        if (!CheckAsyncEndedEventArgs(e3, callback))
                            return;
                        var tasks = e3.Result;

                        var folderKeys = fileLinks.Where(p => p.Key.Target.Type == FileLinkTargetType.Folder).Select(p => p.Key.Target.Key).ToArray();
                        App.Engine.GetFolderByKeyAsync(folderKeys, e4 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e4, callback))
                                return;
                            var folders = e4.Result;

                            // The success result is queued to the thread pool rather than to a
                            // dispatcher, so callers that touch UI elements must marshal it
                            // themselves.
                            if (callback != null)
                                ThreadPool.QueueUserWorkItem(state =>
                                    callback(new AsyncEndedEventArgs<LoadTargetResult>(null, new LoadTargetResult(calendars, schedules, tasks, folders))));
                        }, forceRefresh);
                    }, forceRefresh);
                }, forceRefresh);
            }, forceRefresh);
        }

        /// <summary>
        /// Holds the four lookup lists. The constructor rejects nulls, so these properties can be
        /// passed straight to FileLinkToString without tripping its null checks.
        /// </summary>
        public class LoadTargetResult
        {
            /// <summary>
            /// A single shared instance built from empty arrays, handed out for an empty link list.
            /// </summary>
            public static LoadTargetResult Empty =
                new LoadTargetResult(EmptyArray<Calendar>.Value, EmptyArray<Schedule>.Value,
                    EmptyArray<Weldefen.Coolendar2Api.DataContracts.Task>.Value,
                    EmptyArray<Folder>.Value);

            public LoadTargetResult(IList<Calendar> calendars, IList<Schedule> schedules, IList<Weldefen.Coolendar2Api.DataContracts.Task> tasks, IList<Folder> folders)
            {
                if (calendars == null)
                    throw new ArgumentNullException("calendars");
                if (schedules == null)
                    throw new ArgumentNullException("schedules");
                if (tasks == null)
                    throw new ArgumentNullException("tasks");
                if (folders == null)
                    throw new ArgumentNullException("folders");
                Calendars = calendars;
                Schedules = schedules;
                Tasks = tasks;
                Folders = folders;
            }

            public IList<Calendar> Calendars { get; private set; }
            public IList<Schedule> Schedules { get; private set; }
            public IList<Weldefen.Coolendar2Api.DataContracts.Task> Tasks { get; private set; }
            public IList<Folder> Folders { get; private set; }

        }

        public static string FileLinkToString(
            FileLink fileLink,
            IList<Calendar> calendars,
            IList<Schedule> schedules,
            IList<Weldefen.Coolendar2Api.DataContracts.Task> tasks,
            IList<Folder> folders)
        {
            if (fileLink == null)
                throw new ArgumentNullException("fileLink");
            if (calendars == null)
                throw new ArgumentNullException("calendars");
            if (schedules == null)
                throw new ArgumentNullException("schedules");
            if (tasks == null)
                throw new ArgumentNullException("tasks");
            if (folders == null)
                throw new ArgumentNullException("folders");

            // Tasks are shown by Content, while the other three types use Name. FirstOrDefault
            // takes the first object whose Key matches the link's target key.
            switch (fileLink.Key.Target.Type)
            {
                case FileLinkTargetType.Calendar:
                    {
                        var calendar = calendars.FirstOrDefault(p => p.Key == fileLink.Key.Target.Key);
                        if (calendar != null)
                            return calendar.Name;
                    }
                    break;
                case FileLinkTargetType.Schedule:
                    {
                        var schedule = schedules.FirstOrDefault(p => p.Key == fileLink.Key.Target.Key);
                        if (schedule != null)
                            return schedule.Name;
                    }
                    break;
                case FileLinkTargetType.Task:
                    {
                        var task = tasks.FirstOrDefault(p => p.Key == fileLink.Key.Target.Key);
                        if (task != null)
                            return task.Content;
                    }
                    break;
                case FileLinkTargetType.Folder:
                    {
                        var folder = folders.FirstOrDefault(p => p.Key == fileLink.Key.Target.Key);
                        if (folder != null)
                            return folder.Name;
                    }
                    break;
            }

            // Reached when no loaded object matches or the type is none of the four. For example,
            // a Schedule link with key 42 and no schedule 42 loaded formats the resource with 42
            // and the type's localized string.
            return string.Format(Resources.FileLinkHelper_N_TheFileLinkTargetTypeOfTheKey, fileLink.Key.Target.Key, fileLink.Key.Target.Type.ToLocalizedString());
        }
    }
}
