namespace Weldefen.Coolendar2.Installer.ViewModels
{
    /// <summary>
    /// This enum specifies an installer stage.
    /// </summary>
    public enum InstallerStage
    {
        /// <summary>
        /// The welcome shown on the first step.
        /// </summary>
        Welcome,

        /// <summary>
        /// The terms shown on the second step.
        /// </summary>
        Terms,

        /// <summary>
        /// The investigation shown on the third step.
        /// </summary>
        Investigation,

        /// <summary>
        /// The stage in which installation is canceled.
        /// </summary>
        Canceled,

        /// <summary>
        /// The stage where the previous version of the application already exists.
        /// </summary>
        AlreadyInstalled,

        /// <summary>
        /// The stage in which application installation path is selected.
        /// </summary>
        PathSelection,

        /// <summary>
        /// The stage in which installer option is specified.
        /// </summary>
        OptionSelection,

        /// <summary>
        /// The stage in which installation is being in progress.
        /// </summary>
        Installation,

        /// <summary>
        /// The stage in which installation is completed.
        /// </summary>
        Completed,

        /// <summary>
        /// The stage in which error occurs while installing.
        /// </summary>
        Error
    }
}
