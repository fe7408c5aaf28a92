using System.Windows;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// The program's main kind of window: resizable chrome whose title bar shows the tray's
    /// action icon (VersatileWindowViewModel.ActionIcon). Its state is kept by WindowManager.
    /// </summary>
    public class VersatileWindow : ResizableSimpleWindow
    {
        static VersatileWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VersatileWindow), new FrameworkPropertyMetadata(typeof(VersatileWindow)));
        }

        /// <summary>
        /// WindowState as persisted (IPersistableWindow.WindowStateEx).
        /// </summary>
        public Weldefen.Coolendar2Api.DataContracts.WindowStateEx WindowStateEx
        {
            get { return WindowState.ToWindowStateEx(); }
            set { WindowState = value.ToWindowState(); }
        }
    }
}
