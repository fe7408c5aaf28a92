using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.SourceLibrary
{
    /// <summary>
    /// Closes registered popups when their window is deactivated, moved or resized, or when the
    /// user presses a mouse button in the window outside the popup.
    /// </summary>
    public class PopupCloser
    {
        private readonly Dispatcher dispatcher;
        private readonly List<Popup> popups = new List<Popup>();
        private Window window;

        public PopupCloser(Dispatcher dispatcher, Window window = null)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            this.dispatcher = dispatcher;
            this.Window = window;
        }

        /// <summary>
        /// The window whose events close the popups; null until the owner is known.
        /// </summary>
        public Window Window
        {
            get { return this.window; }
            set
            {
                if (this.window == value)
                    return;

                if (this.window != null)
                {
                    this.window.Deactivated -= this.Window_CloseTrigger;
                    this.window.LocationChanged -= this.Window_CloseTrigger;
                    this.window.SizeChanged -= this.Window_CloseTrigger;
                    this.window.PreviewMouseDown -= this.Window_PreviewMouseDown;
                }
                this.window = value;
                if (this.window != null)
                {
                    this.window.Deactivated += this.Window_CloseTrigger;
                    this.window.LocationChanged += this.Window_CloseTrigger;
                    this.window.SizeChanged += this.Window_CloseTrigger;
                    this.window.PreviewMouseDown += this.Window_PreviewMouseDown;
                }
            }
        }

        public void Register(Popup popup)
        {
            if (popup == null)
                throw new ArgumentNullException("popup");

            if (!this.popups.Contains(popup))
                this.popups.Add(popup);
        }

        /// <summary>
        /// Opens the popup after the current mouse event has been handled, so the press that asks
        /// for it does not close it again.
        /// </summary>
        public void OpenPopupInMouseEvent(Popup popup)
        {
            if (popup == null)
                throw new ArgumentNullException("popup");

            this.Register(popup);
            this.dispatcher.BeginInvoke(new Action(() => popup.IsOpen = true), DispatcherPriority.Input);
        }

        public void CloseAll()
        {
            foreach (var popup in this.popups)
                popup.IsOpen = false;
        }

        private void Window_CloseTrigger(object sender, EventArgs e)
        {
            this.CloseAll();
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            foreach (var popup in this.popups)
            {
                if (!popup.IsOpen)
                    continue;
                // A press inside the popup (in a nested dropdown too, whose root leads back through its
                // popup) or on its own target, which toggles it there, keeps it; any other press closes it.
                if (source != null && (IsDescendantOf(source, popup.Child) || popup.PlacementTarget != null && IsDescendantOf(source, popup.PlacementTarget)))
                    continue;
                popup.IsOpen = false;
            }
        }

        private static bool IsDescendantOf(DependencyObject element, DependencyObject ancestor)
        {
            for (var current = element; current != null; current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current))
            {
                if (current == ancestor)
                    return true;
            }
            return false;
        }
    }
}
