/*
 * A list box, built on SelectByMouseUpListBox, that wraps each item in a ColumnSpanableListBoxItem
 * and exposes three styling values: a column count defaulting to 7, an integer list defaulting to
 * EmptyArray<int>.Value, and a separator width defaulting to 1.0.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Weldefen.CoolendarCommonApi.Collections;

namespace Weldefen.Coolendar2.Controls
{
    public class ColumnSpanableListBox : SelectByMouseUpListBox
    {
        static ColumnSpanableListBox()
        {
            // Re-keys the default style to this type, so WPF applies a style written for
            // ColumnSpanableListBox instead of the base list box style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ColumnSpanableListBox), new FrameworkPropertyMetadata(typeof (ColumnSpanableListBox)));
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ColumnSpanableListBoxItem();
        }

        /// <summary>
        /// Items that already are ColumnSpanableListBoxItem serve as their own containers; all
        /// others get a new one from GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ColumnSpanableListBoxItem);
        }

        public static readonly DependencyProperty ColumnCountProperty =
            DependencyProperty.Register("ColumnCount", typeof (int), typeof (ColumnSpanableListBox), new FrameworkPropertyMetadata(7));

        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set { SetValue(ColumnCountProperty, value); }
        }

        public static readonly DependencyProperty OverflowCountsProperty =
            DependencyProperty.Register("OverflowCounts", typeof(IList<int>), typeof(ColumnSpanableListBox), new FrameworkPropertyMetadata(EmptyArray<int>.Value));

        public IList<int> OverflowCounts
        {
            get { return (IList<int>)GetValue(OverflowCountsProperty); }
            set { SetValue(OverflowCountsProperty, value); }
        }

        public static readonly DependencyProperty SeparatorWidthProperty =
            DependencyProperty.Register("SeparatorWidth", typeof(double), typeof(ColumnSpanableListBox), new FrameworkPropertyMetadata(1.0));

        public double SeparatorWidth
        {
            get { return (double)GetValue(SeparatorWidthProperty); }
            set { SetValue(SeparatorWidthProperty, value); }
        }
    }
}
