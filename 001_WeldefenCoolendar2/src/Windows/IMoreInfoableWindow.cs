/*
 * Contract for a window whose MoreInfoStyle style can be read and set.
 */
using System.Windows;

namespace Weldefen.Coolendar2.Windows {
    public interface IMoreInfoableWindow {

        Style MoreInfoStyle { get; set; }

    }
}
