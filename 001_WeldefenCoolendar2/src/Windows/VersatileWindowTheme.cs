/*
 * Two themes, Blue and Red; Blue is zero and thus the default.
 */
namespace Weldefen.Coolendar2.Windows {

    public enum VersatileWindowTheme {

        Blue,

        Red
    }
}
