/*
 * Code-behind that turns a left mouse press on a schedule or task item into a call to that item's
 * own Edit method. Each handler reads the item from the clicked element's DataContext, so the
 * markup must bind schedule and task items to the matching view-model types.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// Interaction logic for RemindBalloonView.xaml
    /// </summary>
    public partial class RemindBalloonView : UserControl
    {
        public RemindBalloonView()
        {
            InitializeComponent();
        }


        private void RemindBalloonSchedule_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // If the DataContext is of another type, this cast throws InvalidCastException.
                var remindBalloonScheduleViewModel = (RemindBalloonScheduleViewModel)((FrameworkElement)sender).DataContext;
                remindBalloonScheduleViewModel.Edit();
                // Marking the press handled stops it from bubbling on to parent elements.
                e.Handled = true;
            }
        }


        private void RemindBalloonTask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var remindBalloonTaskViewModel = (RemindBalloonTaskViewModel)((FrameworkElement)sender).DataContext;
                remindBalloonTaskViewModel.Edit();
                e.Handled = true;
            }
        }
    }
}
