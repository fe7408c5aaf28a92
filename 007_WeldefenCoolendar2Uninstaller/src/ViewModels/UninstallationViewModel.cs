/*
 * Runs the uninstallation on a thread-pool worker and reports progress and outcome back to the UI
 * thread. StartAsync marks the run as started and queues Uninstall, which runs four steps in
 * order: prepare, remove the MSI product named on the command line, optionally delete the user
 * config folder, then remove the startup registry entry and desktop shortcut. Cancel, called from
 * the UI, sets a ManualResetEvent that the worker checks only during preparation. The worker
 * finishes by posting exactly one of Canceled, Error or Completed through the dispatcher, after
 * resetting the started state.
 */
using System;
using System.Windows.Threading;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System.Threading;
using Weldefen.Coolendar2InstallerApi.Configuration;
using Weldefen.Coolendar2InstallerApi;
using Weldefen.Coolendar2.Uninstaller.Properties;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using System.Windows.Input;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 설치 단계에서 표시하는 뷰 모델.
    /// </summary>
    public class UninstallationViewModel : DispatcherViewModel
    {
        #region 割禊 諒猿
        /// <summary>
        /// 삭제를 중단하라는 요청이 있었는지 알려준다.
        /// </summary>
        private ManualResetEvent cancelRequestedEvent = new ManualResetEvent(false);
        #endregion

        #region 生失 諒猿
        public UninstallationViewModel(Dispatcher dispatcher)
            : base(dispatcher) { }
        #endregion

        #region 상태
        /// <summary>
        /// 설치가 시작되었는가? 이는 속력과는 다르다.
        /// </summary>
        private bool isStarted;
        /// <summary>
        /// 진행 정도를 간단히 텍스트로 표시한다.
        /// </summary>
        private string progressText;
        /// <summary>
        /// 취소 명령.
        /// </summary>
        private DelegateCommand cancelCommand;
        /// <summary>
        /// 현재 설치가 중단할 수 있는 상태인지 여부.
        /// </summary>
        private bool isInCancelableInstallation;
        #endregion

        #region 상태 속성
        /// <summary>
        /// 설치가 시작되었는가? 이는 속력과는 다르다.
        /// </summary>
        public bool IsStarted
        {
            get
            {
                return this.isStarted;
            }

            set
            {
                this.SetProperty(ref this.isStarted, value, "IsStarted");
            }
        }

        /// <summary>
        /// 진행 정도를 간단히 텍스트로 표시한다.
        /// </summary>
        public string ProgressText
        {
            get
            {
                return this.progressText;
            }

            set
            {
                this.SetProperty(ref this.progressText, value, "ProgressText");
            }
        }
        #endregion

        #region 명령한 속성
        /// <summary>
        /// 명령을 가져온다.
        ///
        /// 취소 명령.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    // CanCancel acts as CanExecute. Its inputs change on the worker's schedule,
                    // not the user's, so the command relies on periodic requery to refresh.
                    this.cancelCommand = new DelegateCommand(this.Cancel, this.CanCancel);
                }
                return this.cancelCommand;
            }
        }
        #endregion

        #region 메서드
        /// <summary>
        /// 단계를 설정하고, 취소 요청이 들어왔는지 확인한다. 취소가 들어왔다면, CanceledByUserException을 일으킨다.
        /// </summary>
        /// <param name="progressText"></param>
        private void SetProgressTextNWaitCancel(string progressText)
        {
            // This runs on the worker, so the text is posted to the UI thread and the worker does
            // not wait for it to apply.
            this.BeginInvoke(delegate { this.ProgressText = progressText; }, DispatcherPriority.Loaded);

            // The wait blocks for up to one second. It returns true at once if Cancel has set the
            // event, and false after the timeout, in which case the step simply continues.
            if (this.cancelRequestedEvent.WaitOne(1000))
            {
                if (UIHelper.AskYesNo(Resources.S_CancelUninstallationQ) == System.Windows.MessageBoxResult.Yes)
                {
                    // The worker's catch in StartAsync turns this exception into the Canceled
                    // outcome.
                    throw new CanceledByUserException();
                }
                else
                {
                    // Answering No clears the request, so a later Cancel is needed before the run
                    // can stop.
                    this.cancelRequestedEvent.Reset();
                }
            }
        }

        /// <summary>
        /// 단계를 설정하고, 시간을 좀 기다린다.
        /// </summary>
        /// <param name="progressText"></param>
        private void SetProgressTextNSleep(string progressText)
        {
            this.BeginInvoke(delegate { this.ProgressText = progressText; }, DispatcherPriority.Loaded);

            // The half-second pause lets each step's text show before its work begins;
            // cancellation is not checked here.
            Thread.Sleep(500);
        }

        /// <summary>
        /// 설치 준비를 한다.
        /// </summary>
        private void PrepareUninstallation()
        {
            // Preparation is the only step that waits for a cancel request.
            this.SetProgressTextNWaitCancel(Resources.S_Preparing);
        }

        /// <summary>
        /// 외부에 진짜 코어선더2를 제거한다.
        /// </summary>
        private void UninstallClient()
        {
            this.SetProgressTextNSleep(Resources.UninstallationViewModel_S_UninstallingCoolendar2);

            // Index 0 of GetCommandLineArgs is the program path, so a length of 2 means exactly
            // one argument, which is taken as the product code. One extra argument, or none,
            // throws.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length != 2)
            {
                throw new InvalidOperationException(Resources.S_ProductCodeDoesNotExistInCommandLineArgument);
            }

            // Any nonzero result counts as failure. The exception reaches the worker's general
            // catch and ends in the Error stage, so the config-deletion and finishing steps do not
            // run.
            if (Helper.UninstallMsi(args[1]) != 0)
            {
                throw new InvalidOperationException(Resources.S_FailedToUninstallCoolendar2Package);
            }
        }

        /// <summary>
        /// 사용자 설정을 삭제한다.
        /// </summary>
        /// <param name="deleteUserConfig"></param>
        private void DeleteUserConfig(bool deleteUserConfig)
        {
            // When the config is kept, the step returns before showing any text, so it adds no
            // pause either.
            if (!deleteUserConfig)
            {
                return;
            }

            this.SetProgressTextNSleep(Resources.UninstallationViewModel_S_DeletingUserConfig);

            try
            {
                // The existence check skips a missing folder; the recursive delete removes the
                // folder with its contents.
                if (System.IO.Directory.Exists(Coolendar2Info.UserConfigFolderPath))
                {
                    System.IO.Directory.Delete(Coolendar2Info.UserConfigFolderPath, true);
                }
            }
            catch (Exception exception)
            {
                // The failure is shown to the user and swallowed, so the run goes on to finish and
                // still ends as Completed.
                UIHelper.ShowError(string.Format(Resources.UninstallationViewModel_S_FailedToDeleteUserConfigWithTheCause, exception.Message));
            }
        }

        /// <summary>
        /// 제거를 끝낸다.
        /// </summary>
        private void FinishUninstall()
        {
            this.SetProgressTextNSleep(Resources.UninstallationViewModel_S_Finishing);

            // Each cleanup call has its own try block, so a failure in one does not skip the
            // other. Both failures are only shown, not rethrown.
            try
            {
                Coolendar2Info.DeleteRunAtStartupRegistry();
            }
            catch (Exception exception)
            {
                UIHelper.ShowError(string.Format(Resources.UninstallationViewModel_S_FailedToDeleteRunAtStartupWithTheCause, exception.Message));
            }

            try
            {
                Coolendar2Info.DeleteShortcutOnDesktop();
            }
            catch (Exception exception)
            {
                UIHelper.ShowError(string.Format(Resources.UninstallationViewModel_S_FailedToDeleteShortcutOnDesktopWithTheCause, exception.Message));
            }
        }

        /// <summary>
        /// 제거를 시작한다.
        /// </summary>
        /// <param name="deleteUserConfig">사용자 설정 파일을 삭제하는지 여부.</param>
        private void Uninstall(bool deleteUserConfig)
        {
            this.PrepareUninstallation();

            // The flag is cleared on the UI thread, after preparation, so CanCancel turns false
            // for the remaining steps.
            this.BeginInvoke(delegate { this.isInCancelableInstallation = false; }, DispatcherPriority.Loaded);

            // Coolendar2
            this.UninstallClient();

            // UserConfig
            this.DeleteUserConfig(deleteUserConfig);

            this.FinishUninstall();
        }

        /// <summary>
        /// 제거를 시작한다.
        /// </summary>
        /// <param name="deleteUserConfig">사용자 설정 파일을 삭제하는지 여부.</param>
        public void StartAsync(bool deleteUserConfig)
        {
            // Starting again while a run is in progress throws. The flag is reset when the worker
            // ends, so a later start is allowed.
            if (this.IsStarted)
            {
                throw new InvalidOperationException("The uninstallation is already started.");
            }

            this.IsStarted = true;
            // Both flags are set on the calling thread before the work is queued, so the cancel
            // command is enabled immediately.
            this.isInCancelableInstallation = true;
            this.ProgressText = Resources.S_Preparing;

            // Clears any cancel request left from an earlier run, which would otherwise stop the
            // new run at once.
            this.cancelRequestedEvent.Reset();

            ThreadPool.QueueUserWorkItem(delegate(object s)
            {
                bool isCanceled = false;
                Exception exception = null;
                try
                {
                    this.Uninstall(deleteUserConfig);
                }
                catch (CanceledByUserException)
                {
                    isCanceled = true;
                }
                catch (Exception e)
                {
                    exception = e;
                }

                // The outcome is posted to the UI thread. The state is reset before the event is
                // raised, so handlers see IsStarted as false.
                this.BeginInvoke(delegate
                {
                    this.IsStarted = false;
                    this.isInCancelableInstallation = false;
                    this.ProgressText = Resources.UninstallationViewModel_S_UninstallationEnded;

                    if (isCanceled)
                    {
                        this.OnCanceled();
                    }
                    else if (exception != null)
                    {
                        this.OnError(exception);
                    }
                    else
                    {
                        this.OnCompleted();
                    }
                }, DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// 취소할 수 있는지 알아낸다.
        /// </summary>
        /// <returns></returns>
        public bool CanCancel()
        {
            // Cancelling needs both a started run and the preparation step still in progress.
            return this.IsStarted && this.isInCancelableInstallation;
        }

        /// <summary>
        /// 설치를 중단하라고 요청한다.
        /// </summary>
        public void Cancel()
        {
            if (!this.CanCancel())
            {
                return;
            }

            // Setting the event again while it is already set changes nothing; the worker sees a
            // single request.
            this.cancelRequestedEvent.Set();
        }
        #endregion

        #region 통지 메서드
        public event EventHandler Completed;
        protected virtual void OnCompleted()
        {
            if(this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// The exception passed in always comes from the worker's catch, so it is never null here.
        /// </summary>
        protected virtual void OnError(Exception e)
        {
            if(this.Error != null)
            {
                this.Error(this, new ErrorEventArgs(e));
            }
        }

        /// <summary>
        /// 취소를 사용자가 했음을 계속 전달한다.
        /// </summary>
        public event EventHandler Canceled;
        /// <summary>
        /// Raised only when the user confirms cancelling during preparation.
        /// </summary>
        protected virtual void OnCanceled()
        {
            if (this.Canceled != null)
            {
                this.Canceled(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
