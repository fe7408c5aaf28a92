/*
 * Backs a WPF attachment list for one calendar, schedule or task target. LoadAsync clears the
 * lists and calls the static LoadDataAsync, which fetches the file links and then their file infos
 * off the UI thread. The matching items are then added back on the dispatcher, and
 * ContentCompleted is raised. User commands add local files or existing file infos as new items,
 * move removed items into a separate deleted list, queue downloads, or open an editor to attach
 * items to a new calendar, schedule or task. Server change notifications arrive through Update and
 * are applied on the dispatcher only while the view is in its normal or empty state. The raw item
 * collection feeds the read-only list, the sorted collection view, selection, the total size and
 * the content state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;
using FileInfo = Weldefen.Coolendar2Api.DataContracts.FileInfo;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// TargetType and TargetKey are only set at the end of a successful LoadAsync, so AddNewFile
    /// and AddNewFileLinkAsync build items for whichever target was loaded last. Before any load,
    /// TargetKey is null and TargetType holds its default value.
    /// </summary>
    public class AttachmentListViewModel :
        UpdatableViewModel,
        IContentCompletableViewModel,
        INotifyModalDialogOpenClose,
        IRequestPopupClose
    {
        /// <summary>
        /// Pairs the file links of one load with the file infos they refer to. The two lists are
        /// not matched by position; LoadAsync joins them by file info key.
        /// </summary>
        public class LoadDataResult
        {
            /// <summary>
            /// Shared result with two empty lists, handed out when there is no target key to load
            /// for.
            /// </summary>
            public static readonly LoadDataResult Empty;
            static LoadDataResult() {
                Empty = new LoadDataResult(EmptyArray<FileInfo>.Value, EmptyArray<FileLink>.Value);
            }

            public LoadDataResult(
                IList<FileInfo>/*!*/ fileInfos,
                IList<FileLink>/*!*/ fileLinks)
            {
                // Both lists are required, so callers can enumerate FileInfos and FileLinks
                // without null checks.
                if (fileInfos == null) throw new ArgumentNullException("fileInfos");
                if (fileLinks == null) throw new ArgumentNullException("fileLinks");

                this.FileInfos = fileInfos;
                this.FileLinks = fileLinks;
            }

            public IList<FileInfo>/*!*/ FileInfos { get; private set; }
            public IList<FileLink>/*!*/ FileLinks { get; private set; }
        }

        /// <summary>
        /// Names handed to SetProperty when IsViewMode changes. The getters of the other four names
        /// read IsViewMode, so their bound values change along with it.
        /// </summary>
        private static readonly string[] affectedPropertiesOfIsViewMode = new[] {
            "IsViewMode",
            "IsCalendarAttachedFileSupported",
            "IsScheduleAttachedFileSupported",
            "IsTaskAttachedFileSupported",
            "IsAttachToNewItemSupported",
        };

        /// <summary>
        /// Holds the server's upload size limit as text. It is set after each successful load, or
        /// to "?" when no server metadata is cached.
        /// </summary>
        private string readableMaxUploadableFileSize;

        /// <summary>
        /// Starts in view mode, which disables adding and deleting and enables attaching items to a
        /// new calendar, schedule or task.
        /// </summary>
        private bool isViewMode = true;
        private ISyncStateChecker targetSyncStateChecker;
        private FileLinkTargetType targetType;
        /// <summary>
        /// Stays null until a load succeeds. A null key makes LoadDataAsync return the empty result
        /// without contacting the engine.
        /// </summary>
        private int? targetKey = null;

        /// <summary>
        /// Recomputed from the raw collection on every change of that collection, never set
        /// incrementally.
        /// </summary>
        private long totalFileSize;
        /// <summary>
        /// The one list this class mutates. Everything bound to the UI sees it only through the
        /// read-only wrapper and the collection view.
        /// </summary>
        private ObservableCollection<AttachmentListItemViewModel>/*!*/ rawFileLinkViewModels;
        private ReadOnlyObservableCollection<AttachmentListItemViewModel>/*!*/ fileLinkViewModels;
        private ListCollectionView/*!*/ fileLinkCollectionView;
        /// <summary>
        /// Receives the items removed by DeleteFileLink. An item is not added again when an
        /// IsActuallyEqualLink match is already present.
        /// </summary>
        private ObservableCollection<AttachmentListItemViewModel>/*!*/ rawDeletedFileLinkViewModels;
        private ReadOnlyObservableCollection<AttachmentListItemViewModel>/*!*/ deletedFileLinkViewModels;
        private SelectableViewModelHelper<AttachmentListItemViewModel> selectableViewModelHelper;
        private DelegateCommand addFileCommand;
        private DelegateCommand<AttachmentListItemViewModel> saveAllFileLinkCommand;
        private DelegateCommand<AttachmentListItemViewModel> saveFileLinkForRelatedCommand;
        private DelegateCommand<AttachmentListItemViewModel> saveFileLinkAtForRelatedCommand;
        private DelegateCommand<AttachmentListItemViewModel> saveFileLinkAsCommand;
        private DelegateCommand<AttachmentListItemViewModel> attachFileLinkToNewCalendarForRelatedCommand;
        private DelegateCommand<AttachmentListItemViewModel> attachFileLinkToNewScheduleForRelatedCommand;
        private DelegateCommand<AttachmentListItemViewModel> attachFileLinkToNewTaskForRelatedCommand;
        private DelegateCommand<AttachmentListItemViewModel> deleteFileLinkForRelatedCommand;
        private DelegateCommand deleteFileLinkForSelectedCommand;
        private DelegateCommand openDownloadFolderCommand;

        public AttachmentListViewModel(Dispatcher/*!*/ dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Raises ModalDialogOpening before the action and ModalDialogClosed after it, so listeners
        /// know a modal dialog is showing. Each action passes its result back through a local
        /// variable captured by the lambda.
        /// </summary>
        private void DoModalDialogAction(Action/*!*/ action)
        {
            OnModalDialogOpening();
            action();
            OnModalDialogClosed();
        }

#region Properties

        public string ReadableMaxUploadableFileSize
        {
            get { return this.readableMaxUploadableFileSize; }

            private set
            {
                this.SetProperty(ref this.readableMaxUploadableFileSize, value,
                    "ReadableMaxUploadableFileSize");
            }
        }

        /// <summary>
        /// Setting this also announces the capability properties listed in
        /// affectedPropertiesOfIsViewMode.
        /// </summary>
        public bool IsViewMode
        {
            get { return this.isViewMode; }

            set
            {
                this.SetProperty(ref this.isViewMode, value,
                    affectedPropertiesOfIsViewMode);
            }
        }

        /// <summary>
        /// True only when server metadata is cached, the server reports the capability and the list
        /// is in view mode. For example, missing metadata or edit mode gives false.
        /// </summary>
        public bool IsCalendarAttachedFileSupported
        {
            get
            {
                var coreMetadata = App.Engine.GetCachedMetadata();

                return coreMetadata != null && coreMetadata.IsCalendarAttachedFileSupported && this.IsViewMode;
            }
        }

        /// <summary>
        /// Same three conditions as the calendar flag, using the server's schedule capability.
        /// </summary>
        public bool IsScheduleAttachedFileSupported
        {
            get
            {
                var coreMetadata = App.Engine.GetCachedMetadata();

                return coreMetadata != null && coreMetadata.IsScheduleAttachedFileSupported && this.IsViewMode;
            }
        }

        /// <summary>
        /// Same three conditions as the calendar flag, using the server's task capability.
        /// </summary>
        public bool IsTaskAttachedFileSupported
        {
            get
            {
                var coreMetadata = App.Engine.GetCachedMetadata();

                return coreMetadata != null && coreMetadata.IsTaskAttachedFileSupported && this.IsViewMode;
            }
        }

        /// <summary>
        /// True when at least one of the three attach targets is available. It therefore also
        /// depends on cached metadata and view mode.
        /// </summary>
        public bool IsAttachToNewItemSupported
        {
            get
            {
                return this.IsCalendarAttachedFileSupported || this.IsScheduleAttachedFileSupported
                    || this.IsTaskAttachedFileSupported;
            }
        }

        public ISyncStateChecker TargetSyncStateChecker
        {
            get { return this.targetSyncStateChecker; }

            set
            {
                this.SetProperty(ref this.targetSyncStateChecker, value,
                    "TargetSyncStateChecker");
            }
        }

        /// <summary>
        /// Returns false when no checker has been assigned. The Apply methods then drop
        /// notifications caused by synchronization.
        /// </summary>
        private bool IsTargetCurrentlySynchronized()
        {
            return this.TargetSyncStateChecker != null && this.TargetSyncStateChecker.IsCurrentlySynchronized();
        }

        public FileLinkTargetType TargetType
        {
            get { return this.targetType; }

            private set
            {
                this.SetProperty(ref this.targetType, value,
                    "TargetType");
            }
        }

        public int? TargetKey
        {
            get { return this.targetKey; }

            private set
            {
                this.SetProperty(ref this.targetKey, value,
                    "TargetKey");
            }
        }

        public long TotalFileSize
        {
            get { return this.totalFileSize; }

            private set
            {
                this.SetProperty(ref this.totalFileSize, value,
                    "TotalFileSize");
            }
        }

        /// <summary>
        /// Compares the current item count with LargeEnoughBaseCount. The CollectionChanged handler
        /// below raises the change notification for it.
        /// </summary>
        public bool IsLargeEnough
        {
            get { return this.RawFileLinkViewModels.Count >= LargeEnoughBaseCount; }
        }

        private ObservableCollection<AttachmentListItemViewModel>/*!*/ RawFileLinkViewModels
        {
            get
            {
                // Created lazily together with its change handler, so every later add, remove or
                // clear goes through that handler.
                if (this.rawFileLinkViewModels == null) {
                    this.rawFileLinkViewModels = new ObservableCollection<AttachmentListItemViewModel>();

                    this.rawFileLinkViewModels.CollectionChanged += (_, e) => {
                        // Sums the Size of every item. For example, items of 100 and 250 bytes
                        // give 350, and an empty list gives 0.
                        this.TotalFileSize = this.RawFileLinkViewModels.Sum(p => p.Size);

                        this.OnPropertyChanged(
                            "IsLargeEnough"
                        );

                        // While a load is in progress, the state is left as Progress, and
                        // LoadAsync sets the final state once after adding all results. Otherwise,
                        // for example, a delete that empties the list switches the state to Empty.
                        if (!this.IsInProgress) {
                            this.ContentViewState = this.RawFileLinkViewModels.Any() ?
                                ContentViewState.Normal : ContentViewState.Empty;
                        }
                    };
                }

                return this.rawFileLinkViewModels;
            }
        }

        public ReadOnlyObservableCollection<AttachmentListItemViewModel>/*!*/ FileLinkViewModels
        {
            get
            {
                if (this.fileLinkViewModels == null) {
                    // A live read-only wrapper over the raw collection, so it reflects later
                    // changes without being rebuilt.
                    this.fileLinkViewModels = new ReadOnlyObservableCollection<AttachmentListItemViewModel>(
                        this.RawFileLinkViewModels);
                }

                return this.fileLinkViewModels;
            }
        }

        public ListCollectionView/*!*/ FileLinkCollectionView
        {
            get
            {
                if (this.fileLinkCollectionView == null) {
                    // The view wraps the read-only list, and the default sort descriptions are
                    // added only once, when the view is first created.
                    this.fileLinkCollectionView = new ListCollectionView(this.FileLinkViewModels);

                    foreach (var description in FileLinkViewModel.DefaultSortDescriptions) {
                        this.fileLinkCollectionView.SortDescriptions.Add(description);
                    }
                }

                return this.fileLinkCollectionView;
            }   
        }

        private ObservableCollection<AttachmentListItemViewModel>/*!*/ RawDeletedFileLinkViewModels
        {
            get
            {
                if (this.rawDeletedFileLinkViewModels == null) {
                    // Created lazily; only DeleteFileLink adds to it and LoadAsync clears it.
                    this.rawDeletedFileLinkViewModels = new ObservableCollection<AttachmentListItemViewModel>();
                }

                return this.rawDeletedFileLinkViewModels;
            }
        }

        public ReadOnlyObservableCollection<AttachmentListItemViewModel>/*!*/ DeletedFileLinkViewModels
        {
            get
            {
                if (this.deletedFileLinkViewModels == null) {
                    this.deletedFileLinkViewModels = new ReadOnlyObservableCollection<AttachmentListItemViewModel>(
                        this.RawDeletedFileLinkViewModels);
                }

                return this.deletedFileLinkViewModels;
            }
        }

        private SelectableViewModelHelper<AttachmentListItemViewModel>/*!*/ SelectableViewModelHelper
        {
            get
            {
                if (this.selectableViewModelHelper == null) {
                    // The helper works on the raw collection, so the selection commands act on the
                    // same items that are shown.
                    this.selectableViewModelHelper =
                        new SelectableViewModelHelper<AttachmentListItemViewModel>(this.RawFileLinkViewModels);
                }

                return this.selectableViewModelHelper;
            }
        }

        public ICommand/*!*/ SelectAllCommand
        {
            get { return this.SelectableViewModelHelper.SelectAllCommand; }
        }

        public ICommand/*!*/ SelectCommand
        {
            get { return this.SelectableViewModelHelper.SelectCommand; }
        }

        public ICommand/*!*/ DeselectCommand
        {
            get { return this.SelectableViewModelHelper.DeselectCommand; }
        }

        public ICommand/*!*/ AddFileCommand
        {
            get
            {
                if (this.addFileCommand == null) {
                    this.addFileCommand = new DelegateCommand(AddFile, CanAddFile);
                }

                return this.addFileCommand;
            }
        }

        public ICommand/*!*/ SaveAllFileLinkCommand
        {
            get
            {
                if (this.saveAllFileLinkCommand == null) {
                    // Ignores the command parameter and always acts on the whole raw collection.
                    this.saveAllFileLinkCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.SaveFileLink(this.RawFileLinkViewModels, false),
                        p => this.CanSaveFileLink(this.RawFileLinkViewModels, false)
                    );
                }

                return this.saveAllFileLinkCommand;
            }
        }

        public ICommand/*!*/ SaveFileLinkForRelatedCommand
        {
            get
            {
                if (this.saveFileLinkForRelatedCommand == null) {
                    // The parameter is the item the command was invoked on. The targets come from
                    // GetRelatedItems on the raw collection, and ToArray takes a fresh snapshot
                    // for each execute and can-execute call.
                    this.saveFileLinkForRelatedCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.SaveFileLink(this.RawFileLinkViewModels.GetRelatedItems(p).ToArray(), false),
                        p => this.CanSaveFileLink(this.RawFileLinkViewModels.GetRelatedItems(p).ToArray(), false)
                    );
                }

                return this.saveFileLinkForRelatedCommand;
            }
        }

        public ICommand/*!*/ SaveFileLinkAtForRelatedCommand
        {
            get
            {
                if (this.saveFileLinkAtForRelatedCommand == null) {
                    this.saveFileLinkAtForRelatedCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.SaveFileLinkAt(this.RawFileLinkViewModels.GetRelatedItems(p).ToArray(), false),
                        p => this.CanSaveFileLinkAt(this.RawFileLinkViewModels.GetRelatedItems(p).ToArray(), false)
                    );
                }

                return this.saveFileLinkAtForRelatedCommand;
            }
        }

        public ICommand/*!*/ SaveFileLinkAsCommand
        {
            get
            {
                if (this.saveFileLinkAsCommand == null) {
                    // Acts on the single item passed as the parameter, without looking up related
                    // items.
                    this.saveFileLinkAsCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        SaveFileLinkAs, CanSaveFileLinkAs
                    );
                }

                return this.saveFileLinkAsCommand;
            }
        }

        public ICommand/*!*/ AttachFileLinkToNewCalendarForRelatedCommand
        {
            get
            {
                if (this.attachFileLinkToNewCalendarForRelatedCommand == null) {
                    // Each attach command builds its target list from the invoked item in the same
                    // way as the save commands, and passes its own target type.
                    this.attachFileLinkToNewCalendarForRelatedCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.AttachFileLinkToNewItem(FileLinkTargetType.Calendar,
                            this.RawFileLinkViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanAttachFileLinkToNewItem(FileLinkTargetType.Calendar,
                            this.RawFileLinkViewModels.GetRelatedItems(p).ToArray())
                    );
                }

                return this.attachFileLinkToNewCalendarForRelatedCommand;
            }
        }

        public ICommand/*!*/ AttachFileLinkToNewScheduleForRelatedCommand
        {
            get
            {
                if (this.attachFileLinkToNewScheduleForRelatedCommand == null) {
                    this.attachFileLinkToNewScheduleForRelatedCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.AttachFileLinkToNewItem(FileLinkTargetType.Schedule,
                            this.RawFileLinkViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanAttachFileLinkToNewItem(FileLinkTargetType.Schedule,
                            this.RawFileLinkViewModels.GetRelatedItems(p).ToArray())
                    );
                }

                return this.attachFileLinkToNewScheduleForRelatedCommand;
            }
        }

        public ICommand/*!*/ AttachFileLinkToNewTaskForRelatedCommand
        {
            get
            {
                if (this.attachFileLinkToNewTaskForRelatedCommand == null) {
                    this.attachFileLinkToNewTaskForRelatedCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.AttachFileLinkToNewItem(FileLinkTargetType.Task,
                            this.RawFileLinkViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanAttachFileLinkToNewItem(FileLinkTargetType.Task,
                            this.RawFileLinkViewModels.GetRelatedItems(p).ToArray())
                    );
                }

                return this.attachFileLinkToNewTaskForRelatedCommand;
            }
        }

        public ICommand/*!*/ DeleteFileLinkForRelatedCommand
        {
            get
            {
                if (this.deleteFileLinkForRelatedCommand == null) {
                    // Uses the related items of the invoked item and asks for confirmation,
                    // because askDelete keeps its default value.
                    this.deleteFileLinkForRelatedCommand = new DelegateCommand<AttachmentListItemViewModel>(
                        p => this.DeleteFileLink(this.RawFileLinkViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanDeleteFileLink(this.RawFileLinkViewModels.GetRelatedItems(p).ToArray())
                    );
                }

                return this.deleteFileLinkForRelatedCommand;
            }
        }

        public ICommand/*!*/ DeleteFileLinkForSelectedCommand
        {
            get
            {
                if (this.deleteFileLinkForSelectedCommand == null) {
                    // Acts on the items currently selected in the raw collection, snapshotted with
                    // ToArray for each call.
                    this.deleteFileLinkForSelectedCommand = new DelegateCommand(
                        () => this.DeleteFileLink(this.RawFileLinkViewModels.GetSelectedItems().ToArray()),
                        () => this.CanDeleteFileLink(this.RawFileLinkViewModels.GetSelectedItems().ToArray())
                    );
                }

                return this.deleteFileLinkForSelectedCommand;
            }
        }

        public ICommand/*!*/ OpenDownloadFolderCommand
        {
            get
            {
                if (this.openDownloadFolderCommand == null) {
                    // Opens the default download folder through UIHelper; it does not depend on
                    // the list's state.
                    this.openDownloadFolderCommand = new DelegateCommand(UIHelper.OpenDefaultDownloadFolder);
                }

                return this.openDownloadFolderCommand;
            }
        }

#endregion

        /// <summary>
        /// Returns the shared empty array for null; otherwise it returns a new array holding just
        /// that item.
        /// </summary>
        private IList<AttachmentListItemViewModel>/*!*/ GetItemAsList(AttachmentListItemViewModel viewModel)
        {
            if (viewModel == null) return EmptyArray<AttachmentListItemViewModel>.Value;

            return new[] { viewModel };
        }

        /// <summary>
        /// Requires a non-empty list, a signed-in identity, a live connection, the normal or empty
        /// state, and at least one uploaded item among the targets.
        /// </summary>
        public bool CanSaveFileLink(IList<AttachmentListItemViewModel>/*!*/ targets, bool isAutoRun = false)
        {
            if (targets == null || !targets.Any()) return false;

            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected
                || (!this.IsNormal && !this.IsEmpty)) {
                return false;
            }

            if (!targets.Any(p => p.IsUploaded)) return false;

            return true;
        }

        /// <summary>
        /// Re-checks CanSaveFileLink first, because the public overloads can be called directly as
        /// well as through commands.
        /// </summary>
        private void SaveFileLink(IList<AttachmentListItemViewModel>/*!*/ targets, string/*!*/ folderPath, bool isAutoRun = false)
        {
            if (folderPath == null) throw new ArgumentNullException("folderPath");

            if (!this.CanSaveFileLink(targets, isAutoRun)) return;

            // Items that are not uploaded cannot be downloaded. If, say, 1 of 3 targets is not
            // uploaded, the user is asked about 1 item and, on OK, the other 2 are queued.
            var notUploadedCount = targets.Count(p => !p.IsUploaded);

            if (notUploadedCount > 0) {
                bool isOk = false;

                this.DoModalDialogAction(() =>
                    isOk = UIHelper.AskOkCancel(string.Format(Properties.Resources.S_TheNItemCanNotBeSavedBecauseNotUploaded_ContinueQ,
                            notUploadedCount)) == MessageBoxResult.OK);

                if (!isOk) return;
            }

            var filteredTargets = targets.Where(p => p.IsUploaded).ToArray();
            // Sized for the best case. Names rejected by GetDownloadFilePath are skipped silently,
            // so fewer requests may be queued.
            var downloadRequests = new List<UploadDownloadRequest>(filteredTargets.Length);

            for (int i = 0; i < filteredTargets.Length; ++i) {
                var filePath = GetDownloadFilePath(folderPath, filteredTargets[i].FileInfo.Name);
                if (filePath == null) continue;

                downloadRequests.Add(new UploadDownloadRequest(
                    false, filteredTargets[i].FileInfo.Key, filteredTargets[i].FileInfo.Size,
                    filePath, isAutoRun
                ));
            }

            // All downloads are queued as one batch, each carrying the isAutoRun flag it was
            // given.
            App.EnqueueUploadDownloadAsync(downloadRequests.ToArray());
        }

        /// <summary>
        /// Path.GetFileName keeps only the last path segment of the server-side name, so the file
        /// always lands directly in folderPath. The method returns null for a null name or one made
        /// only of spaces and dots. For example, ".." trims to an empty string and is rejected,
        /// while "report.pdf" becomes folderPath\report.pdf.
        /// </summary>
        private static string GetDownloadFilePath(string/*!*/ folderPath, string fileName)
        {
            var name = Path.GetFileName(fileName);
            if (name == null || name.Trim().Trim('.').Length == 0) return null;

            return Path.Combine(folderPath, name);
        }

        /// <summary>
        /// Reads the download configuration on every call, so a changed default folder takes effect
        /// immediately.
        /// </summary>
        public void SaveFileLink(IList<AttachmentListItemViewModel>/*!*/ targets, bool isAutoRun = false)
        {
            this.SaveFileLink(targets, DownloadConfig.Load().DefaultFolderPath, isAutoRun);
        }

        public bool CanSaveFileLinkAt(IList<AttachmentListItemViewModel>/*!*/ targets, bool isAutoRun = false)
        {
            return this.CanSaveFileLink(targets, isAutoRun);
        }

        /// <summary>
        /// If the folder dialog is cancelled, folderPath stays null and nothing is queued.
        /// Otherwise it takes the same download path as the default-folder overload.
        /// </summary>
        public void SaveFileLinkAt(IList<AttachmentListItemViewModel>/*!*/ targets, bool isAutoRun = false)
        {
            if (!this.CanSaveFileLinkAt(targets, isAutoRun)) return;

            string folderPath = null;

            this.DoModalDialogAction(() => {
                var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    folderPath = folderBrowserDialog.SelectedPath;
                }
            });

            if (folderPath == null) return;

            this.SaveFileLink(targets, folderPath, isAutoRun);
        }

        /// <summary>
        /// The single-item version of CanSaveFileLink: the same identity, connection and state
        /// checks, and the one target must be uploaded.
        /// </summary>
        public bool CanSaveFileLinkAs(AttachmentListItemViewModel target)
        {
            if (target == null) return false;
            
            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected
                || (!this.IsNormal && !this.IsEmpty)) {
                return false;
            }

            if (!target.IsUploaded) return false;

            return true;
        }

        public void SaveFileLinkAs(AttachmentListItemViewModel target)
        {
            if (!this.CanSaveFileLinkAs(target)) return;

            string filePath = null;

            // The dialog is offered the item's name as a suggestion. The chosen full path is used
            // as is, without passing through GetDownloadFilePath.
            this.DoModalDialogAction(() => filePath = UIHelper.AskFilePathToSave(target.Name));

            if (filePath == null) return;

            // Queues one download that is never marked as an automatic run.
            App.EnqueueUploadDownloadAsync(new[] { new UploadDownloadRequest(
                false, target.FileInfo.Key, target.FileInfo.Size, filePath, false) }
            );
        }

        /// <summary>
        /// Shows its own error before returning false, so callers only need to stop. The limit
        /// itself may be reached: with a maximum of 10, 8 existing plus 2 new passes, while 8 plus
        /// 3 fails.
        /// </summary>
        private static bool CheckMaxAttachedFileCount(int expectedFileCount)
        {
            var coreMetadata = App.Engine.GetCachedMetadata();

            if (coreMetadata == null) {
                UIHelper.ShowError(Properties.Resources.S_NoServerMetadata);
                return false;
            }

            if (expectedFileCount > coreMetadata.MaxItemAttachedFileCount) {
                UIHelper.ShowError(string.Format(
                    Properties.Resources.AttachmentListViewModel_S_ExceedTheMaxAttachedFileCount, coreMetadata.MaxItemAttachedFileCount));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adding is the opposite mode of attaching: it needs edit mode, plus identity, a
        /// connection and the normal or empty state.
        /// </summary>
        public bool CanAddFile()
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !this.IsViewMode
                && (this.IsNormal || this.IsEmpty);
        }

        public void AddFile()
        {
            if (!this.CanAddFile()) return;

            IEnumerable<string> filePaths = null;

            // A null result from the dialog ends the method without adding anything.
            this.DoModalDialogAction(() => filePaths = UIHelper.AskFilePathToUpload());
            
            if (filePaths == null) return;

            this.AddNewFile(filePaths);
        }

        /// <summary>
        /// Needs view mode, accepts only the calendar, schedule and task types, and refuses if any
        /// target is new. Every other target type returns false.
        /// </summary>
        public bool CanAttachFileLinkToNewItem(FileLinkTargetType fileLinkTargetType, IList<AttachmentListItemViewModel> targets)
        {
            if (targets == null || !targets.Any()) return false;

            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected || !this.IsViewMode
                || (!this.IsNormal && !this.IsEmpty)) {
                return false;
            }

            switch (fileLinkTargetType) {
                case FileLinkTargetType.Calendar:
                case FileLinkTargetType.Schedule:
                case FileLinkTargetType.Task:
                    if (targets.Any(p => p.IsNew)) return false;

                    break;

                default:
                    return false;
            }

            return true;
        }

        public void AttachFileLinkToNewItem(FileLinkTargetType fileLinkTargetType, IList<AttachmentListItemViewModel> targets)
        {
            if (!this.CanAttachFileLinkToNewItem(fileLinkTargetType, targets)) return;

            // Passes only the file info keys. Targets whose FileInfoKey is null are left out.
            UIHelper.OpenFileAttachableEditorWindow(fileLinkTargetType,
                targets.Where(p => p.FileInfoKey != null).Select(p => p.FileInfoKey.Value));
        }

        /// <summary>
        /// Deleting, like adding, is only allowed in edit mode with an identity, a connection and
        /// the normal or empty state.
        /// </summary>
        public bool CanDeleteFileLink(IList<AttachmentListItemViewModel> targets)
        {
            if (targets == null || !targets.Any()) return false;

            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !this.IsViewMode
                && (this.IsNormal || this.IsEmpty);
        }

        /// <summary>
        /// The confirmation shows the number of targets, and askDelete set to false skips it.
        /// Deleting only moves items between the two local lists; nothing here contacts the server.
        /// </summary>
        public void DeleteFileLink(IList<AttachmentListItemViewModel> targets, bool askDelete = true)
        {
            if (!this.CanDeleteFileLink(targets)) return;

            if (askDelete) {
                bool isOk = false;

                this.DoModalDialogAction(
                    () =>  isOk = UIHelper.AskDeleteFileLinks(targets.Count) == MessageBoxResult.OK);

                if (!isOk) return;
            }

            foreach (var target in targets) {
                // Each target is removed from the shown list even when an equal link is already
                // recorded as deleted; only the deleted list avoids duplicates.
                if (!this.RawDeletedFileLinkViewModels.Any(p => p.IsActuallyEqualLink(target))) {
                    this.RawDeletedFileLinkViewModels.Add(target);
                }
                
                this.RawFileLinkViewModels.Remove(target);
            }
        }

        /// <summary>
        /// Returns true on success. On failure it passes the error to the callback, if there is
        /// one, wrapped as a failed LoadDataResult, and returns false so the caller stops its
        /// chain.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(
            AsyncEndedEventArgs/*!*/ e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            if (e.IsSuccess) return true;

            if (callback != null) {
                callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
            }
            
            return false;
        }

        /// <summary>
        /// With no key, the empty result is still delivered through the thread pool, so the
        /// callback is never run on the caller's stack. forceRefresh is passed to every engine call
        /// in the chain.
        /// </summary>
        public static void LoadDataAsync(FileLinkTargetType targetType, int? targetKey, bool isTargetInSyncPeriod,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            if (!targetKey.HasValue) {
                if (callback != null) {
                    ThreadPool.QueueUserWorkItem(_ => callback(new AsyncEndedEventArgs<LoadDataResult>(null, LoadDataResult.Empty)));
                }

                return;
            }

            // Second stage of the chain: once the file links arrive, it requests the file infos
            // for their keys, then delivers both lists together.
            Action<AsyncEndedEventArgs<IList<FileLink>>> onGetFileLink = e => {
                if (!CheckAsyncEndedEventArgs(e, callback)) return;

                var fileLinks = e.Result;
                // Keys are taken one per link without removing duplicates, so links that share a
                // file info send the same key more than once.
                var fileInfoKeys = fileLinks.Select(p => p.Key.FileInfoKey).ToArray();

                App.Engine.GetFileInfoByKeyAsync(fileInfoKeys, e2 => {
                    if (!CheckAsyncEndedEventArgs(e2, callback)) return;

                    var fileInfos = e2.Result;

                    if (callback != null) {
                        // The result is delivered on a thread-pool thread, so callers must switch
                        // to the dispatcher themselves, as LoadAsync does.
                        ThreadPool.QueueUserWorkItem(_ => callback(new AsyncEndedEventArgs<LoadDataResult>(
                            null, new LoadDataResult(fileInfos, fileLinks))));
                    }
                }, forceRefresh);
            };

            // The sync path requests file links without naming the target, so the result can
            // include other targets' links. LoadAsync filters them out.
            if (isTargetInSyncPeriod) {
                App.Engine.GetSyncFileLinkAsync(onGetFileLink, forceRefresh);
            } else {
                // Outside the sync period, only the single requested target is asked for.
                var key = new FileLinkTarget(true) { Type = targetType, Key = targetKey.Value };

                App.Engine.GetFileLinkByTargetAsync(new FileLinkTarget[] { key }, onGetFileLink, forceRefresh);
            }
        }

        /// <summary>
        /// Refuses while a load is in progress, which keeps two loads from filling the list at
        /// once.
        /// </summary>
        public bool CanLoadAsync(FileLinkTargetType targetType, int? targetKey, bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !this.IsInProgress;
        }

        public void LoadAsync(FileLinkTargetType targetType, int? targetKey,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback, bool forceRefresh = false)
        {
            // When loading is not possible, the callback gets a failure synchronously, on the
            // caller's thread.
            if (!this.CanLoadAsync(targetType, targetKey, forceRefresh)) {
                if (callback != null) {
                    callback(new AsyncEndedEventArgs<LoadDataResult>(LoadAsyncNotAvailableException.Empty));
                }

                return;
            }

            // Progress is set before the lists are cleared, so the CollectionChanged handler
            // leaves the state alone until the results are applied.
            this.ContentViewState = ContentViewState.Progress;

            // The clearing is queued on the dispatcher before the load starts, ahead of the
            // delegate that later adds the results.
            this.BeginInvoke(() => {
                this.RawFileLinkViewModels.Clear();
                this.RawDeletedFileLinkViewModels.Clear();
            });

            LoadDataAsync(targetType, targetKey, this.IsTargetCurrentlySynchronized(), e => {
                // On failure the error state, the message and the callback are all handled on the
                // dispatcher, and nothing is added.
                if (!e.IsSuccess) {
                    this.BeginInvoke(delegate {
                        this.ContentViewState = ContentViewState.Error;
                        this.ErrorMessage = e.Error.Message;

                        if (callback != null) {
                            callback(e);
                        }
                    });

                    return;
                }

                var itemViewModels = new List<AttachmentListItemViewModel>();

                foreach (var fileLink in e.Result.FileLinks) {
                    // Keeps only the links of the requested target, which matters for the sync
                    // path. For example, a link for task 5 is dropped while calendar 5 is loaded.
                    if (fileLink.Key.Target.Type != targetType || fileLink.Key.Target.Key != targetKey) {
                        continue;
                    }

                    // Joins each link to its file info by key. A link whose file info was not
                    // returned is skipped rather than shown without data.
                    var fileInfo = e.Result.FileInfos.FirstOrDefault(p => p.Key == fileLink.Key.FileInfoKey);
                    if (fileInfo == null) continue;

                    itemViewModels.Add(new AttachmentListItemViewModel(false, fileInfo, fileLink));
                }

                // Everything that touches bound state runs on the dispatcher. The callback runs
                // before ContentCompleted is raised.
                this.BeginInvoke(delegate {
                    var coreMetadata = App.Engine.GetCachedMetadata();

                    this.ReadableMaxUploadableFileSize = coreMetadata != null ?
                        coreMetadata.MaxReceivedFileSize.ToReadableFileSize("#.#") : "?";

                    foreach (var itemViewModel in itemViewModels) {
                        this.RawFileLinkViewModels.Add(itemViewModel);
                    }

                    // The target is recorded only here, after the items are added, so the Apply
                    // methods match notifications against the newly loaded target from this point
                    // on.
                    this.TargetType = targetType;
                    this.TargetKey = targetKey;
                    this.ContentViewState = this.RawFileLinkViewModels.Any() ?
                        ContentViewState.Normal : ContentViewState.Empty;

                    if (callback != null) {
                        callback(e);
                    }

                    this.OnContentCompleted();
                });
            }, forceRefresh);
        }

        /// <summary>
        /// Checks every path before adding any. The first missing or oversized file shows an error
        /// and cancels the whole batch.
        /// </summary>
        public void AddNewFile(IEnumerable<string>/*!*/ filePaths)
        {
            if (filePaths == null) throw new ArgumentNullException("filePaths");
            if (!filePaths.Any()) return;

            if (!this.IsNormal && !this.IsEmpty) {
                return;
            }

            // Counts every given path, including ones that will later be skipped as duplicates, so
            // the limit check can refuse a batch that would actually fit.
            if (!CheckMaxAttachedFileCount(this.RawFileLinkViewModels.Count + filePaths.Count())) {
                return;
            }

            var coreMetadata = App.Engine.GetCachedMetadata();

            if (coreMetadata == null) {
                UIHelper.ShowError(Properties.Resources.S_NoServerMetadata);
                return;
            }

            foreach (var filePath in filePaths) {
                var fileInfo = new System.IO.FileInfo(filePath);
                if (!fileInfo.Exists) {
                    UIHelper.ShowError(string.Format(
                        Properties.Resources.AttachmentListViewModel_S_TheFileNameDoesNotExist, fileInfo.Name));
                    return;
                }
                // Compares the file's length in bytes with the server's MaxReceivedFileSize from
                // cached metadata; a file exactly at the limit is accepted.
                if (fileInfo.Length > coreMetadata.MaxReceivedFileSize) {
                    UIHelper.ShowError(string.Format(
                        Properties.Resources.AttachmentListViewModel_S_TheFileNameExceedsTheMaxUploadFileSize,
                        fileInfo.Name, coreMetadata.MaxReceivedFileSize.ToReadableFileSize("#.#")
                    ));
                    return;
                }
            }

            var identity = App.Engine.GetIdentity();

            if (identity == null) {
                UIHelper.ShowError(Properties.Resources.S_NoIdentity);
                return;
            }

            foreach (var filePath in filePaths) {
                // Skips a path that an item already holds as its FilePathToUpload, comparing
                // case-insensitively.
                if (this.RawFileLinkViewModels.Any(p => string.Compare(filePath, p.FilePathToUpload, true) == 0)) {
                    continue;
                }

                // New items belong to the currently loaded TargetType and TargetKey and record the
                // signed-in identity's key.
                var fileLinkViewModel = new AttachmentListItemViewModel(
                    this.TargetType, this.TargetKey, identity.Key, filePath);

                this.RawFileLinkViewModels.Add(fileLinkViewModel);
            }
        }

        /// <summary>
        /// Checks the state and the count limit before the request, and again on the dispatcher
        /// after the reply, because the list may have changed in between.
        /// </summary>
        public void AddNewFileLinkAsync(IEnumerable<int>/*!*/ fileInfoKeys)
        {
            if (fileInfoKeys == null) throw new ArgumentNullException("fileInfoKeys");
            if (!fileInfoKeys.Any()) return;

            if (!this.IsNormal && !this.IsEmpty) {
                return;
            }

            if (!CheckMaxAttachedFileCount(this.RawFileLinkViewModels.Count + fileInfoKeys.Count())) {
                return;
            }

            // The engine callback is sent straight to the dispatcher. Errors are shown to the user
            // and nothing is added.
            App.Engine.GetFileInfoByKeyAsync(fileInfoKeys.ToArray(), e => this.BeginInvoke(() => {
                if (!e.IsSuccess) {
                    UIHelper.ShowError(e.Error.Message);
                    return;
                }

                if (!this.IsNormal && !this.IsEmpty) {
                    return;
                }

                if (!CheckMaxAttachedFileCount(this.RawFileLinkViewModels.Count + fileInfoKeys.Count())) {
                    return;
                }

                var identity = App.Engine.GetIdentity();

                if (identity == null) {
                    UIHelper.ShowError(Properties.Resources.S_NoIdentity);
                    return;
                }

                foreach (var fileInfo in e.Result) {
                    // A file info already present in the list is skipped by key, so adding the
                    // same keys twice does not duplicate items.
                    if (this.RawFileLinkViewModels.Any(p => p.FileInfoKey == fileInfo.Key)) continue;

                    this.RawFileLinkViewModels.Add(
                        new AttachmentListItemViewModel(fileInfo, this.TargetType, this.TargetKey, identity.Key));
                }
            }));
        }

        /// <summary>
        /// Returns true when the link is handled, either ignored or applied to an existing item,
        /// and false when the caller should add it as a new item. Changes caused by synchronization
        /// are ignored unless the target is currently synchronized.
        /// </summary>
        private bool ApplyAddedOrChangedFileLinkToExistedItem(FileLink/*!*/ fileLink, bool isCausedBySync)
        {
            if (!this.IsTargetCurrentlySynchronized()) {
                if (isCausedBySync) {
                    return true;
                }
            }

            if (fileLink.Key.Target.Type != this.TargetType
                || fileLink.Key.Target.Key != this.TargetKey) {
                return true;
            }

            var itemViewModel = this.RawFileLinkViewModels.FirstOrDefault(p => fileLink.Key.Equals(p.FileLink.Key));

            if (itemViewModel != null) {
                // An item is updated only when the link differs in something other than its create
                // date; differences in create date alone are ignored.
                if (!itemViewModel.FileLink.EqualsExceptCreateDate(fileLink)) {
                    itemViewModel.Apply(fileLink);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// If no existing item takes the link, the method fetches its file info and then adds a new
        /// item on the dispatcher. Fetch failures and missing file infos are ignored silently.
        /// </summary>
        private void ApplyAddedOrChangedFileLinkAsync(FileLink/*!*/ fileLink, bool isCausedBySync)
        {
            if (this.ApplyAddedOrChangedFileLinkToExistedItem(fileLink, isCausedBySync)) return;

            App.Engine.GetFileInfoByKeyAsync(new[] { fileLink.Key.FileInfoKey }, e => {
                if (!e.IsSuccess) return;

                var fileInfo = e.Result.FirstOrDefault(p => p.Key == fileLink.Key.FileInfoKey);

                if (fileInfo == null) return;

                this.BeginInvoke(delegate {
                    // The state and the existing items are checked again on the dispatcher,
                    // because a load or another notification may have run while the file info was
                    // being fetched.
                    if (!this.IsNormal && !this.IsEmpty) {
                        return;
                    }

                    if (this.ApplyAddedOrChangedFileLinkToExistedItem(fileLink, isCausedBySync)) return;
                
                    this.RawFileLinkViewModels.Add(new AttachmentListItemViewModel(false, fileInfo, fileLink));
                });
            });
        }

        /// <summary>
        /// Uses the same sync and target filters as the add path, then removes the item whose link
        /// key matches, if there is one.
        /// </summary>
        private void ApplyDeletedFileLink(FileLinkKey/*!*/ fileLinkKey, bool isCausedBySync)
        {
            if (!this.IsTargetCurrentlySynchronized()) {
                if (isCausedBySync) {
                    return;
                }
            }

            if (fileLinkKey.Target.Type != this.TargetType
                || fileLinkKey.Target.Key != this.TargetKey) {
                return;
            }

            var itemViewModel = this.RawFileLinkViewModels.FirstOrDefault(p => fileLinkKey.Equals(p.FileLink.Key));

            if (itemViewModel != null) {
                this.RawFileLinkViewModels.Remove(itemViewModel);
            }
        }

        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            // Matches on the file info key only, without checking the target, and snapshots the
            // matches with ToArray before removing them from the collection.
            var itemViewModels = this.RawFileLinkViewModels.Where(p => p.FileLink.Key.FileInfoKey == fileInfoKey).ToArray();

            foreach (var itemViewModel in itemViewModels) {
                this.RawFileLinkViewModels.Remove(itemViewModel);
            }
        }

        private void ApplyDeletedFileLinkByTarget(FileLinkTarget/*!*/ fileLinkTarget)
        {
            // Removes every item that is not new, so files added locally but not yet saved stay in
            // the list.
            if (fileLinkTarget.Type != this.TargetType || fileLinkTarget.Key != this.TargetKey) return;

            var itemViewModels = this.RawFileLinkViewModels.Where(p => !p.IsNew).ToArray();

            foreach (var itemViewModel in itemViewModels) {
                this.RawFileLinkViewModels.Remove(itemViewModel);
            }
        }

        /// <summary>
        /// Looping directly is fine here, because Apply updates the item and does not change the
        /// collection.
        /// </summary>
        private void ApplyUploadedFile(int fileInfoKey)
        {
            foreach (var itemViewModel in this.RawFileLinkViewModels) {
                if (itemViewModel.FileInfoKey != fileInfoKey || itemViewModel.IsUploaded) continue;

                // Builds a copy of the item's FileInfo with IsUploaded set, freezes it, and hands
                // the copy to the item.
                var fileInfo = new FileInfo(itemViewModel.FileInfo);

                fileInfo.IsUploaded = true;
                fileInfo.Freeze();
                
                itemViewModel.Apply(fileInfo);
            }
        }

        /// <summary>
        /// Calls the base first, then ignores every tag type except the six file-link and upload
        /// types.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);

            if (tagType != TagType.FileLinkAdded
                && tagType != TagType.FileLinkChanged
                && tagType != TagType.FileLinkDeleted
                && tagType != TagType.FileLinkDeletedByTarget
                && tagType != TagType.FileLinkDeletedByFileInfoKey
                && tagType != TagType.Uploaded) {
                return;
            }

            this.BeginInvoke(delegate {
                // Notifications arriving while the view is loading or showing an error are
                // dropped.
                if (!this.IsNormal && !this.IsEmpty) {
                    return;
                }

                if (tagType == TagType.FileLinkAdded) {
                    // Each branch casts the tag to the class that goes with its tag type.
                    var t = (FileLinkAddedTag)tag;

                    this.ApplyAddedOrChangedFileLinkAsync(t.Target, t.IsSync);
                } else if (tagType == TagType.FileLinkChanged) {
                    var t = (FileLinkChangedTag)tag;

                    this.ApplyAddedOrChangedFileLinkAsync(t.Target, t.IsSync);
                } else if (tagType == TagType.FileLinkDeleted) {
                    var t = (FileLinkDeletedTag)tag;

                    this.ApplyDeletedFileLink(t.Key, t.IsSync);
                } else if (tagType == TagType.FileLinkDeletedByFileInfoKey) {
                    var t = (FileLinkDeletedByFileInfoKeyTag)tag;

                    this.ApplyDeletedFileLinkByFileInfoKey(t.FileInfoKey);
                } else if (tagType == TagType.FileLinkDeletedByTarget) {
                    var t = (FileLinkDeletedByTargetTag)tag;

                    this.ApplyDeletedFileLinkByTarget(t.Target);
                } else if (tagType == TagType.Uploaded) {
                    var t = (UploadedTag)tag;

                    this.ApplyUploadedFile(t.FileInfoKey);
                }
            });
        }

#region Events

        public event EventHandler ContentCompleted;

        // 컨텐츠가 완료되었을 때 발생시킨다.
        protected virtual void OnContentCompleted()
        {
            // Raised at the end of a successful LoadAsync, after the callback. The handler is
            // copied to a local before the null check, so a handler removed in between cannot
            // cause a null call.
            var eh = this.ContentCompleted;
            if (eh != null) {
                eh(this, EventArgs.Empty);
            }
        }

        public event EventHandler ModalDialogOpening;

        // 모달창 대화상자가 열릴 때 발생시킨다. 대화상자를 여는 부분이 여러 곳이므로 형편에 따른 호출 해제는 하지 않는다.
        protected virtual void OnModalDialogOpening()
        {
            // Raised by DoModalDialogAction before each dialog that action shows.
            var eh = this.ModalDialogOpening;
            if (eh != null) {
                eh(this, EventArgs.Empty);
            }
        }

        public event EventHandler ModalDialogClosed;

        /// <summary>
        /// Raised by DoModalDialogAction once the action has returned.
        /// </summary>
        protected virtual void OnModalDialogClosed()
        {
            var eh = this.ModalDialogClosed;
            if (eh != null) {
                eh(this, EventArgs.Empty);
            }
        }

        public event EventHandler PopupCloseRequested;

        /// <summary>
        /// Raises PopupCloseRequested for listeners of IRequestPopupClose, using the same
        /// copy-then-check pattern.
        /// </summary>
        protected virtual void OnPopupCloseRequested()
        {
            var eh = this.PopupCloseRequested;
            if (eh != null) {
                eh(this, EventArgs.Empty);
            }
        }

#endregion
    }
}
