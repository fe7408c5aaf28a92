/*
 * A WPF calendar control that draws a month-style grid with a header row of seven day names and up
 * to six week rows of seven day cells. All of its parts are built in code inside the template's
 * PART_CalendarGrid. Day cells are filled in order from DayItemSource and one week overlay per row
 * from WeekItemSource. The grid shows only as many week rows as the number of day items needs.
 * Every Adjust method returns early until OnApplyTemplate has built the parts, so property changes
 * made before that are applied when OnApplyTemplate calls the Adjust methods at its end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Collections;
using System.Globalization;

namespace Weldefen.Coolendar2.Controls
{
    [TemplatePart(Name = "PART_CalendarGrid", Type = typeof(Grid))]
    public class WeekScheduleBox : ContentControl
    {
        /// <summary>
        /// Upper bound on visible week rows; the grid, the day cell array and the week overlay
        /// array are all sized from it, so six rows hold at most 42 day items.
        /// </summary>
        public const int MaxWeekCount = 6;

        const int DayNameCount = 7;
        /// <summary>
        /// Seven star-sized day columns with a 1-pixel separator column between each pair gives 13
        /// grid columns; day column d sits at grid column d * 2.
        /// </summary>
        const int ColumnCount = DayNameCount * 2 - 1;

        /// <summary>
        /// Set from the template in OnApplyTemplate; it stays null if the template has no
        /// PART_CalendarGrid, and then every Adjust method does nothing.
        /// </summary>
        Grid calendarGrid;
        Rectangle[] horizontalSeparators;
        WeekScheduleBoxDayNameItem[] weekScheduleBoxDayNameItems;
        WeekScheduleBoxDayItem[] weekScheduleBoxDayItems;
        WeekScheduleBoxWeekItem[] weekScheduleBoxWeekItems;

        #region DPs
        public static readonly DependencyProperty HeaderBackgroundBrushProperty = DependencyProperty.Register("HeaderBackgroundBrush", typeof(Brush), typeof(WeekScheduleBox));
        public static readonly DependencyProperty HeaderRowSeparatorBrushProperty = DependencyProperty.Register("HeaderRowSeparatorBrush", typeof(Brush), typeof(WeekScheduleBox));
        public static readonly DependencyProperty SeparatorBrushProperty = DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(WeekScheduleBox));
        public static readonly DependencyProperty SundayNameForegroundBrushProperty = DependencyProperty.Register("SundayNameForegroundBrush", typeof(Brush), typeof(WeekScheduleBox));
        public static readonly DependencyProperty SaturdayNameForegroundBrushProperty = DependencyProperty.Register("SaturdayNameForegroundBrush", typeof(Brush), typeof(WeekScheduleBox));
        public static readonly DependencyProperty OrdinarydayNameForegroundBrushProperty = DependencyProperty.Register("OrdinarydayNameForegroundBrush", typeof(Brush), typeof(WeekScheduleBox));
        /// <summary>
        /// Changing the first weekday relabels the existing header items in place; the grid is not
        /// rebuilt.
        /// </summary>
        public static readonly DependencyProperty StartDayOfWeekProperty = DependencyProperty.Register("StartDayOfWeek", typeof(DayOfWeek), typeof(WeekScheduleBox), new FrameworkPropertyMetadata(DayOfWeek.Sunday, StartDayOfWeek_Changed));
        public static readonly DependencyProperty DayNameItemContainerStyleProperty = DependencyProperty.Register("DayNameItemContainerStyle", typeof(Style), typeof(WeekScheduleBox));
        public static readonly DependencyProperty DayItemContainerStyleProperty = DependencyProperty.Register("DayItemContainerStyle", typeof(Style), typeof(WeekScheduleBox));
        /// <summary>
        /// The value is watched both for replacement and, when it raises CollectionChanged, for
        /// changes to its contents; either case refills day cells and recomputes the visible rows.
        /// </summary>
        public static readonly DependencyProperty DayItemSourceProperty = DependencyProperty.Register("DayItemSource", typeof(IEnumerable<object>), typeof(WeekScheduleBox), new FrameworkPropertyMetadata((IEnumerable<object>)null, DayItemSource_Changed));
        public static readonly DependencyProperty WeekItemContainerStyleProperty = DependencyProperty.Register("WeekItemContainerStyle", typeof(Style), typeof(WeekScheduleBox));
        /// <summary>
        /// Week items are only mapped onto the week overlays; unlike DayItemSource, this value does
        /// not change how many rows are shown.
        /// </summary>
        public static readonly DependencyProperty WeekItemSourceProperty = DependencyProperty.Register("WeekItemSource", typeof(IEnumerable<object>), typeof(WeekScheduleBox), new FrameworkPropertyMetadata((IEnumerable<object>)null, WeekItemSource_Changed));
        #endregion

        static WeekScheduleBox()
        {
            // Points the default style lookup at this type so a theme style keyed by
            // WeekScheduleBox supplies the template that must contain PART_CalendarGrid.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(WeekScheduleBox), new FrameworkPropertyMetadata(typeof(WeekScheduleBox)));
            // The control itself is kept out of keyboard tab order.
            Control.IsTabStopProperty.OverrideMetadata(typeof(WeekScheduleBox), new FrameworkPropertyMetadata(false));
        }

        #region Headers
        public Brush HeaderBackgroundBrush
        {
            get { return (Brush)GetValue(HeaderBackgroundBrushProperty); }
            set { SetValue(HeaderBackgroundBrushProperty, value); }
        }

        public Brush HeaderRowSeparatorBrush
        {
            get { return (Brush)GetValue(HeaderRowSeparatorBrushProperty); }
            set { SetValue(HeaderRowSeparatorBrushProperty, value); }
        }
        #endregion

        #region Separator
        public Brush SeparatorBrush
        {
            get { return (Brush)GetValue(SeparatorBrushProperty); }
            set { SetValue(SeparatorBrushProperty, value); }
        }
        #endregion

        #region StartDayOfWeek

        public Brush SundayNameForegroundBrush
        {
            get { return (Brush)GetValue(SundayNameForegroundBrushProperty); }
            set { SetValue(SundayNameForegroundBrushProperty, value); }
        }

        public Brush SaturdayNameForegroundBrush
        {
            get { return (Brush)GetValue(SaturdayNameForegroundBrushProperty); }
            set { SetValue(SaturdayNameForegroundBrushProperty, value); }
        }

        public Brush OrdinarydayNameForegroundBrush
        {
            get { return (Brush)GetValue(OrdinarydayNameForegroundBrushProperty); }
            set { SetValue(OrdinarydayNameForegroundBrushProperty, value); }
        }

        public DayOfWeek StartDayOfWeek
        {
            get { return (DayOfWeek)GetValue(StartDayOfWeekProperty); }
            set { SetValue(StartDayOfWeekProperty, value); }
        }

        static void StartDayOfWeek_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WeekScheduleBox i = (WeekScheduleBox)d;
            i.AdjustDayNames();
        }

        public Style DayNameItemContainerStyle
        {
            get { return (Style)GetValue(DayNameItemContainerStyleProperty); }
            set { SetValue(DayNameItemContainerStyleProperty, value); }
        }
        #endregion

        public Style DayItemContainerStyle
        {
            get { return (Style)GetValue(DayItemContainerStyleProperty); }
            set { SetValue(DayItemContainerStyleProperty, value); }
        }

        public IEnumerable<object> DayItemSource
        {
            get { return (IEnumerable<object>)GetValue(DayItemSourceProperty); }
            set { SetValue(DayItemSourceProperty, value); }
        }

        static void DayItemSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WeekScheduleBox i = (WeekScheduleBox)d;

            // The handler is detached from the old collection so it stops refreshing this control
            // after it has been replaced.
            if (e.OldValue != null && e.OldValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= new NotifyCollectionChangedEventHandler(i.DayItemSource_CollectionChanged);
            }

            if (e.NewValue != null && e.NewValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += new NotifyCollectionChangedEventHandler(i.DayItemSource_CollectionChanged);
            }

            // Cells are filled before rows are resized; both read DayItemSource fresh, so the
            // order only matters for the final visible state.
            i.AdjustDayItems();
            i.AdjustGridRows();
        }

        /// <summary>
        /// Any kind of collection change (add, remove, reset, move) triggers a full refill and row
        /// recount rather than an incremental update.
        /// </summary>
        void DayItemSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AdjustDayItems();
            AdjustGridRows();
        }

        public Style WeekItemContainerStyle
        {
            get { return (Style)GetValue(WeekItemContainerStyleProperty); }
            set { SetValue(WeekItemContainerStyleProperty, value); }
        }

        public IEnumerable<object> WeekItemSource
        {
            get { return (IEnumerable<object>)GetValue(WeekItemSourceProperty); }
            set { SetValue(WeekItemSourceProperty, value); }
        }

        static void WeekItemSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WeekScheduleBox i = (WeekScheduleBox)d;

            // Same subscribe and unsubscribe pattern as DayItemSource, but only the week overlays
            // are refreshed afterward.
            if (e.OldValue != null && e.OldValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= new NotifyCollectionChangedEventHandler(i.WeekItemSource_CollectionChanged);
            }

            if (e.NewValue != null && e.NewValue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += new NotifyCollectionChangedEventHandler(i.WeekItemSource_CollectionChanged);
            }

            i.AdjustWeekItems();
        }

        void WeekItemSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AdjustWeekItems();
        }

        /// <summary>
        /// Read on every access, so names follow the current thread's culture when AdjustDayNames
        /// runs; the array is indexed by the DayOfWeek value, Sunday being 0.
        /// </summary>
        static string[] AbbreviatedDayNames
        {
            get
            {
                return DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
            }
        }

        /// <summary>
        /// Walks the seven header items starting at StartDayOfWeek and wrapping after Saturday; for
        /// example a Monday start labels them Monday through Sunday, with the Sunday flag on the
        /// last item and the Saturday flag on the sixth.
        /// </summary>
        void AdjustDayNames()
        {
            if (weekScheduleBoxDayNameItems == null)
                return;

            var dayOfWeek = StartDayOfWeek;

            for (int i = 0; i < weekScheduleBoxDayNameItems.Length; i++)
            {
                weekScheduleBoxDayNameItems[i].DayName = AbbreviatedDayNames[(int)dayOfWeek];
                weekScheduleBoxDayNameItems[i].IsSunday = (dayOfWeek == DayOfWeek.Sunday);
                weekScheduleBoxDayNameItems[i].IsSaturday = (dayOfWeek == DayOfWeek.Saturday);
                // The flag is set on the items at positions 1, 3 and 5, i.e. the second, fourth
                // and sixth header items.
                weekScheduleBoxDayNameItems[i].IsEven = ((i % 2) == 1);

                // DayOfWeek has no wrap-around of its own, so Saturday (6) is mapped back to
                // Sunday (0) explicitly.
                if (dayOfWeek == DayOfWeek.Saturday)
                    dayOfWeek = DayOfWeek.Sunday;
                else
                    dayOfWeek = (DayOfWeek)((int)dayOfWeek + 1);
            }
        }

        /// <summary>
        /// Copies items from DayItemSource into the 42 day cells in order, row by row, setting both
        /// Content and DataContext to the same object.
        /// </summary>
        void AdjustDayItems()
        {
            if (weekScheduleBoxDayItems == null)
            {
                return;
            }

            // With no source all cells are cleared so stale items from a previous source do not
            // remain.
            if (DayItemSource == null)
            {
                foreach (var weekScheduleBoxDayItem in weekScheduleBoxDayItems)
                {
                    weekScheduleBoxDayItem.Content = weekScheduleBoxDayItem.DataContext = null;
                }

                return;
            }

            int i = 0;
            foreach (var content in DayItemSource)
            {
                // Items beyond the 42nd are ignored.
                if (i >= weekScheduleBoxDayItems.Length)
                {
                    break;
                }

                weekScheduleBoxDayItems[i].Content = weekScheduleBoxDayItems[i].DataContext = content;

                i++;
            }

            // Cells past the last item are cleared, e.g. with 31 items cells 31 to 41 get null.
            for (int j = i; j < weekScheduleBoxDayItems.Length; j++)
            {
                weekScheduleBoxDayItems[j].Content = weekScheduleBoxDayItems[j].DataContext = null;
            } 
        }

        /// <summary>
        /// Same fill-and-clear mapping as AdjustDayItems, applied to the six week overlays.
        /// </summary>
        void AdjustWeekItems()
        {
            if (weekScheduleBoxWeekItems == null)
            {
                return;
            }

            if (WeekItemSource == null)
            {
                foreach (var weekScheduleBoxWeekItem in weekScheduleBoxWeekItems)
                {
                    weekScheduleBoxWeekItem.Content = weekScheduleBoxWeekItem.DataContext = null;
                }

                return;
            }

            int i = 0;
            foreach (var content in WeekItemSource)
            {
                if (i >= weekScheduleBoxWeekItems.Length)
                {
                    break;
                }

                weekScheduleBoxWeekItems[i].Content = weekScheduleBoxWeekItems[i].DataContext = content;

                i++;
            }

            for (int j = i; j < weekScheduleBoxWeekItems.Length; j++)
            {
                weekScheduleBoxWeekItems[j].Content = weekScheduleBoxWeekItems[j].DataContext = null;
            }
        }

        /// <summary>
        /// Shows or hides whole week rows from the number of day items, rounding up to full weeks;
        /// for example 31 items give 4 full weeks plus a remainder of 3, so 5 rows are shown and
        /// the sixth gets zero height and collapsed children.
        /// </summary>
        void AdjustGridRows()
        {
            if (calendarGrid == null)
            {
                return;
            }

            // Count() enumerates the whole source each time this runs.
            int itemCount = (DayItemSource == null) ? 0 : DayItemSource.Count();
            int quotient = itemCount / DayNameCount;
            int modulus = itemCount % DayNameCount;
            int count = quotient + ((modulus > 0) ? 1 : 0);

            // Looping to MaxWeekCount caps the rows at six even when the item count asks for more.
            for (int i = 0; i < MaxWeekCount; i++)
            {
                if (i < count)
                {
                    // Week row i uses grid row i * 2 + 1 for its 1-pixel separator and i * 2 + 2
                    // for its star-sized cells, since row 0 is the header.
                    calendarGrid.RowDefinitions[i * 2 + 1].Height = new GridLength(1);
                    calendarGrid.RowDefinitions[i * 2 + 2].Height = new GridLength(1, GridUnitType.Star);
                    horizontalSeparators[i].Visibility = Visibility.Visible;

                    for (int j = 0; j < DayNameCount; j++)
                    {
                        weekScheduleBoxDayItems[i * DayNameCount + j].Visibility = Visibility.Visible;
                    }

                    weekScheduleBoxWeekItems[i].Visibility = Visibility.Visible;
                }
                else
                {
                    // Collapsing the children alone would still leave the star row taking space,
                    // so both row heights are set to zero as well.
                    calendarGrid.RowDefinitions[i * 2 + 1].Height = new GridLength(0);
                    calendarGrid.RowDefinitions[i * 2 + 2].Height = new GridLength(0);
                    horizontalSeparators[i].Visibility = Visibility.Collapsed;

                    for (int j = 0; j < DayNameCount; j++)
                    {
                        weekScheduleBoxDayItems[i * DayNameCount + j].Visibility = Visibility.Collapsed;
                    }

                    weekScheduleBoxWeekItems[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        #region BuildVisualTree
        /// <summary>
        /// Rebuilds the whole grid each time a template is applied: columns, rows, then header
        /// items, day cells, separators, week overlays and a content presenter, added in that order
        /// so later children draw above earlier ones.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            calendarGrid = GetTemplateChild("PART_CalendarGrid") as Grid;

            if (calendarGrid != null)
            {
                // GRID & BACKGROUND

                calendarGrid.ColumnDefinitions.Clear();

                // Produces 13 columns: star, 1px, star, 1px, ... ending with a star column, so no
                // separator follows the last day.
                for (int i = 0; i < DayNameCount; i++)
                {
                    calendarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                    if (i != DayNameCount - 1)
                    {
                        calendarGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1) });
                    }
                }

                // 13 rows in total: an auto-sized header row, then a 1px separator row and a star
                // row for each of the six weeks.
                calendarGrid.RowDefinitions.Clear();
                calendarGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                for (int i = 0; i < MaxWeekCount; i++)
                {
                    calendarGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1) });
                    calendarGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                }

                // DAY NAME ITEMS

                calendarGrid.Children.Clear();

                // One binding instance is shared by all header items; each SetBinding creates its
                // own binding expression, so sharing is allowed.
                var dayNameItemContainerStyleBinding = new Binding("DayNameItemContainerStyle") { Source = this };
                weekScheduleBoxDayNameItems = new WeekScheduleBoxDayNameItem[DayNameCount];

                for (int i = 0; i < weekScheduleBoxDayNameItems.Length; i++)
                {
                    var weekScheduleBoxDayNameItem = new WeekScheduleBoxDayNameItem();

                    Grid.SetColumn(weekScheduleBoxDayNameItem, i * 2);
                    Grid.SetRow(weekScheduleBoxDayNameItem, 0);
                    weekScheduleBoxDayNameItem.SetBinding(FrameworkElement.StyleProperty, dayNameItemContainerStyleBinding);
                    calendarGrid.Children.Add(weekScheduleBoxDayNameItem);

                    weekScheduleBoxDayNameItems[i] = weekScheduleBoxDayNameItem;
                }

                AdjustDayNames();

                // DAY ITEMS

                var dayItemContainerStyleBinding = new Binding("DayItemContainerStyle") { Source = this };
                // 42 cells are created up front; AdjustGridRows later hides unused weeks instead
                // of adding or removing cells.
                weekScheduleBoxDayItems = new WeekScheduleBoxDayItem[MaxWeekCount * DayNameCount];

                for (int i = 0; i < weekScheduleBoxDayItems.Length; i++)
                {
                    var weekScheduleBoxDayItem = new WeekScheduleBoxDayItem();
                    weekScheduleBoxDayItem.ColumnIndex = i % DayNameCount;
                    // Flat index i maps to column i % 7 and week row i / 7; for example i = 9
                    // gives column 2 and week 1, placed at grid column 4, grid row 4.
                    weekScheduleBoxDayItem.RowIndex = i / DayNameCount;

                    Grid.SetColumn(weekScheduleBoxDayItem, weekScheduleBoxDayItem.ColumnIndex * 2);
                    Grid.SetRow(weekScheduleBoxDayItem, (weekScheduleBoxDayItem.RowIndex + 1) * 2);
                    weekScheduleBoxDayItem.SetBinding(FrameworkElement.StyleProperty, dayItemContainerStyleBinding);
                    calendarGrid.Children.Add(weekScheduleBoxDayItem);
                    weekScheduleBoxDayItems[i] = weekScheduleBoxDayItem;
                }

                var verticalSeparatorBrushBinding = new Binding("SeparatorBrush") { Source = this };

                // Six vertical separators fill the odd columns 1 through 11 and span all rows,
                // including the header.
                for (int i = 0; i < MaxWeekCount; i++)
                {
                    var rectangle = new Rectangle();

                    Grid.SetColumn(rectangle, i * 2 + 1);
                    Grid.SetRow(rectangle, 0);
                    // The span uses the current row count, which is 13 after the rows were added
                    // above.
                    Grid.SetRowSpan(rectangle, calendarGrid.RowDefinitions.Count);

                    rectangle.StrokeThickness = 0;
                    rectangle.SetBinding(Shape.FillProperty, verticalSeparatorBrushBinding);

                    calendarGrid.Children.Add(rectangle);
                }

                // The first horizontal separator, between the header and the first week, uses the
                // header separator brush; the others reuse the general separator brush.
                var horizontalSeparatorBrushBinding = new Binding("HeaderRowSeparatorBrush") { Source = this };
                horizontalSeparators = new Rectangle[DayNameCount];

                for (int i = 0; i < MaxWeekCount; i++)
                {
                    horizontalSeparators[i] = new Rectangle();

                    Grid.SetColumn(horizontalSeparators[i], 0);
                    Grid.SetColumnSpan(horizontalSeparators[i], ColumnCount);
                    // Each separator is placed in its week's 1px row, so AdjustGridRows can hide
                    // it together with that week.
                    Grid.SetRow(horizontalSeparators[i], i * 2 + 1);

                    horizontalSeparators[i].StrokeThickness = 0;

                    if (i == 0)
                    {
                        horizontalSeparators[i].SetBinding(Shape.FillProperty, horizontalSeparatorBrushBinding);
                    }
                    else
                    {
                        horizontalSeparators[i].SetBinding(Shape.FillProperty, verticalSeparatorBrushBinding);
                    }

                    calendarGrid.Children.Add(horizontalSeparators[i]);
                }

                // WEEK ITEMS

                var weekItemContainerStyleBinding = new Binding("WeekItemContainerStyle") { Source = this };
                weekScheduleBoxWeekItems = new WeekScheduleBoxWeekItem[MaxWeekCount];

                // Each overlay spans all 13 columns of its week's star row and is added after the
                // cells, so it is drawn on top of them.
                for (int i = 0; i < weekScheduleBoxWeekItems.Length; i++)
                {
                    var weekScheduleBoxWeekItem = new WeekScheduleBoxWeekItem();
                    weekScheduleBoxWeekItem.RowIndex = i;
                    weekScheduleBoxWeekItem.ColumnCount = DayNameCount;

                    Grid.SetColumn(weekScheduleBoxWeekItem, 0);
                    Grid.SetColumnSpan(weekScheduleBoxWeekItem, ColumnCount);
                    Grid.SetRow(weekScheduleBoxWeekItem, (i + 1) * 2);
                    weekScheduleBoxWeekItem.SetBinding(FrameworkElement.StyleProperty, weekItemContainerStyleBinding);
                    calendarGrid.Children.Add(weekScheduleBoxWeekItem);

                    weekScheduleBoxWeekItems[i] = weekScheduleBoxWeekItem;
                }

                // CONTENT PRESENTER

                var contentPresenter = new ContentPresenter();
                contentPresenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { Source = this });
                contentPresenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate") { Source = this });
                contentPresenter.SetBinding(ContentPresenter.ContentTemplateSelectorProperty, new Binding("ContentTemplateSelector") { Source = this });

                Grid.SetColumn(contentPresenter, 0);
                Grid.SetColumnSpan(contentPresenter, ColumnCount);
                Grid.SetRow(contentPresenter, 2);
                Grid.SetRowSpan(contentPresenter, (MaxWeekCount * 2 - 1));
                calendarGrid.Children.Add(contentPresenter);

                // Applies the current sources and row count to the freshly built parts; until this
                // point every Adjust method had returned early.
                AdjustDayItems();
                AdjustWeekItems();
                AdjustGridRows();
            }
        }
        #endregion
    }
}
