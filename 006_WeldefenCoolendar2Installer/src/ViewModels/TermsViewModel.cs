using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    /// <summary>
    /// Shows the license agreement shipped beside the executable; Next waits until it is accepted.
    /// </summary>
    public class TermsViewModel : DispatcherViewModel {
        public TermsViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public string LicenseText {
            get { return this.licenseText; }
            private set { this.SetProperty (ref this.licenseText, value, "LicenseText"); }
        }
        private string licenseText;

        public bool IsAccepted {
            get { return this.isAccepted; }
            set { this.SetProperty (ref this.isAccepted, value, "IsAccepted"); }
        }
        private bool isAccepted;

        /// <summary>
        /// An upgrade started by Coolendar 2 asks to accept the revised terms.
        /// </summary>
        public string AcceptText {
            get { return App.IsUpgradeMode ? Resources.TermsView_Label_IAcceptRevisedTerms : Resources.TermsView_Label_IAcceptTerms; }
        }

        /// <exception cref="InvalidOperationException">The license agreement file cannot be read.</exception>
        public void Load () {
            string licenseFilePath = Path.Combine (Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location), Resources.TermsViewModel_N_LicenseAgreementFileName);
            try {
                this.LicenseText = File.ReadAllText (licenseFilePath);
            } catch (Exception ex) {
                throw new InvalidOperationException (Resources.TermsViewModel_S_FailedToReadTheLicenseFile, ex);
            }
        }
    }
}
