/*
 * Code-behind for the tile layout of the date-grouped schedule view, with the same behaviour as
 * ListScheduleListView: a resize flag, double-click to add a schedule on a group's date,
 * double-click to edit a schedule or task, and move or copy drag-and-drop between date groups.
 * Group names are resolved through ListScheduleListView's public static helpers. It differs from
 * the list view in that a press on a HyperlinkedText never starts a drag, and the drop feedback
 * comes from GetListScheduleTileVisualFeedbackCore.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Shapes;
using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.Properties;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// Interaction logic for ListScheduleTileView.xaml
    /// </summary>
    public partial class ListScheduleTileView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered without metadata, so the property defaults to false until the first resize.
        /// </summary>
        public static readonly DependencyProperty IsInSizeChangingProperty =
            DependencyProperty.Register("IsInSizeChanging", typeof(bool), typeof(ListScheduleTileView));

        public bool IsInSizeChanging
        {
            get { return (bool)GetValue(IsInSizeChangingProperty); }
            set { SetValue(IsInSizeChangingProperty, value); }
        }

        /// <summary>
        /// The advisors are attached per instance through DragDropManager's attached properties, so
        /// their stored drag state is never shared.
        /// </summary>
        public ListScheduleTileView()
        {
            InitializeComponent();

            SizeChanged += ListScheduleTileView_SizeChanged;
            SetValue(DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor());
            SetValue(DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
        }

        #region event handling

        /// <summary>
        /// Created on the first resize and then reused for every later resize.
        /// </summary>
        private DelayedAction setIsInSizeChangingDelayedAction;

        /// <summary>
        /// Each resize sets the flag to true and passes the reset to false to OverrideNRun on the
        /// shared DelayedAction.
        /// </summary>
        private void ListScheduleTileView_SizeChanged(object sender, SizeChangedEventArgs e)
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
            // Reuses the list view's static lookup, so a group is found the same way in both
            // layouts.
            var groupName = ListScheduleListView.FindGroupNameFromMousePointer(listBox);
            if (groupName == null)
            {
                return;
            }

            // The add only happens on a double or triple click over a group, and only when the
            // DataContext is a ListScheduleViewModel.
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
        /// The direct cast requires a ListScheduleScheduleViewModel DataContext; any other type
        /// throws.
        /// </summary>
        private void ListScheduleTileSchedule_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ClickCount > 1)
            {
                var scheduleViewModel = (ListScheduleScheduleViewModel)((FrameworkElement)sender).DataContext;
                scheduleViewModel.Edit();
            }
        }

        /// <summary>
        /// Works like the schedule handler but expects a ListScheduleTaskViewModel DataContext.
        /// </summary>
        private void ListScheduleTileTask_MouseDown(object sender, MouseButtonEventArgs e)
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
        /// GetDataObject depends on draggedItemContext, which only a successful IsDraggable call
        /// sets.
        /// </summary>
        private class DragSourceAdvisor : UIHelper.DragSourceAdvisorBase
        {
            private SchedulableItemDragContext draggedItemContext;

            public override DragDropEffects SupportedEffects
            {
                get { return DragDropEffects.Move | DragDropEffects.Copy; }
            }

            public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (!base.IsDraggable(dragElt, e))
                {
                    return false;
                }

                // A press on hyperlinked text inside an item must not start a drag, so the drag is
                // refused whenever a HyperlinkedText is found under the mouse.
                var hyperlink = SourceUI.FindVisual(Mouse.GetPosition(SourceUI), typeof(HyperlinkedText), typeof(SelectByMouseUpListBoxItem)) as HyperlinkedText;
                if (hyperlink != null)
                {
                    return false;
                }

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

                // A selected item is draggable only if the selection holds at least one schedule
                // or task. An unselected item must itself be one.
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
                // The pressed item and the full item list are combined into the context that
                // GetDataObject will hand out.
                draggedItemContext = SchedulableItemDragContext.ToSchedulableItemDragContext(childContext, listBoxViewModel.SchedulableItemViewModels);
                return true;
            }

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
            /// Filled by IsValidDataObject and consumed by OnDropCompletedCore; the drop uses the
            /// date from the most recent successful validation.
            /// </summary>
            private DateTime targetDate;

            public override bool IsValidDataObject(DragEventArgs e)
            {
                if (0 == (e.Effects & (DragDropEffects.Move | DragDropEffects.Copy)))
                    return false;
                // When both Move and Copy are offered, the move path is chosen.
                var moveOperation = e.Effects.HasFlag(DragDropEffects.Move);

                var listBox = (FrameworkElement)TargetUI;
                var listBoxViewModel = listBox.DataContext as ListScheduleViewModel;
                if (listBoxViewModel == null)
                {
                    return false;
                }

                var dragContext = e.Data.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
                // Everything below runs only when the data carries a SchedulableItemDragContext;
                // otherwise the final return false applies.
                if (dragContext != null)
                {
                    if (dragContext.IsFromTheSameProcess == false)
                        return false;

                    // Without a GroupItem under the pointer, for example over empty space, there
                    // is no date, so the drop is refused.
                    var groupItem = TargetUI.FindVisual(e.GetPosition(TargetUI), new[] { typeof(GroupItem) }, new[] { typeof(SelectByMouseUpListBox), typeof(ListScheduleTileView) }) as GroupItem;
                    if (groupItem == null)
                        return false;

                    // Borrows the list view's reflection-based lookup, which returns null for
                    // groups whose Name is not a GroupName.
                    var groupName = ListScheduleListView.GetGroupNameFromGroupItem(groupItem);
                    if (groupName == null)
                        return false;

                    targetDate = groupName.Date;

                    if (moveOperation)
                    {
                        return UIHelper.CanMoveSchedulableItem(Dispatcher.CurrentDispatcher, targetDate, dragContext);
                    }
                    else
                    {
                        return UIHelper.CanCopySchedulableItem(Dispatcher.CurrentDispatcher, targetDate, dragContext);
                    }
                }
                // Reached only when the data holds no drag context.
                return false;
            }

            protected override void OnDropCompletedCore(DragEventArgs e)
            {
                var moveOperation = e.Effects.HasFlag(DragDropEffects.Move);
                // Reset so that the source sees None unless the move or copy below succeeds.
                e.Effects = DragDropEffects.None;

                var dragContext = e.Data.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
                if (dragContext != null)
                {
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
            }

            /// <summary>
            /// Prefers the tile-specific feedback and falls back to the base feedback when that
            /// returns null.
            /// </summary>
            protected override UIElement GetVisualFeedbackCore(IDataObject dataObject)
            {
                var visualfeedback = GetListScheduleTileVisualFeedbackCore(dataObject);
                if (visualfeedback != null)
                    return visualfeedback;
                return base.GetVisualFeedbackCore(dataObject);
            }
        }
        #endregion
    }
}
