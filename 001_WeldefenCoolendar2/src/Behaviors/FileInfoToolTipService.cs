/*
 * Builds a tool tip for an element from the file info key attached to it, filling it in four async
 * stages through App.Engine: the file name, then the file's links with their resolved targets,
 * then size and upload state, then the owner. Setting the key creates one
 * UpdatableToolTipServiceHelper per element and invalidates it, so LoadToolTipAsync runs for the
 * new key. Each stage returns to the UI thread through context.BeginInvoke at Loaded priority. It
 * appends to context.ToolTipBuffer and applies it, so the tool tip grows as each stage finishes.
 * The final stage caches the link list on the element, and Update matches incoming change tags
 * against that list or the key to decide whether to invalidate.
 */
using Weldefen.Coolendar2.Behaviors;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.Properties;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    /// <summary>
    /// Provides the <see cref="Behaviors.FileInfoToolTipService.Key"/> attached property to set the file info key of the element
    /// that will have the file info information in its tool tip.
    /// </summary>
    public static class FileInfoToolTipService
    {
        #region Attached properties
        
        /// <summary>
        /// Holds the per-element helper so that Key_Changed builds it only on the first change and
        /// reuses it on every later change.
        /// </summary>
        static readonly DependencyProperty HelperProperty = DependencyProperty.RegisterAttached("Helper", typeof(UpdatableToolTipServiceHelper), typeof(FileInfoToolTipService));
        /// <summary>
        /// Holds the link list from the last load that reached its owner stage; it stays null until
        /// then, so Update ignores target-related tags before any load has completed.
        /// </summary>
        static readonly DependencyProperty CachedFileLinksProperty = DependencyProperty.RegisterAttached("CachedFileLinks", typeof(IList<FileLink>), typeof(FileInfoToolTipService));

        /// <summary>
        /// Gets or sets the file info key of the element that will have the file info information in its tool tip.
        /// </summary>
        public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached("Key", typeof(int), typeof(FileInfoToolTipService), new FrameworkPropertyMetadata(-1, Key_Changed));

        static UpdatableToolTipServiceHelper GetHelper(FrameworkElement target)
        {
            return (UpdatableToolTipServiceHelper)target.GetValue(HelperProperty);
        }

        static void SetHelper(FrameworkElement target, UpdatableToolTipServiceHelper value)
        {
            target.SetValue(HelperProperty, value);
        }

        static IList<FileLink> GetCachedFileLinks(FrameworkElement target)
        {
            return (IList<FileLink>)target.GetValue(CachedFileLinksProperty);
        }

        static void SetCachedFileLinks(FrameworkElement target, IList<FileLink> value)
        {
            target.SetValue(CachedFileLinksProperty, value);
        }

        /// <summary>
        /// Gets the file info key of the element that will have the file info information in its tool tip.
        /// </summary>
        /// <param name="target">The target.</param>
        public static int GetKey(FrameworkElement target)
        {
            return (int)target.GetValue(KeyProperty);
        }

        /// <summary>
        /// Sets the file info key of the element that will have the file info information in its tool tip.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="value">The value.</param>
        public static void SetKey(FrameworkElement target, int value)
        {
            target.SetValue(KeyProperty, value);
        }
        #endregion

        /// <summary>
        /// Runs from KeyProperty's metadata each time the key changes, including the first change
        /// away from the -1 default.
        /// </summary>
        static void Key_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = (FrameworkElement)o;

            UpdatableToolTipServiceHelper helper = GetHelper(target);
            if (helper == null)
            {
                // The helper gets LoadToolTipAsync as the loader for the tool tip text and Update
                // as the receiver of change notifications carrying a StateType, TagType and tag.
                helper = new UpdatableToolTipServiceHelper(
                    target,
                    LoadToolTipAsync,
                    Update);

                SetHelper(target, helper);
            }
            // Called on every key change, not only when the helper is new, so a changed key always
            // leads to a fresh load.
            helper.InvalidateToolTip();
        }

        /// <summary>
        /// Chains four requests, each started from inside the previous one's callback, so their
        /// order is fixed: file info, file links, link targets, then owner.
        /// </summary>
        static void LoadToolTipAsync(ToolTipServiceHelper sender, LoadToolTipAsyncContext context)
        {
            // The key is captured once here, and later checks compare this captured value with
            // whatever key the element holds when the callback runs.
            var fileInfoKey = GetKey(context.Target);
            // The same one-element array is passed to both the file info query and the file link
            // query.
            var fileInfoKeyInArray = new int[] { fileInfoKey };

            App.Engine.GetFileInfoByKeyAsync(
                fileInfoKeyInArray,
                (e) =>
                {
                    context.BeginInvoke(() =>
                    {
                        // Compares the captured key with the element's current key and ends this
                        // chain when the check fails, so a reply for an old key never writes into
                        // the tool tip.
                        if (!context.CheckKeyConsistency(fileInfoKey, GetKey(context.Target)))
                            return;
                        // A failed check on the async result ends the chain here; any abort or
                        // error display is left to the context.
                        if (!context.CheckAsyncEndedArgs(e))
                            return;

                        // An empty result means no file info exists for the key, so the load is
                        // aborted with a message formatted with that key.
                        if (!e.Result.Any())
                        {
                            context.Abort(string.Format(Resources.S_FailedToLoadFileInfoOfTheFileInfoKey, fileInfoKey));
                            return;
                        }

                        // Only one key was requested, so only the first element is read.
                        FileInfo fileInfo = e.Result[0];

                        context.ToolTipBuffer.Append(fileInfo.Name);
                        // Applying now shows the file name while the remaining stages are still
                        // pending.
                        context.ApplyToolTipBuffer();

                        App.Engine.GetFileLinkByFileInfoKeyAsync(
                            fileInfoKeyInArray,
                            (e2) =>
                            {
                                context.BeginInvoke(() =>
                                {
                                    if (!context.CheckKeyConsistency(fileInfoKey, GetKey(context.Target)))
                                        return;
                                    if (!context.CheckAsyncEndedArgs(e2))
                                        return;

                                    var fileLinks = e2.Result;
                                    // Resolves the targets the links point to; its result supplies
                                    // the Calendars, Schedules, Tasks and Folders collections that
                                    // FileLinkToString needs to describe each link.
                                    FileLinkHelper.LoadTargetAsync(
                                        fileLinks,
                                        (e3) =>
                                        {
                                            context.BeginInvoke(() =>
                                            {
                                                // This stage and the owner stage check only the
                                                // async result and do not repeat the key comparison
                                                // made in the first two stages.
                                                if (!context.CheckAsyncEndedArgs(e3))
                                                    return;

                                                // With no links, the link block and its extra
                                                // AppendLine are skipped, so the size section
                                                // follows the file name directly.
                                                if (fileLinks.Any())
                                                {
                                                    context.ToolTipBuffer.AppendLine();
                                                    foreach (var p in fileLinks)
                                                    {
                                                        context.ToolTipBuffer.AppendLine();
                                                        context.ToolTipBuffer.Append(
                                                            FileLinkHelper.FileLinkToString(
                                                            p,
                                                            e3.Result.Calendars,
                                                            e3.Result.Schedules,
                                                            e3.Result.Tasks,
                                                            e3.Result.Folders));
                                                    }
                                                }

                                                // Each section starts with two AppendLine calls
                                                // followed by a bracketed label line, and the owner
                                                // stage below uses the same layout.
                                                context.ToolTipBuffer.AppendLine();
                                                context.ToolTipBuffer.AppendLine();
                                                context.ToolTipBuffer.Append("[");
                                                context.ToolTipBuffer.Append(Resources.N_FileSize);
                                                context.ToolTipBuffer.AppendLine("]");
                                                context.ToolTipBuffer.Append(fileInfo.Size.ToReadableFileSize("#.#"));
                                                // A file that is not yet uploaded gets the
                                                // not-uploaded label in parentheses after its size.
                                                if (!fileInfo.IsUploaded)
                                                {
                                                    context.ToolTipBuffer.Append(" (");
                                                    context.ToolTipBuffer.Append(Resources.N_NotUploaded);
                                                    context.ToolTipBuffer.Append(")");
                                                }
                                                // Applied before the owner request so that the size
                                                // is visible even if the owner lookup never
                                                // completes.
                                                context.ApplyToolTipBuffer();

                                                App.Engine.GetUserByKeyAsync(
                                                    new int[] { fileInfo.OwnerKey },
                                                    (e4) =>
                                                    {
                                                        context.BeginInvoke(() =>
                                                        {
                                                            if (!context.CheckAsyncEndedArgs(e4))
                                                                return;

                                                            // A missing user is turned into null, so the raw
                                                            // owner key is shown instead of a name.
                                                            var owner = e4.Result.Any() ? e4.Result[0] : null;

                                                            context.ToolTipBuffer.AppendLine();
                                                            context.ToolTipBuffer.AppendLine();
                                                            context.ToolTipBuffer.Append("[");
                                                            context.ToolTipBuffer.Append(Resources.N_FileOwner);
                                                            context.ToolTipBuffer.AppendLine("]");
                                                            if (owner != null)
                                                            {
                                                                context.ToolTipBuffer.Append(owner.Name);
                                                                // The owner is written as Name(Id) with no space
                                                                // before the parenthesis.
                                                                context.ToolTipBuffer.Append("(");
                                                                context.ToolTipBuffer.Append(owner.Id);
                                                                context.ToolTipBuffer.Append(")");
                                                            }
                                                            else
                                                            {
                                                                // Fallback when no user was returned for the owner
                                                                // key.
                                                                context.ToolTipBuffer.Append(fileInfo.OwnerKey);
                                                            }

                                                            // The links are cached only after every stage has
                                                            // passed. An abort or failed check in any earlier
                                                            // stage leaves the previous list, or null, in place
                                                            // for Update.
                                                            SetCachedFileLinks(context.Target, fileLinks);

                                                            context.ApplyToolTipBuffer();
                                                            // Reached only at the end of the last stage; every
                                                            // earlier exit either aborts or returns after a
                                                            // failed check.
                                                            context.Succeed();
                                                        }, DispatcherPriority.Loaded);
                                                    },
                                                    false);
                                            }, DispatcherPriority.Loaded);
                                        },
                                        false);
                                }, DispatcherPriority.Loaded);
                            },
                            false);
                    }, DispatcherPriority.Loaded);
                },
                false);
        }

        /// <summary>
        /// True when at least one link points at a target matching both the type and the key. For
        /// example, with links to Calendar 5 and Task 5, the pair (Task, 5) gives true and (Folder,
        /// 5) gives false.
        /// </summary>
        static bool AnyFileLink(IList<FileLink> fileLinks, FileLinkTargetType targetType, int targetKey)
        {
            return fileLinks.Any(p => p.Key.Target.Type == targetType && p.Key.Target.Key == targetKey);
        }

        /// <summary>
        /// Works in two phases: the first switch filters tag types on the calling thread, then the
        /// matching work is posted to the element's dispatcher at Loaded priority, where the key
        /// and cached links are read.
        /// </summary>
        static void Update(UpdatableToolTipServiceHelper sender, StateType stateType, TagType tagType, object tag)
        {
            switch (tagType)
            {
                case TagType.Uploaded:
                case TagType.FileLinkAdded:
                case TagType.FileLinkDeleted:
                case TagType.FileLinkDeletedByFileInfoKey:
                case TagType.FileLinkDeletedByTarget:
                case TagType.CalendarChanged:
                case TagType.CalendarDeleted:
                case TagType.ScheduleChanged:
                case TagType.ScheduleDeleted:
                case TagType.TaskChanged:
                case TagType.TaskDeleted:
                case TagType.FolderChanged:
                case TagType.FolderDeleted:
                    break;

                // Any tag type not listed above returns without posting work to the dispatcher.
                default:
                    return;

            }

            sender.Target.Dispatcher.BeginInvoke(() =>
            {
                // Read inside the posted work, so the comparison uses the key the element holds
                // when the work runs, not when the notification arrived.
                var fileInfoKey = GetKey(sender.Target);

                switch (tagType)
                {
                    // The four file-level tags are matched by comparing the file info key carried
                    // in the tag with the element's key.
                    case TagType.Uploaded:
                        if (((UploadedTag)tag).FileInfoKey == fileInfoKey)
                            sender.InvalidateToolTip();

                        return;

                    case TagType.FileLinkAdded:
                        if (((FileLinkAddedTag)tag).Target.Key.FileInfoKey == fileInfoKey)
                            sender.InvalidateToolTip();

                        return;

                    case TagType.FileLinkDeleted:
                        if (((FileLinkDeletedTag)tag).Key.FileInfoKey == fileInfoKey)
                            sender.InvalidateToolTip();

                        return;

                    case TagType.FileLinkDeletedByFileInfoKey:
                        if (((FileLinkDeletedByFileInfoKeyTag)tag).FileInfoKey == fileInfoKey)
                            sender.InvalidateToolTip();

                        return;

                    case TagType.FileLinkDeletedByTarget:
                    case TagType.CalendarChanged:
                    case TagType.CalendarDeleted:
                    case TagType.ScheduleChanged:
                    case TagType.ScheduleDeleted:
                    case TagType.TaskChanged:
                    case TagType.TaskDeleted:
                    case TagType.FolderChanged:
                    case TagType.FolderDeleted:
                        // Target-level tags can only be matched through the cached links. If no
                        // load has reached its owner stage, the cache is null and nothing is
                        // invalidated.
                        var fileLinks = GetCachedFileLinks(sender.Target);
                        if (fileLinks == null)
                            return;

                        switch (tagType)
                        {
                            case TagType.FileLinkDeletedByTarget:
                                // Compares the whole link target with Equals, rather than passing
                                // a type and key to AnyFileLink as the cases below do.
                                if (fileLinks.Any(p => p.Key.Target.Equals(((FileLinkDeletedByTargetTag)tag).Target)))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.CalendarChanged:
                                // Changed tags take the key from Target.Key, while the matching
                                // Deleted tags below take it from Key.
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Calendar, ((CalendarChangedTag)tag).Target.Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.CalendarDeleted:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Calendar, ((CalendarDeletedTag)tag).Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.ScheduleChanged:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Schedule, ((ScheduleChangedTag)tag).Target.Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.ScheduleDeleted:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Schedule, ((ScheduleDeletedTag)tag).Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.TaskChanged:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Task, ((TaskChangedTag)tag).Target.Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.TaskDeleted:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Task, ((TaskDeletedTag)tag).Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.FolderChanged:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Folder, ((FolderChangedTag)tag).Target.Key))
                                    sender.InvalidateToolTip();

                                return;
                            case TagType.FolderDeleted:
                                if (AnyFileLink(fileLinks, FileLinkTargetType.Folder, ((FolderDeletedTag)tag).Key))
                                    sender.InvalidateToolTip();

                                return;
                        }

                        // Reached only if the inner switch matches no case, which the outer case
                        // list rules out, since every inner case returns.
                        break;

                }
            }, DispatcherPriority.Loaded);
        }
    }
}
