/*
 * Contract exposing a window's restore bounds, settable opacity and settable WindowStateEx value.
 */
using System.Windows;

using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Windows {
    public interface IPersistableWindow {

        Rect RestoreBounds { get; }

        double Opacity { get; set; }

        WindowStateEx WindowStateEx { get; set; }

    }
}
