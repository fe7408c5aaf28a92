namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Defines when to open or close the popup for popup-enabled balloons.
    /// </summary>
    public enum PopupActivationMode
    {
        /// <summary>
        /// Opens the popup if the <see cref="TaskbarIcon"/> was left-clicked.
        /// </summary>
        LeftClick,

        /// <summary>
        /// Opens the popup if the <see cref="TaskbarIcon"/> was right-clicked.
        /// </summary>
        RightClick,

        /// <summary>
        /// Opens the popup if the <see cref="TaskbarIcon"/> was double-clicked.
        /// </summary>
        DoubleClick,

        /// <summary>
        /// Opens the popup if the <see cref="TaskbarIcon"/> was left- or right-clicked.
        /// </summary>
        LeftOrRightClick,

        /// <summary>
        /// Opens the popup if the <see cref="TaskbarIcon"/> was left- or double-clicked.
        /// </summary>
        LeftOrDoubleClick,

        /// <summary>
        /// Opens the popup if the <see cref="TaskbarIcon"/> was middle-clicked.
        /// </summary>
        MiddleClick,
        
        /// <summary>
        /// The popup will show for all interactions. No additional handling required.
        /// </summary>
        All
    }
}
