/*
 * Three non-focusable controls, each with a default style keyed to its own type, that hold values
 * for those styles to use: a week row item with RowIndex and ColumnCount; a day cell item with
 * ColumnIndex, RowIndex, OverflowCount and a read-only IsOverflow flag; and a day-name header with
 * DayName and flags for Sunday, Saturday and even. None of them acts on these values itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// A week row item whose look comes from the style keyed to this type.
    /// </summary>
    public class WeekScheduleBoxWeekItem : ContentControl
    {
        /// <summary>
        /// No metadata is given, so RowIndex defaults to 0.
        /// </summary>
        public static readonly DependencyProperty RowIndexProperty = DependencyProperty.Register(
            "RowIndex",
            typeof(int),
            typeof(WeekScheduleBoxWeekItem)
        );
        public int RowIndex
        {
            get
            {
                return (int)GetValue(RowIndexProperty);
            }
            set
            {
                SetValue(RowIndexProperty, value);
            }
        }

        /// <summary>
        /// Also defaults to 0, so a new item reports no columns until a value is set.
        /// </summary>
        public static readonly DependencyProperty ColumnCountProperty = DependencyProperty.Register(
            "ColumnCount",
            typeof(int),
            typeof(WeekScheduleBoxWeekItem)
        );
        public int ColumnCount
        {
            get
            {
                return (int)GetValue(ColumnCountProperty);
            }
            set
            {
                SetValue(ColumnCountProperty, value);
            }
        }

        /// <summary>
        /// With DefaultStyleKey overridden, WPF looks for a style keyed to this type instead of the
        /// ContentControl style; without it the item would render as a plain ContentControl.
        /// </summary>
        static WeekScheduleBoxWeekItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WeekScheduleBoxWeekItem), new FrameworkPropertyMetadata(typeof(WeekScheduleBoxWeekItem)));

            // Together these keep the item out of Tab navigation and stop it from taking focus on
            // a click.
            Control.IsTabStopProperty.OverrideMetadata(typeof(WeekScheduleBoxWeekItem), new FrameworkPropertyMetadata(false));
            FrameworkElement.FocusableProperty.OverrideMetadata(typeof(WeekScheduleBoxWeekItem), new FrameworkPropertyMetadata(false));
        }
    }

    /// <summary>
    /// A day cell placed by column and row, with a count of the entries that do not fit.
    /// </summary>
    public class WeekScheduleBoxDayItem : ContentControl
    {
        /// <summary>
        /// ColumnIndex and RowIndex both default to 0, with no range check, so negative values are
        /// accepted.
        /// </summary>
        public static readonly DependencyProperty ColumnIndexProperty = DependencyProperty.Register(
            "ColumnIndex",
            typeof(int),
            typeof(WeekScheduleBoxDayItem)
        );
        public int ColumnIndex
        {
            get
            {
                return (int)GetValue(ColumnIndexProperty);
            }
            set
            {
                SetValue(ColumnIndexProperty, value);
            }
        }

        public static readonly DependencyProperty RowIndexProperty = DependencyProperty.Register(
            "RowIndex",
            typeof(int),
            typeof(WeekScheduleBoxDayItem)
        );
        public int RowIndex
        {
            get
            {
                return (int)GetValue(RowIndexProperty);
            }
            set
            {
                SetValue(RowIndexProperty, value);
            }
        }

        /// <summary>
        /// No coercion or callback, so OverflowCount does not update IsOverflow by itself.
        /// </summary>
        public static readonly DependencyProperty OverflowCountProperty = DependencyProperty.Register(
            "OverflowCount",
            typeof(int),
            typeof(WeekScheduleBoxDayItem)
        );
        public int OverflowCount
        {
            get
            {
                return (int)GetValue(OverflowCountProperty);
            }
            set
            {
                SetValue(OverflowCountProperty, value);
            }
        }

        /// <summary>
        /// The key stays private, so only this class can write IsOverflow; outside code that calls
        /// SetValue with the public property gets an InvalidOperationException.
        /// </summary>
        private static readonly DependencyPropertyKey IsOverflowPropertyKey = DependencyProperty.RegisterReadOnly(
            "IsOverflow",
            typeof(bool),
            typeof(WeekScheduleBoxDayItem),
            new FrameworkPropertyMetadata(false)
        );
        /// <summary>
        /// The public identifier lets bindings and triggers read the flag, but not write it.
        /// </summary>
        public static readonly DependencyProperty IsOverflowProperty = IsOverflowPropertyKey.DependencyProperty;
        public bool IsOverflow
        {
            get
            {
                return (bool)GetValue(IsOverflowProperty);
            }
            // It must go through the key, because SetValue on the read-only property would throw
            // even inside the class.
            private set
            {
                SetValue(IsOverflowPropertyKey, value);
            }
        }

        /// <summary>
        /// The same style-key and no-focus setup as the week item.
        /// </summary>
        static WeekScheduleBoxDayItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WeekScheduleBoxDayItem), new FrameworkPropertyMetadata(typeof(WeekScheduleBoxDayItem)));

            Control.IsTabStopProperty.OverrideMetadata(typeof(WeekScheduleBoxDayItem), new FrameworkPropertyMetadata(false));
            FrameworkElement.FocusableProperty.OverrideMetadata(typeof(WeekScheduleBoxDayItem), new FrameworkPropertyMetadata(false));
        }
    }

    /// <summary>
    /// It derives from Control, not ContentControl, so all of its visuals come from the template in
    /// its default style.
    /// </summary>
    public class WeekScheduleBoxDayNameItem : Control
    {
        /// <summary>
        /// Defaults to null, so a template that shows the name gets nothing until a value is set.
        /// </summary>
        public static readonly DependencyProperty DayNameProperty = DependencyProperty.Register(
            "DayName",
            typeof(string),
            typeof(WeekScheduleBoxDayNameItem)
        );
        public string DayName
        {
            get
            {
                return (string)GetValue(DayNameProperty);
            }
            set
            {
                SetValue(DayNameProperty, value);
            }
        }

        /// <summary>
        /// IsSunday and IsSaturday are separate flags that both default to false, and nothing stops
        /// both from being true.
        /// </summary>
        public static readonly DependencyProperty IsSundayProperty = DependencyProperty.Register(
            "IsSunday",
            typeof(bool),
            typeof(WeekScheduleBoxDayNameItem)
        );
        public bool IsSunday
        {
            get
            {
                return (bool)GetValue(IsSundayProperty);
            }
            set
            {
                SetValue(IsSundayProperty, value);
            }
        }

        public static readonly DependencyProperty IsSaturdayProperty = DependencyProperty.Register(
            "IsSaturday",
            typeof(bool),
            typeof(WeekScheduleBoxDayNameItem)
        );
        public bool IsSaturday
        {
            get
            {
                return (bool)GetValue(IsSaturdayProperty);
            }
            set
            {
                SetValue(IsSaturdayProperty, value);
            }
        }

        /// <summary>
        /// IsEven is a separate flag with its own false default, unrelated to the two weekday
        /// flags.
        /// </summary>
        public static readonly DependencyProperty IsEvenProperty = DependencyProperty.Register(
            "IsEven",
            typeof(bool),
            typeof(WeekScheduleBoxDayNameItem)
        );
        public bool IsEven
        {
            get
            {
                return (bool)GetValue(IsEvenProperty);
            }
            set
            {
                SetValue(IsEvenProperty, value);
            }
        }

        /// <summary>
        /// Uses the same setup as the other two items: a default style keyed to this type, no Tab
        /// stop and no focus.
        /// </summary>
        static WeekScheduleBoxDayNameItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WeekScheduleBoxDayNameItem), new FrameworkPropertyMetadata(typeof(WeekScheduleBoxDayNameItem)));

            Control.IsTabStopProperty.OverrideMetadata(typeof(WeekScheduleBoxDayNameItem), new FrameworkPropertyMetadata(false));
            FrameworkElement.FocusableProperty.OverrideMetadata(typeof(WeekScheduleBoxDayNameItem), new FrameworkPropertyMetadata(false));
        }
    }
}
