/*
 * Lists three choices, Copy, Move and Delete, valued zero to two.
 */
namespace Weldefen.Coolendar2 {
    public enum AskActionForSchedulesNTasksType {

        Copy,

        Move,

        Delete,
    }
}
