/*
 * A non-focusable control that exposes a file count and a total file size as dependency properties
 * for its default style to bind to; it has no behaviour of its own.
 */
using System.Windows;

namespace Weldefen.Coolendar2.Controls
{
    public class AttachmentSummary : NoninputControl
    {
        /// <summary>
        /// Registered without metadata, so it reads 0 until it is set.
        /// </summary>
        public static readonly DependencyProperty FileCountProperty = 
           DependencyProperty.Register("FileCount", typeof(int), typeof(AttachmentSummary));

        public static readonly DependencyProperty TotalFileSizeProperty =
           DependencyProperty.Register("TotalFileSize", typeof(long), typeof(AttachmentSummary));

        /// <summary>
        /// Overriding the default style key makes WPF look up a style keyed by AttachmentSummary
        /// instead of inheriting NoninputControl's.
        /// </summary>
        static AttachmentSummary()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AttachmentSummary), new FrameworkPropertyMetadata(typeof(AttachmentSummary)));
        }

        public int FileCount
        {
            get { return (int)GetValue(FileCountProperty); }
            set { SetValue(FileCountProperty, value); }
        }

        public long TotalFileSize
        {
            get { return (long)GetValue(TotalFileSizeProperty); }
            set { SetValue(TotalFileSizeProperty, value); }
        }
    }
}
