namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// What the removal does with the user configuration folder.
    /// </summary>
    public enum UserConfigHandling
    {
        /// <summary>
        /// The folder stays, for a later installation.
        /// </summary>
        Keep,

        /// <summary>
        /// The folder is deleted with everything in it.
        /// </summary>
        Delete
    }
}
