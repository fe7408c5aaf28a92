using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.Views;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// The questions and drag-and-drop actions on schedules and tasks that the schedule views share.
    /// </summary>
    public static partial class UIHelper
    {
        /// <summary>
        /// Asks whether to copy, move or delete the given numbers of schedules and tasks; the text
        /// names only the kinds that are present. Returns OK when the user agrees.
        /// </summary>
        public static MessageBoxResult AskActionForSchedulesNTasks(AskActionForSchedulesNTasksType type, int scheduleCount, int taskCount)
        {
            string schedulesFormat, tasksFormat, bothFormat;
            switch (type)
            {
                case AskActionForSchedulesNTasksType.Copy:
                    schedulesFormat = Properties.Resources.UIHelper_S_DoYouWantToCopyTheNSchedules;
                    tasksFormat = Properties.Resources.UIHelper_S_DoYouWantToCopyTheNTasks;
                    bothFormat = Properties.Resources.UIHelper_S_DoYouWantToCopyTheNSchedulesNTheNTasks;
                    break;

                case AskActionForSchedulesNTasksType.Move:
                    schedulesFormat = Properties.Resources.UIHelper_S_DoYouWantToMoveTheNSchedules;
                    tasksFormat = Properties.Resources.UIHelper_S_DoYouWantToMoveTheNTasks;
                    bothFormat = Properties.Resources.UIHelper_S_DoYouWantToMoveTheNSchedulesNTheNTasks;
                    break;

                case AskActionForSchedulesNTasksType.Delete:
                    schedulesFormat = Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNSchedules;
                    tasksFormat = Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNTasks;
                    bothFormat = Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNSchedulesNTheNTasks;
                    break;

                default:
                    throw new ArgumentException(String.Format("The {0} '{1}' is not known.", "AskActionForSchedulesNTasksType", type));
            }

            string message;
            if (taskCount == 0)
                message = String.Format(schedulesFormat, scheduleCount);
            else if (scheduleCount == 0)
                message = String.Format(tasksFormat, taskCount);
            else
                message = String.Format(bothFormat, scheduleCount, taskCount);

            // Deleting defaults to Cancel so that Enter does not remove anything by accident.
            return AskOkCancel(message, type == AskActionForSchedulesNTasksType.Delete ? MessageBoxResult.Cancel : MessageBoxResult.OK);
        }

        /// <summary>
        /// Whether the dragged schedules and tasks can be moved to the day; the rule is the week
        /// view's for a day cell (not the anniversary row).
        /// </summary>
        public static bool CanMoveSchedulableItem(Dispatcher dispatcher, DateTime targetDate, SchedulableItemDragContext dragContext)
        {
            return WeekScheduleView.DropTargetAdvisor.CanMoveItem(dispatcher, targetDate, false, dragContext);
        }

        /// <summary>
        /// Asks, then moves the dragged schedules and tasks to the day through the engine. Returns
        /// true once the requests are sent.
        /// </summary>
        public static bool MoveSchedulableItem(Dispatcher dispatcher, DateTime targetDate, SchedulableItemDragContext dragContext)
        {
            return WeekScheduleView.DropTargetAdvisor.MoveItem(dispatcher, targetDate, false, dragContext);
        }

        public static bool CanCopySchedulableItem(Dispatcher dispatcher, DateTime targetDate, SchedulableItemDragContext dragContext)
        {
            return WeekScheduleView.DropTargetAdvisor.CanCopyItem(dispatcher, targetDate, false, dragContext);
        }

        /// <summary>
        /// Asks, then copies the dragged schedules and tasks to the day through the engine. Returns
        /// true once the copy is under way.
        /// </summary>
        public static bool CopySchedulableItem(Dispatcher dispatcher, DateTime targetDate, SchedulableItemDragContext dragContext)
        {
            return WeekScheduleView.DropTargetAdvisor.CopyItem(dispatcher, targetDate, false, dragContext);
        }

        public abstract partial class DropTargetAdvisorBase
        {
            protected UIElement GetWeekScheduleVisualFeedbackCore(IDataObject dataObject)
            {
                return CreateSchedulableItemVisualFeedback(dataObject);
            }

            protected UIElement GetListScheduleListVisualFeedbackCore(IDataObject dataObject)
            {
                return CreateSchedulableItemVisualFeedback(dataObject);
            }

            protected UIElement GetListScheduleTileVisualFeedbackCore(IDataObject dataObject)
            {
                return CreateSchedulableItemVisualFeedback(dataObject);
            }

            /// <summary>
            /// A box listing the names of the dragged schedules and tasks; null when the data holds
            /// no schedules or tasks of this process.
            /// </summary>
            private static UIElement CreateSchedulableItemVisualFeedback(IDataObject dataObject)
            {
                var dragContext = dataObject.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
                if (dragContext == null || !dragContext.IsFromTheSameProcess)
                    return null;

                var names = dragContext.ScheduleInfos.Select(p => p.Schedule.Name)
                    .Concat(dragContext.Tasks.Select(p => p.Content));

                return new Border
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    Background = SystemColors.WindowBrush,
                    Padding = new Thickness(4, 2, 4, 2),
                    Opacity = 0.8,
                    IsHitTestVisible = false,
                    Child = new TextBlock { Text = String.Join(Environment.NewLine, names) },
                };
            }
        }
    }
}
