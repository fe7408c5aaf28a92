using System;

namespace Hardcodet.Wpf.TaskbarNotification.Interop
{
    /// <summary>
    /// The parent window procedure delegate.
    /// </summary>
    /// <param name="hwnd">The window hWnd.</param>
    /// <param name="uMsg">The window message.</param>
    /// <param name="wparam">Additional message info.</param>
    /// <param name="lparam">Additional message info.</param>
    /// <returns></returns>
    public delegate long WindowProcedureHandler(IntPtr hwnd, uint uMsg, uint wparam, uint lparam);
}
