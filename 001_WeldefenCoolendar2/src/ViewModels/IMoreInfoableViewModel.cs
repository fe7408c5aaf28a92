/*
 * Contract for an IsMoreInfoVisible flag that callers can read and set.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface IMoreInfoableViewModel {

        bool IsMoreInfoVisible { get; set; }
    }
}
