/*
 * Holds the version of an already installed copy so a view can show it. The setter stores the
 * value through the base SetProperty under the name "InstalledVersion".
 */
using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class AlreadyInstalledViewModel : ClosableViewModel {
        public AlreadyInstalledViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public Version InstalledVersion {
            get { return this.installedVersion; }
            set { this.SetProperty (ref this.installedVersion, value, "InstalledVersion"); }
        }
        private Version installedVersion;
    }
}
