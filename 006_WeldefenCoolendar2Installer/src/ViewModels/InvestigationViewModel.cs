/*
 * Checks the setup before installing. On a worker thread it reads the version to install from
 * ver.txt and loads information about the copy of Coolendar2 already installed. Both steps first
 * post progress text and wait up to a second for a cancel request, which can be made at any point
 * while IsStarted is true. ClientVersion and InstalledClientInfo are set on the dispatcher only
 * when both steps succeed, just before Completed. Otherwise exactly one of Canceled or Error is
 * raised and the earlier values stay as they were.
 */
using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2InstallerApi;
using Weldefen.Coolendar2InstallerApi.Configuration;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class InvestigationViewModel : DispatcherViewModel {
        public InvestigationViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public Version ClientVersion { get; private set; }

        public Coolendar2Info InstalledClientInfo { get; private set; }

        public bool IsStarted {
            get { return this.isStarted; }
            set { this.SetProperty (ref this.isStarted, value, "IsStarted"); }
        }
        private bool isStarted;

        public string ProgressText {
            get { return this.progressText; }
            set { this.SetProperty (ref this.progressText, value, "ProgressText"); }
        }
        private string progressText;


        /// <summary>
        /// A cancel request that comes while a step is running stays set in the ManualResetEvent.
        /// So the next step's WaitOne returns at once and asks the user.
        /// </summary>
        private void SetProgressTextNWaitCancel (string progressText) {
            this.BeginInvoke (() => this.ProgressText = progressText);
            if (this.cancelRequestedEvent.WaitOne (1000)) {
                if (this.IsCancelConfirmed ())
                    throw new CanceledByUserException ();
                else
                    this.cancelRequestedEvent.Reset ();
            }
        }

        /// <summary>
        /// Kept apart so that the message box types are loaded only once a cancel is requested.
        /// </summary>
        private bool IsCancelConfirmed () {
            return UIHelper.AskYesNo (Resources.S_CancelInstallationQ) == MessageBoxResult.Yes;
        }


        /// <exception cref="InvalidOperationException">The exception is thrown when an installer is corrupted.</exception>
        private void InvestigateMetadata (out Version clientVersion) {
            // The cancel check and progress text come first, and only then is the version file
            // read.
            this.SetProgressTextNWaitCancel (Resources.InvestigationViewModel_S_InvestigatingMetadata);

            // ver.txt is looked up next to the executing assembly, not in the working directory.
            string verFilePath = Path.Combine (Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location), "ver.txt");
            if (File.Exists (verFilePath) == false)
                throw new InvalidOperationException (Resources.S_VersionFileDoesNotExist);
            try {
                // Only the first line is parsed, for example "2.1.0". An empty file gives ReadLine
                // null, and the Parse failure that follows is wrapped with the inner exception
                // kept.
                using (var stream = new StreamReader (verFilePath))
                    clientVersion = Version.Parse (stream.ReadLine ());
            } catch (Exception ex) {
                throw new InvalidOperationException (Resources.S_VersionFileIsNotValid, ex);
            }
        }

        /// <exception cref="Exception">
        /// Throw the exceptions that occured while working.
        /// <list type="bullet">
        /// <item item="SecurityException">The user does not have the permissions to access an user profile or an exe file.</item>
        /// <item item="IOException">An I/O error occurred while accessing an exe file or a registry key.</item>
        /// <item item="ArgumentException">The value passed as an argumnet is not valid.</item>
        /// </list>
        /// </exception>
        /// <exception cref="InvalidOperationException">The operation of getting Coolendar2 is failed.</exception>
        private void InvestigateInstalledClientInfo (out Coolendar2Info installedClientInfo) {
            this.SetProgressTextNWaitCancel (Resources.InvestigationViewModel_S_InvestigatingInstalledCoolendar2);
            // Any exception from Load passes straight up and ends the run as Error.
            installedClientInfo = Coolendar2Info.Load ();
        }

        /// <exception cref="InvalidOperationException">Check InvestigateMetadata.</exception>
        private void Investigate (out Version clientVersion, out Coolendar2Info installedClientInfo) {
            // The installed copy is only checked after the metadata has been read successfully,
            // and each step has its own cancel point.
            this.InvestigateMetadata (out clientVersion);
            this.InvestigateInstalledClientInfo (out installedClientInfo);
        }


        /// <summary>
        /// Unlike InstallationViewModel, a second call while a run is going on is simply ignored.
        /// Call this on the dispatcher thread, since it sets bound properties directly.
        /// </summary>
        public void StartAsync () {
            if (this.IsStarted)
                return;

            this.IsStarted = true;
            this.ProgressText = Resources.S_Preparing;
            // Clears any cancel request left over from an earlier run.
            this.cancelRequestedEvent.Reset ();

            System.Threading.ThreadPool.QueueUserWorkItem (_ => {
                // The out values are collected in locals and copied to the properties only on
                // success, on the dispatcher thread.
                Version clientVersion = null;
                Coolendar2Info clientInfo = null;
                bool isCanceled = false;
                Exception exception = null;
                try {
                    this.Investigate (out clientVersion, out clientInfo);
                } catch (CanceledByUserException) {
                    isCanceled = true;
                } catch (Exception ex) {
                    exception = ex;
                }

                this.BeginInvoke (() => {
                    this.IsStarted = false;
                    this.ProgressText = Resources.InvestigationViewModel_S_InvestigationEnded;

                    if (isCanceled)
                        this.OnCanceled ();
                    else if (exception != null)
                        this.OnError (exception);
                    else {
                        // The properties are set before Completed, so handlers can read them.
                        this.ClientVersion = clientVersion;
                        this.InstalledClientInfo = clientInfo;
                        this.OnCompleted ();
                    }
                });
            });
        }
        /// <summary>
        /// Set by Cancel and waited on by the worker before each step. It is reset when the user
        /// answers No and at the start of each run.
        /// </summary>
        private readonly System.Threading.ManualResetEvent cancelRequestedEvent = new System.Threading.ManualResetEvent (false);

        public bool CanCancel () {
            // Cancelling is allowed for the whole run, since both steps check for it.
            return this.IsStarted;
        }

        public void Cancel () {
            if (!this.CanCancel ())
                return;
            this.cancelRequestedEvent.Set ();
        }

        public ICommand CancelCommand {
            get {
                if (this.cancelCommand == null)
                    this.cancelCommand = new DelegateCommand (this.Cancel, this.CanCancel);
                return this.cancelCommand;
            }
        }
        private DelegateCommand cancelCommand;

        public event EventHandler Completed;
        protected virtual void OnCompleted () {
            var handler = this.Completed;
            if (handler != null)
                handler (this, EventArgs.Empty);
        }

        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// This is only called with a non-null exception, which ErrorEventArgs requires.
        /// </summary>
        protected virtual void OnError (Exception e) {
            var handler = this.Error;
            if (handler != null)
                handler (this, new ErrorEventArgs (e));
        }

        public event EventHandler Canceled;
        protected virtual void OnCanceled () {
            var handler = this.Canceled;
            if (handler != null)
                handler (this, EventArgs.Empty);
        }
    }
}
