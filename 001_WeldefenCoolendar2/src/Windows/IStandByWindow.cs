/*
 * Contract with a read-only IsSessionRequired flag for implementing windows.
 */
namespace Weldefen.Coolendar2.Windows {

    public interface IStandByWindow {

        bool IsSessionRequired { get; }
    }
}
