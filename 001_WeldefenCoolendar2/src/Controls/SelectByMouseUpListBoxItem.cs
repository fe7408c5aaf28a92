/*
 * A list box item that puts off the base press handling until the left button is released over the
 * item, after a press on it. The mouse is captured on the press, a flag tracks the pending press,
 * and losing capture cancels it. Right presses are swallowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weldefen.Coolendar2.Controls
{
    public class SelectByMouseUpListBoxItem : ListBoxItem
    {
        /// <summary>
        /// True from a successful capture on press until capture is lost.
        /// </summary>
        private bool isLeftButtonDowned;

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

            // If capture fails, the flag stays false, and the release later does nothing.
            if (Mouse.Capture(this))
            {
                isLeftButtonDowned = true;

                // Removing first stops repeated presses from stacking handlers.
                Mouse.RemoveLostMouseCaptureHandler(this, SelectByMouseUpListBoxItem_LostMouseCapture);
                Mouse.AddLostMouseCaptureHandler(this, SelectByMouseUpListBoxItem_LostMouseCapture);
            }
        }

        private void SelectByMouseUpListBoxItem_LostMouseCapture(object sender, MouseEventArgs e)
        {
            isLeftButtonDowned = false;

            Mouse.RemoveLostMouseCaptureHandler(this, SelectByMouseUpListBoxItem_LostMouseCapture);
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Read before capture is released, because Mouse.Capture(null) raises
            // LostMouseCapture, and that clears the flag.
            bool wasDowned = isLeftButtonDowned;

            if (Mouse.Captured == this)
            {
                Mouse.Capture(null);
            }
            
            if (wasDowned && IsMouseOver)
            {
                // The base press handler is called on release, so its press logic, such as
                // selection, happens only at this point.
                base.OnMouseLeftButtonDown(e);
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // The base is not called, so the ListBoxItem handling of a right press is skipped.
            e.Handled = true;
        }

    }
}
