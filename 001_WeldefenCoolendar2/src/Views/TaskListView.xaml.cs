/*
 * Shows tasks as a list that can be dragged out as task payloads and opens a task for editing on a
 * repeated click. It also exposes a UseSmartWrapPanel switch that defaults to true. The drag
 * source's IsDraggable checks that the DataContext is a TaskListViewModel and that the pointer is
 * over a ListBoxItem bound to a TaskListItemViewModel, storing that task and whether its item was
 * selected. GetDataObject then sends either every selected task or only the pressed one inside a
 * SchedulableItemDragContext with no schedules. Drops onto the list are always refused.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// TaskListView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TaskListView : UserControl
    {
        public TaskListView()
        {
            InitializeComponent();

            this.SetValue(FluidKit.Helpers.DragDrop.DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor());
            this.SetValue(FluidKit.Helpers.DragDrop.DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
        }

        public bool UseSmartWrapPanel
        {
            get { return (bool)this.GetValue(UseSmartWrapPanelProperty); }
            set { this.SetValue(UseSmartWrapPanelProperty, value); }
        }

        /// <summary>
        /// Registered with a default of true, so a view that never sets the property reads true
        /// through the wrapper.
        /// </summary>
        public static readonly DependencyProperty UseSmartWrapPanelProperty =
            DependencyProperty.Register("UseSmartWrapPanel", typeof(bool), typeof(TaskListView), new FrameworkPropertyMetadata(true));

        private void TaskListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any ClickCount above one triggers this, so a triple click calls Edit twice, once for
            // the second press and once for the third.
            if (e.ClickCount > 1)
            {
                TaskListItemViewModel viewModel = ((FrameworkElement)sender).DataContext as TaskListItemViewModel;

                // viewModel is not null-checked; this handler expects to be wired only to elements
                // bound to a TaskListItemViewModel.
                viewModel.Edit();
            }
        }

        private class DragSourceAdvisor : UIHelper.DragSourceAdvisorBase
        {
            public override DragDropEffects SupportedEffects
            {
                get { return DragDropEffects.Copy | DragDropEffects.Move; }
            }

            public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (base.IsDraggable(dragElt, e) == false)
                {
                    return false;
                }

                TaskListViewModel taskListViewModel = ((FrameworkElement)this.SourceUI).DataContext as TaskListViewModel;

                if (taskListViewModel == null)
                {
                    return false;
                }

                ListBoxItem draggedListBoxItem = this.SourceUI.FindListBoxItem(Mouse.GetPosition(this.SourceUI));

                if (draggedListBoxItem == null)
                {
                    return false;
                }

                TaskListItemViewModel draggedTaskListItemViewModel = draggedListBoxItem.DataContext as TaskListItemViewModel;

                if (draggedTaskListItemViewModel == null)
                {
                    return false;
                }

                // The flag picks GetDataObject's branch: pressing a selected item drags all
                // selected tasks, while pressing an unselected item drags only its own task.
                this.isDraggedItemSelected = draggedListBoxItem.IsSelected;
                this.draggedTask = draggedTaskListItemViewModel.Task;

                return true;
            }

            public override DataObject GetDataObject(UIElement draggedElt)
            {
                Task[] tasks = null;

                if (this.isDraggedItemSelected)
                {
                    TaskListViewModel taskListViewModel = ((FrameworkElement)this.SourceUI).DataContext as TaskListViewModel;
                    // ToArray snapshots the selected items so that Count and the indexer below
                    // work on a fixed list.
                    IList<TaskListItemViewModel> selectedTaskListItemViewModels = taskListViewModel.TaskViewModels.GetSelectedItems().ToArray();

                    tasks = new Task[selectedTaskListItemViewModels.Count];

                    for (int i = 0; i < tasks.Length; i++)
                    {
                        tasks[i] = selectedTaskListItemViewModels[i].Task;
                    }
                }
                else
                {
                    tasks = new Task[] { this.draggedTask };
                }

                // Tasks travel with an empty schedule array, so a receiver of this payload finds
                // only tasks in it.
                SchedulableItemDragContext dragContext = new SchedulableItemDragContext(CoolendarCommonApi.Collections.EmptyArray<SchedulableItemDragContext.ScheduleInfo>.Value, tasks);
                return new DataObject(SchedulableItemDragContext.Format, dragContext);
            }

            private bool isDraggedItemSelected;
            private Task draggedTask;
        }

        private class DropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            public override bool IsValidDataObject(DragEventArgs e)
            {
                // Always false: nothing can be dropped onto the task list.
                return false;
            }
        }
    }
}
