/*
 * Attached properties that give a ListBox two opt-in behaviors: clearing its selection when the
 * left mouse button is released, and scrolling back to the top-left whenever its view model raises
 * ContentCompleted. Each public bool property adds or removes a static event handler from its
 * change callback, so setting it to true wires the ListBox and setting it back to false unwires
 * it. The scroll behavior keeps a per-ListBox resetter object in a private attached property,
 * which lets the DataContextChanged handler move the subscription from the old view model to the
 * new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class ListBoxBehavior
    {
        /// <summary>
        /// Defaults to false, and the callback runs only when the value actually changes, so
        /// setting true twice in a row does not subscribe the handler twice.
        /// </summary>
        public static readonly DependencyProperty DeselectWhenMouseLeftButtonUpProperty =
            DependencyProperty.RegisterAttached("DeselectWhenMouseLeftButtonUp", typeof(bool), typeof(ListBoxBehavior), new UIPropertyMetadata(false, OnDeselectWhenMouseLeftButtonUpChanged));

        public static bool GetDeselectWhenMouseLeftButtonUp(ListBox target)
        {
            return (bool)target.GetValue(DeselectWhenMouseLeftButtonUpProperty);
        }
        public static void SetDeselectWhenMouseLeftButtonUp(ListBox target, bool value)
        {
            target.SetValue(DeselectWhenMouseLeftButtonUpProperty, value);
        }

        private static void OnDeselectWhenMouseLeftButtonUpChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as ListBox;
            if ((bool)e.NewValue)
            {
                target.MouseLeftButtonUp += new MouseButtonEventHandler(DeselectWhenMouseLeftButtonUp_MouseLeftButtonUp);
            }
            else
            {
                // A fresh delegate can be used for removal because delegates to the same static
                // method compare equal.
                target.MouseLeftButtonUp -= new MouseButtonEventHandler(DeselectWhenMouseLeftButtonUp_MouseLeftButtonUp);
            }
        }

        private static void DeselectWhenMouseLeftButtonUp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The ListBox is read from e.Source rather than sender; if the source is not a ListBox
            // nothing is deselected, but the event is still marked handled.
            var target = e.Source as ListBox;
            if (target != null)
            {
                // An index of -1 clears the selection, so clicking the same item again produces a
                // new selection change.
                target.SelectedIndex = -1;
            }
            e.Handled = true;
        }

        public static readonly DependencyProperty ResetScrollOffsetWhenContentCompletedProperty =
            DependencyProperty.RegisterAttached("ResetScrollOffsetWhenContentCompleted", typeof(bool), typeof(ListBoxBehavior), new UIPropertyMetadata(false, ResetScrollOffsetWhenContentCompleted_Changed));

        public static bool GetResetScrollOffsetWhenContentCompleted(ListBox target)
        {
            return (bool)target.GetValue(ResetScrollOffsetWhenContentCompletedProperty);
        }
        public static void SetResetScrollOffsetWhenContentCompleted(ListBox target, bool value)
        {
            target.SetValue(ResetScrollOffsetWhenContentCompletedProperty, value);
        }

        /// <summary>
        /// Private per-ListBox storage for the resetter, so that the same object, and therefore the
        /// same handler delegate, can later be unsubscribed from the old view model.
        /// </summary>
        private static readonly DependencyProperty ScrollResetterProperty =
            DependencyProperty.RegisterAttached("ScrollResetter", typeof(ListBoxScrollResetter), typeof(ListBoxBehavior));
        private static ListBoxScrollResetter GetScrollResetter(ListBox target)
        {
            return (ListBoxScrollResetter)target.GetValue(ScrollResetterProperty);
        }
        private static void SetScrollResetter(ListBox target, ListBoxScrollResetter value)
        {
            target.SetValue(ScrollResetterProperty, value);
        }

        private static void ResetScrollOffsetWhenContentCompleted_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as ListBox;
            if ((bool)e.NewValue)
            {
                target.DataContextChanged += new DependencyPropertyChangedEventHandler(ResetScrollOffsetWhenContentCompleted_DataContextChanged);
            }
            else
            {
                target.DataContextChanged -= new DependencyPropertyChangedEventHandler(ResetScrollOffsetWhenContentCompleted_DataContextChanged);
            }
        }

        private static void ResetScrollOffsetWhenContentCompleted_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var target = sender as ListBox;

            // The stored resetter is taken and cleared first; it is stored again below only when
            // the new DataContext is a completable view model, so any other DataContext leaves the
            // ListBox with none.
            var scrollResetter = GetScrollResetter(target);
            SetScrollResetter(target, null);

            if (e.OldValue is IContentCompletableViewModel && scrollResetter != null)
            {
                var oldVm = e.OldValue as IContentCompletableViewModel;
                // Detaching from the outgoing view model stops it from scrolling this ListBox
                // after the DataContext has moved on.
                oldVm.ContentCompleted -= scrollResetter.ResetScrollHandler;
            }

            if (e.NewValue is IContentCompletableViewModel)
            {
                var newVm = e.NewValue as IContentCompletableViewModel;
                if (scrollResetter == null)
                {
                    scrollResetter = new ListBoxScrollResetter(target);
                }
                SetScrollResetter(target, scrollResetter);

                // Removing before adding keeps exactly one subscription of this resetter, even if
                // it was already attached to the same view model.
                newVm.ContentCompleted -= scrollResetter.ResetScrollHandler;
                newVm.ContentCompleted += scrollResetter.ResetScrollHandler;
            }
        }

        /// <summary>
        /// Holds the ListBox because the ContentCompleted handler receives no ListBox from the
        /// event itself.
        /// </summary>
        private class ListBoxScrollResetter
        {
            private ListBox listBox;
            public ListBoxScrollResetter(ListBox listBox)
            {
                this.listBox = listBox;
            }

            public void ResetScrollHandler(object sender, System.EventArgs e)
            {
                // Takes the ScrollViewer that FindFirstChild returns; if the result is null or not
                // a ScrollViewer, nothing happens.
                var scrollViewer = listBox.FindFirstChild(typeof(ScrollViewer)) as ScrollViewer;
                if (scrollViewer != null)
                {
                    // Both offsets are reset, so a list that was scrolled sideways also returns to
                    // its left edge.
                    scrollViewer.ScrollToTop();
                    scrollViewer.ScrollToLeftEnd();
                }
            }
        }
    }
}
