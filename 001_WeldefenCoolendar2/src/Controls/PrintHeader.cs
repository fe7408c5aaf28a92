/*
 * Acts as a NoninputControl that carries a print title and subtitle as string dependency
 * properties, and takes its look from a default style keyed on this type.
 */
using System.Windows;

namespace Weldefen.Coolendar2.Controls
{
    public class PrintHeader : NoninputControl
    {
        /// <summary>
        /// Neither property has a default, so both start as null until set or bound.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PrintHeader));
        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), typeof(PrintHeader));

        static PrintHeader()
        {
            // Makes WPF look up the default style by PrintHeader, not by its base class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PrintHeader), new FrameworkPropertyMetadata(typeof(PrintHeader)));
        }

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public string Subtitle
        {
            get
            {
                return (string)GetValue(SubtitleProperty);
            }
            set
            {
                SetValue(SubtitleProperty, value);
            }
        }
    }
}
