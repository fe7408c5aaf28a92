/*
 * Five view modes, from BasicConfig through PublicSchedule, valued zero to four.
 */
namespace Weldefen.Coolendar2.ViewModels {

    public enum ConfigWindowViewMode {

        BasicConfig,

        Remind,
        
        Display,

        Color,

        PublicSchedule,
    }
}
