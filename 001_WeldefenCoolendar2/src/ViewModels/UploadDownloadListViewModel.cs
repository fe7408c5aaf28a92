/*
 * Keeps an ordered list of transfer items and runs them through App.Engine one at a time.
 * EnqueueUploadDownload adds items and calls RunNext. RunNext picks the first StandBy item and Run
 * starts it. The engine's callback reaches OnRunEnded, which clears the running slot and calls
 * RunNext again. runningItem and runningCancellation are the shared state that keeps a single
 * transfer in flight, and every method that puts items back to StandBy ends with RunNext so the
 * queue moves on. Downloads whose target file exists are parked in FileAlreadyExists until a
 * related-item command sets a directive for them or removes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The upload/download queue: transfers run one at a time, in the order they were queued,
    /// through the engine to the file storage. A download whose file already exists waits for the
    /// user to overwrite, continue, skip or save it elsewhere.
    /// </summary>
    public class UploadDownloadListViewModel : DispatcherViewModel, IUploadDownloadListItemCommandMethodProvider
    {
        /// <summary>
        /// Backing list for the queue; its order is the run order, since RunNext takes the first
        /// StandBy item.
        /// </summary>
        private ObservableCollection<UploadDownloadListItemViewModel> uploadDownloadViewModels;
        private ListCollectionView uploadDownloadCollectionView;
        /// <summary>
        /// Sum of FileSize over every item in the list, ended ones included; the CollectionChanged
        /// handler keeps it up to date.
        /// </summary>
        private long totalFileSize;
        /// <summary>
        /// The one transfer handed to the engine, or null when none runs; RunNext starts nothing
        /// while it is set.
        /// </summary>
        private UploadDownloadListItemViewModel runningItem;
        /// <summary>
        /// Token source of runningItem; cancelling it is how a running transfer is stopped. Run
        /// sets both fields, and OnRunEnded clears them together.
        /// </summary>
        private CancellationTokenSource runningCancellation;
        private DelegateCommand closeCompletedOrErroredItemsCommand;
        private DelegateCommand<UploadDownloadListItemViewModel> cancelForRelatedCommand;
        private DelegateCommand<UploadDownloadListItemViewModel> retryForRelatedCommand;
        private DelegateCommand<UploadDownloadListItemViewModel> continueForRelatedCommand;
        private DelegateCommand<UploadDownloadListItemViewModel> overwriteForRelatedCommand;
        private DelegateCommand<UploadDownloadListItemViewModel> skipForRelatedCommand;

        public UploadDownloadListViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        public ObservableCollection<UploadDownloadListItemViewModel> UploadDownloadViewModels
        {
            get
            {
                if (this.uploadDownloadViewModels == null)
                {
                    this.uploadDownloadViewModels = new ObservableCollection<UploadDownloadListItemViewModel>();
                    // Recomputed on every add, remove or replace. Example: items of 100 and 250
                    // bytes give 350; removing the first gives 250.
                    this.uploadDownloadViewModels.CollectionChanged += (_, e) =>
                        this.TotalFileSize = this.uploadDownloadViewModels.Sum(p => p.FileSize);
                }
                return this.uploadDownloadViewModels;
            }
        }

        public ListCollectionView UploadDownloadCollectionView
        {
            get
            {
                if (this.uploadDownloadCollectionView == null)
                    this.uploadDownloadCollectionView = new ListCollectionView(this.UploadDownloadViewModels);
                return this.uploadDownloadCollectionView;
            }
        }

        public long TotalFileSize
        {
            get { return this.totalFileSize; }
            private set { this.SetProperty(ref this.totalFileSize, value, "TotalFileSize"); }
        }

        #region Queue

        /// <summary>
        /// A request equal to one still in the list (and not ended) is ignored, and the user is told
        /// which files were left out.
        /// </summary>
        public void EnqueueUploadDownload(IEnumerable<UploadDownloadRequest> requests)
        {
            if (requests == null)
                throw new ArgumentNullException("requests");

            var ignoredFilePaths = new List<string>();
            foreach (var request in requests)
            {
                // Only unfinished items count as duplicates, so a file that completed or failed
                // can be queued again. Requests in the same batch are checked against items
                // already added from it, so the second of two equal requests is ignored.
                if (this.UploadDownloadViewModels.Any(p => !p.IsEndedState && IsSameRequest(p, request)))
                {
                    ignoredFilePaths.Add(request.FilePath);
                    continue;
                }

                this.UploadDownloadViewModels.Add(new UploadDownloadListItemViewModel(this.Dispatcher, this,
                    request.IsUpload, request.FileInfoKey, request.FileSize, request.FilePath, request.IsAutoRun));
            }

            if (ignoredFilePaths.Any())
            {
                // One message lists every skipped path, one per line, after the whole batch has
                // been queued.
                UIHelper.ShowInfo(string.Format(Properties.Resources.UploadDownloadListViewModel_S_FollowingFilesAreIgnoredBecauseDuplicationWithTheFileList,
                    string.Join(System.Environment.NewLine, ignoredFilePaths)));
            }

            // Starts the first new item if nothing is running; otherwise the new items wait behind
            // the running one.
            this.RunNext();
        }

        private static bool IsSameRequest(UploadDownloadListItemViewModel item, UploadDownloadRequest request)
        {
            // Same direction, file info key and local path, with the path compared ignoring case.
            return item.IsUpload == request.IsUpload
                && item.FileInfoKey == request.FileInfoKey
                && string.Compare(item.FilePath, request.FilePath, true) == 0;
        }

        /// <summary>
        /// Starts the first waiting item when nothing runs. A download onto an existing file stops
        /// at FileAlreadyExists unless the user already chose to overwrite or continue.
        /// </summary>
        private void RunNext()
        {
            // Loops because a download diverted to FileAlreadyExists is no longer StandBy, so the
            // next pass finds the following waiting item. Example: a waiting download onto an
            // existing file, followed by an upload. The download is parked and the upload runs;
            // Run sets runningItem and ends the loop.
            while (this.runningItem == null)
            {
                var item = this.UploadDownloadViewModels.FirstOrDefault(p => p.IsStandByState);
                if (item == null)
                    return;

                if (!item.IsUpload && item.ExistedFileDirective == ExistedFileDirective.NotSpecified && File.Exists(item.FilePath))
                {
                    // The local file's size is kept for the Continue check and as the resume
                    // offset in Run.
                    item.ExistedFileSize = new FileInfo(item.FilePath).Length;
                    item.SetFileAlreadyExists();
                    continue;
                }

                this.Run(item);
            }
        }

        private void Run(UploadDownloadListItemViewModel item)
        {
            // Set before anything that can throw, so the catch below can clear it through
            // OnRunEnded.
            this.runningItem = item;
            this.runningCancellation = new CancellationTokenSource();
            var token = this.runningCancellation.Token;

            // Continue applies only to downloads. It starts the progress at the bytes already on
            // disk and has the engine resume from that offset. Example: with 400 of 1000 bytes on
            // disk, the item starts at 400.
            var isContinue = !item.IsUpload && item.ExistedFileDirective == ExistedFileDirective.Continue;
            item.Start(isContinue ? item.ExistedFileSize : 0);

            // Progress and completion from the engine go through BeginInvoke rather than running
            // directly inside the engine's call.
            Action<long> progress = size => this.BeginInvoke(() => item.ReportProgress(size));
            Action<AsyncEndedEventArgs> callback = e => this.BeginInvoke(() => this.OnRunEnded(item, e));

            try
            {
                if (item.IsUpload)
                {
                    App.Engine.UploadFileAsync(item.FileInfoKey, item.FilePath, progress, token, callback);
                    return;
                }

                // The target folder is created before the download so the engine can write the
                // file there; an existing folder is left as it is.
                Directory.CreateDirectory(item.FolderPath);
                if (isContinue)
                    App.Engine.DownloadFileAsync(item.FileInfoKey, item.FilePath, item.ExistedFileSize, progress, token, callback);
                else
                    App.Engine.DownloadFileAsync(item.FileInfoKey, item.FilePath, progress, token, callback);
            }
            catch (Exception ex)
            {
                // A failure thrown here, such as a folder that can't be created, ends the item as
                // an error at once and moves the queue on, just as the callback would.
                this.OnRunEnded(item, new AsyncEndedEventArgs(ex));
            }
        }

        /// <summary>
        /// Records how the running transfer ended and starts the next. A finished download asks for
        /// the balloon and runs the file when it was queued to run.
        /// </summary>
        private void OnRunEnded(UploadDownloadListItemViewModel item, AsyncEndedEventArgs e)
        {
            // The running slot is cleared only when this item holds it.
            if (this.runningItem == item)
            {
                this.runningItem = null;
                this.runningCancellation = null;
            }

            // IsCancelRequested is set by CancelUploadDownload before the token is cancelled. It
            // turns the engine's error into the cancelled-by-user text.
            item.End(e.Error, item.IsCancelRequested);
            if (item.IsCompletedState && !item.IsUpload)
            {
                App.RequestDownloadBalloonTip(item.FilePath);
                if (item.IsAutoRun)
                    UIHelper.RunFile(item.FilePath);
            }

            // Item states changed, so command availability is requeried before the next item
            // starts.
            App.InvalidateRequerySuggestedAsync();
            this.RunNext();
        }

        #endregion

        #region Commands over the selection

        public ICommand CloseCompletedOrErroredItemsCommand
        {
            get
            {
                if (this.closeCompletedOrErroredItemsCommand == null)
                {
                    // Closes every Completed or Error item, and is enabled only while at least one
                    // exists.
                    this.closeCompletedOrErroredItemsCommand = new DelegateCommand(
                        () => this.CloseUploadDownload(this.UploadDownloadViewModels.Where(p => p.IsEndedState).ToArray()),
                        () => this.UploadDownloadViewModels.Any(p => p.IsEndedState));
                }
                return this.closeCompletedOrErroredItemsCommand;
            }
        }

        private DelegateCommand<UploadDownloadListItemViewModel> CreateForRelatedCommand(
            Action<IList<UploadDownloadListItemViewModel>> execute, Func<IList<UploadDownloadListItemViewModel>, bool> canExecute)
        {
            // Each call expands the command parameter through GetRelatedItems into a fresh array,
            // so the provider methods below get a fixed list for both the check and the action.
            return new DelegateCommand<UploadDownloadListItemViewModel>(
                p => execute(this.UploadDownloadViewModels.GetRelatedItems(p).ToArray()),
                p => canExecute(this.UploadDownloadViewModels.GetRelatedItems(p).ToArray()));
        }

        public ICommand CancelForRelatedCommand
        {
            get { return this.cancelForRelatedCommand ?? (this.cancelForRelatedCommand = this.CreateForRelatedCommand(this.CancelUploadDownload, this.CanCancelUploadDownload)); }
        }

        public ICommand RetryForRelatedCommand
        {
            get { return this.retryForRelatedCommand ?? (this.retryForRelatedCommand = this.CreateForRelatedCommand(this.RetryUploadDownload, this.CanRetryUploadDownload)); }
        }

        public ICommand ContinueForRelatedCommand
        {
            get { return this.continueForRelatedCommand ?? (this.continueForRelatedCommand = this.CreateForRelatedCommand(this.ContinueUploadDownload, this.CanContinueUploadDownload)); }
        }

        public ICommand OverwriteForRelatedCommand
        {
            get { return this.overwriteForRelatedCommand ?? (this.overwriteForRelatedCommand = this.CreateForRelatedCommand(this.OverwriteFileOfUploadDownload, this.CanOverwriteFileOfUploadDownload)); }
        }

        public ICommand SkipForRelatedCommand
        {
            get { return this.skipForRelatedCommand ?? (this.skipForRelatedCommand = this.CreateForRelatedCommand(this.SkipUploadDownload, this.CanSkipUploadDownload)); }
        }

        #endregion

        #region IUploadDownloadListItemCommandMethodProvider

        public bool CanCancelUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            // True when at least one target has not ended and has not already been asked to
            // cancel; waiting, running and FileAlreadyExists items all qualify.
            return targets != null && targets.Any(p => !p.IsEndedState && !p.IsCancelRequested);
        }

        /// <summary>
        /// The running transfer is cancelled through its token and ends in its callback; waiting
        /// ones end at once.
        /// </summary>
        public void CancelUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            if (!this.CanCancelUploadDownload(targets))
                return;

            // Same filter as the check, taken once so the counts and the loop agree.
            var cancelables = targets.Where(p => !p.IsEndedState && !p.IsCancelRequested).ToArray();
            var uploadCount = cancelables.Count(p => p.IsUpload);
            var downloadCount = cancelables.Length - uploadCount;
            // The wording follows the mix. Example: 2 uploads and 0 downloads use the upload-only
            // text with 2, while 1 upload and 3 downloads use the combined text. Cancel is the
            // default answer.
            var question = uploadCount == 0 ? string.Format(Properties.Resources.UploadDownloadListViewModel_S_CancelTheNDownloadQ, downloadCount)
                : downloadCount == 0 ? string.Format(Properties.Resources.UploadDownloadListViewModel_S_CancelTheNUploadQ, uploadCount)
                : string.Format(Properties.Resources.UploadDownloadListViewModel_S_CancelTheNUploadNTheNDownloadQ, uploadCount, downloadCount);
            if (UIHelper.AskOkCancel(question, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                return;

            foreach (var target in cancelables)
            {
                // Checked again because an item's state may have changed while the question was
                // shown.
                if (target.IsEndedState)
                    continue;

                // Set before cancelling so that OnRunEnded reports the user's cancel rather than
                // the engine's error text.
                target.IsCancelRequested = true;
                // The running item ends later through its engine callback. Any other item fails
                // here, and since it is no longer StandBy, RunNext skips it.
                if (target == this.runningItem)
                    this.runningCancellation.Cancel();
                else
                    target.Fail(Properties.Resources.UploadDownloadListViewModel_S_CanceledByUser);
            }
        }

        public bool CanCloseUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            // Every target must have ended; a selection that includes one running item closes
            // nothing.
            return targets != null && targets.Any() && targets.All(p => p.IsEndedState);
        }

        public void CloseUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            if (!this.CanCloseUploadDownload(targets))
                return;

            foreach (var target in targets)
                this.UploadDownloadViewModels.Remove(target);
        }

        public bool CanOpenFolderOfUploadDownload(UploadDownloadListItemViewModel target)
        {
            // Requires the folder to exist on disk, so a deleted folder disables the command.
            return target != null && Directory.Exists(target.FolderPath);
        }

        public void OpenFolderOfUploadDownload(UploadDownloadListItemViewModel target)
        {
            if (!this.CanOpenFolderOfUploadDownload(target))
                return;

            UIHelper.OpenFolder(target.FolderPath);
        }

        public bool CanRunFileOfUploadDownload(UploadDownloadListItemViewModel target)
        {
            // Only completed transfers whose file is still on disk.
            return target != null && target.IsCompletedState && File.Exists(target.FilePath);
        }

        public void RunFileOfUploadDownload(UploadDownloadListItemViewModel target)
        {
            if (!this.CanRunFileOfUploadDownload(target))
                return;

            UIHelper.RunFile(target.FilePath);
        }

        public bool CanRetryUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            return targets != null && targets.Any(p => p.IsErrorState);
        }

        public void RetryUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            if (!this.CanRetryUploadDownload(targets))
                return;

            // Only Error items go back to StandBy, with ResetUserInput run before Reset. They run
            // again in list order, not in the order they were retried.
            foreach (var target in targets.Where(p => p.IsErrorState))
            {
                target.ResetUserInput();
                target.Reset();
            }
            this.RunNext();
        }

        /// <summary>
        /// Continuing needs a partly downloaded file: one shorter than the file on the server.
        /// </summary>
        public bool CanContinueUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            // The local file must be shorter than the server's. Example: 400 bytes on disk of 1000
            // can continue, while 1000 of 1000 can only be overwritten or skipped.
            return targets != null && targets.Any(p => p.IsFileAlreadyExistsState && !p.IsUpload && p.ExistedFileSize < p.FileSize);
        }

        public void ContinueUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            if (!this.CanContinueUploadDownload(targets))
                return;

            // Same filter as the check, so only the qualifying targets get the directive.
            this.ResumeWithDirective(targets.Where(p => p.IsFileAlreadyExistsState && !p.IsUpload && p.ExistedFileSize < p.FileSize), ExistedFileDirective.Continue);
        }

        public bool CanOverwriteFileOfUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            return targets != null && targets.Any(p => p.IsFileAlreadyExistsState);
        }

        public void OverwriteFileOfUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            if (!this.CanOverwriteFileOfUploadDownload(targets))
                return;

            // Any FileAlreadyExists item can be overwritten, whatever its local size.
            this.ResumeWithDirective(targets.Where(p => p.IsFileAlreadyExistsState), ExistedFileDirective.Overwrite);
        }

        private void ResumeWithDirective(IEnumerable<UploadDownloadListItemViewModel> targets, ExistedFileDirective directive)
        {
            // The directive is set before Reset because RunNext checks the disk only while the
            // directive is NotSpecified; the item then runs instead of being parked again.
            foreach (var target in targets.ToArray())
            {
                target.ExistedFileDirective = directive;
                target.Reset();
            }
            this.RunNext();
        }

        public bool CanSaveFileAsOfUploadDownload(UploadDownloadListItemViewModel target)
        {
            return target != null && !target.IsUpload && (target.IsFileAlreadyExistsState || target.IsErrorState);
        }

        /// <summary>
        /// The item is replaced, at its place in the list, by a download to the path chosen.
        /// </summary>
        public void SaveFileAsOfUploadDownload(UploadDownloadListItemViewModel target)
        {
            if (!this.CanSaveFileAsOfUploadDownload(target))
                return;

            // Offers the item's file name; null means the dialog was cancelled.
            var filePath = UIHelper.AskFilePathToSave(target.FileName);
            if (filePath == null)
                return;

            var index = this.UploadDownloadViewModels.IndexOf(target);
            // The target can leave the list while the dialog is open; then nothing is replaced.
            if (index < 0)
                return;

            // A fresh StandBy download with the same key, size and auto-run setting; only the path
            // changes.
            var item = new UploadDownloadListItemViewModel(this.Dispatcher, this, false, target.FileInfoKey, target.FileSize, filePath, target.IsAutoRun);
            // Chosen in the save dialog, which already asked about replacing a file there.
            item.ExistedFileDirective = ExistedFileDirective.Overwrite;
            // Replacing through the indexer keeps the queue position, and the collection change
            // recomputes TotalFileSize.
            this.UploadDownloadViewModels[index] = item;
            this.RunNext();
        }

        public bool CanSkipUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            return targets != null && targets.Any(p => p.IsFileAlreadyExistsState);
        }

        /// <summary>
        /// Keeps the file that is there and drops the download from the list.
        /// </summary>
        public void SkipUploadDownload(IList<UploadDownloadListItemViewModel> targets)
        {
            if (!this.CanSkipUploadDownload(targets))
                return;

            // Only FileAlreadyExists targets are removed and the other targets stay; the local
            // file is left untouched.
            foreach (var target in targets.Where(p => p.IsFileAlreadyExistsState).ToArray())
                this.UploadDownloadViewModels.Remove(target);
            // Starts a waiting item only if nothing is running.
            this.RunNext();
        }

        #endregion
    }
}
