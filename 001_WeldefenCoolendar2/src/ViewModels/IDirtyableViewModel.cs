/*
 * Contract for an IsDirty flag that callers can both read and set.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface IDirtyableViewModel {

        bool IsDirty { get; set; }
    }
}
