/*
 * Wraps a file info for a file download list, adding a selection flag and the collection of file
 * links that tie the file to calendars, schedules, tasks or folders. The view-model is its own
 * file link container, so the FileLinkContainerHelper extension methods add, replace and remove
 * links directly in RelatedFileLinks. Every change to that collection schedules a recomputation of
 * RelationDescription through one shared delayed action, and RequestRelationDescriptionUpdate
 * schedules the same recomputation. With exactly one link, the description arrives later from an
 * engine lookup whose result is marshalled back onto the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.Collections;
using SR = Weldefen.Coolendar2.Properties.Resources;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Represents a view model target of the user interface showing item related file download list.
    /// </summary>
    public class FileListItemViewModel : FileInfoViewModel, ISelectableViewModel, IFileLinkContainer
    {
        /// <summary>
        /// Created in the constructor with this view-model's dispatcher. Both the collection change
        /// handler and RequestRelationDescriptionUpdate go through it, so all recomputations of
        /// RelationDescription take the same path.
        /// </summary>
        private readonly SourceLibrary.DelayedAction adjustRelationDescriptionDelayedAction;

        #region Relation Description
        private String relationDescription;

        /// <summary>
        /// Gets the relation description of this item.
        /// </summary>
        public String RelationDescription
        {
            get { return relationDescription; }
            private set { SetProperty(ref relationDescription, value, "RelationDescription"); }
        }
        #endregion

        #region Related File Links
        private ObservableCollection<FileLink> relatedFileLinks;

        /// <summary>
        /// Gets the related file links.
        /// </summary>
        public ObservableCollection<FileLink> RelatedFileLinks
        {
            get
            {
                // Created lazily on first access, so the CollectionChanged handler is attached
                // once. There is no setter, so the handled instance is never replaced.
                if (relatedFileLinks == null)
                {
                    relatedFileLinks = new ObservableCollection<FileLink>();
                    relatedFileLinks.CollectionChanged += (_, e) =>
                        {
                            // Each add, remove or replace requests a new description. It also
                            // raises a change for RelatedFileLinks itself, so bindings to the
                            // whole collection refresh as well.
                            adjustRelationDescriptionDelayedAction.OverrideNRun();

                            OnPropertyChanged("RelatedFileLinks");
                        };
                }
                return relatedFileLinks;
            }
        }

        /// <summary>
        /// This explicit implementation hands the helper extension methods the same observable
        /// collection, so their edits fire the handler above.
        /// </summary>
        IList<FileLink> IFileLinkContainer.FileLinks
        {
            get { return RelatedFileLinks; }
        }
        #endregion

        #region Selected
        private bool isSelected;

        /// <summary>
        /// Gets whether this item is selected or not.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value, "IsSelected"); }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FileListItemViewModel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher object.</param>
        /// <param name="fileInfo">The file info.</param>
        public FileListItemViewModel(Dispatcher dispatcher, FileInfo fileInfo) : base(dispatcher, fileInfo)
        {
            adjustRelationDescriptionDelayedAction = new SourceLibrary.DelayedAction(AdjustRelationDescriptionAsync, DispatcherPriority.Normal, dispatcher, 300);
        }

        private void AdjustRelationDescriptionAsync()
        {
            // With no links, the file is no longer referenced, and the resource text saying it
            // will be deleted is used without any lookup.
            if (!RelatedFileLinks.Any())
            {
                this.RelationDescription = SR.FileListItemViewModel_S_FileWillBeDeleted;
                return;
            }

            // With two or more links, only the count is shown and no engine call is made. For
            // example, three links format the resource with 3.
            if (RelatedFileLinks.Count > 1)
            {
                this.RelationDescription = string.Format(SR.FileListItemViewModel_S_RelatedToTheNItems, RelatedFileLinks.Count);
                return;
            }

            // This point is reached only with exactly one link. Its target key is wrapped in a
            // one-element array, and the item is fetched by the target's type.
            var fileLink = RelatedFileLinks[0];
            var targetKeys = new[] { fileLink.Key.Target.Key };
            switch (fileLink.Key.Target.Type)
            {
                case Weldefen.Coolendar2Api.DataContracts.FileLinkTargetType.Calendar:
                    // The callback resumes on the dispatcher at Loaded priority before setting the
                    // property, and on failure the error message becomes the description. Only the
                    // array for the target's type carries results; the other arrays passed to
                    // FileLinkToString are empty.
                    App.Engine.GetCalendarByKeyAsync(targetKeys, e => BeginInvoke(new Action(() =>
                        this.RelationDescription = e.IsSuccess
                            ? FileLinkHelper.FileLinkToString(fileLink, e.Result, EmptyArray<Schedule>.Value, EmptyArray<Task>.Value, EmptyArray<Folder>.Value)
                            : e.Error.Message), DispatcherPriority.Loaded), false);
                    break;

                case Weldefen.Coolendar2Api.DataContracts.FileLinkTargetType.Schedule:
                    App.Engine.GetScheduleByKeyAsync(targetKeys, e => BeginInvoke(new Action(() =>
                        this.RelationDescription = e.IsSuccess
                            ? FileLinkHelper.FileLinkToString(fileLink, EmptyArray<Calendar>.Value, e.Result, EmptyArray<Task>.Value, EmptyArray<Folder>.Value)
                            : e.Error.Message), DispatcherPriority.Loaded), false);
                    break;

                case Weldefen.Coolendar2Api.DataContracts.FileLinkTargetType.Task:
                    App.Engine.GetTaskByKeyAsync(targetKeys, e => BeginInvoke(new Action(() =>
                        this.RelationDescription = e.IsSuccess
                            ? FileLinkHelper.FileLinkToString(fileLink, EmptyArray<Calendar>.Value, EmptyArray<Schedule>.Value, e.Result, EmptyArray<Folder>.Value)
                            : e.Error.Message), DispatcherPriority.Loaded), false);
                    break;

                case Weldefen.Coolendar2Api.DataContracts.FileLinkTargetType.Folder:
                    App.Engine.GetFolderByKeyAsync(targetKeys, e => BeginInvoke(new Action(() =>
                        this.RelationDescription = e.IsSuccess
                            ? FileLinkHelper.FileLinkToString(fileLink, EmptyArray<Calendar>.Value, EmptyArray<Schedule>.Value, EmptyArray<Task>.Value, e.Result)
                            : e.Error.Message), DispatcherPriority.Loaded), false);
                    break;

                // Any other target type is formatted at once, with every lookup array empty.
                default:
                    this.RelationDescription = FileLinkHelper.FileLinkToString(fileLink, EmptyArray<Calendar>.Value, EmptyArray<Schedule>.Value, EmptyArray<Task>.Value, EmptyArray<Folder>.Value);
                    break;
            }
        }

        /// <summary>
        /// Request relation description update.
        /// </summary>
        public void RequestRelationDescriptionUpdate()
        {
            // Schedules a recomputation without touching the collection.
            adjustRelationDescriptionDelayedAction.OverrideNRun();
        }
    }
}
