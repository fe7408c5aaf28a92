/*
 * Attached properties that make a PasswordBox take keyboard focus once it is loaded and select its
 * whole content whenever it gains focus. Each bool property's change callback adds or removes one
 * static routed-event handler. Each handler ignores events not raised by the box itself and defers
 * its action to the box's dispatcher at ContextIdle priority instead of acting inside the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class PasswordBoxBehavior
    {
        #region FocusWhenLoaded

        /// <summary>
        /// Defaults to false; setting it to true subscribes to Loaded, and setting it back to false
        /// unsubscribes.
        /// </summary>
        public static readonly DependencyProperty FocusWhenLoadedProperty =
            DependencyProperty.RegisterAttached("FocusWhenLoaded", typeof(bool), typeof(PasswordBoxBehavior), new UIPropertyMetadata(false, OnFocusWhenLoadedChanged));

        public static bool GetFocusWhenLoaded(PasswordBox target)
        {
            return (bool)target.GetValue(FocusWhenLoadedProperty);
        }
        public static void SetFocusWhenLoaded(PasswordBox target, bool value)
        {
            target.SetValue(FocusWhenLoadedProperty, value);
        }

        private static void OnFocusWhenLoadedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as PasswordBox;
            if ((bool)e.NewValue)
            {
                target.Loaded += new RoutedEventHandler(FocusWhenLoaded_Loaded);
            }
            else
            {
                target.Loaded -= new RoutedEventHandler(FocusWhenLoaded_Loaded);
            }
        }

        private static void FocusWhenLoaded_Loaded(object sender, RoutedEventArgs e)
        {
            // Acts only when the event was raised by a PasswordBox that is also the reported
            // source, not for events coming from other elements.
            if (!(e.OriginalSource is PasswordBox)) return;
            if (e.OriginalSource != e.Source) return;

            var target = e.OriginalSource as PasswordBox;
            // ContextIdle ranks below Render, Loaded and Input priority, so Focus is called only
            // after pending layout, rendering and input work has run.
            target.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    target.Focus();
                }), DispatcherPriority.ContextIdle);
        }

        #endregion

        #region SelectAllWhenFocused

        public static readonly DependencyProperty SelectAllWhenFocusedProperty =
            DependencyProperty.RegisterAttached("SelectAllWhenFocused", typeof(bool), typeof(PasswordBoxBehavior), new UIPropertyMetadata(false, OnSelectAllWhenFocusedChanged));

        public static bool GetSelectAllWhenFocused(PasswordBox target)
        {
            return (bool)target.GetValue(SelectAllWhenFocusedProperty);
        }
        public static void SetSelectAllWhenFocused(PasswordBox target, bool value)
        {
            target.SetValue(SelectAllWhenFocusedProperty, value);
        }

        private static void OnSelectAllWhenFocusedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as PasswordBox;
            if ((bool)e.NewValue)
            {
                // Subscribing to GotFocus means the selection happens on every focus gain, not
                // just the first.
                target.GotFocus += new RoutedEventHandler(SelectAllWhenFocused_GotFocus);
            }
            else
            {
                target.GotFocus -= new RoutedEventHandler(SelectAllWhenFocused_GotFocus);
            }
        }

        private static void SelectAllWhenFocused_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is PasswordBox)) return;
            if (e.OriginalSource != e.Source) return;

            var target = e.OriginalSource as PasswordBox;
            // Because ContextIdle ranks below Input, the click that gave the box focus is
            // processed first and cannot replace the selection afterwards.
            target.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    target.SelectAll();
                }), DispatcherPriority.ContextIdle);
        }

        #endregion
    }
}
