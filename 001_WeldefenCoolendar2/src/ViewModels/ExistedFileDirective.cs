/*
 * Three directives; NotSpecified is zero, so it is the default value.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum ExistedFileDirective {

        NotSpecified,

        Overwrite,

        Continue,
    }
}
