/*
 * Keeps the wizard's single state in Stage; each change of it raises the Is...Stage flags and sets
 * CloseMode for the window. Each command pairs an action with its Can method, and each child view
 * model is created on first access with the shared dispatcher, its outcome and close events hooked
 * once at that moment. The usual path runs Welcome, Terms, Investigation, then either
 * AlreadyInstalled or PathSelection, OptionSelection, Installation and Completed, with Canceled
 * and Error reachable along the way.
 */
using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2InstallerApi;
using Weldefen.Coolendar2InstallerApi.Configuration;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    /// <summary>
    /// Drives the installer's stages: Next, Previous and Cancel move through the pages the user
    /// fills in, and the outcome events of the stage view models pick the stage that follows.
    /// </summary>
    public class MainWindowViewModel : WindowViewModel {
        public MainWindowViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public InstallerStage Stage {
            get { return this.stage; }
            set {
                // SetProperty returns false when the stage is unchanged, so the close mode is set
                // only on a real change; the flag names are raised too because those properties
                // read the field and raise no notification of their own.
                if (this.SetProperty (ref this.stage, value, "Stage", "IsWelcomeStage", "IsTermsStage", "IsInvestigationStage", "IsCanceledStage", "IsAlreadyInstalledStage",
                        "IsPathSelectionStage", "IsOptionSelectionStage", "IsInstallationStage", "IsCompletedStage", "IsErrorStage")) {
                    // Every stage must appear here, since each one decides whether closing the
                    // window is free, a cancel request or an acknowledgement.
                    switch (this.stage) {
                    case InstallerStage.Welcome:
                    case InstallerStage.Terms:
                    case InstallerStage.PathSelection:
                    case InstallerStage.OptionSelection:
                        // Nothing is installed yet, so the window closes freely.
                        this.CloseMode = WindowCloseMode.Normal;
                        break;
                    case InstallerStage.Investigation:
                    case InstallerStage.Installation:
                        // Closing the window while work runs is a cancel request.
                        this.CloseMode = WindowCloseMode.Cancel;
                        break;
                    case InstallerStage.Canceled:
                    case InstallerStage.AlreadyInstalled:
                    case InstallerStage.Completed:
                    case InstallerStage.Error:
                        this.CloseMode = WindowCloseMode.OK;
                        break;
                    default:
                        // Reached only by a value outside the enum's members, after the field has
                        // already been assigned and notified.
                        throw new InvalidOperationException (string.Format ("Unknown stage {0}.", this.stage));
                    }
                }
            }
        }
        private InstallerStage stage;

        /// <summary>
        /// At most one of these flags is true at a time, since each compares the same field to a
        /// different stage.
        /// </summary>
        public bool IsWelcomeStage { get { return this.stage == InstallerStage.Welcome; } }
        public bool IsTermsStage { get { return this.stage == InstallerStage.Terms; } }
        public bool IsInvestigationStage { get { return this.stage == InstallerStage.Investigation; } }
        public bool IsCanceledStage { get { return this.stage == InstallerStage.Canceled; } }
        public bool IsAlreadyInstalledStage { get { return this.stage == InstallerStage.AlreadyInstalled; } }
        public bool IsPathSelectionStage { get { return this.stage == InstallerStage.PathSelection; } }
        public bool IsOptionSelectionStage { get { return this.stage == InstallerStage.OptionSelection; } }
        public bool IsInstallationStage { get { return this.stage == InstallerStage.Installation; } }
        public bool IsCompletedStage { get { return this.stage == InstallerStage.Completed; } }
        public bool IsErrorStage { get { return this.stage == InstallerStage.Error; } }

        /// <summary>
        /// The error page's model is filled before the stage switch, so it already holds the
        /// exception's details when the Error flag turns true.
        /// </summary>
        private void GoToErrorStage (Exception exception) {
            if (exception == null)
                throw new ArgumentNullException ("exception");

            this.ErrorViewModel.ApplyException (exception);
            this.Stage = InstallerStage.Error;
        }

        /// <summary>
        /// Investigation, Installation and the four end stages fall to the default, so Next is
        /// disabled while work runs and after the wizard has ended; the terms need acceptance and
        /// the path must not be blank.
        /// </summary>
        public bool CanGoNext () {
            switch (this.stage) {
            case InstallerStage.Welcome:
            case InstallerStage.OptionSelection:
                return true;
            case InstallerStage.Terms:
                return this.TermsViewModel.IsAccepted;
            case InstallerStage.PathSelection:
                return !string.IsNullOrWhiteSpace (this.PathSelectionViewModel.InstallationPath);
            default:
                return false;
            }
        }

        /// <summary>
        /// Rechecks the guard because GoNext is public and can be called apart from the command.
        /// </summary>
        public void GoNext () {
            if (!this.CanGoNext ())
                return;

            switch (this.stage) {
            case InstallerStage.Welcome:
                // The terms are read on entering their page; an unreadable file ends the wizard.
                try {
                    this.TermsViewModel.Load ();
                } catch (Exception ex) {
                    this.GoToErrorStage (ex);
                    return;
                }
                this.Stage = InstallerStage.Terms;
                break;
            case InstallerStage.Terms:
                // The investigation's result arrives later through the Completed, Error and
                // Canceled handlers hooked when its view model was created.
                this.Stage = InstallerStage.Investigation;
                this.InvestigationViewModel.StartAsync ();
                break;
            case InstallerStage.PathSelection:
                this.Stage = InstallerStage.OptionSelection;
                break;
            case InstallerStage.OptionSelection:
                // The stage switches first, so the cancel close mode applies from the first step.
                this.Stage = InstallerStage.Installation;
                // Passes the path chosen two pages earlier and both option flags as they stand at
                // the moment of starting.
                this.InstallationViewModel.StartAsync (this.PathSelectionViewModel.InstallationPath, this.OptionSelectionViewModel.RunAtStartup, this.OptionSelectionViewModel.CreateShortcutOnDesktop);
                break;
            }
        }

        public ICommand NextCommand {
            get {
                // Created once on first read, so every binding gets the same command instance.
                if (this.nextCommand == null)
                    this.nextCommand = new DelegateCommand (this.GoNext, this.CanGoNext);
                return this.nextCommand;
            }
        }
        private DelegateCommand nextCommand;

        /// <summary>
        /// Only the form pages after the welcome can go back; the work and end stages cannot.
        /// </summary>
        public bool CanGoPrevious () {
            return this.stage == InstallerStage.Terms || this.stage == InstallerStage.PathSelection || this.stage == InstallerStage.OptionSelection;
        }

        /// <summary>
        /// Going back from the path selection returns to the terms, so Next investigates again.
        /// </summary>
        public void GoPrevious () {
            // Stages outside these three cases are left unchanged, so GoPrevious needs no guard of
            // its own.
            switch (this.stage) {
            case InstallerStage.Terms:
                this.Stage = InstallerStage.Welcome;
                break;
            case InstallerStage.PathSelection:
                this.Stage = InstallerStage.Terms;
                break;
            case InstallerStage.OptionSelection:
                this.Stage = InstallerStage.PathSelection;
                break;
            }
        }

        public ICommand PreviousCommand {
            get {
                if (this.previousCommand == null)
                    this.previousCommand = new DelegateCommand (this.GoPrevious, this.CanGoPrevious);
                return this.previousCommand;
            }
        }
        private DelegateCommand previousCommand;

        public bool CanCancel () {
            // CloseMode follows Stage: Normal means a form page before any work, Cancel means
            // investigation or installation is running, and OK means the wizard has ended, which
            // disables Cancel.
            switch (this.CloseMode) {
            case WindowCloseMode.Normal:
                return true;
            case WindowCloseMode.Cancel:
                // In Cancel mode the stage is either Investigation or Installation, so any stage
                // other than Investigation is routed to the installation model.
                return this.stage == InstallerStage.Investigation ? this.InvestigationViewModel.CanCancel () : this.InstallationViewModel.CanCancel ();
            default:
                return false;
            }
        }

        /// <summary>
        /// Before any work the user confirms and the wizard ends on the canceled page; running work
        /// is asked to stop and asks the user itself at its next step.
        /// </summary>
        public void Cancel () {
            if (!this.CanCancel ())
                return;

            // The work stages are checked first and only forward the request; just the form pages
            // reach the yes/no question.
            if (this.stage == InstallerStage.Investigation)
                this.InvestigationViewModel.Cancel ();
            else if (this.stage == InstallerStage.Installation)
                this.InstallationViewModel.Cancel ();
            else if (UIHelper.AskYesNo (Resources.S_CancelInstallationQ) == MessageBoxResult.Yes)
                this.Stage = InstallerStage.Canceled;
        }

        public ICommand CancelCommand {
            get {
                if (this.cancelCommand == null)
                    this.cancelCommand = new DelegateCommand (this.Cancel, this.CanCancel);
                return this.cancelCommand;
            }
        }
        private DelegateCommand cancelCommand;

        public TermsViewModel TermsViewModel {
            get {
                // Every child model below is built lazily with the window's dispatcher, so a page
                // that is never reached is never created.
                if (this.termsViewModel == null)
                    this.termsViewModel = new TermsViewModel (this.Dispatcher);
                return this.termsViewModel;
            }
        }
        private TermsViewModel termsViewModel;

        public InvestigationViewModel InvestigationViewModel {
            get {
                if (this.investigationViewModel == null) {
                    this.investigationViewModel = new InvestigationViewModel (this.Dispatcher);
                    // Handlers are attached only inside the null check, so this window model hooks
                    // each event exactly once.
                    this.investigationViewModel.Completed += delegate { this.OnInvestigationCompleted (); };
                    // Both work models report failures through Error, which leads to the same
                    // error page as a failed terms load.
                    this.investigationViewModel.Error += (_, e) => this.GoToErrorStage (e.Exception);
                    this.investigationViewModel.Canceled += delegate { this.Stage = InstallerStage.Canceled; };
                }
                return this.investigationViewModel;
            }
        }
        private InvestigationViewModel investigationViewModel;

        /// <summary>
        /// An installation as new as the bundled client leaves nothing to do; an older one is
        /// upgraded, by default in its own folder.
        /// </summary>
        private void OnInvestigationCompleted () {
            var installedClientInfo = this.InvestigationViewModel.InstalledClientInfo;
            // Versions compare with >=, so an equal version also counts as installed: with 2.3
            // installed and 2.3 bundled the wizard ends on the already-installed page, while 2.1
            // installed leads on to path selection.
            if (installedClientInfo != null && installedClientInfo.Version >= this.InvestigationViewModel.ClientVersion) {
                this.AlreadyInstalledViewModel.InstalledVersion = installedClientInfo.Version;
                this.Stage = InstallerStage.AlreadyInstalled;
                return;
            }

            // With no earlier installation, or one without a known path, the path page keeps
            // whatever path its own model already holds.
            if (installedClientInfo != null && installedClientInfo.InstallationPath != null)
                this.PathSelectionViewModel.InstallationPath = installedClientInfo.InstallationPath;
            this.Stage = InstallerStage.PathSelection;
        }

        public AlreadyInstalledViewModel AlreadyInstalledViewModel {
            get {
                if (this.alreadyInstalledViewModel == null) {
                    this.alreadyInstalledViewModel = new AlreadyInstalledViewModel (this.Dispatcher);
                    // The close requests of all end pages go to the same OnCloseRequested of this
                    // window model.
                    this.alreadyInstalledViewModel.CloseRequested += delegate { this.OnCloseRequested (); };
                }
                return this.alreadyInstalledViewModel;
            }
        }
        private AlreadyInstalledViewModel alreadyInstalledViewModel;

        public PathSelectionViewModel PathSelectionViewModel {
            get {
                if (this.pathSelectionViewModel == null)
                    this.pathSelectionViewModel = new PathSelectionViewModel (this.Dispatcher);
                return this.pathSelectionViewModel;
            }
        }
        private PathSelectionViewModel pathSelectionViewModel;

        public OptionSelectionViewModel OptionSelectionViewModel {
            get {
                if (this.optionSelectionViewModel == null)
                    this.optionSelectionViewModel = new OptionSelectionViewModel (this.Dispatcher);
                return this.optionSelectionViewModel;
            }
        }
        private OptionSelectionViewModel optionSelectionViewModel;

        public InstallationViewModel InstallationViewModel {
            get {
                if (this.installationViewModel == null) {
                    this.installationViewModel = new InstallationViewModel (this.Dispatcher);
                    // Each of the three outcomes moves the wizard to a final stage, whose close
                    // mode is OK.
                    this.installationViewModel.Completed += delegate { this.Stage = InstallerStage.Completed; };
                    this.installationViewModel.Error += (_, e) => this.GoToErrorStage (e.Exception);
                    this.installationViewModel.Canceled += delegate { this.Stage = InstallerStage.Canceled; };
                }
                return this.installationViewModel;
            }
        }
        private InstallationViewModel installationViewModel;

        public CompletedViewModel CompletedViewModel {
            get {
                if (this.completedViewModel == null) {
                    this.completedViewModel = new CompletedViewModel (this.Dispatcher);
                    this.completedViewModel.LaunchApplicationRequested += delegate { this.LaunchApplication (); };
                    this.completedViewModel.CloseRequested += delegate { this.OnCloseRequested (); };
                }
                return this.completedViewModel;
            }
        }
        private CompletedViewModel completedViewModel;

        /// <summary>
        /// Starts the installed Coolendar2.exe and closes the wizard; a failure keeps it open.
        /// </summary>
        private void LaunchApplication () {
            try {
                // The exe path is built from the path chosen on the path page, the same one passed
                // to the installation.
                Process.Start (Coolendar2Info.GetExeFilePath (this.PathSelectionViewModel.InstallationPath));
            } catch (Exception ex) {
                // Only the message is shown and the method returns, so the window stays open on
                // the completed page for another try or a close.
                UIHelper.ShowError (ex.Message);
                return;
            }
            this.OnCloseRequested ();
        }

        public CanceledViewModel CanceledViewModel {
            get {
                if (this.canceledViewModel == null) {
                    this.canceledViewModel = new CanceledViewModel (this.Dispatcher);
                    this.canceledViewModel.CloseRequested += delegate { this.OnCloseRequested (); };
                }
                return this.canceledViewModel;
            }
        }
        private CanceledViewModel canceledViewModel;

        public ErrorViewModel ErrorViewModel {
            get {
                if (this.errorViewModel == null) {
                    this.errorViewModel = new ErrorViewModel (this.Dispatcher);
                    this.errorViewModel.CloseRequested += delegate { this.OnCloseRequested (); };
                }
                return this.errorViewModel;
            }
        }
        private ErrorViewModel errorViewModel;
    }
}
