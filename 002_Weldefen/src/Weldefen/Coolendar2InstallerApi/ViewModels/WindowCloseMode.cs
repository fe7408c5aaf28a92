namespace Weldefen.Coolendar2InstallerApi.ViewModels
{
    /// <summary>
    /// What closing the wizard's window means in the current stage.
    /// </summary>
    public enum WindowCloseMode
    {
        /// <summary>
        /// Nothing has been changed yet: the window closes.
        /// </summary>
        Normal,

        /// <summary>
        /// Work is running: closing the window is a cancel request and the window stays open.
        /// </summary>
        Cancel,

        /// <summary>
        /// The work has ended: closing the window acknowledges the result.
        /// </summary>
        OK
    }
}
