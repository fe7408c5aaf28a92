/*
 * Four item kinds, Topic, Schedule, PublicSchedule and Task, valued zero to three.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum SchedulableItemType {

        Topic,

        Schedule,

        PublicSchedule,

        Task
    }
}
