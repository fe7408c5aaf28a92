/*
 * A Popup whose Topmost property is applied to the native window that hosts its content, through
 * user32 SetWindowPos. The setting is applied each time the popup opens, and again when Topmost
 * changes while it is open. A change made while the popup is closed waits for the next OnOpened.
 * Only the z-order is changed: the window's position, size and activation are left alone.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Weldefen.Coolendar2.SourceLibrary
{
    /// <summary>
    /// A popup that stays above its own window only (Topmost false) instead of above every
    /// application, as a plain Popup does.
    /// </summary>
    public class PopupNonTopmost : Popup, IPopupCloserPopup
    {
        /// <summary>
        /// Defaults to false, so the popup is non-topmost unless Topmost is set.
        /// </summary>
        public static readonly DependencyProperty TopmostProperty = DependencyProperty.Register(
            "Topmost", typeof(bool), typeof(PopupNonTopmost), new FrameworkPropertyMetadata(false, Topmost_Changed));

        public bool Topmost
        {
            get { return (bool)GetValue(TopmostProperty); }
            set { SetValue(TopmostProperty, value); }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            // Applied on every open, so a value set while the popup was closed takes effect here.
            this.ApplyTopmost();
        }

        private static void Topmost_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var popup = (PopupNonTopmost)o;
            // A closed popup has no window to change; OnOpened applies the value later.
            if (popup.IsOpen)
                popup.ApplyTopmost();
        }

        private void ApplyTopmost()
        {
            if (this.Child == null)
                return;
            // The child's presentation source is the popup's own window. Without an HwndSource
            // there is no handle, and nothing is done.
            var source = PresentationSource.FromVisual(this.Child) as HwndSource;
            if (source == null)
                return;

            RECT rect;
            // If the window rectangle cannot be read, the z-order is left unchanged.
            if (!GetWindowRect(source.Handle, out rect))
                return;
            // SWP_NOSIZE and SWP_NOMOVE make Windows ignore the passed rectangle, so only the
            // z-order changes. SWP_NOACTIVATE keeps activation where it is.
            SetWindowPos(source.Handle, this.Topmost ? HWND_TOPMOST : HWND_NOTOPMOST, rect.Left, rect.Top,
                rect.Right - rect.Left, rect.Bottom - rect.Top, SWP_NOACTIVATE | SWP_NOSIZE | SWP_NOMOVE);
        }

        /// <summary>
        /// These are the Win32 insert-after values for the topmost and non-topmost bands.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        /// Sequential layout of four ints matches the Win32 RECT: left, top, right, bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Win32 BOOL is marshalled to bool, and false means the call failed.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
    }
}
