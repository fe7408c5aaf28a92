/*
 * Two list layouts, List and Tile; List is zero, the default.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum ScheduleWindowListViewMode {

        List,

        Tile,

    }
}
