/*
 * Three levels, No, Normal and High; No is zero, the default.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum SecurityMode {

        No,

        Normal,

        High,
    }
}
