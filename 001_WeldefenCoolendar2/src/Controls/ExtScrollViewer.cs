/*
 * A ScrollViewer that scrolls on the mouse wheel only while its template's vertical scroll bar
 * exists, is visible and is enabled; otherwise the wheel event stays unhandled and keeps bubbling
 * to outer elements.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Weldefen.Coolendar2.Controls
{
    public class ExtScrollViewer : ScrollViewer
    {
        private ScrollBar verticalScrollbar;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-cast gives null when the template has no such part, and then no wheel input
            // is handled at all.
            this.verticalScrollbar = this.GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (verticalScrollbar != null && verticalScrollbar.Visibility == System.Windows.Visibility.Visible && verticalScrollbar.IsEnabled)
            {
                base.OnMouseWheel(e);
            }
        }
    }
}
