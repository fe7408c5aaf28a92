/*
 * Lists five values, Default and four windows, that ActivateAsync takes as its target.
 */
namespace Weldefen.Coolendar2.DataContracts {

    public enum ActivationTarget {

        Default,

        ScheduleWindow,

        ScheduleManagementWindow,

        TaskManagementWindow,

        CalendarManagementWindow,
    }
}
