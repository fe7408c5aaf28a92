/*
 * Five content states, Initiation, Normal, Progress, Error and Empty; Initiation is zero.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum ContentViewState {

        Initiation,

        Normal,

        Progress,

        Error,

        Empty,
    }
}
