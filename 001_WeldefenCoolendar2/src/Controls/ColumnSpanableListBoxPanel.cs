/*
 * A WPF panel that lays out ColumnSpanableListBoxItem children in ColumnCount equal-width columns
 * separated by SeparatorWidth, stacking each item at the highest vertical slot that is free in
 * every column it spans. CalculatePlaces packs items in child order into one list per column of
 * Place slots kept ordered by Y. Measure and arrange each rerun that packing and turn the slots
 * into rectangles. During arrange, slots whose bottom passes the final height are moved off-screen
 * and made unfocusable, and the per-column counts of those items are published through
 * OverflowCounts.
 */
namespace Weldefen.Coolendar2.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Weldefen.CoolendarCommonApi.Collections;

    public class ColumnSpanableListBoxPanel : Panel
    {
        #region Properties

        /// <summary>
        /// Number of columns, 7 by default. A change re-measures the panel.
        /// </summary>
        public static readonly DependencyProperty ColumnCountProperty =
            DependencyProperty.Register("ColumnCount",
            typeof(int), typeof(ColumnSpanableListBoxPanel),
            new FrameworkPropertyMetadata(7, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set { SetValue(ColumnCountProperty, value); }
        }

        /// <summary>
        /// Output property written by ArrangeOverride, with one count per column of items that did
        /// not fit vertically. It is not flagged to affect layout, so writing it does not trigger
        /// another layout pass.
        /// </summary>
        public static readonly DependencyProperty OverflowCountsProperty =
            DependencyProperty.Register("OverflowCounts",
            typeof(IList<int>), typeof(ColumnSpanableListBoxPanel),
            new FrameworkPropertyMetadata(EmptyArray<int>.Value));
        
        public IList<int> OverflowCounts
        {
            get { return (IList<int>)GetValue(OverflowCountsProperty); }
            set { SetValue(OverflowCountsProperty, value); }
        }
        
        public static readonly DependencyProperty SeparatorWidthProperty =
            DependencyProperty.Register("SeparatorWidth",
            typeof(double), typeof(ColumnSpanableListBoxPanel),
            new FrameworkPropertyMetadata((double)1, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double SeparatorWidth
        {
            get { return (double)GetValue(SeparatorWidthProperty); }
            set { SetValue(SeparatorWidthProperty, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns candidate slots for the item in one column, given that column's ordered,
        /// non-overlapping places. A candidate can start at 0 if the item fits above the first
        /// place, directly under a place if it fits before the next, and always under the last
        /// place. For example, with places [0,20) and [50,70) and height 25, the candidates are 20
        /// and 70. An empty column or a zero-height item yields a single slot at 0.
        /// </summary>
        private static IList<Place> GetPossiblePlaces(IList<Place> places, ColumnSpanableListBoxItem item)
        {
            var itemHeight = item.DesiredSize.Height;

            if (places.Count == 0 || itemHeight == 0)
            {
                return new[] { new Place(item, 0, itemHeight) };
            }

            var possiblePlaces = new List<Place>();

            for (int i = 0; i < places.Count; i++)
            {
                var place = places[i];
                if (i == 0 && itemHeight <= place.Y)
                {
                    possiblePlaces.Add(new Place(item, 0, itemHeight));
                }

                if (i != places.Count - 1)
                {
                    var nextPlace = places[i + 1];
                    if (place.Bottom + itemHeight <= nextPlace.Y)
                    {
                        possiblePlaces.Add(new Place(item, place.Bottom, itemHeight));
                    }
                }
                else
                {
                    possiblePlaces.Add(new Place(item, place.Bottom, itemHeight));
                }
            }

            return possiblePlaces;
        }

        /// <summary>
        /// Walks the gaps between consecutive places, returning true if the slot fits in one of
        /// them or below the last place. It returns false as soon as a place's bottom reaches the
        /// slot's bottom. With [0,20) and [50,70), the slot [20,45) fits in the gap, while [30,60)
        /// returns false at the second place.
        /// </summary>
        private static bool IsPossiblePlace(IList<Place> places, Place place)
        {
            if (places.Count == 0)
                return true;

            double upperBound = 0;
            for (int i = 0; i < places.Count; i++)
            {
                var blockedArea = places[i];

                if (place.Y >= upperBound && place.Bottom <= blockedArea.Y)
                {
                    return true;
                }

                upperBound = blockedArea.Bottom;
                if (upperBound >= place.Bottom)
                    return false;

                if (i == places.Count - 1 && place.Y >= upperBound)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Uses the same gap scan as IsPossiblePlace but inserts the slot at the gap's index, which
        /// keeps the list ordered by Y. An overlapping slot throws instead of being added.
        /// </summary>
        private static void AddPlace(List<Place> places, Place place)
        {
            if (places.Count == 0)
            {
                places.Add(place);
                return;
            }

            double upperBound = 0;
            for (int i = 0; i < places.Count; i++)
            {
                var blockedArea = places[i];

                if (place.Y >= upperBound && place.Bottom <= blockedArea.Y)
                {
                    places.Insert(i, place);
                    return;
                }

                upperBound = blockedArea.Bottom;
                if (upperBound >= place.Bottom)
                    throw new InvalidOperationException("The Place is not possible.");

                if (i == places.Count - 1 && place.Y >= upperBound)
                {
                    places.Add(place);
                    return;
                }
            }

            throw new InvalidOperationException("The Place is not possible.");
        }

        /// <summary>
        /// Items that are not ColumnSpanableListBoxItem, or whose Column is at or beyond
        /// ColumnCount, are left out. A span running past the last column is cut at the edge.
        /// </summary>
        private IList<IList<Place>> CalculatePlaces()
        {
            var columns = new List<Place>[ColumnCount];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = new List<Place>();
            }

            foreach (UIElement childElement in InternalChildren)
            {
                var item = childElement as ColumnSpanableListBoxItem;
                if (item == null || item.Column >= ColumnCount)
                    continue;

                // With ColumnCount 7, an item at Column 5 with ColumnSpan 3 ends at column 7,
                // covering columns 5 and 6.
                var endColumn = Math.Min(columns.Length, item.Column + item.ColumnSpan);

                Place place = null;
                // Candidates are tried column by column, top first, and the highest one free in
                // every spanned column wins.
                for (int i = item.Column; i < endColumn; i++)
                {
                    var possiblePlaces = GetPossiblePlaces(columns[i], item);
                    foreach (var possiblePlace in possiblePlaces)
                    {
                        bool isAllPossible = true;
                        for (int j = item.Column; j < endColumn; j++)
                        {
                            if (i == j)
                                continue;

                            if (!IsPossiblePlace(columns[j], possiblePlace))
                            {
                                isAllPossible = false;
                                break;
                            }
                        }

                        // For example, an item of height 20 spanning columns 0 and 1, with [0,30)
                        // in column 0 and [0,10) in column 1, gets slot 30 from column 0. Column
                        // 1's only candidate, 10, overlaps column 0's place, so Y = 30 wins.
                        if (isAllPossible && (place == null || possiblePlace.Y < place.Y))
                            place = possiblePlace;

                        // Candidates come in top-down order, so the first one that fits all
                        // spanned columns is the best this column can offer.
                        if (isAllPossible)
                            break;
                    }

                    // No later column can beat Y = 0, so the search stops there.
                    if (place != null && place.Y == 0)
                        break;
                }

                if (place == null)
                    throw new InvalidOperationException("ColumnSpanableListBoxPanel failed to find a proper place.");

                // The same Place object goes into every spanned column's list, so it blocks that
                // height range in each of them.
                for (int i = item.Column; i < endColumn; i++)
                {
                    AddPlace(columns[i], place);
                }
            }

            return columns;
        }

        /// <summary>
        /// Each child is first measured with the full available size, and packing then uses those
        /// desired heights. An infinite dimension is replaced by the size the content asks for. The
        /// ArrangeImpl pass then re-measures each item at its column-based size, so the later
        /// arrange packs items using heights from this width-constrained measure.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement childElement in InternalChildren)
            {
                childElement.Measure(availableSize);
            }

            var newSize = new Size(availableSize.Width, availableSize.Height);
            if (Double.IsInfinity(newSize.Width))
            {
                newSize.Width = MeasureDesiredWidth();
            }

            if (Double.IsInfinity(newSize.Height))
            {
                newSize.Height = MeasureDesiredHeight();
            }

            ArrangeImpl(newSize, false, (item, rect) => item.Measure(rect.Size));

            return newSize;
        }

        /// <summary>
        /// Each item's desired width is split evenly over its clipped span, each column keeps its
        /// widest share, and the shares are summed. For example, 200 wide at Column 5 with span 2
        /// gives 100 to columns 5 and 6, while span 3 at Column 6 gives all 200 to column 6.
        /// </summary>
        private double MeasureDesiredWidth()
        {
            var widths = new double[ColumnCount];
            foreach (UIElement childElement in InternalChildren)
            {
                var item = childElement as ColumnSpanableListBoxItem;
                if (item == null || item.Column >= ColumnCount)
                    continue;

                var itemWidth = item.DesiredSize.Width / Math.Min(item.ColumnSpan, ColumnCount - item.Column);
                for (int i = item.Column; i < Math.Min(item.Column + item.ColumnSpan, ColumnCount); i++)
                {
                    widths[i] = Math.Max(widths[i], itemWidth);
                }
            }

            return widths.Sum();
        }

        /// <summary>
        /// Uses the bottom of each column's last place, which is the lowest since lists stay
        /// ordered by Y. If every column is empty, the result is 0.
        /// </summary>
        private double MeasureDesiredHeight()
        {
            var columns = CalculatePlaces();

            double maximumHeight = 0;
            foreach (var column in columns)
            {
                if (column.Count > 0)
                {
                    // The tallest column's bottom gives the height.
                    maximumHeight = Math.Max(maximumHeight, column.Last().Bottom);
                }
            }

            return maximumHeight;
        }

        /// <summary>
        /// A far-off, zero-size rectangle used to keep overflowed items out of view.
        /// </summary>
        private static readonly Rect OutOfViewRect = new Rect(-10000, -10000, 0, 0);

        /// <summary>
        /// The column width leaves room for ColumnCount - 1 separators. For example, width 706 with
        /// separator 1 and 7 columns gives (706 - 6) / 7 = 100, so column 3 starts at x = 303. When
        /// checkOverflow is false, every slot is passed to arrangeAction.
        /// </summary>
        private void ArrangeImpl(Size finalSize, bool checkOverflow, Action<ColumnSpanableListBoxItem, Rect> arrangeAction, Action<ColumnSpanableListBoxItem, int> overflowAction = null)
        {
            var columnWidth = (finalSize.Width - SeparatorWidth * (ColumnCount - 1)) / ColumnCount;
            var columns = CalculatePlaces();
            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++)
            {
                var x = (columnWidth + SeparatorWidth) * columnIndex;
                foreach (var place in columns[columnIndex])
                {
                    var isOverflowed = place.Bottom > finalSize.Height;

                    if (!checkOverflow || !isOverflowed)
                    {
                        // A spanning item sits in each spanned column's list but is arranged once,
                        // from its starting column.
                        if (place.Item.Column != columnIndex)
                            continue;

                        var span = Math.Min(place.Item.ColumnSpan, ColumnCount - place.Item.Column);
                        // The width covers the separators inside the span. Span 2 with column
                        // width 100 and separator 1 gives 201.
                        var width = span * columnWidth + (span - 1) * SeparatorWidth;
                        arrangeAction(place.Item, new Rect(x, place.Y, width, place.Height));
                    }
                    else
                    {
                        // This branch has no starting-column check, so an overflowed spanning item
                        // is reported once for each column it occupies and counts in each of those
                        // columns.
                        if (overflowAction != null)
                        {
                            overflowAction(place.Item, columnIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Items that fit become focusable tab stops at their slot. Overflowed ones lose
        /// focusability and are parked off-screen so keyboard focus cannot land on an invisible
        /// item.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var overflowCounts = new int[ColumnCount];

            ArrangeImpl(finalSize, true, 
                (item, rect) =>
                {
                    item.Focusable = true;
                    item.IsTabStop = true;
                    item.Arrange(rect);
                },
                (item, columnIndex) =>
                {
                    item.Focusable = false;
                    item.IsTabStop = false;
                    item.Arrange(OutOfViewRect);
                    overflowCounts[columnIndex]++;
                });

            // A new array is assigned only when the counts change. Assigning a fresh but equal
            // array on every arrange would raise a property change each time. The null check is
            // needed because SequenceEqual throws on a null argument.
            if (OverflowCounts == null || !overflowCounts.SequenceEqual(OverflowCounts))
            {
                OverflowCounts = overflowCounts;
            }

            return finalSize;
        }

        #endregion Methods

        /// <summary>
        /// Immutable vertical slot of one item, shared by every column it spans. Bottom is Y +
        /// Height, so Y 20 and Height 25 end at 45.
        /// </summary>
        private class Place
        {
            public Place(ColumnSpanableListBoxItem item, double y, double height)
            {
                Item = item;
                Y = y;
                Height = height;
            }

            public ColumnSpanableListBoxItem Item { get; private set; }
            public double Y { get; private set; }
            public double Height { get; private set; }
            public double Bottom { get { return Y + Height; } }
        }
    }
}
