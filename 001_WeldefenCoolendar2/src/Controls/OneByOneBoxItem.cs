/*
 * A non-focusable content control with an IsAvailable flag that defaults to true; each change of
 * the flag raises the plain IsAvailableChanged event, and left presses are marked handled so they
 * stop here.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    public class OneByOneBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register(
            "IsAvailable",
            typeof(bool),
            typeof(OneByOneBoxItem),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(IsAvailable_Changed))
        );
        public bool IsAvailable
        {
            get
            {
                return (bool)GetValue(IsAvailableProperty);
            }
            set
            {
                SetValue(IsAvailableProperty, value);
            }
        }
        /// <summary>
        /// WPF calls this only when the effective value really changes, so setting the same value
        /// twice raises the event once.
        /// </summary>
        private static void IsAvailable_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((OneByOneBoxItem)o).OnIsAvailableChanged();
        }

        public event EventHandler IsAvailableChanged;
        /// <summary>
        /// Sends EventArgs.Empty; handlers read IsAvailable themselves to learn the new value.
        /// </summary>
        protected virtual void OnIsAvailableChanged()
        {
            if (IsAvailableChanged != null)
            {
                IsAvailableChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps the item out of the Tab order and stops it from taking keyboard focus when
        /// clicked.
        /// </summary>
        static OneByOneBoxItem()
        {
            IsTabStopProperty.OverrideMetadata(typeof(OneByOneBoxItem), new FrameworkPropertyMetadata(false));
            FocusableProperty.OverrideMetadata(typeof(OneByOneBoxItem), new FrameworkPropertyMetadata(false));
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Set after the base call, so the item's own handling still runs while ancestor
            // elements no longer receive the bubbled press.
            e.Handled = true;
        }
    }
}
