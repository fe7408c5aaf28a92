namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// A stage of the uninstaller; the wizard starts at the first one.
    /// </summary>
    public enum UninstallerStage
    {
        /// <summary>
        /// The user confirms the removal and chooses what happens to the user configuration.
        /// </summary>
        Confirmation,

        /// <summary>
        /// The package, the configuration, the run-at-startup entry and the shortcut are removed.
        /// </summary>
        Uninstallation,

        /// <summary>
        /// The user canceled the removal.
        /// </summary>
        Canceled,

        /// <summary>
        /// The removal is completed.
        /// </summary>
        Completed,

        /// <summary>
        /// An error stopped the removal.
        /// </summary>
        Error
    }
}
