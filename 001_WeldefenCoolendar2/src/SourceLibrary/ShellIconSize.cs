/*
 * Three size choices, Small, Large and ExtraLarge, valued zero to two.
 */
namespace Weldefen.Coolendar2.SourceLibrary {
    public enum ShellIconSize {
        Small,
        Large,
        ExtraLarge
    }

}
