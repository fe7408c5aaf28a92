/*
 * A closable view model with no state of its own, bound to the given dispatcher.
 */
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class CanceledViewModel : ClosableViewModel {
        public CanceledViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }
    }
}
