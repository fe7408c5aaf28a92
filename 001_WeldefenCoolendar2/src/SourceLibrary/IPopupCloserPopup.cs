/*
 * Contract for a popup whose open state can be read and set.
 */
namespace Weldefen.Coolendar2.SourceLibrary {
    public interface IPopupCloserPopup {

        bool IsOpen { get; set; }


    }

}
