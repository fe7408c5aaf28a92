namespace Weldefen.Coolendar2Controller
{
    /// <summary>
    /// Window which <see cref="ControlAction.Activate"/> brings up, numbered as the service's ActivationTarget
    /// </summary>
    public enum ControlTarget
    {
        Default = 0,
        ScheduleWindow = 1,
        ScheduleManagementWindow = 2,
        TaskManagementWindow = 3,
        CalendarManagementWindow = 4,
    }
}
