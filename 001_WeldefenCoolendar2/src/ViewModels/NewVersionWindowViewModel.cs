/*
 * Drives the update window: it shows the running and offered versions, downloads the installer
 * from DownloadUrl on a thread-pool thread, then starts it and asks the application to shut down.
 * IsInDownload is the shared switch: while it is true, Cancel is enabled and Install and Close are
 * disabled. It returns to false on cancel, on a download error or when the installer fails to
 * start. Two reset events link the commands to the worker: Cancel sets one, and the completion
 * handler sets the other. Progress and the outcome are handed to BeginInvoke with Loaded priority.
 */
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 新バージョン ウィンドウのビューモデルを表わすクラスです。
    /// </summary>
    public class NewVersionWindowViewModel : VersatileWindowViewModel
    {
        /// <summary>
        /// ユーザインタフェースのスレッドの dispatcher を指定して、新バージョン ウィンドウのビューモデルのインスタンスを初期化します。
        /// </summary>
        public NewVersionWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        { }

        /// <summary>
        /// 現在のバージョンを取得します。
        /// </summary>
        public string CurrentVersion
        {
            get { return App.CurrentVersion.ToString(); }
        }

        private string newVersion = "";

        /// <summary>
        /// 新しいバージョンを取得または設定します。
        /// </summary>
        public string NewVersion
        {
            get { return this.newVersion; }
            set { this.SetProperty(ref this.newVersion, value, () => this.NewVersion); }
        }

        private string description = "";

        /// <summary>
        /// 説明を取得または設定します。
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.SetProperty(ref this.description, value, () => this.Description); }
        }

        private string downloadUrl = "";

        /// <summary>
        /// ダウンロード URL を取得または設定します。
        /// </summary>
        public string DownloadUrl
        {
            get { return this.downloadUrl; }
            set { this.SetProperty(ref this.downloadUrl, value, () => this.DownloadUrl); }
        }

        private bool isInDownload = false;

        /// <summary>
        /// ダウンロード中の場合は<c>true</c>、それ以外の場合は<c>false</c>を取得します。
        /// </summary>
        public bool IsInDownload
        {
            get { return this.isInDownload; }
            private set { this.SetProperty(ref this.isInDownload, value, () => this.IsInDownload); }
        }

        /// <summary>
        /// Stays null from the start of an install until the first progress report arrives.
        /// </summary>
        private int? downloadPercentage = null;

        /// <summary>
        /// ダウンロード済みの割合(未ダウンロードの場合は<c>null</c>)を取得します。
        /// </summary>
        public int? DownloadPercentage
        {
            get { return this.downloadPercentage; }
            private set { this.SetProperty(ref this.downloadPercentage, value, () => this.DownloadPercentage); }
        }

        #region InstallCommand

        /// <summary>
        /// インストールを要求するコマンドを取得します。
        /// </summary>
        public ICommand InstallCommand
        {
            get
            {
                if (this.installCommand == null)
                    this.installCommand = new DelegateCommand(this.Install, this.CanInstall);

                return this.installCommand;
            }
        }

        /// <summary>
        /// インストールを要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanInstall()
        {
            return !this.IsInDownload;
        }

        /// <summary>
        /// インストールを要求します。
        /// </summary>
        public void Install()
        {
            if (!this.CanInstall())
                return;

            // Both events are reset first; otherwise a cancel or finish signal left over from an
            // earlier run would end the worker's wait at once.
            this.isCancelRequestedEvent.Reset();
            this.isFinishedEvent.Reset();

            this.DownloadPercentage = null;
            this.IsInDownload = true;

            // The URL is parsed on the calling thread before the worker is queued; new Uri throws
            // UriFormatException for a string that is not a valid absolute URI.
            var uriToDownload = new Uri(this.DownloadUrl);

            ThreadPool.QueueUserWorkItem(
                delegate(object s)
                {
                    // Each download gets its own folder under the temp path, named by a new GUID
                    // in its 32-digit "N" form, and the file keeps the name from the URL path; a
                    // URL path ending in setup.exe gives <temp>\<guid>\setup.exe.
                    string downloadedFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), Path.GetFileName(uriToDownload.LocalPath));

                    // The GUID folder is new, so it is created before the download writes into it.
                    Directory.CreateDirectory(Path.GetDirectoryName(downloadedFilePath));

                    var webClient = new WebClient();
                    webClient.DownloadProgressChanged += delegate(object d, DownloadProgressChangedEventArgs e)
                    {
                        // The percentage is passed to BeginInvoke instead of being set on the
                        // thread that raised the progress event.
                        this.BeginInvoke(
                            () =>
                            {
                                this.DownloadPercentage = e.ProgressPercentage;
                            },
                            DispatcherPriority.Loaded);
                    };
                    webClient.DownloadFileCompleted += delegate(object d, AsyncCompletedEventArgs e)
                    {
                        this.BeginInvoke(
                            () =>
                            {
                                // Outcomes are handled in this order: a cancelled download only
                                // clears IsInDownload, an error also shows its message, and
                                // success starts the downloaded file with the
                                // "/IsLaunchedByCoolendar2" argument and requests shutdown.
                                if (e.Cancelled)
                                {
                                    this.IsInDownload = false;
                                    return;
                                }

                                if (e.Error != null)
                                {
                                    this.IsInDownload = false;
                                    UIHelper.ShowError(e.Error.Message);
                                    return;
                                }

                                try
                                {
                                    Process.Start(downloadedFilePath, "/IsLaunchedByCoolendar2");
                                    App.TryShutDownAsync();
                                }
                                catch (Exception ex)
                                {
                                    // If the file cannot be started, the window returns to its
                                    // idle state and shows the exception message; shutdown is not
                                    // requested, because Process.Start threw before that call.
                                    this.IsInDownload = false;
                                    UIHelper.ShowError(ex.Message);
                                }
                            },
                            DispatcherPriority.Loaded);

                        // Set on the WebClient's thread once the outcome has been queued, which
                        // releases the worker's waits.
                        this.isFinishedEvent.Set();
                    };
                    webClient.DownloadFileAsync(uriToDownload, downloadedFilePath);

                    // The worker blocks until the user cancels or the download completes,
                    // whichever comes first.
                    WaitHandle.WaitAny(new[] { this.isCancelRequestedEvent.WaitHandle, this.isFinishedEvent.WaitHandle });

                    // On cancel, CancelAsync makes WebClient complete with Cancelled set, which
                    // runs the completion handler and in turn sets the finished event.
                    if (this.isCancelRequestedEvent.IsSet)
                        webClient.CancelAsync();

                    // Waiting a second time keeps the worker, and with it the WebClient, alive
                    // until the completion handler has run, on both the cancel path and the normal
                    // path.
                    this.isFinishedEvent.Wait();
                });
        }

        #endregion

        #region CancelCommand

        /// <summary>
        /// キャンセルを要求するコマンドを取得します。
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                    this.cancelCommand = new DelegateCommand(this.Cancel, this.CanCancel);

                return this.cancelCommand;
            }
        }

        /// <summary>
        /// キャンセルを要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanCancel()
        {
            return this.IsInDownload;
        }

        /// <summary>
        /// キャンセルを要求します。
        /// </summary>
        public void Cancel()
        {
            if (!this.CanCancel())
                return;

            // Cancel only signals the worker; IsInDownload stays true until the completion handler
            // clears it.
            this.isCancelRequestedEvent.Set();
        }

        #endregion

        #region CloseCommand

        /// <summary>
        /// ウィンドウを閉じることを要求するコマンドを取得します。
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if (this.closeCommand == null)
                    this.closeCommand = new DelegateCommand(this.Close, this.CanClose);

                return this.closeCommand;
            }
        }

        /// <summary>
        /// ウィンドウを閉じることを要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanClose()
        {
            return !this.IsInDownload;
        }

        /// <summary>
        /// ウィンドウを閉じることを要求します。
        /// </summary>
        public void Close()
        {
            if (!this.CanClose())
                return;

            // Close is refused during a download, so the window cannot be closed while the worker
            // is still running.
            this.OnCloseRequested();
        }

        #endregion

        private ManualResetEventSlim isCancelRequestedEvent = new ManualResetEventSlim();

        private ManualResetEventSlim isFinishedEvent = new ManualResetEventSlim();

        private DelegateCommand installCommand;

        private DelegateCommand cancelCommand;

        private DelegateCommand closeCommand;
    }
}
