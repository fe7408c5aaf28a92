/*
 * Contract for grid placement: column, column span and row, plus left and right connection flags.
 */
namespace Weldefen.Coolendar2.ViewModels {
    public interface IWeekScheduleSchedulableItemViewModel {

        int Column { get; set; }

        int ColumnSpan { get; set; }

        int Row { get; set; }

        bool IsLeftConnected { get; set; }

        bool IsRightConnected { get; set; }
    }
}
