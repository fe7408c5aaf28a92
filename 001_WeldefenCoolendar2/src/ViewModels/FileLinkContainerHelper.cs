using System;
using System.Collections.Generic;
using System.Linq;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.Client;
using SR = Weldefen.Coolendar2.Properties.Resources;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Provides extension method extending <see cref="IFileLinkContainer"/> object.
    /// </summary>
    public static class FileLinkContainerHelper
    {
        /// <summary>
        /// Finds an item that is <see cref="IFileLinkContainer"/> and has specified target.
        /// </summary>
        /// <param name="viewModels">The view-model objects.</param>
        /// <param name="target">The target.</param>
        /// <returns>An object that is found.</returns>
        public static IFileLinkContainer FindFileLinkContainer(this IEnumerable<SchedulableItemViewModel> viewModels, FileLinkTarget target)
        {
            if (viewModels == null) { throw new ArgumentNullException("viewModels"); }
            if (target == null) { throw new ArgumentNullException("target"); }

            foreach (var item in viewModels)
            {
                // Only schedule and task targets are matched here; calendar and folder targets
                // always yield null from this overload.
                if ((target.Type == FileLinkTargetType.Schedule && item.IsSchedule) ||
                    (target.Type == FileLinkTargetType.Task && item.IsTask))
                {
                    var fileLinkContainer = item as IFileLinkContainer;
                    // Items that do not implement the container interface are skipped even when
                    // the type matches; the first key match wins.
                    if (fileLinkContainer != null && fileLinkContainer.Key == target.Key)
                    {
                        return fileLinkContainer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds an item that is <see cref="IFileLinkContainer"/> and has specified target.
        /// </summary>
        /// <param name="viewModels">The view-model objects.</param>
        /// <param name="target">The target.</param>
        /// <returns>An object that is found.</returns>
        public static IFileLinkContainer FindFileLinkContainer(this IEnumerable<CalendarViewModel> viewModels, FileLinkTarget target)
        {
            if (viewModels == null) { throw new ArgumentNullException("viewModels"); }
            if (target == null) { throw new ArgumentNullException("target"); }

            // Only calendar targets can match a calendar view-model, so other target types return
            // null without scanning.
            if (target.Type != FileLinkTargetType.Calendar)
            {
                return null;
            }

            foreach (var item in viewModels)
            {
                var fileLinkContainer = item as IFileLinkContainer;
                if (fileLinkContainer != null && fileLinkContainer.Key == target.Key)
                {
                    return fileLinkContainer;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies an added or changed file link to the container's file list.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="addedOrChangedFileLink">The added or changed file link.</param>
        public static void ApplyAddedOrChangedFileLink(this IFileLinkContainer container, FileLink addedOrChangedFileLink)
        {
            if (container == null) { throw new ArgumentNullException("container"); }
            if (addedOrChangedFileLink == null) { throw new ArgumentNullException("addedOrChangedFileLink"); }

            // Check if the same key exists.
            var existingFileLink = container.FileLinks.FirstOrDefault(p => p.Key.Equals(addedOrChangedFileLink.Key));

            if (existingFileLink != null)
            {
                // When the only difference is the create date, the list is left untouched, so no
                // collection change or description refresh is triggered.
                if (!existingFileLink.EqualsExceptCreateDate(addedOrChangedFileLink))
                {
                    // Remove and Add each raise a change event and move the updated link to the
                    // end of the list.
                    container.FileLinks.Remove(existingFileLink);
                    container.FileLinks.Add(addedOrChangedFileLink);
                }
            }
            else
            {
                // Add it.
                container.FileLinks.Add(addedOrChangedFileLink);
            }
        }

        /// <summary>
        /// Applies deletion about file link table to container's file list.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="deletedFileLinkKey">The key of deleted file link.</param>
        public static bool ApplyDeletedFileLink(this IFileLinkContainer container, FileLinkKey deletedFileLinkKey)
        {
            if (container == null) { throw new ArgumentNullException("container"); }
            if (deletedFileLinkKey == null) { throw new ArgumentNullException("deletedFileLinkKey"); }

            // Only the first link with the key is removed; a duplicate key would remain in the
            // list.
            for (int i = 0; i < container.FileLinks.Count; ++i)
            {
                if (container.FileLinks[i].Key.Equals(deletedFileLinkKey))
                {
                    container.FileLinks.RemoveAt(i);
                    return true;
                }
            }
            // False tells the caller the key was not present and nothing changed.
            return false;
        }

        /// <summary>
        /// Applies the deleted file link by file information key.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="fileInfoKey">The file information key.</param>
        public static void ApplyDeletedFileLinkByFileInfoKey(this IFileLinkContainer container, int fileInfoKey)
        {
            if (container == null) { throw new ArgumentNullException("container"); }

            // Unlike the key-based removal, this removes every link pointing at the file, since
            // one file can be linked to several targets.
            for (int i = 0; i < container.FileLinks.Count; ++i)
            {
                if (container.FileLinks[i].Key.FileInfoKey == fileInfoKey)
                {
                    container.FileLinks.RemoveAt(i);
                    // Stepping the index back after RemoveAt keeps the element that shifted into
                    // this slot from being skipped.
                    i--;
                }
            }
        }

        /// <summary>
        /// Applies the deleted file link by file link target.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="fileLinkTarget">The file link target.</param>
        public static void ApplyDeletedFileLinkByTarget(this IFileLinkContainer container, FileLinkTarget fileLinkTarget)
        {
            if (container == null) { throw new ArgumentNullException("container"); }
            if (fileLinkTarget == null) { throw new ArgumentNullException("fileLinkTarget"); }

            for (int i = 0; i < container.FileLinks.Count; ++i)
            {
                // Every link to the target is removed, whichever file it belongs to.
                if (container.FileLinks[i].Key.Target.Equals(fileLinkTarget))
                {
                    container.FileLinks.RemoveAt(i);
                    // Stepping back after removal keeps adjacent matching links from being
                    // skipped.
                    i--;
                }
            }
        }
    }
}
