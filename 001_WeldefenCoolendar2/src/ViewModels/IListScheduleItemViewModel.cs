/*
 * Contract for a dated list item carrying a settable last-in-group flag.
 */
using System;

namespace Weldefen.Coolendar2.ViewModels {
    public interface IListScheduleItemViewModel {

        System.DateTime Date { get; }

        bool IsLastFilterSatisfiedItemInGroup { get; set; }
    }
}
