namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Enumerates presets for standard system icons that
    /// are used in combination with <see cref="TaskbarIcon"/>s.
    /// </summary>
    public enum BalloonIcon
    {
        /// <summary>
        /// No balloon tip icon being displayed.
        /// </summary>
        None,
        /// <summary>
        /// An information icon.
        /// </summary>
        Info,
        /// <summary>
        /// A warning icon.
        /// </summary>
        Warning,
        /// <summary>
        /// An error icon.
        /// </summary>
        Error,
    }

}
