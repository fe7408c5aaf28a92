/*
 * Three schedule kinds, Schedule, Anniversary and Holiday; Schedule is the default.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum ScheduleEditorWindowScheduleType {

        Schedule,

        Anniversary,

        Holiday,
    }
}
