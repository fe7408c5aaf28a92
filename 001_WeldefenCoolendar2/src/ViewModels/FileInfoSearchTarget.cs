/*
 * Two search fields, Name and Owner; Name is the default value.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum FileInfoSearchTarget {

        Name,

        Owner,
    }
}
