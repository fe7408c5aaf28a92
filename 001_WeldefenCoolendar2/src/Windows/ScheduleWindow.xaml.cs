/*
 * Shows the schedule window, hides header controls as the window gets narrower, and turns
 * mouse-wheel turns in week or month view into moves to the previous or next period. SizeChanged
 * recomputes three read-only visibility properties from ActualWidth. Each wheel step that moves
 * the view also detaches the wheel handler. It then starts a delayed action, built once in the
 * constructor, that attaches the handler again, so a fast spin of the wheel gives one move instead
 * of many.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// Interaction logic for ScheduleWindow.xaml
    /// </summary>
    public partial class ScheduleWindow : VersatileWindow, IPersistableWindow
    {
        #region [...]

        /// <summary>
        /// Created once in the constructor and reused on every handled wheel event; its action
        /// re-attaches ClientArea_MouseWheel after the delay of 300 given to DelayedAction.
        /// </summary>
        private DelayedAction attachMouseWheelEventHandlerDelayedAction;

        public ScheduleWindow()
        {
            this.InitializeComponent();
            this.SizeChanged += ScheduleWindow_SizeChanged;
            this.clientArea.MouseWheel += this.ClientArea_MouseWheel;
            // The handler is removed before it is added, so there is only ever one subscription,
            // even if this runs while the handler is still attached; otherwise one notch could
            // move the view twice.
            this.attachMouseWheelEventHandlerDelayedAction = new DelayedAction(() =>
            {
                this.clientArea.MouseWheel -= this.ClientArea_MouseWheel;
                this.clientArea.MouseWheel += this.ClientArea_MouseWheel;
            }, DispatcherPriority.Normal, this.Dispatcher, 300);
        }

        private void ScheduleWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each control has its own width limit, so they disappear one by one as the window
            // narrows: the icon at 880 or less, then search at 800, then tabs at 750. At width
            // 820, tabs and search stay visible and the icon is hidden.
            this.IsTabVisible = this.ActualWidth > 750;
            this.IsLeftTopIconButtonVisible = this.ActualWidth > 880;
            this.IsSearchTextBoxVisible = this.ActualWidth > 800;
        }

        private void ClientArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scheduleWindowViewModel = this.DataContext as ScheduleWindowViewModel;
            if (scheduleWindowViewModel == null)
            {
                return;
            }

            // In other view modes the event is left unhandled, so normal scrolling still happens.
            if (!scheduleWindowViewModel.IsWeekOrMonthViewMode)
            {
                return;
            }

            // A positive Delta moves to the previous period; zero or negative moves to the next.
            if (e.Delta > 0)
            {
                // The async calls are not awaited, so the handler returns before the move
                // finishes.
                scheduleWindowViewModel.MovePreviousAsync();
            }
            else
            {
                scheduleWindowViewModel.MoveNextAsync();
            }

            // Handled stops the event from going further. The handler is detached until the
            // delayed action attaches it again, so wheel events in between are ignored.
            e.Handled = true;
            this.clientArea.MouseWheel -= this.ClientArea_MouseWheel;
            this.attachMouseWheelEventHandlerDelayedAction.OverrideNRun();
        }

        #endregion [. . .]

        #region Tab/Control Visibility while resizing the winodw

        /// <summary>
        /// The setter is private and is written only from SizeChanged. The metadata default of true
        /// keeps the control visible before the first size change.
        /// </summary>
        public bool IsTabVisible
        {
            get { return (bool)GetValue(IsTabVisibleProperty); }
            private set { SetValue(IsTabVisiblePropertyKey, value); }
        }

        /// <summary>
        /// The key is private, so only this class can change the value; XAML can only read it
        /// through IsTabVisibleProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsTabVisiblePropertyKey =
          DependencyProperty.RegisterReadOnly("IsTabVisible", typeof(bool), typeof(ScheduleWindow),
              new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsTabVisibleProperty = IsTabVisiblePropertyKey.DependencyProperty;

        public bool IsLeftTopIconButtonVisible
        {
            get { return (bool)GetValue(IsLeftTopIconButtonVisibleProperty); }
            private set { SetValue(IsLeftTopIconButtonVisiblePropertyKey, value); }
        }

        private static readonly DependencyPropertyKey IsLeftTopIconButtonVisiblePropertyKey =
          DependencyProperty.RegisterReadOnly("IsLeftTopIconButtonVisible", typeof(bool), typeof(ScheduleWindow),
              new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsLeftTopIconButtonVisibleProperty = IsLeftTopIconButtonVisiblePropertyKey.DependencyProperty;

        public bool IsSearchTextBoxVisible
        {
            get { return (bool)GetValue(IsSearchTextBoxVisibleProperty); }
            private set { SetValue(IsSearchTextBoxVisiblePropertyKey, value); }
        }

        private static readonly DependencyPropertyKey IsSearchTextBoxVisiblePropertyKey =
          DependencyProperty.RegisterReadOnly("IsSearchTextBoxVisible", typeof(bool), typeof(ScheduleWindow),
              new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsSearchTextBoxVisibleProperty = IsSearchTextBoxVisiblePropertyKey.DependencyProperty;

        #endregion Tab/Control Visibility while resizing the winodw

        #region Support IPersistableWindow Interface

        /// <summary>
        /// Explicit interface members pass through to the window's own RestoreBounds and Opacity.
        /// </summary>
        Rect IPersistableWindow.RestoreBounds
        {
            get
            {
                return this.RestoreBounds;
            }
        }

        double IPersistableWindow.Opacity
        {
            get
            {
                return this.Opacity;
            }
            set
            {
                this.Opacity = value;
            }
        }

        #endregion Support IPersistableWindow Interface
    }
}
