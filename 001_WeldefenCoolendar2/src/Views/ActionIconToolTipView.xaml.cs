/*
 * Handles mouse presses on schedule and task reminder items in this tooltip view: a left-button
 * press asks the item's view model to edit it and marks the event handled, while other buttons
 * pass through untouched.
 */
using System.Windows;
using System.Windows.Input;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// ActionIconToolTipView.xaml 的交互逻辑
    /// </summary>
    public partial class ActionIconToolTipView
    {
        #region Constructors

        public ActionIconToolTipView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private Methods

        private void RemindBalloonSchedule_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ( e.ChangedButton == MouseButton.Left )
            {
                // The cast throws if the sender's DataContext is not a
                // RemindBalloonScheduleViewModel.
                var vm = (RemindBalloonScheduleViewModel)((FrameworkElement)sender).DataContext;
                vm.Edit();
                // Handling the event keeps it from routing on to parent elements.
                e.Handled = true;
            }
        }

        private void RemindBalloonTask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ( e.ChangedButton == MouseButton.Left )
            {
                var vm = (RemindBalloonTaskViewModel)((FrameworkElement)sender).DataContext;
                vm.Edit();
                e.Handled = true;
            }
        }

        #endregion
    }
}
