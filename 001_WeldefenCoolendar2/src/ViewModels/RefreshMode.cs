/*
 * Two refresh modes; Normal is zero and thus the default.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum RefreshMode {

        Normal,

        Automatic
    }
}
