using Weldefen.Coolendar2InstallerApi.ViewModels;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    /// <summary>
    /// The options the installation saves after the package is installed.
    /// </summary>
    public class OptionSelectionViewModel : DispatcherViewModel {
        public OptionSelectionViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public bool RunAtStartup {
            get { return this.runAtStartup; }
            set { this.SetProperty (ref this.runAtStartup, value, "RunAtStartup"); }
        }
        /// <summary>
        /// Both options start on and stay on unless the user clears them. InstallationViewModel
        /// receives them only when the installation starts.
        /// </summary>
        private bool runAtStartup = true;

        public bool CreateShortcutOnDesktop {
            get { return this.createShortcutOnDesktop; }
            set { this.SetProperty (ref this.createShortcutOnDesktop, value, "CreateShortcutOnDesktop"); }
        }
        private bool createShortcutOnDesktop = true;
    }
}
