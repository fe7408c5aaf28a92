/*
 * Code-behind for a reminder settings control. A left double-click on a timing item passes that
 * item to the control's own view model for editing. Four buttons each open a separate window
 * through static App methods. Both casts assume the markup binds the item and the control to the
 * matching view-model types.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// Interaction logic for RemindConfigView.xaml
    /// </summary>
    public partial class RemindConfigView : UserControl
    {
        public RemindConfigView()
        {
            InitializeComponent();
        }


        private void RemindTimingListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above one limits this to double or repeated clicks, so a single click
            // falls through unhandled.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount > 1)
            {
                var remindTimingListItemViewModel = (RemindTimingViewModel)((FrameworkElement)sender).DataContext;
                var remindConfigViewModel = (RemindConfigViewModel)DataContext;
                remindConfigViewModel.EditRemindTiming(remindTimingListItemViewModel);
                e.Handled = true;
            }
        }


        private void AddCalendarButton_Click(object sender, RoutedEventArgs e)
        {
            App.OpenCalendarEditorWindowAsync();
        }


        private void CalendarManagementButton_Click(object sender, RoutedEventArgs e)
        {
            App.OpenCalendarManagementWindowAsync();
        }


        private void AddTaskButton_Click(object sender, RoutedEventArgs e)
        {
            App.OpenTaskEditorWindowAsync();
        }


        private void TaskManagementButton_Click(object sender, RoutedEventArgs e)
        {
            App.OpenTaskManagementWindowAsync();
        }
    }
}
