/*
 * Acts as a content control with its own default style key that is not focusable unless a caller
 * sets Focusable.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    public class PageMediaFrame : ContentControl
    {
        static PageMediaFrame()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PageMediaFrame), new FrameworkPropertyMetadata(typeof(PageMediaFrame)));
            // Set to false so the frame itself does not take keyboard focus.
            FocusableProperty.OverrideMetadata(typeof(PageMediaFrame), new FrameworkPropertyMetadata(false));
        }
    }
}
