using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.IO;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    /// <summary>
    /// Holds the folder the package installs into; an installed Coolendar 2's folder replaces the
    /// default when investigation finds one.
    /// </summary>
    public class PathSelectionViewModel : DispatcherViewModel {
        public PathSelectionViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public string InstallationPath {
            get { return this.installationPath; }
            set { this.SetProperty (ref this.installationPath, value, "InstallationPath"); }
        }
        private string installationPath = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.ProgramFiles), "Weldefen", "Coolendar 2");
    }
}
