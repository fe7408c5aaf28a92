/*
 * Static extension helpers for the UI: queueing lambdas on a dispatcher, searching the visual
 * tree, formatting file sizes and periods as text, and mapping between WindowState and
 * WindowStateEx. The tree searches share GetParent, which steps to the visual parent and falls
 * back to the logical parent when there is none. FindVisual hit-tests and passes each visual hit
 * to FindFromHit, which climbs through GetParent. The text helpers take their format strings from
 * the resources and format with the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2
{
    public static class Extensions
    {
        #region Dispatcher

        /// <summary>
        /// Lets a lambda be queued directly (Dispatcher.BeginInvoke takes a Delegate).
        /// </summary>
        public static DispatcherOperation BeginInvoke(this Dispatcher dispatcher, Action action,
            DispatcherPriority priority = DispatcherPriority.Normal, params object[] args)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");
            if (action == null)
                throw new ArgumentNullException("action");

            // This resolves to Dispatcher's own BeginInvoke(Delegate, DispatcherPriority, params
            // object[]), not back to this extension, because instance methods take precedence over
            // extension methods.
            return dispatcher.BeginInvoke(action, priority, args);
        }

        #endregion

        #region Visual tree

        /// <summary>
        /// Hit-tests <paramref name="element"/> at <paramref name="point"/> and walks up from the hit
        /// visual to the first element of one of <paramref name="types"/>. Meeting one of
        /// <paramref name="stopTypes"/> or the element itself first ends that walk. With
        /// <paramref name="searchUnderneath"/> every visual under the point is tried, top first, so
        /// an element covered by another can be found; otherwise only the topmost one.
        /// </summary>
        public static DependencyObject FindVisual(this UIElement element, Point point, Type[] types, Type[] stopTypes, bool searchUnderneath = false)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            if (types == null)
                throw new ArgumentNullException("types");
            // A null stopTypes becomes an empty array, so FindFromHit can call Any on it without a
            // null check.
            stopTypes = stopTypes ?? new Type[0];

            DependencyObject found = null;
            // The callback runs once per visual under the point, topmost first. No filter is
            // passed, so every hit reaches it.
            VisualTreeHelper.HitTest(element, null, result =>
            {
                found = FindFromHit(element, result.VisualHit, types, stopTypes);
                // Example: with searchUnderneath false, the topmost hit decides the result even
                // when no match lies above it, because the test stops at once and null is
                // returned.
                return (found != null || !searchUnderneath) ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(point));
            return found;
        }

        public static DependencyObject FindVisual(this UIElement element, Point point, Type type, Type stopType, bool searchUnderneath = false)
        {
            // A null stopType passes a null array, which the overload above turns into an empty
            // one.
            return element.FindVisual(point, new[] { type }, stopType == null ? null : new[] { stopType }, searchUnderneath);
        }

        public static DependencyObject FindVisual(this UIElement element, Point point, Type type, bool searchUnderneath)
        {
            return element.FindVisual(point, new[] { type }, null, searchUnderneath);
        }

        private static DependencyObject FindFromHit(UIElement root, DependencyObject hit, Type[] types, Type[] stopTypes)
        {
            // The type test comes before the stop test. A node that is both a wanted type and a
            // stop type, or the root itself when it is a wanted type, is therefore returned.
            for (var current = hit; current != null; current = GetParent(current))
            {
                if (types.Any(t => t.IsInstanceOfType(current)))
                    return current;
                if (current == root || stopTypes.Any(t => t.IsInstanceOfType(current)))
                    return null;
            }
            // Reached only when the parents run out before a match, a stop type or the root.
            return null;
        }

        public static ListBoxItem FindListBoxItem(this UIElement element, Point point)
        {
            // Only the topmost visual is examined, so an item covered by another element is not
            // found.
            return element.FindVisual(point, typeof(ListBoxItem), false) as ListBoxItem;
        }

        public static TreeViewItem FindTreeViewItem(this UIElement element, Point point)
        {
            return element.FindVisual(point, typeof(TreeViewItem), false) as TreeViewItem;
        }

        /// <summary>
        /// Breadth first, so the shallowest child of the type is returned.
        /// </summary>
        public static DependencyObject FindFirstChild(this DependencyObject element, Type type)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // The start element is only enqueued, never tested, so it is not returned even if it
            // has the type.
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                // VisualTreeHelper works on Visual and Visual3D only, so any other node is skipped
                // along with whatever lies below it.
                if (!(current is Visual) && !(current is System.Windows.Media.Media3D.Visual3D))
                    continue;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    // Children are tested as they are enqueued, so every child at one depth is
                    // checked before any node deeper down.
                    if (type.IsInstanceOfType(child))
                        return child;
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the visual parents, and the logical ones where the visual tree ends (a popup's
        /// content leads on to its Popup).
        /// </summary>
        public static DependencyObject FindFirstParent(this DependencyObject element, Type type)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // The walk starts at the parent, so the element itself is never returned.
            for (var current = GetParent(element); current != null; current = GetParent(current))
            {
                if (type.IsInstanceOfType(current))
                    return current;
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            // A visual root has no visual parent. The logical parent then continues the walk, as
            // the summary describes for popups.
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        #endregion

        #region Text

        /// <summary>
        /// Index 0 is reached after one division by 1024.
        /// </summary>
        private static readonly string[] FileSizeUnits = { "KB", "MB", "GB", "TB" };

        /// <summary>
        /// 1023 gives "1023 bytes"; 1536 with "#.#" gives "1.5 KB".
        /// </summary>
        public static string ToReadableFileSize(this long size, string format)
        {
            if (size < 1024)
                return string.Format(Properties.Resources.N_TheNumberOfBytes, size);

            double value = size;
            int unit = -1;
            // The unit index starts at -1 and rises once per division, capped at TB. Example: 5 ×
            // 1024^5 bytes stops after four divisions at 5120 with unit 3, giving "5120 TB".
            while (value >= 1024 && unit < FileSizeUnits.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            // The format applies to the scaled value, in the current culture.
            return value.ToString(format, CultureInfo.CurrentCulture) + " " + FileSizeUnits[unit];
        }

        /// <summary>
        /// The period as "start ~ end". All-day periods show dates only and their exclusive end as
        /// the last day; the end leaves out the year, or the date, that it shares with the start.
        /// </summary>
        public static string ToPeriodText(this DateTime startDate, DateTime endDate, bool isAllDay)
        {
            var lastDate = Period.GetUserFriendlyEndDate(isAllDay, endDate).Value;
            var start = string.Format(CultureInfo.CurrentCulture, isAllDay ? Properties.Resources.PeriodText_Format_YearMonthDayWeekday : Properties.Resources.PeriodText_Format_YearMonthDayWeekdayTime, startDate);

            string end;
            // lastDate, not endDate, is compared with the start in this test and in every branch
            // below. On the same day an all-day period shows the start alone, and a timed period
            // shows only the end time.
            if (lastDate.Date == startDate.Date)
            {
                if (isAllDay)
                    return start;
                end = string.Format(CultureInfo.CurrentCulture, Properties.Resources.PeriodText_Format_Time, lastDate);
            }
            else if (lastDate.Year == startDate.Year && lastDate.Month == startDate.Month)
                end = string.Format(CultureInfo.CurrentCulture, isAllDay ? Properties.Resources.PeriodText_Format_DayWeekday : Properties.Resources.PeriodText_Format_DayWeekdayTime, lastDate);
            else if (lastDate.Year == startDate.Year)
                end = string.Format(CultureInfo.CurrentCulture, isAllDay ? Properties.Resources.PeriodText_Format_MonthDayWeekday : Properties.Resources.PeriodText_Format_MonthDayWeekdayTime, lastDate);
            else
                end = string.Format(CultureInfo.CurrentCulture, isAllDay ? Properties.Resources.PeriodText_Format_YearMonthDayWeekday : Properties.Resources.PeriodText_Format_YearMonthDayWeekdayTime, lastDate);
            // The start is always written with its full year, month and day; only the end is
            // shortened.
            return start + " ~ " + end;
        }

        #endregion

        #region Window state

        public static WindowStateEx ToWindowStateEx(this WindowState state)
        {
            // Any value other than Minimized or Maximized maps to Normal instead of throwing.
            switch (state)
            {
                case WindowState.Minimized: return WindowStateEx.Minimized;
                case WindowState.Maximized: return WindowStateEx.Maximized;
                default: return WindowStateEx.Normal;
            }
        }

        public static WindowState ToWindowState(this WindowStateEx state)
        {
            // Like ToWindowStateEx, any other value falls back to Normal.
            switch (state)
            {
                case WindowStateEx.Minimized: return WindowState.Minimized;
                case WindowStateEx.Maximized: return WindowState.Maximized;
                default: return WindowState.Normal;
            }
        }

        #endregion
    }
}
