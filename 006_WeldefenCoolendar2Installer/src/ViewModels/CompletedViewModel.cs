/*
 * Offers a command that lets the view ask for the installed application to be launched. The
 * command only raises LaunchApplicationRequested, and whoever subscribes does the actual
 * launching.
 */
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class CompletedViewModel : ClosableViewModel {
        public CompletedViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        /// <summary>
        /// The command is built on first use, and the same instance is returned after that.
        /// </summary>
        public ICommand LaunchApplicationCommand {
            get {
                if (this.launchApplicationCommand == null)
                    this.launchApplicationCommand = new DelegateCommand (this.OnLaunchApplicationRequested);
                return this.launchApplicationCommand;
            }
        }
        private DelegateCommand launchApplicationCommand;

        public event EventHandler LaunchApplicationRequested;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe that happens between the null
        /// check and the call cannot cause a null call.
        /// </summary>
        protected virtual void OnLaunchApplicationRequested () {
            var handler = this.LaunchApplicationRequested;
            if (handler != null)
                handler (this, EventArgs.Empty);
        }
    }
}
