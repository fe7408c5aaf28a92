/*
 * Contract with a single read-only string property, RemindTimingString, for implementers.
 */
namespace Weldefen.Coolendar2.ViewModels {
    public interface IRemindBalloonItemViewModel {

        string RemindTimingString { get; }
    }
}
