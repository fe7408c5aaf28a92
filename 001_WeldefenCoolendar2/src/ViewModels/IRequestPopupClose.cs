/*
 * Contract raising a PopupCloseRequested event of type System.EventHandler.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public interface IRequestPopupClose {

        event System.EventHandler PopupCloseRequested;
    }
}
