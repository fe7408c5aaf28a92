/*
 * Attached properties that add behavior to any UIElement from XAML: Enter or Escape runs a bound
 * command, a drag near a scroll viewer's edge scrolls it, a left-button release or Enter closes a
 * bound Popup, and a nullable Visibility fades the element in or out before or after the real
 * Visibility changes. The change callbacks for the command and popup properties first detach their
 * static handler and reattach it only for a non-null value. As a result, each element keeps at
 * most one subscription per property. The handlers are shared statics and read the current
 * property value from the element when the event fires, so a changed value takes effect without
 * re-subscribing.
 */
namespace Weldefen.Coolendar2.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public static class UIElementBehavior
    {
        /// <summary>
        /// Holds the command to run on Return; setting it to a non-null value subscribes the
        /// element's KeyDown, and clearing it to null unsubscribes.
        /// </summary>
        public static readonly DependencyProperty ExecuteCommandWhenEnterKeyDownedProperty =
            DependencyProperty.RegisterAttached("ExecuteCommandWhenEnterKeyDowned",
                typeof(ICommand), typeof(UIElementBehavior),
                new UIPropertyMetadata(OnExecuteCommandWhenEnterKeyDownedChanged));

        public static ICommand GetExecuteCommandWhenEnterKeyDowned(UIElement target)
        {
            return (ICommand)target.GetValue(ExecuteCommandWhenEnterKeyDownedProperty);
        }

        public static void SetExecuteCommandWhenEnterKeyDowned(UIElement target, ICommand value)
        {
            target.SetValue(ExecuteCommandWhenEnterKeyDownedProperty, value);
        }

        private static void OnExecuteCommandWhenEnterKeyDownedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as UIElement;

            // Unsubscribing an absent handler does nothing, so this is harmless on the first set
            // and keeps a value change from adding a second subscription.
            element.KeyDown -= ExecuteCommandWhenEnterKeyDowned_KeyDown;

            if (e.NewValue != null)
            {
                element.KeyDown += ExecuteCommandWhenEnterKeyDowned_KeyDown;
            }
        }

        /// <summary>
        /// Acts only when OriginalSource is a UIElement and is the same object as Source, and only
        /// for Key.Return. The command is read from Source rather than sender, and the two differ
        /// when the key event bubbles up from a descendant.
        /// </summary>
        private static void ExecuteCommandWhenEnterKeyDowned_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource as UIElement == null)
                return;

            if (e.OriginalSource != e.Source)
                return;

            if (e.Key != Key.Return)
                return;

            var element = e.Source as UIElement;

            var command = GetExecuteCommandWhenEnterKeyDowned(element);
            if (command == null)
            {
                return;
            }

            // A RoutedCommand is given the element as its target so CanExecute and Execute route
            // from it to the nearest CommandBinding. Any other ICommand is called directly with a
            // null parameter.
            var routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                if (routedCommand.CanExecute(null, element))
                {
                    routedCommand.Execute(null, element);
                }
            }
            else
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        /// <summary>
        /// Escape counterpart of the Enter command property, with the same subscribe-on-non-null
        /// rule.
        /// </summary>
        public static readonly DependencyProperty ExecuteCommandWhenEscapeKeyDownedProperty =
            DependencyProperty.RegisterAttached("ExecuteCommandWhenEscapeKeyDowned",
                typeof(ICommand), typeof(UIElementBehavior),
                new UIPropertyMetadata(OnExecuteCommandWhenEscapeKeyDownedChanged));

        public static ICommand GetExecuteCommandWhenEscapeKeyDowned(UIElement target)
        {
            return (ICommand)target.GetValue(ExecuteCommandWhenEscapeKeyDownedProperty);
        }

        public static void SetExecuteCommandWhenEscapeKeyDowned(UIElement target, ICommand value)
        {
            target.SetValue(ExecuteCommandWhenEscapeKeyDownedProperty, value);
        }

        private static void OnExecuteCommandWhenEscapeKeyDownedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as UIElement;

            element.KeyDown -= ExecuteCommandWhenEscapeKeyDowned_KeyDown;

            if (e.NewValue != null)
            {
                element.KeyDown += ExecuteCommandWhenEscapeKeyDowned_KeyDown;
            }
        }

        /// <summary>
        /// Same filtering and dispatch as the Return handler, but triggered by Key.Escape.
        /// </summary>
        private static void ExecuteCommandWhenEscapeKeyDowned_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource as UIElement == null)
                return;

            if (e.OriginalSource != e.Source)
                return;

            if (e.Key != Key.Escape)
                return;

            var element = e.Source as UIElement;

            var command = GetExecuteCommandWhenEscapeKeyDowned(element);
            if (command == null)
            {
                return;
            }

            var routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                if (routedCommand.CanExecute(null, element))
                {
                    routedCommand.Execute(null, element);
                }
            }
            else
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        /// <summary>
        /// Boolean switch, false by default; true attaches a drag-over handler that auto-scrolls
        /// the nearest ScrollViewer under the pointer.
        /// </summary>
        public static readonly DependencyProperty ScrollWhenDragOverNearEdgeProperty =
            DependencyProperty.RegisterAttached("ScrollWhenDragOverNearEdge",
                typeof(bool), typeof(UIElementBehavior),
                new UIPropertyMetadata(OnScrollWhenDragOverNearEdgeChanged));

        public static bool GetScrollWhenDragOverNearEdge(UIElement target)
        {
            return (bool)target.GetValue(ScrollWhenDragOverNearEdgeProperty);
        }

        public static void SetScrollWhenDragOverNearEdge(UIElement target, bool value)
        {
            target.SetValue(ScrollWhenDragOverNearEdgeProperty, value);
        }

        private static void OnScrollWhenDragOverNearEdgeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as UIElement;

            if ((bool)e.NewValue)
            {
                // handledEventsToo is true, so scrolling still happens when an inner drop target
                // has already marked the tunneling PreviewDragOver as handled.
                element.AddHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(ScrollWhenDragOverNearEdge_DragOver), true);
            }
            else
            {
                // Delegates over the same static method compare equal, so this new instance
                // removes the one added earlier.
                element.RemoveHandler(UIElement.PreviewDragOverEvent, new DragEventHandler(ScrollWhenDragOverNearEdge_DragOver));
            }
        }

        /// <summary>
        /// Finds a ScrollViewer under the drag position via Extensions.FindVisual, then scrolls
        /// when the pointer lies within 10 units inside one of its viewport edges. Each event moves
        /// the view horizontally by 5 and vertically by 2, and the two axes are checked separately,
        /// so a corner scrolls diagonally.
        /// </summary>
        private static void ScrollWhenDragOverNearEdge_DragOver(object sender, DragEventArgs e)
        {
            var srcElement = sender as UIElement;
            var pos = e.GetPosition(srcElement);
            var scrollViewer = Extensions.FindVisual(srcElement, pos, new[] { typeof(ScrollViewer) }, new[] { typeof(ScrollBar) }, false) as ScrollViewer;

            if (scrollViewer == null)
                return;

            // Positions are re-read relative to the ScrollViewer so the edge bands match its
            // viewport. For example, with ViewportWidth 300, X = 295 falls in [290, 300) and
            // scrolls right by 5, X = 4 scrolls left by 5, and X = 310 or -2 does nothing.
            var pos2 = e.GetPosition(scrollViewer);
            if (pos2.X >= 0 && pos2.X < 10)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 5);
            }
            else if (pos2.X < scrollViewer.ViewportWidth && pos2.X >= scrollViewer.ViewportWidth - 10)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 5);
            }

            if (pos2.Y >= 0 && pos2.Y < 10)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 2);
            }
            else if (pos2.Y < scrollViewer.ViewportHeight && pos2.Y >= scrollViewer.ViewportHeight - 10)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 2);
            }
        }

        /// <summary>
        /// Holds the Popup to close. The handler is added with handledEventsToo, so a release that
        /// a child control has already handled still closes it.
        /// </summary>
        public static readonly DependencyProperty ClosePopupWhenMouseLeftButtonUpIncludingHandledProperty =
            DependencyProperty.RegisterAttached("ClosePopupWhenMouseLeftButtonUpIncludingHandled",
                typeof(Popup), typeof(UIElementBehavior),
                new UIPropertyMetadata(OnClosePopupWhenMouseLeftButtonUpIncludingHandledChanged));

        public static Popup GetClosePopupWhenMouseLeftButtonUpIncludingHandled(UIElement target)
        {
            return (Popup)target.GetValue(ClosePopupWhenMouseLeftButtonUpIncludingHandledProperty);
        }

        public static void SetClosePopupWhenMouseLeftButtonUpIncludingHandled(UIElement target, Popup value)
        {
            target.SetValue(ClosePopupWhenMouseLeftButtonUpIncludingHandledProperty, value);
        }

        private static void OnClosePopupWhenMouseLeftButtonUpIncludingHandledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as UIElement;

            // Removing before adding keeps one subscription. The removal matches even when nothing
            // was added yet.
            element.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ClosePopupWhenMouseLeftButtonUpIncludingHandled_MouseLeftButtonUp));

            if (e.NewValue != null)
            {
                element.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ClosePopupWhenMouseLeftButtonUpIncludingHandled_MouseLeftButtonUp), true);
            }
        }

        /// <summary>
        /// Any left-button release inside the element whose OriginalSource is a UIElement closes
        /// the popup stored on sender. Releases whose original source is not a UIElement are
        /// ignored.
        /// </summary>
        private static void ClosePopupWhenMouseLeftButtonUpIncludingHandled_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource as UIElement == null)
                return;

            var popup = GetClosePopupWhenMouseLeftButtonUpIncludingHandled(sender as UIElement);
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        public static readonly DependencyProperty ClosePopupWhenEnterKeyDownedProperty =
            DependencyProperty.RegisterAttached("ClosePopupWhenEnterKeyDowned",
                typeof(Popup), typeof(UIElementBehavior),
                new UIPropertyMetadata(OnClosePopupWhenEnterKeyDownedChanged));

        public static Popup GetClosePopupWhenEnterKeyDowned(UIElement target)
        {
            return (Popup)target.GetValue(ClosePopupWhenEnterKeyDownedProperty);
        }

        public static void SetClosePopupWhenEnterKeyDowned(UIElement target, Popup value)
        {
            target.SetValue(ClosePopupWhenEnterKeyDownedProperty, value);
        }

        private static void OnClosePopupWhenEnterKeyDownedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as UIElement;

            element.KeyDown -= ClosePopupWhenEnterKeyDowned_KeyDown;

            if (e.NewValue != null)
            {
                element.KeyDown += ClosePopupWhenEnterKeyDowned_KeyDown;
            }
        }

        /// <summary>
        /// Unlike the command handlers, the popup is read from sender rather than Source. Only a
        /// Return whose Source and OriginalSource are the same UIElement closes it.
        /// </summary>
        private static void ClosePopupWhenEnterKeyDowned_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource as UIElement == null)
                return;

            if (e.Source != e.OriginalSource)
                return;

            if (e.Key != Key.Return)
                return;

            var popup = GetClosePopupWhenEnterKeyDowned(sender as UIElement);
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Nullable target visibility, null by default. A non-null value animates Opacity toward
        /// it, and null removes any running fade.
        /// </summary>
        public static readonly DependencyProperty FadeVisibilityProperty =
            DependencyProperty.RegisterAttached("FadeVisibility", typeof(Visibility?), typeof(UIElementBehavior),
                new PropertyMetadata(null, FadeVisibility_Changed));

        public static Visibility? GetFadeVisibility(UIElement target)
        {
            return (Visibility?)target.GetValue(FadeVisibilityProperty);
        }

        public static void SetFadeVisibility(UIElement target, Visibility? value)
        {
            target.SetValue(FadeVisibilityProperty, value);
        }

        /// <summary>
        /// For Visible, Visibility is set first so the element renders during the fade-in. For
        /// Hidden or Collapsed, it stays visible while fading out and is changed only when the
        /// animation completes.
        /// </summary>
        private static void FadeVisibility_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as UIElement;
            var value = (Visibility?)e.NewValue;
            if (value == null)
            {
                // Passing null removes the clock, so Opacity falls back to its non-animated base
                // value.
                element.ApplyAnimationClock(UIElement.OpacityProperty, null);
            }
            else if (value == Visibility.Visible)
            {
                element.Visibility = value.Value;

                // The clock comes from the application-level resource, which must be a
                // DoubleAnimation or the cast throws.
                var clock = ((DoubleAnimation)Application.Current.Resources["TransparentToOpaqueAnimation"]).CreateClock();
                clock.Completed += delegate
                {
                    // Skips a stale completion. For example, if Collapsed is set and then Visible
                    // before the fade-out ends, the fade-out clock sees Visible here and does not
                    // collapse the element.
                    if (value != GetFadeVisibility(element))
                        return;

                    element.Visibility = value.Value;
                    // The base Opacity is set before the clock is removed, so the element keeps
                    // its final opacity instead of snapping back to the earlier base value.
                    element.Opacity = 1;
                    element.ApplyAnimationClock(UIElement.OpacityProperty, null);
                };
                element.ApplyAnimationClock(UIElement.OpacityProperty, clock);
            }
            else
            {
                // Opacity here is the effective, possibly animated value. At 0 the element is
                // already transparent, so it is hidden at once with no animation.
                if (element.Opacity == 0)
                {
                    element.Visibility = value.Value;
                    return;
                }

                var clock = ((DoubleAnimation)Application.Current.Resources["OpaqueToTransparentAnimation"]).CreateClock();
                clock.Completed += delegate
                {
                    if (value != GetFadeVisibility(element))
                        return;

                    element.Visibility = value.Value;
                    // Fixes the base at 0 so removing the clock leaves the element transparent.
                    element.Opacity = 0;
                    element.ApplyAnimationClock(UIElement.OpacityProperty, null);
                };
                element.ApplyAnimationClock(UIElement.OpacityProperty, clock);
            }
        }
    }
}
