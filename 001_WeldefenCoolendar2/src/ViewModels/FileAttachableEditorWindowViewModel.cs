using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// What the schedule, task and calendar editors share: the edited key, view mode, the dirty
    /// flag, the attachment list and saving it once the item itself is saved, save and close.
    /// </summary>
    public abstract class FileAttachableEditorWindowViewModel : WindowViewModel,
        IDirtyableViewModel, IMoreInfoableViewModel, IAttachmentListViewModelContainer, IContentCompletableViewModel, ISupportInitialize
    {
        private int? key;
        private bool isViewMode;
        private bool isDirty;
        private bool isMoreInfoVisible;
        private int initCount;
        private AttachmentListViewModel attachmentListViewModel;
        private DelegateCommand saveCommand;
        private DelegateCommand closeCommand;

        protected FileAttachableEditorWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        protected abstract FileLinkTargetType TargetType { get; }

        /// <summary>
        /// Null while the item is new.
        /// </summary>
        public int? Key
        {
            get { return this.key; }
            protected set { this.SetProperty(ref this.key, value, "Key", "IsNew", "WindowTitle"); }
        }

        public bool IsNew
        {
            get { return this.key == null; }
        }

        /// <summary>
        /// True when the user may only look at the item; the attachment list follows it.
        /// </summary>
        public bool IsViewMode
        {
            get { return this.isViewMode; }
            protected set
            {
                this.SetProperty(ref this.isViewMode, value, "IsViewMode");
                this.AttachmentListViewModel.IsViewMode = value;
            }
        }

        public bool IsDirty
        {
            get { return this.isDirty; }
            set { this.SetProperty(ref this.isDirty, value, "IsDirty"); }
        }

        public bool IsMoreInfoVisible
        {
            get { return this.isMoreInfoVisible; }
            set { this.SetProperty(ref this.isMoreInfoVisible, value, "IsMoreInfoVisible"); }
        }

        public abstract bool IsAttachmentSupported { get; }

        /// <summary>
        /// Adding or deleting an attachment counts as an edit.
        /// </summary>
        public AttachmentListViewModel AttachmentListViewModel
        {
            get
            {
                if (this.attachmentListViewModel == null)
                {
                    this.attachmentListViewModel = new AttachmentListViewModel(this.Dispatcher);
                    // Loading clears and fills both lists, which is no edit: only a deletion or a
                    // new attachment marks the editor dirty.
                    ((System.Collections.Specialized.INotifyCollectionChanged)this.attachmentListViewModel.DeletedFileLinkViewModels).CollectionChanged += (_, e) =>
                    {
                        if (this.attachmentListViewModel.DeletedFileLinkViewModels.Any())
                            this.MarkDirty();
                    };
                    ((System.Collections.Specialized.INotifyCollectionChanged)this.attachmentListViewModel.FileLinkViewModels).CollectionChanged += (_, e) =>
                    {
                        if (this.attachmentListViewModel.FileLinkViewModels.Any(p => p.IsNew))
                            this.MarkDirty();
                    };
                }
                return this.attachmentListViewModel;
            }
        }

        public ICommand SaveCommand
        {
            get { return this.saveCommand ?? (this.saveCommand = new DelegateCommand(this.Save, this.CanSave)); }
        }

        public ICommand CloseCommand
        {
            get { return this.closeCommand ?? (this.closeCommand = new DelegateCommand(this.OnCloseRequested)); }
        }

        #region Editing

        /// <summary>
        /// Changes made between BeginInit and EndInit are applied as one, without the adjustments
        /// a single change makes (such as moving the end date with the start date).
        /// </summary>
        public void BeginInit()
        {
            this.initCount++;
        }

        public void EndInit()
        {
            if (this.initCount > 0)
                this.initCount--;
        }

        protected bool IsInitializing
        {
            get { return this.initCount > 0; }
        }

        /// <summary>
        /// True while loaded values are being applied, so they don't count as edits.
        /// </summary>
        protected bool IsApplying { get; set; }

        protected void MarkDirty()
        {
            if (!this.IsApplying && !this.IsInitializing && this.IsNormal)
                this.IsDirty = true;
        }

        protected bool SetEditedProperty<T>(ref T target, T value, params string[] changedPropertyNames)
        {
            if (!this.SetProperty(ref target, value, changedPropertyNames))
                return false;
            this.MarkDirty();
            return true;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Decides whether a load may go on: the same item is not reloaded unless asked, and
        /// unsaved edits are dropped only when the user agrees. A refused load still answers the
        /// callback.
        /// </summary>
        protected bool CanStartLoad(int? key, bool refreshIfSameKey, Action<AsyncEndedEventArgs> callback)
        {
            if (!refreshIfSameKey && key != null && key == this.Key && this.IsNormal)
            {
                if (callback != null)
                    callback(AsyncEndedEventArgs.Success);
                return false;
            }

            if (App.Engine.GetIdentity() == null || !App.Engine.ConnectionInfo.IsConnected || this.IsInProgress
                || (this.IsDirty && UIHelper.AskYesNo(Properties.Resources.S_AskIgnoreModifiedDataNContinue, MessageBoxResult.No) != MessageBoxResult.Yes))
            {
                if (callback != null)
                    callback(new AsyncEndedEventArgs(LoadAsyncNotAvailableException.Empty));
                return false;
            }

            this.ContentViewState = ContentViewState.Progress;
            return true;
        }

        /// <summary>
        /// Runs on the dispatcher with the outcome of a load; apply puts the loaded values in
        /// place and its exception turns into the load's error. The attachments of the item (none
        /// for a new one) load next, and the load ends after them, so a caller may add attachments
        /// in its callback; an attachment list that fails shows its own error.
        /// </summary>
        protected void EndLoad(Exception error, Action apply, Action<AsyncEndedEventArgs> callback)
        {
            this.BeginInvoke(() =>
            {
                if (error == null)
                {
                    try
                    {
                        this.IsApplying = true;
                        apply();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        this.IsApplying = false;
                    }
                }

                if (error != null || !this.IsAttachmentSupported)
                {
                    this.FinishLoad(error, callback);
                    return;
                }
                this.AttachmentListViewModel.LoadAsync(this.TargetType, this.Key,
                    e => this.BeginInvoke(() => this.FinishLoad(null, callback)), true);
            });
        }

        private void FinishLoad(Exception error, Action<AsyncEndedEventArgs> callback)
        {
            if (error != null)
            {
                this.ErrorMessage = error.Message;
                this.ContentViewState = ContentViewState.Error;
            }
            else
            {
                this.IsDirty = false;
                this.ContentViewState = ContentViewState.Normal;
            }

            if (callback != null)
                callback(new AsyncEndedEventArgs(error));

            this.OnContentCompleted();
        }

        #endregion

        #region Saving

        public virtual bool CanSave()
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected
                && !this.IsViewMode && this.IsNormal;
        }

        public abstract void Save();

        /// <summary>
        /// Puts the edit into progress for a save the caller starts; false when the caller must
        /// not go on.
        /// </summary>
        protected bool BeginSave()
        {
            if (!this.CanSave())
                return false;

            this.ContentViewState = ContentViewState.Progress;
            return true;
        }

        /// <summary>
        /// Ends a save on the dispatcher: a failure shows its message and keeps the editor open
        /// with the edits; success closes it.
        /// </summary>
        protected void EndSave(string errorMessage)
        {
            this.BeginInvoke(() =>
            {
                this.ContentViewState = ContentViewState.Normal;
                if (errorMessage != null)
                {
                    UIHelper.ShowError(errorMessage);
                    return;
                }

                this.IsDirty = false;
                this.OnCloseRequested();
            });
        }

        private FileLink CreateFileLink(int fileInfoKey, int targetKey, int ownerKey)
        {
            return new FileLink(true)
            {
                Key = new FileLinkKey(true)
                {
                    FileInfoKey = fileInfoKey,
                    Target = new FileLinkTarget(true) { Type = this.TargetType, Key = targetKey },
                },
                OwnerKey = ownerKey,
            };
        }

        /// <summary>
        /// After the item is saved under targetKey: deletes the links the user removed, creates a
        /// file info for each local file added, links every added file to the item and queues the
        /// local files for upload. The callback gets the first error, or null.
        /// </summary>
        private void SaveAttachmentsAsync(int targetKey, Action<Exception> callback)
        {
            var identity = App.Engine.GetIdentity();
            if (!this.IsAttachmentSupported || identity == null)
            {
                callback(null);
                return;
            }

            var deletedKeys = this.AttachmentListViewModel.DeletedFileLinkViewModels
                .Where(p => !p.IsNew).Select(p => p.FileLink.Key).ToArray();
            var newItems = this.AttachmentListViewModel.FileLinkViewModels.Where(p => p.IsNew).ToArray();
            var fileLinks = newItems.Where(p => p.FilePathToUpload == null && p.FileInfoKey != null)
                .Select(p => this.CreateFileLink(p.FileInfoKey.Value, targetKey, identity.Key)).ToList();
            var uploads = newItems.Where(p => p.FilePathToUpload != null).ToArray();
            var uploadRequests = new List<UploadDownloadRequest>();

            Action addFileLinks = () =>
            {
                if (!fileLinks.Any())
                {
                    callback(null);
                    return;
                }
                App.Engine.AddFileLinkAsync(fileLinks, e =>
                {
                    if (e.IsSuccess && uploadRequests.Any())
                        App.EnqueueUploadDownloadAsync(uploadRequests);
                    callback(e.Error);
                });
            };

            // The file infos are created one after another; each new key is linked and its file
            // queued for upload.
            Action<int> addFileInfo = null;
            addFileInfo = index =>
            {
                if (index >= uploads.Length)
                {
                    addFileLinks();
                    return;
                }
                App.Engine.AddFileInfoAsync(uploads[index].Name, uploads[index].Size, e =>
                {
                    if (!e.IsSuccess)
                    {
                        callback(e.Error);
                        return;
                    }
                    fileLinks.Add(this.CreateFileLink(e.Result.Key, targetKey, identity.Key));
                    uploadRequests.Add(new UploadDownloadRequest(true, e.Result.Key, uploads[index].Size, uploads[index].FilePathToUpload));
                    addFileInfo(index + 1);
                });
            };

            if (!deletedKeys.Any())
            {
                addFileInfo(0);
                return;
            }
            App.Engine.DeleteFileLinkAsync(deletedKeys, e =>
            {
                if (!e.IsSuccess)
                {
                    callback(e.Error);
                    return;
                }
                addFileInfo(0);
            });
        }

        /// <summary>
        /// The last step of every save: the item is saved, so a failure with its attachments is
        /// reported as such and the editor still closes.
        /// </summary>
        protected void SaveAttachmentsNEndSave(int targetKey)
        {
            this.BeginInvoke(() => this.SaveAttachmentsAsync(targetKey, error =>
            {
                if (error != null)
                    this.BeginInvoke(() => UIHelper.ShowError(string.Format(Properties.Resources.S_ErrorOccursWhileSavingAttachedFilesWithTheCause, error.Message)));
                this.EndSave(null);
            }));
        }

        #endregion

        public event EventHandler ContentCompleted;

        protected virtual void OnContentCompleted()
        {
            var handler = this.ContentCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
