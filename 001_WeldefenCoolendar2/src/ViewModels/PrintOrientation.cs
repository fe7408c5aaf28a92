/*
 * Two orientations, Portrait and Landscape; Portrait is zero, the default.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum PrintOrientation {

        Portrait,

        Landscape,
    }
}
