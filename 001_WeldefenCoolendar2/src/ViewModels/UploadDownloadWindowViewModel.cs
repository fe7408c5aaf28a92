/*
 * Drives the upload and download window and keeps its title in step with the transfer list it
 * owns. The list view model is created lazily on first read. That first read also subscribes to
 * changes of the list's total file size and of its collection view's item count, and either change
 * recomputes the title. The constructor's own title computation makes that first read, so the list
 * and its subscriptions exist as soon as the window view model does. A configuration command opens
 * the basic configuration window only while an identity exists and the connection is up.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    public class UploadDownloadWindowViewModel : VersatileWindowViewModel
    {
        #region Constructor/Destructor

        public UploadDownloadWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            AdjustWindowTitle();
        }

        #endregion

        #region Methods

        private void AdjustWindowTitle()
        {
            // An empty view gets the plain title. Otherwise the title carries the item count and
            // the total size, formatted with the #.# pattern.
            if (this.UploadDownloadListViewModel.UploadDownloadCollectionView.IsEmpty)
            {
                WindowTitle = Properties.Resources.UploadDownloadWindowViewModel_N_WindowTitle;
            }
            else
            {
                WindowTitle = string.Format(Properties.Resources.UploadDownloadWindowViewModel_N_WindowTitleWithTheFileCountNTheTotalFileSize,
                    this.UploadDownloadListViewModel.UploadDownloadCollectionView.Count,
                    this.UploadDownloadListViewModel.TotalFileSize.ToReadableFileSize("#.#"));
            }
        }

        #endregion

        #region Properties

        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }
            private set
            {
                SetProperty<string>(ref windowTitle, value, "WindowTitle");
            }
        }
        private string windowTitle = "";

        public UploadDownloadListViewModel UploadDownloadListViewModel
        {
            get
            {
                if (uploadDownloadListViewModel == null)
                {
                    uploadDownloadListViewModel = new UploadDownloadListViewModel(Dispatcher);

                    // These handlers stay attached for as long as the list lives, and this
                    // instance owns the list. The cast below requires the collection view to
                    // implement INotifyPropertyChanged, or the first read throws
                    // InvalidCastException.
                    uploadDownloadListViewModel.PropertyChanged += delegate(object _, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName == "TotalFileSize")
                        {
                            AdjustWindowTitle();
                        }
                    };

                    ((INotifyPropertyChanged)this.uploadDownloadListViewModel.UploadDownloadCollectionView).PropertyChanged += delegate(object _, PropertyChangedEventArgs e)
                    {
                        if (e.PropertyName == "Count")
                        {
                            AdjustWindowTitle();
                        }
                    };
                }

                return uploadDownloadListViewModel;
            }
        }
        private UploadDownloadListViewModel uploadDownloadListViewModel;

        public ICommand OpenConfigCommand
        {
            get
            {
                if (openConfigCommand == null)
                {
                    openConfigCommand = new DelegateCommand(OpenConfig, CanOpenConfig);
                }

                return openConfigCommand;
            }
        }
        private DelegateCommand openConfigCommand;

        #endregion

        #region Methods

        public bool CanOpenConfig()
        {
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }

        public void OpenConfig()
        {
            // The guard is repeated because OpenConfig is public and can be called without going
            // through the command's enabled check.
            if (!CanOpenConfig())
            {
                return;
            }

            Weldefen.Coolendar2.App.OpenConfigWindowAsync(ConfigWindowViewMode.BasicConfig);
        }

        #endregion
    }
}
