/*
 * Contract for an IsSelected flag that callers can read and set.
 */
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels {
    public interface ISelectableViewModel {

        bool IsSelected { get; set; }

    }

}
