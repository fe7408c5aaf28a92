/*
 * Backs an attachment popup by wrapping a lazily created AttachmentListViewModel in view mode and
 * turning its changes into two title strings: a localized file count and a total size in
 * parentheses. The constructor reads both titles, which forces the inner list to be created and
 * wired at construction time. Content state, file count and total size flow up through
 * property-change handlers, and modal-dialog and close-request events from the inner list are
 * raised again from this object. Loading is delegated to the inner list, and the caller's callback
 * is posted again through BeginInvoke.
 */
using System;
using Weldefen.Coolendar2Api.DataContracts;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using System.ComponentModel;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    public class AttachmentPopupViewModel :
        ContentViewModel,
        INotifyModalDialogOpenClose,
        IRequestPopupClose
    {
        private AttachmentListViewModel attachmentListViewModel;
        private string fileCountInTitle;
        private string totalFileSizeInTitle;

        public AttachmentPopupViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            // Each Adjust call reads AttachmentListViewModel, so this line creates the inner list
            // and attaches every handler below; without it the titles would start out null instead
            // of reflecting the empty list.
            AdjustFileCountInTitle();
            AdjustTotalFileSizeInTitle();
        }

        private void DoModalDialogAction(Action action)
        {
            OnModalDialogOpening();
            action();
            OnModalDialogClosed();
        }

        public AttachmentListViewModel AttachmentListViewModel
        {
            get
            {
                // The list is created once, on first access, and every handler is attached only
                // here.
                if (attachmentListViewModel == null)
                {
                    attachmentListViewModel = new AttachmentListViewModel(this.Dispatcher);
                    attachmentListViewModel.IsViewMode = true;
                    attachmentListViewModel.PropertyChanged += (_, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            // Copies the inner list's ContentViewState onto this popup so views
                            // bound here see the same state.
                            case "ContentViewState":
                                this.ContentViewState = this.AttachmentListViewModel.ContentViewState;
                                break;
                            case "TotalFileSize":
                                AdjustTotalFileSizeInTitle();
                                break;
                        }
                    };
                    ((INotifyPropertyChanged)attachmentListViewModel.FileLinkCollectionView).PropertyChanged += (_, e) =>
                    {
                        // The file count comes from the collection view's own Count notification,
                        // which is why the view itself is cast to INotifyPropertyChanged and
                        // observed.
                        if (e.PropertyName == "Count")
                            AdjustFileCountInTitle();
                    };
                    attachmentListViewModel.ModalDialogOpening += (_, e) => OnModalDialogOpening();
                    attachmentListViewModel.ModalDialogClosed += (_, e) => OnModalDialogClosed();
                    attachmentListViewModel.PopupCloseRequested += (_, e) => OnPopupCloseRequested();
                }
                return attachmentListViewModel;
            }
        }

        public string FileCountInTitle
        {
            get
            {
                return fileCountInTitle;
            }
            private set
            {
                SetProperty(ref fileCountInTitle, value, "FileCountInTitle");
            }
        }

        public string TotalFileSizeInTitle
        {
            get
            {
                return totalFileSizeInTitle;
            }
            private set
            {
                SetProperty(ref totalFileSizeInTitle, value, "TotalFileSizeInTitle");
            }
        }

        private void AdjustFileCountInTitle()
        {
            FileCountInTitle = string.Format(Resources.AttachmentPopupViewModel_N_TheNFiles, this.AttachmentListViewModel.FileLinkCollectionView.Count);
        }

        private void AdjustTotalFileSizeInTitle()
        {
            // The inner list's TotalFileSize is rendered by ToReadableFileSize with the "#.#"
            // pattern and wrapped in parentheses.
            TotalFileSizeInTitle = string.Format("({0})", this.AttachmentListViewModel.TotalFileSize.ToReadableFileSize("#.#"));
        }

        public bool CanLoadAsync(
            FileLinkTargetType fileLinkTargetType, int? fileLinkTargetKey,
            bool forceRefresh = false)
        {
            return this.AttachmentListViewModel.CanLoadAsync(
                fileLinkTargetType, fileLinkTargetKey, forceRefresh);
        }

        public void LoadAsync(
            FileLinkTargetType fileLinkTargetType, int? fileLinkTargetKey,
            Action<AsyncEndedEventArgs> callback,
            bool forceRefresh = false)
        {
            this.AttachmentListViewModel.LoadAsync(
                fileLinkTargetType, fileLinkTargetKey,
                e =>
                {
                    // A null callback is dropped here. Otherwise the result is passed to the base
                    // BeginInvoke with DispatcherPriority.Loaded instead of being invoked inline
                    // from the inner list's completion.
                    if (callback == null)
                        return;
                    BeginInvoke(() => callback(e), DispatcherPriority.Loaded);
                },
                forceRefresh);

        }

        public event EventHandler ModalDialogOpening;
        protected virtual void OnModalDialogOpening()
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call cannot cause a null invocation. The two raisers below
            // use the same pattern.
            var e = ModalDialogOpening;
            if (e != null) e(this, EventArgs.Empty);
        }

        public event EventHandler ModalDialogClosed;
        protected virtual void OnModalDialogClosed()
        {
            var e = ModalDialogClosed;
            if (e != null) e(this, EventArgs.Empty);
        }

        public event EventHandler PopupCloseRequested;
        protected virtual void OnPopupCloseRequested()
        {
            var e = PopupCloseRequested;
            if (e != null) e(this, EventArgs.Empty);
        }
    }
}
