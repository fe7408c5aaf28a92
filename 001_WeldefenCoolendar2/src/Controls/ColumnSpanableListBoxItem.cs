/*
 * A list box item that gets the select-on-release behaviour of SelectByMouseUpListBoxItem and adds
 * two integer dependency properties, Column and ColumnSpan, for styles, templates or panels to
 * read; nothing in this class uses them itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    public class ColumnSpanableListBoxItem : SelectByMouseUpListBoxItem
    {
        /// <summary>
        /// Registered without metadata, so Column starts at the int default of 0 until a value is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
            "Column",
            typeof(int),
            typeof(ColumnSpanableListBoxItem)
        );
        public int Column
        {
            get
            {
                return (int)GetValue(ColumnProperty);
            }
            set
            {
                SetValue(ColumnProperty, value);
            }
        }

        /// <summary>
        /// The metadata gives ColumnSpan a default of 1 rather than 0.
        /// </summary>
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.Register(
            "ColumnSpan",
            typeof(int),
            typeof(ColumnSpanableListBoxItem),
            new FrameworkPropertyMetadata(1)
        );
        public int ColumnSpan
        {
            get
            {
                return (int)GetValue(ColumnSpanProperty);
            }
            set
            {
                SetValue(ColumnSpanProperty, value);
            }
        }
    }
}
