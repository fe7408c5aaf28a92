/*
 * Three print modes, Week, Month and List, valued zero to two.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum PrintPreviewWindowPrintMode {

        Week,

        Month,

        List
    }
}
