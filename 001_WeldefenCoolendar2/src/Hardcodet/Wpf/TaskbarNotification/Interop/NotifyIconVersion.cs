namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// Defines whether the taskbar uses Windows 95 or Windows 2000 (and newer) behavior.
    /// </summary>
    public enum NotifyIconVersion
    {
        /// <summary>
        /// Windows 95 behavior. Max tip text length is 64.
        /// </summary>
        Win95 = 0x00, 
     
        /// <summary>
        /// Windows 2000 and Windows XP behavior. Max tip text length is 128.
        /// </summary>
        Win2000 = 0x03,     
      
        /// <summary>
        /// Windows Vista and Windows 7 behavior with new balloon tooltips instead 
        /// of the single text notification popup that was used on previous versions.
        /// </summary>
        Vista = 0x04
    }
}
