/*
 * Attached properties for a TreeViewItem. On selection, the item can be scrolled into view and
 * every TreeViewItem above it expanded. On right mouse button release, the item can be selected
 * and its context menu opened. Each bool property's change callback adds or removes one static
 * handler on the item's Selected or MouseRightButtonUp event, and the two Selected behaviors are
 * independent handlers, so an item can use either or both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class TreeViewItemBehavior
    {
        public static readonly DependencyProperty BringIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached("BringIntoViewWhenSelected", typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnBringIntoViewWhenSelectedChanged));

        public static bool GetBringIntoViewWhenSelected(TreeViewItem target)
        {
            return (bool)target.GetValue(BringIntoViewWhenSelectedProperty);
        }
        public static void SetBringIntoViewWhenSelected(TreeViewItem target, bool value)
        {
            target.SetValue(BringIntoViewWhenSelectedProperty, value);
        }

        private static void OnBringIntoViewWhenSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TreeViewItem;
            if ((bool)e.NewValue)
            {
                target.Selected += new RoutedEventHandler(BringIntoViewWhenSelected_OnSelected);
            }
            else
            {
                target.Selected -= new RoutedEventHandler(BringIntoViewWhenSelected_OnSelected);
            }
        }

        private static void BringIntoViewWhenSelected_OnSelected(object sender, RoutedEventArgs e)
        {
            // Acts only when a TreeViewItem raised the event and is also its reported source.
            if (!(e.OriginalSource is TreeViewItem)) return;
            if (e.OriginalSource != e.Source) return;

            // Dispatcher.CurrentDispatcher is the dispatcher of the thread running this handler,
            // and the call is queued at the default Normal priority, so BringIntoView runs after
            // the current selection handling returns.
            Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                    {
                        // The lambda captures e, so the item is read from the same event args when
                        // the queued call runs.
                        var selectedItemTVI = e.OriginalSource as TreeViewItem;
                        selectedItemTVI.BringIntoView();
                    }));
            
        }

        public static readonly DependencyProperty ExpandPathWhenSelectedProperty =
            DependencyProperty.RegisterAttached("ExpandPathWhenSelected", typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnExpandPathWhenSelectedChanged));

        public static bool GetExpandPathWhenSelected(TreeViewItem target)
        {
            return (bool)target.GetValue(ExpandPathWhenSelectedProperty);
        }
        public static void SetExpandPathWhenSelected(TreeViewItem target, bool value)
        {
            target.SetValue(ExpandPathWhenSelectedProperty, value);
        }

        private static void OnExpandPathWhenSelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TreeViewItem;
            if ((bool)e.NewValue)
            {
                target.Selected += new RoutedEventHandler(ExpandPathWhenSelected_OnSelected);
            }
            else
            {
                target.Selected -= new RoutedEventHandler(ExpandPathWhenSelected_OnSelected);
            }
        }

        private static void ExpandPathWhenSelected_OnSelected(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is TreeViewItem)) return;
            if (e.OriginalSource != e.Source) return;

            var selectedItemTVI = e.OriginalSource as TreeViewItem;
            // Walks up the logical Parent chain from the selected item and expands each
            // TreeViewItem ancestor, stopping at the first parent that is not a TreeViewItem. The
            // selected item itself is not expanded. For example, selecting C under A > B > C
            // expands B, then A.
            while ((selectedItemTVI = selectedItemTVI.Parent as TreeViewItem) != null)
            {
                selectedItemTVI.IsExpanded = true;
            }
        }

        public static readonly DependencyProperty SelectWhenMouseRightButtonUpProperty =
            DependencyProperty.RegisterAttached("SelectWhenMouseRightButtonUp", typeof(bool), typeof(TreeViewItemBehavior), new UIPropertyMetadata(false, OnSelectWhenMouseRightButtonUpChanged));

        public static bool GetSelectWhenMouseRightButtonUp(TreeViewItem target)
        {
            return (bool)target.GetValue(SelectWhenMouseRightButtonUpProperty);
        }
        public static void SetSelectWhenMouseRightButtonUp(TreeViewItem target, bool value)
        {
            target.SetValue(SelectWhenMouseRightButtonUpProperty, value);
        }

        private static void OnSelectWhenMouseRightButtonUpChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TreeViewItem;
            if ((bool)e.NewValue)
            {
                // Only the release of the right button is handled; pressing it does nothing here.
                target.MouseRightButtonUp += new MouseButtonEventHandler(SelectWhenMouseRightButtonUp_MouseRightButtonUp);
            }
            else
            {
                target.MouseRightButtonUp -= new MouseButtonEventHandler(SelectWhenMouseRightButtonUp_MouseRightButtonUp);
            }
        }

        private static void SelectWhenMouseRightButtonUp_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled first keeps handlers that skip handled events from acting
            // on the same release.
            e.Handled = true;

            // Uses sender, the item this handler is attached to, rather than the event source.
            var target = sender as TreeViewItem;
            // The item becomes selected before its menu opens, so the selection and the menu refer
            // to the same item.
            target.IsSelected = true;
            if (target.ContextMenu != null)    // 컨텍스트 메뉴를 가지고 있다면 열어준다.
            {
                // Setting PlacementTarget positions the menu relative to this item and makes this
                // item the menu's target.
                target.ContextMenu.PlacementTarget = target;
                target.ContextMenu.IsOpen = true;
            }
        }
    }
}
