/*
 * Runs the installation on a thread-pool thread in four steps: a preparation pause that can be
 * canceled, installing the MSI that matches the OS bitness, saving the run-at-startup and
 * desktop-shortcut settings, and NGen optimization. Progress text is posted to the dispatcher with
 * BeginInvoke. Cancel sets a ManualResetEvent that only the preparation step waits on, and after
 * that step cancelling is switched off. When the worker finishes, it raises exactly one of
 * Canceled, Error or Completed on the dispatcher. Only the install step throws on failure;
 * problems while saving settings or optimizing are shown to the user and then ignored.
 */
using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2InstallerApi;
using Weldefen.Coolendar2InstallerApi.Configuration;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class InstallationViewModel : DispatcherViewModel {
        public InstallationViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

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
        /// Posts the text, then blocks the worker for up to 1000 ms waiting for a cancel request.
        /// If one arrives and the user answers Yes, it throws CanceledByUserException, which
        /// StartAsync reports as Canceled. If the user answers No, the event is reset so the
        /// request does not fire again.
        /// </summary>
        private void SetProgressTextNWaitCancel (string progressText) {
            this.BeginInvoke (() => this.ProgressText = progressText);
            if (this.cancelRequestedEvent.WaitOne (1000)) {
                if (UIHelper.AskYesNo (Resources.S_CancelInstallationQ) == MessageBoxResult.Yes)
                    throw new CanceledByUserException ();
                else
                    this.cancelRequestedEvent.Reset ();
            }
        }

        /// <summary>
        /// Always pauses the worker for 500 ms and never checks for a cancel request, so the steps
        /// that use it cannot be canceled.
        /// </summary>
        private void SetProgressTextNSleep (string progressText) {
            this.BeginInvoke (() => this.ProgressText = progressText);
            Thread.Sleep (500);
        }


        /// <exception cref="CanceledByUserException">Throw when user has canceled this operation.</exception>
        private void PrepareInstallation () {
            // This is the only point in the installation where a cancel request is checked.
            this.SetProgressTextNWaitCancel (Resources.S_Preparing);
        }

        /// <exception cref="InvalidOperationException">The exception is thrown when the installation package does not exist or fails to install.</exception>
        private void InstallClient (string installationPath) {
            // "MSI" is a relative path, so it is resolved against the current working directory,
            // not against the executable's folder.
            this.SetProgressTextNSleep (Resources.InstallationViewModel_S_InstallingCoolendar2);

            // Search the msi file to install.
            if (Directory.Exists ("MSI") == false)
                throw new InvalidOperationException (Resources.S_Coolendar2MsiDoesNotExist);

            string msiFilePath = null;
            // On a 64-bit OS this takes the first file ending in ".x64.msi", matched without
            // regard to case, for example MSI\Setup.x64.msi. Otherwise it takes the first file
            // ending in ".x86.msi", in the order GetFiles returns them.
            foreach (var file in Directory.GetFiles ("MSI")) {
                if (file.EndsWith (Environment.Is64BitOperatingSystem ? ".x64.msi" : ".x86.msi", StringComparison.OrdinalIgnoreCase)) {
                    msiFilePath = file;
                    break;
                }
            }
            // A folder that exists but holds no file for this bitness fails with the same message
            // as a missing folder.
            if (msiFilePath == null)
                throw new InvalidOperationException (Resources.S_Coolendar2MsiDoesNotExist);

            // Install
            int exitCode = Helper.RunProcess (msiFilePath, string.Format ("APPLICATIONROOTDIRECTORY=\"{0}\"", installationPath));
            // The installation folder goes to the package as a quoted APPLICATIONROOTDIRECTORY
            // property. Any non-zero exit code becomes an exception whose message includes that
            // code.
            if (exitCode != 0)
                throw new InvalidOperationException (string.Format (Resources.S_FailedToInstallCoolendar2Package, exitCode));
        }

        /// <exception cref="Exception">
        /// The exception can be thrown while working user profile.
        /// </exception>
        private void SaveConfiguration (string installationPath, bool runAtStartup, bool createShortcutOnDesktop) {
            this.SetProgressTextNSleep (Resources.InstallationViewModel_S_SavingConfiguration);

            // Each setting has its own try block, so if one fails the user sees an error, the
            // other setting is still tried, and the installation goes on.
            try {
                // Run at startup
                if (runAtStartup)
                    Coolendar2Info.WriteRunAtStartupRegistry (Coolendar2Info.GetExeFilePath (installationPath));
                else
                    Coolendar2Info.DeleteRunAtStartupRegistry ();
            } catch (Exception ex) {
                UIHelper.ShowError (string.Format (Resources.InstallationViewModel_S_FailedToSaveRunAtStartupWithTheCause, ex.Message));
            }

            try {
                // Shortcut on desktop
                if (createShortcutOnDesktop)
                    Coolendar2Info.CreateShortcutOnDesktop (Coolendar2Info.GetExeFilePath (installationPath));
                else
                    Coolendar2Info.DeleteShortcutOnDesktop ();
            } catch (Exception ex) {
                UIHelper.ShowError (string.Format (Resources.InstallationViewModel_S_FailedToSaveCreateShortcutOnDesktopWithTheCause, ex.Message));
            }
        }

        /// <summary>
        /// Optimization failures are only shown to the user and are never thrown, so they do not
        /// change the outcome of the installation.
        /// </summary>
        private void OptimizeApplication (string installationPath) {
            this.SetProgressTextNSleep (Resources.InstallationViewModel_S_Optimizing);

            try {
                // The main executable is compiled first, then Coolendar2Controller.exe from the
                // installation folder. A non-zero exit code is reported, but the next step still
                // runs.
                int exitCode = Helper.RunNGen (Coolendar2Info.GetExeFilePath (installationPath));
                if (exitCode != 0)
                    UIHelper.ShowError (string.Format (Resources.InstallationViewModel_S_FailedToOptimizeWithTheCause, string.Format ("ExitCode: {0}", exitCode)));

                exitCode = Helper.RunNGen (Path.Combine (installationPath, "Coolendar2Controller.exe"));
                if (exitCode != 0)
                    UIHelper.ShowError (string.Format (Resources.InstallationViewModel_S_FailedToOptimizeWithTheCause, string.Format ("ExitCode: {0}", exitCode)));
            } catch (Exception ex) {
                // An exception from the first RunNGen call skips the second call.
                UIHelper.ShowError (string.Format (Resources.InstallationViewModel_S_FailedToOptimizeWithTheCause, ex.Message));
            }
        }

        /// <exception cref="CanceledByUserException">Throw when user has canceled this operation.</exception>
        /// <exception cref="Exception">
        /// Throw the exceptions that occured while Install.
        /// <list type="bullet">
        /// <item item="InvalidOperationException">The exception is thrown when the installation package does not exist or fails to install.</item>
        /// </list>
        /// </exception>
        private void Install (string installationPath, bool runAtStartup, bool createShortcutOnDesktop) {
            // Preparation is the only step that can be canceled. Once it returns, the flag is
            // cleared through the dispatcher, because that flag is only touched on the UI thread.
            // After the dispatcher runs that update, CanCancel returns false.
            this.PrepareInstallation ();
            this.BeginInvoke (() => this.isInCancelableInstallation = false);

            // Install
            this.InstallClient (installationPath);
            this.SaveConfiguration (installationPath, runAtStartup, createShortcutOnDesktop);
            this.OptimizeApplication (installationPath);
        }


        /// <summary>
        /// Call this on the dispatcher thread, since it sets bound properties directly. A null path
        /// throws ArgumentNullException, and a second call while a run is going on throws
        /// InvalidOperationException.
        /// </summary>
        public void StartAsync (string installationPath, bool runAtStartup, bool createShortcutOnDesktop) {
            if (installationPath == null)
                throw new ArgumentNullException ("installationPath");
            if (this.IsStarted)
                throw new InvalidOperationException ("The installation is already started.");

            this.IsStarted = true;
            this.isInCancelableInstallation = true;
            this.ProgressText = Resources.S_Preparing;
            // Clears any cancel request left over from an earlier run, so it cannot end this run
            // as soon as preparation waits.
            this.cancelRequestedEvent.Reset ();

            // The worker turns a cancel into a flag and keeps any other exception, so nothing
            // escapes the thread-pool thread.
            ThreadPool.QueueUserWorkItem (_ => {
                bool isCanceled = false;
                Exception exception = null;
                try {
                    this.Install (installationPath, runAtStartup, createShortcutOnDesktop);
                } catch (CanceledByUserException) {
                    isCanceled = true;
                } catch (Exception ex) {
                    exception = ex;
                }

                // The result is handed back to the dispatcher. IsStarted is cleared before the
                // event fires, so handlers see the run as finished.
                this.BeginInvoke (() => {
                    this.IsStarted = false;
                    this.isInCancelableInstallation = false;
                    this.ProgressText = Resources.InstallationViewModel_S_InstallationEnded;

                    if (isCanceled)
                        this.OnCanceled ();
                    else if (exception != null)
                        this.OnError (exception);
                    else
                        this.OnCompleted ();
                });
            });
        }
        /// <summary>
        /// Set by Cancel on the UI thread and waited on by the worker during preparation. It is
        /// reset when the user answers No and at the start of each run.
        /// </summary>
        private readonly ManualResetEvent cancelRequestedEvent = new ManualResetEvent (false);

        /// <summary>
        /// Returns true only while a run is going on and preparation has not yet finished.
        /// </summary>
        public bool CanCancel () {
            return this.IsStarted && this.isInCancelableInstallation;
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

        /// <summary>
        /// Read and written only on the dispatcher thread: directly in StartAsync, and through
        /// BeginInvoke elsewhere.
        /// </summary>
        private bool isInCancelableInstallation;

        public event EventHandler Completed;
        protected virtual void OnCompleted () {
            var handler = this.Completed;
            if (handler != null)
                handler (this, EventArgs.Empty);
        }

        public event EventHandler<ErrorEventArgs> Error;
        /// <summary>
        /// This is only called with a non-null exception. A null one would make the ErrorEventArgs
        /// constructor throw.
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
