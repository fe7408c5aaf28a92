namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Specifies the display state of an icon in the taskbar status area.
    /// </summary>
    public enum IconState
    {
        /// <summary>
        /// Show the icon in the status area.
        /// </summary>
        Visible = 0x00,
     
        /// <summary>
        /// Hide the icon.
        /// </summary>
        Hidden = 0x01 
    }

}
