/*
 * Acts as a SimpleFrame whose only addition is a default style key of its own, so a style keyed on
 * this type supplies its template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    public class RemindBalloonFrame : SimpleFrame
    {
        static RemindBalloonFrame()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RemindBalloonFrame), new FrameworkPropertyMetadata(typeof(RemindBalloonFrame)));
        }
    }
}
