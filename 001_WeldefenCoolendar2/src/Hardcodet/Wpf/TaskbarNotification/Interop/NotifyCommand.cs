namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// The action to perform on an icon in the taskbar status area.
    /// </summary>
    public enum NotifyCommand
    {
        /// <summary>
        /// Adds an icon to the status area.
        /// </summary>
        Add = 0x00,
        /// <summary>
        /// Modifies an icon in the status area.
        /// </summary>
        Modify = 0x01,
        /// <summary>
        /// Deletes an icon from the status area.
        /// </summary>
        Delete = 0x02,
        /// <summary>
        /// Sets the selection and keyboard focus to the taskbar notification area icon.
        /// Focus is generally used to support accessibility. However, to use SetFocus,
        /// the notification area icon must have been added with NIS_SHAREDICON, which
        /// indicates that the process that created the icon does not own the icon's image.
        /// Otherwise, <see cref="SetFocus"/> is ignored.
        /// </summary>
        SetFocus = 0x03,
        /// <summary>
        /// Directs the taskbar notification area to use either the standard Windows 95 or
        /// the Windows 2000 notification behavior.
        /// </summary>
        SetVersion = 0x04,
    }
}
