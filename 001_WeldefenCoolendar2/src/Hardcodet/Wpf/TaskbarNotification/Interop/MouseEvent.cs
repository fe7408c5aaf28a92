namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Taskbar icon specific mouse events. Differs from Windows messages!
    /// </summary>
    public enum MouseEvent
    {
        /// <summary>
        /// The mouse pointer is hovering over the NotifyIcon.
        /// </summary>
        MouseMove,

        /// <summary>
        /// A click with the right mouse button was detected.
        /// </summary>
        IconRightMouseDown,

        /// <summary>
        /// A click with the left mouse button was detected.
        /// </summary>
        IconLeftMouseDown,

        /// <summary>
        /// The right mouse button was released.
        /// </summary>
        IconRightMouseUp,
        
        /// <summary>
        /// The left mouse button was released.
        /// </summary>
        IconLeftMouseUp,

        /// <summary>
        /// The middle mouse button was pressed.
        /// </summary>
        IconMiddleMouseDown,

        /// <summary>
        /// The middle mouse button was released.
        /// </summary>
        IconMiddleMouseUp,

        /// <summary>
        /// A double-click with the left button was detected.
        /// </summary>
        IconDoubleClick,

        /// <summary>
        /// A balloon was clicked.
        /// </summary>
        BalloonToolTipClicked
    }

}
