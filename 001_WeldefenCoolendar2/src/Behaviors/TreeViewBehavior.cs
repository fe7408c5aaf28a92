/*
 * Attached properties that copy a TreeView's selected item into ObservedSelectedItem, a settable
 * attached property that bindings can target. Turning ObserveSelectedItem on subscribes to
 * SelectedItemChanged and seeds the copy with the current selection. After that, each selection
 * change in that TreeView overwrites the copy.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class TreeViewBehavior
    {
        public static readonly DependencyProperty ObserveSelectedItemProperty =
            DependencyProperty.RegisterAttached("ObserveSelectedItem", typeof(bool), typeof(TreeViewBehavior), new UIPropertyMetadata(false, OnObserveSelectedItemChanged));

        public static bool GetObserveSelectedItem(TreeView target)
        {
            return (bool)target.GetValue(ObserveSelectedItemProperty);
        }
        public static void SetObserveSelectedItem(TreeView target, bool value)
        {
            target.SetValue(ObserveSelectedItemProperty, value);
        }

        private static void OnObserveSelectedItemChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TreeView;
            if ((bool)e.NewValue)
            {
                target.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(ObserveSelectedItem_SelectedItemChanged);
                // Seeding right away keeps the copy correct even if the selection never changes
                // after the behavior is enabled.
                SetObservedSelectedItem(target, target.SelectedItem);
            }
            else
            {
                // After unsubscribing, the copy keeps its last value; it is not cleared.
                target.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(ObserveSelectedItem_SelectedItemChanged);
            }
        }

        private static void ObserveSelectedItem_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Acts only when the event's source is the TreeView the handler is attached to, so
            // changes reported from other elements along the route are ignored.
            if (sender != e.Source) return;
            var target = e.Source as TreeView;
            SetObservedSelectedItem(target, target.SelectedItem);
        }

        /// <summary>
        /// Unlike TreeView.SelectedItem, which is read-only, this property can be set, so a binding
        /// can carry the selection out of the view.
        /// </summary>
        public static readonly DependencyProperty ObservedSelectedItemProperty =
            DependencyProperty.RegisterAttached("ObservedSelectedItem", typeof(object), typeof(TreeViewBehavior));

        public static object GetObservedSelectedItem(TreeView target)
        {
            return target.GetValue(ObservedSelectedItemProperty);
        }
        public static void SetObservedSelectedItem(TreeView target, object value)
        {
            target.SetValue(ObservedSelectedItemProperty, value);
        }
    }
}
