/*
 * Attached properties for any TextBoxBase, such as TextBox or RichTextBox, that focus the control
 * once it is loaded, select all of its text when it gains focus, and scroll to the end after its
 * text changes. All three parts share one shape: a bool attached property whose change callback
 * adds or removes a static handler, and a handler that skips events not raised by the control
 * itself and then queues the real action on the control's dispatcher at ContextIdle priority. The
 * first two parts match the PasswordBox behaviors, but for controls derived from TextBoxBase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Behaviors
{
    public static class TextBoxBaseBehavior
    {
        #region FocusWhenLoaded

        /// <summary>
        /// Registered with this class as owner, so it is a separate property from the PasswordBox
        /// one of the same name.
        /// </summary>
        public static readonly DependencyProperty FocusWhenLoadedProperty =
            DependencyProperty.RegisterAttached("FocusWhenLoaded", typeof(bool), typeof(TextBoxBaseBehavior), new UIPropertyMetadata(false, OnFocusWhenLoadedChanged));

        public static bool GetFocusWhenLoaded(TextBoxBase target)
        {
            return (bool)target.GetValue(FocusWhenLoadedProperty);
        }
        public static void SetFocusWhenLoaded(TextBoxBase target, bool value)
        {
            target.SetValue(FocusWhenLoadedProperty, value);
        }

        private static void OnFocusWhenLoadedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TextBoxBase;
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
            // Skips Loaded events whose original source is not a TextBoxBase or differs from the
            // reported source.
            if (!(e.OriginalSource is TextBoxBase)) return;
            if (e.OriginalSource != e.Source) return;

            var target = e.OriginalSource as TextBoxBase;
            // Queued at ContextIdle, below Loaded and Render priority, so focus moves only after
            // the control has been laid out.
            target.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    target.Focus();
                }), DispatcherPriority.ContextIdle);
        }

        #endregion

        #region SelectAllWhenFocused

        public static readonly DependencyProperty SelectAllWhenFocusedProperty =
            DependencyProperty.RegisterAttached("SelectAllWhenFocused", typeof(bool), typeof(TextBoxBaseBehavior), new UIPropertyMetadata(false, OnSelectAllWhenFocusedChanged));

        public static bool GetSelectAllWhenFocused(TextBoxBase target)
        {
            return (bool)target.GetValue(SelectAllWhenFocusedProperty);
        }
        public static void SetSelectAllWhenFocused(TextBoxBase target, bool value)
        {
            target.SetValue(SelectAllWhenFocusedProperty, value);
        }

        private static void OnSelectAllWhenFocusedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TextBoxBase;
            if ((bool)e.NewValue)
            {
                // The handler runs on every GotFocus, so text is reselected each time the control
                // is entered.
                target.GotFocus += new RoutedEventHandler(SelectAllWhenFocused_GotFocus);
            }
            else
            {
                target.GotFocus -= new RoutedEventHandler(SelectAllWhenFocused_GotFocus);
            }
        }

        private static void SelectAllWhenFocused_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(e.OriginalSource is TextBoxBase)) return;
            if (e.OriginalSource != e.Source) return;

            var target = e.OriginalSource as TextBoxBase;
            // The click that gave focus is input-priority work and is processed before this
            // ContextIdle call, so it cannot collapse the selection afterwards.
            target.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                target.SelectAll();
            }), DispatcherPriority.ContextIdle);
        }

        #endregion

        #region ScrollToEndWhenTextChanged

        public static readonly DependencyProperty ScrollToEndWhenTextChangedProperty =
            DependencyProperty.RegisterAttached("ScrollToEndWhenTextChanged", typeof(bool), typeof(TextBoxBaseBehavior), new UIPropertyMetadata(false, OnScrollToEndWhenTextChangedChanged));

        public static bool GetScrollToEndWhenTextChanged(TextBoxBase target)
        {
            return (bool)target.GetValue(ScrollToEndWhenTextChangedProperty);
        }
        public static void SetScrollToEndWhenTextChanged(TextBoxBase target, bool value)
        {
            target.SetValue(ScrollToEndWhenTextChangedProperty, value);
        }

        private static void OnScrollToEndWhenTextChangedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var target = o as TextBoxBase;
            if ((bool)e.NewValue)
            {
                // TextChanged fires for every edit, including text set from code, so each change
                // queues one scroll.
                target.TextChanged += new TextChangedEventHandler(ScrollToEndWhenTextChanged_TextChanged);
            }
            else
            {
                target.TextChanged -= new TextChangedEventHandler(ScrollToEndWhenTextChanged_TextChanged);
            }
        }

        private static void ScrollToEndWhenTextChanged_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(e.OriginalSource is TextBoxBase)) return;
            // Handles only events whose original and reported source are the same TextBoxBase.
            if (e.OriginalSource != e.Source) return;

            var target = e.OriginalSource as TextBoxBase;
            // Deferring the scroll until after layout lets ScrollToEnd use an extent that already
            // includes the new text.
            target.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                target.ScrollToEnd();
            }), DispatcherPriority.ContextIdle);
        }

        #endregion
    }
}
