/*
 * Code-behind for a date-grouped list of schedules and tasks: resizing raises IsInSizeChanging, a
 * double-click on a group header adds a schedule on that group's date, and a double-click on a
 * schedule or task opens it for editing. The constructor attaches two nested advisors so that
 * items can be dragged onto other date groups, either moved or copied. The drag source packs a
 * SchedulableItemDragContext into a DataObject. The drop target reads that context back, turns the
 * GroupItem under the pointer into a date, asks UIHelper whether the move or copy is allowed, and
 * carries it out on drop. The public static group-name helpers are also called by
 * ListScheduleTileView.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.Properties;
using System.Windows.Threading;
using System.Reflection;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// Interaction logic for ListScheduleListView.xaml
    /// </summary>
    public partial class ListScheduleListView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered without metadata, so the property defaults to false until the first resize.
        /// </summary>
        public static readonly DependencyProperty IsInSizeChangingProperty =
            DependencyProperty.Register("IsInSizeChanging", typeof(bool), typeof(ListScheduleListView));

        public bool IsInSizeChanging
        {
            get { return (bool)GetValue(IsInSizeChangingProperty); }
            set { SetValue(IsInSizeChangingProperty, value); }
        }

        /// <summary>
        /// Each view instance gets its own advisor pair through FluidKit's DragDropManager attached
        /// properties, so drag state stored in the advisors is never shared between views.
        /// </summary>
        public ListScheduleListView()
        {
            InitializeComponent();

            SizeChanged += ListScheduleListView_SizeChanged;
            SetValue(DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor());
            SetValue(DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
        }

        /// <summary>
        /// Reads the group's Name property by reflection instead of casting the DataContext to a
        /// fixed type. It returns null when there is no DataContext, when the DataContext has no
        /// Name property, or when Name is not a ListScheduleGroupDescription.GroupName.
        /// </summary>
        public static ListScheduleGroupDescription.GroupName GetGroupNameFromGroupItem(GroupItem groupItem)
        {
            if (groupItem.DataContext == null)
            {
                return null;
            }
            var propertyInfo = groupItem.DataContext.GetType().GetProperty("Name");
            if (propertyInfo == null)
            {
                return null;
            }
            return propertyInfo.GetValue(groupItem.DataContext, null) as ListScheduleGroupDescription.GroupName;
        }

        /// <summary>
        /// Looks for a GroupItem at the current mouse position, with SelectByMouseUpListBox passed
        /// as the second type argument to FindVisual; returns null when no GroupItem is found
        /// there.
        /// </summary>
        public static ListScheduleGroupDescription.GroupName FindGroupNameFromMousePointer(SelectByMouseUpListBox listBox)
        {
            var groupItem = listBox.FindVisual(Mouse.GetPosition(listBox), typeof(GroupItem), typeof(SelectByMouseUpListBox)) as GroupItem;
            if (groupItem == null)
            {
                return null;
            }
            return GetGroupNameFromGroupItem(groupItem);
        }
        #region event handling

        /// <summary>
        /// Created on the first resize and reused afterwards, so every later resize goes through
        /// the same DelayedAction instance.
        /// </summary>
        private DelayedAction setIsInSizeChangingDelayedAction;

        /// <summary>
        /// The flag is set to true at once on every size change, and resetting it to false is
        /// handed to OverrideNRun on the shared DelayedAction.
        /// </summary>
        private void ListScheduleListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (setIsInSizeChangingDelayedAction == null)
            {
                setIsInSizeChangingDelayedAction = new DelayedAction(Dispatcher, 200);
            }
            IsInSizeChanging = true;
            setIsInSizeChangingDelayedAction.OverrideNRun(() => { IsInSizeChanging = false; });
        }

        // 마우스 아래의 GroupItem의 Header를 더블 클릭했을 경우 해당 GroupItem의 날짜로 일정을 추가한다.
        private void SelectByMouseUpListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = (SelectByMouseUpListBox)sender;
            var groupName = FindGroupNameFromMousePointer(listBox);
            if (groupName == null)
            {
                return;
            }

            // The group lookup above runs on every left press, but only a press with ClickCount
            // above 1 (a double or triple click) adds a schedule; a DataContext that is not a
            // ListScheduleViewModel is ignored.
            if (e.ClickCount > 1)
            {
                var viewModelAsListScheduleViewModel = DataContext as ListScheduleViewModel;
                if (viewModelAsListScheduleViewModel != null)
                {
                    viewModelAsListScheduleViewModel.AddSchedule(groupName.Date);
                }
            }
        }

        /// <summary>
        /// The DataContext is cast directly, so this handler must only be attached to elements
        /// bound to a ListScheduleScheduleViewModel; any other type throws InvalidCastException.
        /// </summary>
        private void ListScheduleListSchedule_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount > 1)
            {
                var scheduleViewModel = (ListScheduleScheduleViewModel)((FrameworkElement)sender).DataContext;
                scheduleViewModel.Edit();
            }
        }

        /// <summary>
        /// Same double-click rule as the schedule handler, but the DataContext must be a
        /// ListScheduleTaskViewModel.
        /// </summary>
        private void ListScheduleListTask_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount > 1)
            {
                var taskViewModel = (ListScheduleTaskViewModel)((FrameworkElement)sender).DataContext;
                taskViewModel.Edit();
            }
        }
        #endregion event handling

        #region DragSourceAdvisor for Move & Copy dragging
        /// <summary>
        /// IsDraggable must succeed before GetDataObject is called, because it is the only place
        /// that fills draggedItemContext.
        /// </summary>
        private class DragSourceAdvisor : UIHelper.DragSourceAdvisorBase
        {
            private SchedulableItemDragContext draggedItemContext;

            public override DragDropEffects SupportedEffects
            {
                get { return DragDropEffects.Move | DragDropEffects.Copy; }
            }

            /// <summary>
            /// Returns false when the base check fails, when the source has no
            /// ListScheduleViewModel, or when no item view model lies under the mouse.
            /// </summary>
            public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (!base.IsDraggable(dragElt, e))
                {
                    return false;
                }

                // SourceUI is assumed to be a FrameworkElement; its DataContext supplies the full
                // item list used below.
                var listBox = (FrameworkElement)SourceUI;
                var listBoxViewModel = listBox.DataContext as ListScheduleViewModel;
                if (listBoxViewModel == null)
                {
                    return false;
                }

                var draggedListBoxItem = listBox.FindListBoxItem(Mouse.GetPosition(listBox));
                if (draggedListBoxItem == null) return false;
                var childContext = draggedListBoxItem.DataContext as SchedulableItemViewModel;
                if (childContext == null)
                    return false;
                
                // A selected item may be dragged only if the selection contains at least one
                // schedule or task. An unselected item must itself be a schedule or task.
                if (childContext.IsSelected)
                {
                    // 선택된 일정 / 할일을 드래그하려고 하고, 선택된 일정 (include task)가 하나도 없는 경우
                    if (!listBoxViewModel.SchedulableItemViewModels.Any(p => p.IsSelected && (p.IsSchedule || p.IsTask)))
                        return false;
                }
                else
                {
                    // 일정이나 할일이 아닌 항목을 드래그 하고자 하는 경우
                    if (!childContext.IsSchedule && !childContext.IsTask)
                        return false;
                }
                // Both the pressed item and the whole item list are passed in, and the result is
                // kept for GetDataObject.
                draggedItemContext = SchedulableItemDragContext.ToSchedulableItemDragContext(childContext, listBoxViewModel.SchedulableItemViewModels);
                return true;
            }

            /// <summary>
            /// Stored under SchedulableItemDragContext.Format, the same key the drop targets read
            /// back.
            /// </summary>
            public override DataObject GetDataObject(UIElement draggedElt)
            {
                return new DataObject(SchedulableItemDragContext.Format, draggedItemContext);
            }
        }
        #endregion

        #region DropTargetAdvisor for Move & Copy dragging

        // ListBox와 ListBoxItem은 Panel (ItemsPanel) 내부의 각 DataBinding된 UIElement들이므로
        // 각각의 ListBoxItem요소 위에 UIElement가 존재하지 못한다.
        // 따라서 ControlTemplate을 작성하여 원하는 Grid나, Rectangle Element를 ListBoxItem앞으로 포지션 할 수 있다.
        // 그 포지션을 이용해 ListBoxItem 혹은 ListBox가 Drop안되도록 처리할 수 있다.
        // 하지만, 아래와 같은 경우
        //          - Header가 있는 ListBox위에 ListBoxItem, 
        //          - ScrollBar, 
        //          - 빈 공간, 
        // 들은 DropPosition계산을 나눠서 해야 해 어려움이 많다. 그렇기 때문에 GetVisualFeedbackCore를 이용한다.

        private class DropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            /// <summary>
            /// Set as a side effect of IsValidDataObject and read later by OnDropCompletedCore, so
            /// a drop relies on the date from the last successful validation.
            /// </summary>
            private DateTime targetDate;

            public override bool IsValidDataObject(DragEventArgs e)
            {
                // Rejects the drag when neither Move nor Copy is offered.
                if (0 == (e.Effects & (DragDropEffects.Move | DragDropEffects.Copy)))
                    return false;
                // Move takes precedence: with Effects = Move|Copy this is true and the move path
                // is taken.
                var moveOperation = e.Effects.HasFlag(DragDropEffects.Move);

                var listBox = (FrameworkElement)TargetUI;
                var listBoxViewModel = listBox.DataContext as ListScheduleViewModel;
                if (listBoxViewModel == null)
                {
                    return false;
                }

                var dragContext = e.Data.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
                if (dragContext == null)
                    return false;

                // Contexts that come from another process are rejected.
                if (dragContext.IsFromTheSameProcess == false)
                    return false;

                // Looks for the GroupItem under the pointer, passing SelectByMouseUpListBox and
                // ListScheduleTileView as the second type list. Empty space or a scrollbar yields
                // no group, so the drop is refused.
                var groupItem = TargetUI.FindVisual(e.GetPosition(TargetUI), new[] { typeof(GroupItem) }, new[] { typeof(SelectByMouseUpListBox), typeof(ListScheduleTileView) }) as GroupItem;
                if (groupItem == null)
                    return false;

                var groupName = GetGroupNameFromGroupItem(groupItem);
                if (groupName == null)
                    return false;

                targetDate = groupName.Date;

                // UIHelper decides whether the items can go to targetDate; the check runs on the
                // current thread's dispatcher.
                if (moveOperation)
                {
                    return UIHelper.CanMoveSchedulableItem(Dispatcher.CurrentDispatcher, targetDate, dragContext);
                }
                else
                {
                    return UIHelper.CanCopySchedulableItem(Dispatcher.CurrentDispatcher, targetDate, dragContext);
                }

            }

            protected override void OnDropCompletedCore(DragEventArgs e)
            {
                var moveOperation = e.Effects.HasFlag(DragDropEffects.Move);
                // Cleared first so that a missing context or a failed move or copy reports None to
                // the drag source.
                e.Effects = DragDropEffects.None;

                var dragContext = e.Data.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
                if (dragContext == null)
                    return;

                if (moveOperation)
                {
                    if (UIHelper.MoveSchedulableItem(Dispatcher.CurrentDispatcher, targetDate, dragContext))
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                }
                else
                {
                    if (UIHelper.CopySchedulableItem(Dispatcher.CurrentDispatcher, targetDate, dragContext))
                    {
                        e.Effects = DragDropEffects.Copy;
                    }
                }
            }

            /// <summary>
            /// Uses the list-specific feedback from the base class and falls back to the default
            /// feedback when it returns null.
            /// </summary>
            protected override UIElement GetVisualFeedbackCore(IDataObject dataObject)
            {
                var visualfeedback = GetListScheduleListVisualFeedbackCore(dataObject);
                if (visualfeedback != null)
                    return visualfeedback;
                return base.GetVisualFeedbackCore(dataObject);
            }
        }
        #endregion
    }
}
