/*
 * Four views, Day, Week, Month and List, valued zero to three.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum ScheduleWindowViewMode {

        Day,

        Week,

        Month,

        List,
    }
}
