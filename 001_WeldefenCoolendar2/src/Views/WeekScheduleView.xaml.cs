/*
 * Runs a week calendar view. A left press on the week box selects one day, and dragging extends
 * the selection to a contiguous range of days. A double-click, or a release over a selected
 * multi-day range, asks the view model to add a schedule. A pop-up overflow layer shows one day's
 * items laid over that day's cell. The press handler captures the mouse and attaches move, release
 * and lost-capture handlers, and the lost-capture handler removes them again and resets the
 * pressed index, so those handlers and fields make up one gesture's shared state. Two nested
 * advisors plug into the drag-drop manager: the source advisor decides what may be dragged and
 * packs a drag context, and the target advisor resolves the day and row under the pointer, then
 * moves or copies schedules and tasks after asking the user, through asynchronous engine calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.DataContracts;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;

namespace Weldefen.Coolendar2.Views
{
	/// <summary>
	/// Interaction logic for WeekScheduleView.xaml
	/// </summary>
	public partial class WeekScheduleView : UserControl
	{
		/// <summary>
		/// Registered as a dependency property so bindings and triggers can react while the control
		/// is being resized; the size handler sets it true on every change and hands the clearing
		/// to a delayed action with a 200 delay.
		/// </summary>
		public static readonly DependencyProperty IsInSizeChangingProperty = DependencyProperty.Register("IsInSizeChanging", typeof(Boolean), typeof(WeekScheduleView));

#region constructors
		public WeekScheduleView()
		{
			this.InitializeComponent();

			// MouseDown is added with handledEventsToo so the overflow layer can still close when
			// a child has already handled the press, as the day-selection handler does by setting
			// Handled.
			this.SizeChanged += new SizeChangedEventHandler(this.WeekScheduleView_SizeChanged);
			this.AddHandler(WeekScheduleView.MouseDownEvent, new MouseButtonEventHandler(this.WeekScheduleBox_MouseDown), handledEventsToo: true);

			// The source advisor keeps the overflow layer so it can read which day's list an
			// overflow item was dragged from; both advisors are attached to this whole control,
			// which becomes their SourceUI and TargetUI.
			this.SetValue(DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor(this.dayOverflowLayer));
			this.SetValue(DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
		}
#endregion constructors

#region properties
#region public Boolean IsInSizeChanging
		public Boolean IsInSizeChanging
		{
			get { return (Boolean)this.GetValue(WeekScheduleView.IsInSizeChangingProperty); }
			set { this.SetValue(WeekScheduleView.IsInSizeChangingProperty, value); }
		}
#endregion public Boolean IsInSizeChanging

#region public ICommand CloseOverflowLayerCommand
		/// <summary>
		/// Created lazily on first access; the command collapses the overflow layer rather than
		/// hiding it, so it also gives up its layout space.
		/// </summary>
		private DelegateCommand closeOverflowLayerCommand;
		public ICommand CloseOverflowLayerCommand
		{
			get
			{
				if (this.closeOverflowLayerCommand == null)
				{
					this.closeOverflowLayerCommand = new DelegateCommand(() => this.dayOverflowLayer.Visibility = System.Windows.Visibility.Collapsed);
				}

				return this.closeOverflowLayerCommand;
			}
		}
#endregion public ICommand CloseOverflowLayerCommand
#endregion properties

#region methods
		/// <summary>
		/// Returns null when the box's DataContext is not a WeekScheduleViewModel, and every caller
		/// then abandons the gesture without changing the selection.
		/// </summary>
		private static IList<WeekScheduleDayViewModel> GetWeekScheduleDayViewModels(WeekScheduleBox weekScheduleBox)
		{
			var weekScheduleViewModel = weekScheduleBox.DataContext as WeekScheduleViewModel;
			if (weekScheduleViewModel == null)
			{
				return null;
			}

			return weekScheduleViewModel.WeekScheduleDayViewModels;
		}

		/// <summary>
		/// Hit-tests the box at the current pointer position for a day item and returns that item's
		/// day view model; null when no day item is found or its DataContext is another type.
		/// </summary>
		private static WeekScheduleDayViewModel FindWeekScheduleDayViewModelFromMousePointer(WeekScheduleBox weekScheduleBox)
		{
			var weekScheduleDayViewModelItem = weekScheduleBox.FindVisual(Mouse.GetPosition(weekScheduleBox), typeof(WeekScheduleBoxDayItem), typeof(WeekScheduleBox), true) as WeekScheduleBoxDayItem;
			if (weekScheduleDayViewModelItem == null)
			{
				return null;
			}

			return weekScheduleDayViewModelItem.DataContext as WeekScheduleDayViewModel;
		}
#endregion methods

#region event handlers
		/// <summary>
		/// Created lazily on the first resize with this control's dispatcher and then reused for
		/// every later resize.
		/// </summary>
		private DelayedAction setIsInSizeChangingDelayedAction;

		/// <summary>
		/// Each SizeChanged sets the flag true and passes the clearing action to the same
		/// DelayedAction with a 200 delay, so the flag drops back to false only when that action
		/// runs after the resizing.
		/// </summary>
		private void WeekScheduleView_SizeChanged(Object sender, SizeChangedEventArgs e)
		{
			if (this.setIsInSizeChangingDelayedAction == null)
			{
				this.setIsInSizeChangingDelayedAction = new DelayedAction(this.Dispatcher, 200);
			}

			this.IsInSizeChanging = true;

			this.setIsInSizeChangingDelayedAction.OverrideNRun(() => this.IsInSizeChanging = false);
		}

		/// <summary>
		/// -1 means no press is in progress; the move handler ignores moves while it is -1, and
		/// lost capture sets it back to -1.
		/// </summary>
		private Int32 mouseDownedWeekScheduleDayViewModelIndex = -1;

		/// <summary>
		/// Holds a day that was already the only selected day when it was pressed again, so the
		/// lost-capture handler can toggle it off if the release is still over it.
		/// </summary>
		private WeekScheduleDayViewModel singleSelectedReMouseDownedDayViewModel;

		/// <summary>
		/// Makes the pressed day the only selected one, captures the mouse so drag selection keeps
		/// tracking outside the box, and arms the gesture handlers. It returns early without
		/// touching the selection when the view model or the day under the pointer can't be found.
		/// The Any call that clears the selection uses an assignment as its predicate; each call
		/// returns false, so Any visits and clears every day.
		/// </summary>
		private void WeekScheduleBox_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			var weekScheduleBox = (WeekScheduleBox)sender;

			// WeekScheduleDayViewModel 목록을 담아둔 변수를 얻어오고 (ViewModel 에 설정되었을테니)
			var weekScheduleDayViewModels = WeekScheduleView.GetWeekScheduleDayViewModels(weekScheduleBox);
			if (weekScheduleDayViewModels == null)
			{
				return;
			}

			// 마우스 위치에 있는 일자를 찾고
			var weekScheduleDayViewModel = WeekScheduleView.FindWeekScheduleDayViewModelFromMousePointer(weekScheduleBox);
			if (weekScheduleDayViewModel == null)
			{
				return;
			}

			// 다른 일자가 선택되어 있는지 확인하고
			if (weekScheduleDayViewModels.Count(p => p.IsSelected) == 1 && weekScheduleDayViewModel.IsSelected)
			{
				// 바로 아래 Count 로 체크하지 않는건 ReMouseDown 의 경우 Count 를 수정해주지 않아도 되기 때문...
				this.singleSelectedReMouseDownedDayViewModel = weekScheduleDayViewModel;
			}

			// 선택된 일자를 모두 선택 해제하고
			weekScheduleDayViewModels.Any(p => p.IsSelected = false);

			// 마우스 위치의 일자를 중심으로 선택하고
			weekScheduleDayViewModel.IsSelected = true;

			// Marking the press handled stops it bubbling to ordinary handlers; the MouseDown
			// handler added in the constructor still runs because it also listens for handled
			// events.
			e.Handled = true;

			// Mouse Down 을 감지하면 바로 Capturing 을 하여 Move 를 했을 때 모든 Item 이 계속적으로 선택되도록 한다.
			if (!weekScheduleBox.CaptureMouse())
			{
				// When capture fails, no drag handlers are attached and the pressed index is not
				// updated, so the double-click check below is skipped as well.
				return;
			}

			// Removing each handler before adding it keeps it from being attached twice if an
			// earlier gesture's cleanup did not run; removing a handler that isn't attached does
			// nothing.
			Mouse.RemoveLostMouseCaptureHandler(weekScheduleBox, this.WeekScheduleBox_LostMouseCapture);
			Mouse.AddLostMouseCaptureHandler(weekScheduleBox, this.WeekScheduleBox_LostMouseCapture);

			Mouse.RemovePreviewMouseMoveHandler(weekScheduleBox, this.WeekScheduleBox_PreviewMouseMove);
			Mouse.AddPreviewMouseMoveHandler(weekScheduleBox, this.WeekScheduleBox_PreviewMouseMove);

			Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(weekScheduleBox, this.WeekScheduleBox_PreviewMouseUpOutsideCapturedElement);
			Mouse.AddPreviewMouseUpOutsideCapturedElementHandler(weekScheduleBox, this.WeekScheduleBox_PreviewMouseUpOutsideCapturedElement);

			// Dragging 하기 위해서 마우스 다운하여 선택되는 수정된 마지막 index 를 기록
			this.mouseDownedWeekScheduleDayViewModelIndex = weekScheduleDayViewModels.IndexOf(weekScheduleDayViewModel);

			// ClickCount counts presses inside the system double-click time; on the second press
			// the same day is selected and captured again, and then the add-schedule prompt opens
			// for its date.
			if (e.ClickCount > 1)
			{
				var weekScheduleViewModel = (this.DataContext as WeekScheduleViewModel);
				if (weekScheduleViewModel != null)
				{
					// 일정 추가 입력창 표시...
					weekScheduleViewModel.AddSchedule(weekScheduleDayViewModel.Date);
				}
			}
		}

		/// <summary>
		/// While a press is active, selects every day between the pressed index and the index under
		/// the pointer, inclusive, and clears all others. Example: pressed index 5 with the pointer
		/// at index 2 gives firstIndex 2 and lastIndex 5, so days 2 through 5 are selected; moving
		/// back over day 5 shrinks the range to day 5 alone.
		/// </summary>
		private void WeekScheduleBox_PreviewMouseMove(Object sender, MouseEventArgs e)
		{
			// 마우스가 다운된 상태가 아니라면 리턴
			if (this.mouseDownedWeekScheduleDayViewModelIndex == -1)
			{
				return;
			}

			var weekScheduleBox = (WeekScheduleBox)sender;

			// 마우스의 현재 위치 일자를 찾고
			var weekScheduleDayViewModel = WeekScheduleView.FindWeekScheduleDayViewModelFromMousePointer(weekScheduleBox);
			if (weekScheduleDayViewModel == null)
			{
				return;
			}

			// WeekScheduleDayViewModel 목록을 담아둔 변수를 얻어오고 (ViewModel 에 설정되었을테니)
			var weekScheduleDayViewModels = WeekScheduleView.GetWeekScheduleDayViewModels(weekScheduleBox);
			if (weekScheduleDayViewModels == null)
			{
				return;
			}

			var draggingEndedIndex = weekScheduleDayViewModels.IndexOf(weekScheduleDayViewModel);
			// 모두 선택 또는 모두 선택 해제되도록 (첫 index, 마지막 index 로)
			var firstIndex = ((this.mouseDownedWeekScheduleDayViewModelIndex < draggingEndedIndex) ? this.mouseDownedWeekScheduleDayViewModelIndex : draggingEndedIndex);
			var lastIndex = ((this.mouseDownedWeekScheduleDayViewModelIndex > draggingEndedIndex) ? this.mouseDownedWeekScheduleDayViewModelIndex : draggingEndedIndex);

			// Every day is assigned, not only the range, so days left behind when the drag shrinks
			// are deselected.
			for (var i = 0; i < weekScheduleDayViewModels.Count; i++)
			{
				weekScheduleDayViewModels[i].IsSelected = ((firstIndex <= i) && (i <= lastIndex));
			}
		}

		/// <summary>
		/// Runs on a button release while the box holds capture. It releases capture, which raises
		/// the lost-capture cleanup, and then opens the add-schedule prompt only when the release
		/// is over a selected day and the selected period spans more than one date.
		/// </summary>
		private void WeekScheduleBox_PreviewMouseUpOutsideCapturedElement(Object sender, MouseButtonEventArgs e)
		{
			// A release of any other button leaves capture and the drag selection in place.
			if (e.ChangedButton != MouseButton.Left)
			{
				return;
			}

			Mouse.Capture(null);

			var weekScheduleBox = (WeekScheduleBox)sender;

			// 마우스의 현재 위치 일자를 찾고
			var weekScheduleDayViewModel = WeekScheduleView.FindWeekScheduleDayViewModelFromMousePointer(weekScheduleBox);
			if (weekScheduleDayViewModel == null)
			{
				return;
			}

			if (!weekScheduleDayViewModel.IsSelected)
			{
				return;
			}

			var weekScheduleViewModel = this.DataContext as WeekScheduleViewModel;
			if (weekScheduleViewModel == null)
			{
				return;
			}

			// A null period ends the gesture without prompting.
			var period = weekScheduleViewModel.GetSelectedUserFriendlyPeriod();
			if (period == null)
			{
				return;
			}

			var periodStartDate = period.StartDate;
			var periodEndDate = period.EndDate;

			// 선택된 기간의 시작일과 종료일이 같으면 일정 추가 입력창을 표시하지 않음...
			if (periodStartDate == periodEndDate)
			{
				return;
			}

			// The prompt gets the date of the day under the release, which is the first or the
			// last day of the range depending on which way the user dragged.
			weekScheduleViewModel.AddSchedule(weekScheduleDayViewModel.Date);
		}

		/// <summary>
		/// Ends the gesture. If a day was pressed again while it was the only selection and the
		/// pointer is still over it, that day is deselected, so clicking a lone selected day
		/// toggles it off. It then resets the pressed index and detaches the three handlers the
		/// press attached.
		/// </summary>
		private void WeekScheduleBox_LostMouseCapture(Object sender, MouseEventArgs e)
		{
			var weekScheduleBox = (WeekScheduleBox)sender;

			// Single Selection 상태에서 Mouse Down 된 항목을 포함한 선택 해제...
			if (this.singleSelectedReMouseDownedDayViewModel != null)
			{
				if (this.singleSelectedReMouseDownedDayViewModel == WeekScheduleView.FindWeekScheduleDayViewModelFromMousePointer(weekScheduleBox))
				{
					this.singleSelectedReMouseDownedDayViewModel.IsSelected = false;
				}

				// Cleared whether or not the toggle happened, so it never carries over into the
				// next press.
				this.singleSelectedReMouseDownedDayViewModel = null;
			}

			this.mouseDownedWeekScheduleDayViewModelIndex = -1;

			Mouse.RemoveLostMouseCaptureHandler(weekScheduleBox, this.WeekScheduleBox_LostMouseCapture);
			Mouse.RemovePreviewMouseMoveHandler(weekScheduleBox, this.WeekScheduleBox_PreviewMouseMove);
			Mouse.RemovePreviewMouseUpOutsideCapturedElementHandler(weekScheduleBox, this.WeekScheduleBox_PreviewMouseUpOutsideCapturedElement);
		}

		/// <summary>
		/// A release on empty grid space clears the list's selection; a release whose source is a
		/// list item is left to the list.
		/// </summary>
		private void DayGrid_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
		{
			if (e.Source is ListBoxItem)
			{
				return;
			}

			this.weekScheduleListBox.SelectedItem = null;
		}

		/// <summary>
		/// Opens the overflow layer over the clicked day's cell, whose grid the button carries in
		/// its Tag. It first clears the day's selected item and scrolls the layer's list to the top
		/// left, so a scroll offset from an earlier day doesn't carry over.
		/// </summary>
		private void DayOverflowButton_Click(Object sender, RoutedEventArgs e)
		{
			var dayGrid = (Grid)((Button)sender).Tag;
			var dayViewModel = dayGrid.DataContext as WeekScheduleDayViewModel;
			dayViewModel.SelectedItem = null;

			var overflowListBoxScrollViewer = this.dayOverflowLayerListBox.FindFirstChild(typeof(ScrollViewer)) as ScrollViewer;
			if (overflowListBoxScrollViewer != null)
			{
				overflowListBoxScrollViewer.ScrollToTop();
				overflowListBoxScrollViewer.ScrollToLeftEnd();
			}

			// 오버플로우 레이어를 표시...
			var dayGridLocation = dayGrid.TransformToAncestor(this.contentGrid).Transform(new Point(0, 0));
			// The layer starts one pixel up and left of the cell and is two pixels larger, so its
			// border covers the cell's edges. It is then grown to its minimum size and shifted to
			// fit inside contentGrid. Example: a cell at X 700 and width 100 in a 760-wide grid
			// with MinWidth 150 gives Left 699 and width 150; the overflow is 849 - 760 = 89, so
			// Left becomes 610.
			var dayOverflowLayerMargin = new Thickness(dayGridLocation.X - 1, dayGridLocation.Y - 1, 0, 0);
			var dayOverflowLayerWidth = dayGrid.ActualWidth + 2;
			var dayOverflowLayerHeight = dayGrid.ActualHeight + 2;

			if (dayOverflowLayerWidth < this.dayOverflowLayer.MinWidth)
			{
				dayOverflowLayerWidth = this.dayOverflowLayer.MinWidth;
			}

			if (dayOverflowLayerHeight < this.dayOverflowLayer.MinHeight)
			{
				dayOverflowLayerHeight = this.dayOverflowLayer.MinHeight;
			}

			if ((dayOverflowLayerMargin.Left + dayOverflowLayerWidth) > this.contentGrid.ActualWidth)
			{
				dayOverflowLayerMargin.Left -= (dayOverflowLayerMargin.Left + dayOverflowLayerWidth - this.contentGrid.ActualWidth);
			}

			// Clamping to zero after the shift means a layer wider than contentGrid stays at the
			// left edge and overflows to the right; the same holds for Top and height below.
			if (dayOverflowLayerMargin.Left < 0)
			{
				dayOverflowLayerMargin.Left = 0;
			}

			if ((dayOverflowLayerMargin.Top + dayOverflowLayerHeight) > this.contentGrid.ActualHeight)
			{
				dayOverflowLayerMargin.Top -= (dayOverflowLayerMargin.Top + dayOverflowLayerHeight - this.contentGrid.ActualHeight);
			}

			if (dayOverflowLayerMargin.Top < 0)
			{
				dayOverflowLayerMargin.Top = 0;
			}

			// DataContext is set before the layer is shown, so it binds to the clicked day; the
			// source advisor later reads that day back from this DataContext.
			this.dayOverflowLayer.DataContext = dayViewModel;
			this.dayOverflowLayer.Margin = dayOverflowLayerMargin;
			this.dayOverflowLayer.Width = dayOverflowLayerWidth;
			this.dayOverflowLayer.Height = dayOverflowLayerHeight;
			this.dayOverflowLayer.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Any press on this control whose point does not hit a Border inside the overflow layer
		/// collapses the layer; presses inside its border keep it open.
		/// </summary>
		private void WeekScheduleBox_MouseDown(Object sender, MouseButtonEventArgs e)
		{
			if (this.dayOverflowLayer.FindVisual(e.GetPosition(this.dayOverflowLayer), typeof(Border), false) == null)
			{
				this.dayOverflowLayer.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// When the layer stops being visible for another reason, such as a hidden ancestor, its
		/// own Visibility is set to Collapsed so it doesn't reappear when the ancestor is shown
		/// again.
		/// </summary>
		private void dayOverflowLayer_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!this.dayOverflowLayer.IsVisible)
			{
				this.dayOverflowLayer.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Before a right-click menu opens, finds the list item under the pointer and sets the
		/// add-schedule and add-task menu items' command parameter to the date of the day under the
		/// pointer. The items are matched by their localized header text, and the parameter is null
		/// when no day is under the pointer.
		/// </summary>
		private void WeekSchedulableItem_PreviewMouseRightDown(Object sender, MouseButtonEventArgs e)
		{
			var weekScheduleBoxLocation = Mouse.GetPosition(this.weekScheduleBox);
			var weekScheduleBoxContextMenuItem = this.weekScheduleBox.FindVisual(weekScheduleBoxLocation, typeof(ListBoxItem), typeof(ListBox), false) as ListBoxItem;
			if (weekScheduleBoxContextMenuItem == null)
			{
				return;
			}

			var weekScheduleDayViewModel = WeekScheduleView.FindWeekScheduleDayViewModelFromMousePointer(this.weekScheduleBox);
			// ContextMenu 에 전달되는 Parameter 중 "yyyy/mm/dd" 형식의 형식의 요일을 뷰모델에서 가져온 Date 로 변경
			foreach (var item in weekScheduleBoxContextMenuItem.ContextMenu.Items)
			{
				var menuItem = item as MenuItem;
				if (menuItem != null)
				{
					if ((menuItem.Header.ToString() == Weldefen.Coolendar2.Properties.Resources.ContextMenuItem_AddSchedule) ||
						(menuItem.Header.ToString() == Weldefen.Coolendar2.Properties.Resources.ContextMenuItem_AddTask))
					{
						menuItem.CommandParameter = ((weekScheduleDayViewModel == null) ? null : (Object)weekScheduleDayViewModel.Date);
					}
				}
			}
		}

		/// <summary>
		/// A left double-click on a schedule opens its editor; marking it handled stops it bubbling
		/// to ancestor handlers that don't listen for handled events.
		/// </summary>
		private void WeekScheduleSchedule_MouseDown(Object sender, MouseButtonEventArgs e)
		{
			if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount > 1))
			{
				var weekScheduleScheduleViewModel = (WeekScheduleScheduleViewModel)((FrameworkElement)sender).DataContext;
				weekScheduleScheduleViewModel.Edit();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Same double-click handling as for schedules, but it opens the task's editor.
		/// </summary>
		private void WeekScheduleTask_MouseDown(Object sender, MouseButtonEventArgs e)
		{
			if ((e.ChangedButton == MouseButton.Left) && (e.ClickCount > 1))
			{
				var scheduleTaskViewModel = (WeekScheduleTaskViewModel)((FrameworkElement)sender).DataContext;
				scheduleTaskViewModel.Edit();
				e.Handled = true;
			}
		}
#endregion event handlers

#region DragDrop
		/// <summary>
		/// Decides whether the press under the pointer may start a drag and, if so, gathers the
		/// dragged items into a context that GetDataObject later wraps. Move and Copy are both
		/// offered, and the target picks between them from the drag's effects.
		/// </summary>
		private class DragSourceAdvisor : UIHelper.DragSourceAdvisorBase
		{
			private FrameworkElement dayOverflowLayer;
			public DragSourceAdvisor(FrameworkElement dayOverflowLayer)
			{
				this.dayOverflowLayer = dayOverflowLayer;
			}

			public override DragDropEffects SupportedEffects { get { return DragDropEffects.Move | DragDropEffects.Copy; } }

			/// <summary>
			/// Filled by IsDraggable and read by GetDataObject, so IsDraggable has to succeed
			/// before each drag's data object is built.
			/// </summary>
			private SchedulableItemDragContext draggedItemContext;

			/// <summary>
			/// Accepts only list items or one-by-one items inside the week box whose view model is
			/// a schedulable item. An unselected item must itself be a schedule or a task. A
			/// selected item passes when the selection it belongs to holds at least one schedule or
			/// task. Example: a selected item dragged while one schedule and one other item are
			/// selected passes; if no selected item is a schedule or task, the drag is refused.
			/// </summary>
			public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
			{
				if (!base.IsDraggable(dragElt, e))
				{
					return false;
				}

				var weekScheduleViewModel = ((FrameworkElement)this.SourceUI).DataContext as WeekScheduleViewModel;
				if (weekScheduleViewModel == null)
				{
					return false;
				}

				var draggedElement = this.SourceUI.FindVisual(Mouse.GetPosition(this.SourceUI), new Type[] { typeof(ListBoxItem), typeof(OneByOneBoxItem) }, new Type[] { typeof(WeekScheduleBox) }, false) as FrameworkElement;
				if (draggedElement == null)
				{
					return false;
				}

				var schedulableItemViewModel = draggedElement.DataContext as SchedulableItemViewModel;
				if (schedulableItemViewModel == null)
				{
					return false;
				}

				// ColumnSpanableListBoxItem (일정 또는 작 업) 을 드래깅하는 경우에는 포함된 ViewModelWeekScheduleScheduleViewModel 이거나
				// 선택된 것 중에 WeekScheduleScheduleViewModel 이나 WeekScheduleTaskViewModel 이 포함된 항목이 하나라도 있어야함...
				if (draggedElement is ColumnSpanableListBoxItem)
				{
					if (schedulableItemViewModel.IsSelected)
					{
						if (!weekScheduleViewModel.SchedulableItemViewModels.Any(p => p.IsSelected && ((p.IsSchedule) || (p.IsTask))))
						{
							return false;
						}
					}
					else
					{
						if ((!schedulableItemViewModel.IsSchedule) && (!schedulableItemViewModel.IsTask))
						{
							return false;
						}
					}
				}
				// SelectByMouseUpListBoxItem (오버플로우 레이어) 을 드래깅하는 경우에는 해당 오버플로우 레이어가 표시된 레이어가 포함된 일정/작업이어야 하고
				// 선택된 것 중에 WeekScheduleScheduleViewModel 이나 WeekScheduleTaskViewModel 이 포함된 항목이 하나라도 있어야함...
				else if (draggedElement is SelectByMouseUpListBoxItem)
				{
					// For the overflow list, the selection checked is the one on the day shown in
					// the overflow layer, taken from the DataContext set when the layer opened.
					if (schedulableItemViewModel.IsSelected)
					{
						var targetWeekScheduleDayViewModel = this.dayOverflowLayer.DataContext as WeekScheduleDayViewModel;
						if (targetWeekScheduleDayViewModel == null)
						{
							return false;
						}

						if (!targetWeekScheduleDayViewModel.SchedulableItemViewModels.Any(p => p.IsSelected && ((p.IsSchedule) || (p.IsTask))))
						{
							return false;
						}
					}
					else
					{
						if ((!schedulableItemViewModel.IsSchedule) && (!schedulableItemViewModel.IsTask))
						{
							return false;
						}
					}
				}
				else if ((!schedulableItemViewModel.IsSchedule) && (!schedulableItemViewModel.IsTask))
				{
					// Any other element, such as a one-by-one item, may be dragged only when it is
					// itself a schedule or a task.
					return false;
				}

				// 선택된 일정/작업 항목을 찾아 데이터 구성
				if (draggedElement is ColumnSpanableListBoxItem)
				{
					// The list passed here is where selected companions are taken from: the week's
					// items, the overflow day's items, or null for other elements.
					this.draggedItemContext = SchedulableItemDragContext.ToSchedulableItemDragContext(schedulableItemViewModel, weekScheduleViewModel.SchedulableItemViewModels);
				}
				else if (draggedElement is SelectByMouseUpListBoxItem)
				{
					this.draggedItemContext = SchedulableItemDragContext.ToSchedulableItemDragContext(schedulableItemViewModel, ((WeekScheduleDayViewModel)this.dayOverflowLayer.DataContext).SchedulableItemViewModels);
				}
				else
				{
					this.draggedItemContext = SchedulableItemDragContext.ToSchedulableItemDragContext(schedulableItemViewModel, null);
				}

				return true;
			}

			// 실제 DragDrop.DoDragDrop(UIElement dragSource, IDataObject data, DragDropEffects allowedEffects) 에 전달될 IDataObject 는 아래의 것만 사용하면 됨
			public override DataObject GetDataObject(UIElement draggedElt)
			{
				// The context is stored under its own format, and the target advisor reads it back
				// with the same format in IsValidDataObject and OnDropCompletedCore.
				return new DataObject(SchedulableItemDragContext.Format, this.draggedItemContext);
			}
		}

		/// <summary>
		/// IsValidDataObject resolves the drop day from the pointer and stores targetDate and
		/// targetIsAnniversary; OnDropCompletedCore then moves or copies using those stored values.
		/// The static Can, Move and Copy methods receive the dispatcher and the target explicitly.
		/// </summary>
		internal class DropTargetAdvisor : UIHelper.DropTargetAdvisorBase
		{
			/// <summary>
			/// Set by the last IsValidDataObject call that reached a day, and used as they stand
			/// when the drop completes.
			/// </summary>
			private DateTime targetDate;
			private Boolean targetIsAnniversary;

#region Move
			/// <summary>
			/// Requires an identity and a live connection, then returns true if at least one item
			/// would actually change. For a schedule, that means it starts on another date or
			/// changes row type; for a task, it means its due date is missing or differs from the
			/// target. Example: dropping one normal schedule back on its own start date gives
			/// false, so the drop is refused. Tasks never count on the anniversary row.
			/// </summary>
			internal static Boolean CanMoveItem(System.Windows.Threading.Dispatcher dispatcher, DateTime targetDate, Boolean targetIsAnniversary, SchedulableItemDragContext dragContext)
			{
				if (dispatcher == null)
				{
					throw new ArgumentNullException("dispatcher");
				}
				else if (dragContext == null)
				{
					throw new ArgumentNullException("dragContext");
				}

				var engine = App.Engine;
				// Being signed out or disconnected rejects every drop without showing any prompt.
				if ((engine.GetIdentity() == null) || !engine.ConnectionInfo.IsConnected)
				{
					return false;
				}

				if (!targetIsAnniversary)
				{
					return dragContext.ScheduleInfos.Any(p => (p.ActualPeriod.StartDate.Value.Date != targetDate) || p.Schedule.IsAnniversary) ||
						dragContext.Tasks.Any(p => (p.LocalDueDate == null) || (RawTask.GetLocalUserFriendlyDueDate(p.LocalDueDate).Value != targetDate));
				}
				else
				{
					return dragContext.ScheduleInfos.Any(p => (p.ActualPeriod.StartDate.Value.Date != targetDate) || !p.Schedule.IsAnniversary);
					// No task in a anniversary box item
				}
			}

			/// <summary>
			/// Confirms with the user and keeps only the items that would change, under the same
			/// rules as CanMoveItem. It drops schedules the identity can't edit after asking, and
			/// asks how to treat repeating schedules. It then sends shifted schedule copies and
			/// re-dated tasks in asynchronous engine calls. It returns true once the requests are
			/// sent, and server failures appear later as error messages on the dispatcher.
			/// </summary>
			internal static Boolean MoveItem(System.Windows.Threading.Dispatcher dispatcher, DateTime targetDate, Boolean targetIsAnniversary, SchedulableItemDragContext dragContext)
			{
				if (dispatcher == null)
				{
					throw new ArgumentNullException("dispatcher");
				}

				if (!CanMoveItem(dispatcher, targetDate, targetIsAnniversary, dragContext))
				{
					return false;
				}

				// The count prompt uses every dragged item, before the unchanged ones are filtered
				// out below.
				if (UIHelper.AskActionForSchedulesNTasks(AskActionForSchedulesNTasksType.Move, dragContext.ScheduleInfos.Count, dragContext.Tasks.Count) != MessageBoxResult.OK)
				{
					return false;
				}

				var identity = App.Engine.GetIdentity();
				if (identity == null)
				{
					UIHelper.ShowError(Weldefen.Coolendar2.Properties.Resources.S_NoIdentity);
					return false;
				}

#region 이동시킬 일정 항목을 찾아 처리
				IList<SchedulableItemDragContext.ScheduleInfo> scheduleInfosToBeMoved = null;
				IList<Task> tasksToBeMoved = null;
				if (!targetIsAnniversary)
				{
					// ToArray fixes each filtered set once, so the counts and loops below all see
					// the same items.
					scheduleInfosToBeMoved = dragContext.ScheduleInfos.Where(p => (p.ActualPeriod.StartDate.Value.Date != targetDate) || p.Schedule.IsAnniversary).ToArray();
					tasksToBeMoved = dragContext.Tasks.Where(p => (p.LocalDueDate == null) || (RawTask.GetLocalUserFriendlyDueDate(p.LocalDueDate).Value != targetDate)).ToArray();
				}
				else
				{
					scheduleInfosToBeMoved = dragContext.ScheduleInfos.Where(p => (p.ActualPeriod.StartDate.Value.Date != targetDate) || !p.Schedule.IsAnniversary).ToArray();
					// Tasks are never moved onto the anniversary row.
					tasksToBeMoved = Weldefen.CoolendarCommonApi.Collections.EmptyArray<Task>.Value;
				}

				// The difference from the total is the number of schedules that will be left out.
				var editableScheduleCount = scheduleInfosToBeMoved.Count(p => Authorizer.CanEditSchedule(identity, p.Schedule));
				// Example: 3 schedules to move with 1 editable and no tasks asks to continue
				// without 2 items and keeps only the editable one; with 0 editable and no tasks,
				// it stops with an authority error.
				if ((editableScheduleCount == 0) && !tasksToBeMoved.Any())
				{
					UIHelper.ShowError(Weldefen.Coolendar2.Properties.Resources.S_NoAuthority);
					return false;
				}
				else if (scheduleInfosToBeMoved.Count != editableScheduleCount)
				{
					if (UIHelper.AskOkCancel(String.Format(Weldefen.Coolendar2.Properties.Resources.S_AskContinueExceptTheNItemBecauseNoEditAuthority, scheduleInfosToBeMoved.Count - editableScheduleCount), MessageBoxResult.OK) != MessageBoxResult.OK)
					{
						return false;
					}

					var editableSchedules = new List<SchedulableItemDragContext.ScheduleInfo>();
					foreach (var scheduleInfo in scheduleInfosToBeMoved)
					{
						if (Authorizer.CanEditSchedule(identity, scheduleInfo.Schedule))
						{
							editableSchedules.Add(scheduleInfo);
						}
					}
					scheduleInfosToBeMoved = editableSchedules;
				}

				// Stays true when no repeating schedule is involved or the user answers Yes, which
				// shifts whole series; No moves only the dragged occurrence by splitting it off
				// from its series.
				var moveRepeatInfo = true;
				if (scheduleInfosToBeMoved.Any(p => p.Schedule.Repeat != null))
				{
					var result = UIHelper.AskYesNoCancel(Weldefen.Coolendar2.Properties.Resources.S_AskMoveRepeatedSchedule, MessageBoxResult.Cancel);
					if (result == MessageBoxResult.Cancel)
					{
						return false;
					}

					moveRepeatInfo = (result == MessageBoxResult.Yes);
				}

				// A move to the anniversary row turns timed schedules into all-day ones, so the
				// user confirms that first.
				if (targetIsAnniversary)
				{
					if (scheduleInfosToBeMoved.Any(p => !p.Schedule.IsAllDay))
					{
						if (UIHelper.AskOkCancel(Weldefen.Coolendar2.Properties.Resources.S_AskMoveNormalScheduleToAnniversarySchedule, MessageBoxResult.Cancel) != MessageBoxResult.OK)
						{
							return false;
						}
					}
				}

				// Shared completion callback for the requests below: it marshals to the UI
				// dispatcher and shows the error message of a failed request, and success needs no
				// action.
				var callback = new Action<AsyncEndedEventArgs>(e =>
				{
					dispatcher.BeginInvoke(() =>
					{
						if (e.IsSuccess == false)
						{
							UIHelper.ShowError(e.Error.Message);
						}
					}, System.Windows.Threading.DispatcherPriority.Loaded);
				});

				if (scheduleInfosToBeMoved.Any())
				{
					var schedulesForNew = new List<Schedule>();
					var schedulesForEdit = new List<Schedule>();

					foreach (var scheduleInfo in scheduleInfosToBeMoved)
					{
						// Offset from the schedule's start day to the target day, applied to both
						// ends, so the duration and time of day are kept. Example: day 10 09:00 to
						// day 11 10:00 dropped on day 13 gives a 3-day offset, producing day 13
						// 09:00 to day 14 10:00.
						var timeSpan = targetDate - scheduleInfo.Schedule.LocalStartDate.Date;
						if (scheduleInfo.Schedule.Repeat != null)
						{
							if (!moveRepeatInfo)
							{
								// 특정 시점에 대한 수정이므로 해당 시점에 대한 처리를 수행함
								var expandedPeriodIndex = scheduleInfo.Schedule.IndexOfExpandedRepeat(scheduleInfo.ActualPeriod);
								// -1 means the dragged occurrence can't be located in its series,
								// so the move aborts before any request is sent.
								if (expandedPeriodIndex == -1)
								{
									UIHelper.ShowError(String.Format(Weldefen.Coolendar2.Properties.Resources.S_ThePeriodOfTheScheduleIsNotValid, scheduleInfo.Schedule.Name, scheduleInfo.ActualPeriod.StartDate.Value.ToString("f") + "~" + scheduleInfo.ActualPeriod.EndDate.Value.ToString("f")));
									return false;
								}

								// Several occurrences of one series can be in the same drag; they
								// share one edited copy, so all their indexes end up in one
								// exception list.
								var exceptionSchedule = schedulesForEdit.FirstOrDefault(p => p.Key == scheduleInfo.Schedule.Key);
								if (exceptionSchedule == null)
								{
									exceptionSchedule = new Schedule(scheduleInfo.Schedule);
									schedulesForEdit.Add(exceptionSchedule);
								}

								// Keeps each occurrence index from being listed twice.
								if (!exceptionSchedule.Repeat.Exceptions.Contains(expandedPeriodIndex))
								{
									exceptionSchedule.Repeat.Exceptions = exceptionSchedule.Repeat.Exceptions.Concat(new Int32[] { expandedPeriodIndex }).ToArray();
								}

								// Exception 된 Schedule 을 만들어 주고
								// 등록 Schedule 은 해당 사항이 없으니 새로운 항목을 만들 필요가 있다.
								var exceptedSchedule = new Schedule(scheduleInfo.Schedule);
								// The split-off occurrence becomes a new standalone schedule, with
								// no repeat, at the shifted times.
								exceptedSchedule.Repeat = null;
								exceptedSchedule.StartDate = exceptedSchedule.LocalStartDate.Add(timeSpan);
								exceptedSchedule.EndDate = exceptedSchedule.LocalEndDate.Add(timeSpan);
								if (!targetIsAnniversary)
								{
									exceptedSchedule.IsAnniversary = exceptedSchedule.IsHoliday = false;
								}
								else
								{
									// On the anniversary row, the schedule becomes all-day: the
									// start is cut to midnight and an end with a time part is
									// rounded up to the next midnight. Example: an end of day 14
									// 10:00 becomes day 15 00:00, while an end already at midnight
									// stays as it is.
									exceptedSchedule.IsAllDay = exceptedSchedule.IsAnniversary = true;
									exceptedSchedule.StartDate = exceptedSchedule.StartDate.Date;
									exceptedSchedule.EndDate = ((exceptedSchedule.EndDate != exceptedSchedule.EndDate.Date) ? exceptedSchedule.EndDate.Date.AddDays(1) : exceptedSchedule.EndDate);
								}

								schedulesForNew.Add(exceptedSchedule);
							}
							else
							{
								// Whole-series move: the shared copy is shifted, and a repeat end
								// date, if any, moves by the same offset. Every occurrence of the
								// series computes its offset from the series start, so setting the
								// same values again is harmless.
								var schedule = schedulesForEdit.FirstOrDefault(p => p.Key == scheduleInfo.Schedule.Key);
								if (schedule == null)
								{
									schedule = new Schedule(scheduleInfo.Schedule);
									schedulesForEdit.Add(schedule);
								}

								schedule.StartDate = scheduleInfo.Schedule.LocalStartDate.Add(timeSpan);
								schedule.EndDate = scheduleInfo.Schedule.LocalEndDate.Add(timeSpan);
								if (scheduleInfo.Schedule.LocalRepeatEndDate != null)
								{
									schedule.Repeat.EndDate = scheduleInfo.Schedule.LocalRepeatEndDate.Value.Add(timeSpan);
								}

								if (!targetIsAnniversary)
								{
									schedule.IsAnniversary = schedule.IsHoliday = false;
								}
								else
								{
									schedule.IsAllDay = schedule.IsAnniversary = true;
									schedule.StartDate = schedule.StartDate.Date;
									schedule.EndDate = ((schedule.EndDate != schedule.EndDate.Date) ? schedule.EndDate.Date.AddDays(1) : schedule.EndDate);
									if (schedule.LocalRepeatEndDate != null)
									{
										schedule.Repeat.EndDate = ((schedule.LocalRepeatEndDate.Value != schedule.LocalRepeatEndDate.Value.Date) ? schedule.LocalRepeatEndDate.Value.Date.AddDays(1) : schedule.LocalRepeatEndDate.Value);
									}
								}
							}
						}
						else
						{
							// A non-repeating schedule is shifted and sent as an edit of the same
							// schedule.
							var schedule = new Schedule(scheduleInfo.Schedule);
							schedule.Repeat = null;
							schedule.StartDate = schedule.LocalStartDate.Add(timeSpan);
							schedule.EndDate = schedule.LocalEndDate.Add(timeSpan);
							if (!targetIsAnniversary)
							{
								schedule.IsAnniversary = schedule.IsHoliday = false;
							}
							else
							{
								schedule.IsAllDay = schedule.IsAnniversary = true;
								schedule.StartDate = schedule.StartDate.Date;
								schedule.EndDate = ((schedule.EndDate != schedule.EndDate.Date) ? schedule.EndDate.Date.AddDays(1) : schedule.EndDate);
							}

							schedulesForEdit.Add(schedule);
						}
					}

					// Split-off occurrences and edits go out as two separate requests, each
					// reporting failure through the shared callback; either list may be empty.
					App.Engine.AddScheduleAsync(schedulesForNew, callback);

					App.Engine.EditScheduleAsync(schedulesForEdit, callback);
				}

#endregion 이동시킬 일정 항목을 찾아 처리

#region 이동시킬 작업 항목을 찾아 처리
				if (tasksToBeMoved.Any())
				{
					// Tasks get the day after the target as their DueDate; CanMoveItem compares
					// the target with RawTask.GetLocalUserFriendlyDueDate of this value, not with
					// the raw value.
					var date = targetDate.AddDays(1);

					var tasksForEdit = new List<Task>();

					foreach (var oldTask in tasksToBeMoved)
					{
						var newTask = new Task(oldTask);
						newTask.DueDate = date;
						tasksForEdit.Add(newTask);
					}

					App.Engine.EditTaskAsync(tasksForEdit, callback);
				}

				return true;
#endregion 이동시킬 작업 항목을 찾아 처리
			}
#endregion Move

#region Copy
			/// <summary>
			/// Uses the same identity and connection check as moving, but any dragged schedule
			/// qualifies, and off the anniversary row any task does too, since a copy onto the same
			/// date still creates something new.
			/// </summary>
			internal static Boolean CanCopyItem(System.Windows.Threading.Dispatcher dispatcher, DateTime targetDate, Boolean targetIsAnniversary, SchedulableItemDragContext dragContext)
			{
				if (dispatcher == null)
				{
					throw new ArgumentNullException("dispatcher");
				}
				else if (dragContext == null)
				{
					throw new ArgumentNullException("dragContext");
				}

				if ((App.Engine.GetIdentity() == null) || !App.Engine.ConnectionInfo.IsConnected)
				{
					return false;
				}

				if (!targetIsAnniversary)
				{
					return dragContext.ScheduleInfos.Any() || dragContext.Tasks.Any();
				}
				else
				{
					return dragContext.ScheduleInfos.Any();
					// No task in a anniversary box item
				}
			}

			/// <summary>
			/// After the count and repeat prompts, it fetches the user's expanded standing
			/// asynchronously and does the remaining work inside that callback on the dispatcher. A
			/// true result therefore only means the request chain started; a later Cancel or
			/// failure happens after this method has returned.
			/// </summary>
			internal static Boolean CopyItem(System.Windows.Threading.Dispatcher dispatcher, DateTime targetDate, Boolean targetIsAnniversary, SchedulableItemDragContext dragContext)
			{
				if (dispatcher == null)
				{
					throw new ArgumentNullException("dispatcher");
				}

				if (!CanCopyItem(dispatcher, targetDate, targetIsAnniversary, dragContext))
				{
					return false;
				}

				if (UIHelper.AskActionForSchedulesNTasks(AskActionForSchedulesNTasksType.Copy, dragContext.ScheduleInfos.Count, dragContext.Tasks.Count) != MessageBoxResult.OK)
				{
					return false;
				}

				var identity = App.Engine.GetIdentity();
				if (identity == null)
				{
					UIHelper.ShowError(Weldefen.Coolendar2.Properties.Resources.S_NoIdentity);
					return false;
				}

				var sourceScheduleInfos = dragContext.ScheduleInfos;
				var sourceTasks = dragContext.Tasks;

				// Yes keeps repeating copies with a shifted repeat end, and No copies each
				// schedule as a single occurrence.
				var copyRepeatInfo = true;
				if (sourceScheduleInfos.Any(p => p.Schedule.Repeat != null))
				{
					var result = UIHelper.AskYesNoCancel(Weldefen.Coolendar2.Properties.Resources.S_AskCopyRepeatedSchedule, MessageBoxResult.Cancel);
					if (result == MessageBoxResult.Cancel)
					{
						return false;
					}

					copyRepeatInfo = (result == MessageBoxResult.Yes);
				}

				var callback = new Action<AsyncEndedEventArgs>(e =>
				{
					dispatcher.BeginInvoke(() =>
					{
						if (e.IsSuccess == false)
						{
							UIHelper.ShowError(e.Error.Message);
						}
					}, System.Windows.Threading.DispatcherPriority.Loaded);
				});

				App.Engine.GetUserExpandedStandingAsync(new Int32[] { identity.Key }, delegate(AsyncEndedEventArgs<IList<UserExpandedStanding>> e)
				{
					dispatcher.BeginInvoke(() =>
					{
						if (!e.IsSuccess)
						{
							UIHelper.ShowError(e.Error.Message);
							return;
						}

						// The signed-in user's standing decides which of each schedule's calendars
						// the copy may be placed in.
						var userExpandedStanding = e.Result.FirstOrDefault(p => p.UserKey == identity.Key);
						if (userExpandedStanding == null)
						{
							UIHelper.ShowError(Weldefen.Coolendar2.Properties.Resources.S_FailedToGetUserStanding);
							return;
						}

						// If any schedule has a calendar the user can't place schedules in, the
						// user confirms copying without those calendars; Cancel stops both the
						// schedules and the tasks.
						if (sourceScheduleInfos.Any(p => !Authorizer.CanBeScheduleCalendar(identity, userExpandedStanding.Standings, p.ScheduleCalendars.Select(p2 => p2.Calendar).ToArray())))
						{
							if (UIHelper.AskOkCancel(Weldefen.Coolendar2.Properties.Resources.S_AskCopyScheduleWithoutUnauthorizedCalendar, MessageBoxResult.OK) != MessageBoxResult.OK)
							{
								return;
							}
						}

						if (sourceScheduleInfos.Any())
						{
							var schedulesForAdd = new List<Schedule>();
							var scheduleUserSettingsForAdd = new List<ScheduleUserSetting>();
							foreach (var scheduleInfo in sourceScheduleInfos)
							{
								var timeSpan = targetDate - scheduleInfo.Schedule.LocalStartDate.Date;

								var schedule = new Schedule(scheduleInfo.Schedule);
								schedule.StartDate = scheduleInfo.Schedule.LocalStartDate.Add(timeSpan);
								schedule.EndDate = scheduleInfo.Schedule.LocalEndDate.Add(timeSpan);
								// Copies are owned by the current user whoever owned the source.
								schedule.OwnerKey = identity.Key;
								if (copyRepeatInfo)
								{
									if (schedule.LocalRepeatEndDate != null)
									{
										schedule.Repeat.EndDate = schedule.LocalRepeatEndDate.Value.Add(timeSpan);
									}
								}
								else
								{
									schedule.Repeat = null;
								}
								if (!targetIsAnniversary)
								{
									schedule.IsAnniversary = schedule.IsHoliday = false;
								}
								else
								{
									schedule.IsAllDay = schedule.IsAnniversary = true;
									schedule.StartDate = schedule.StartDate.Date;
									schedule.EndDate = ((schedule.EndDate != schedule.EndDate.Date) ? schedule.EndDate.Date.AddDays(1) : schedule.EndDate);
									if (schedule.LocalRepeatEndDate != null)
									{
										schedule.Repeat.EndDate = ((schedule.LocalRepeatEndDate.Value != schedule.LocalRepeatEndDate.Value.Date) ? schedule.LocalRepeatEndDate.Value.Date.AddDays(1) : schedule.LocalRepeatEndDate.Value);
									}
								}

								var calendarKeysTobeAdded = new List<Int32>();
								foreach (var calendarInfo in scheduleInfo.ScheduleCalendars)
								{
									if (Authorizer.CanBeScheduleCalendar(identity, userExpandedStanding.Standings, calendarInfo.Calendar))
									{
										calendarKeysTobeAdded.Add(calendarInfo.Calendar.Key);
									}
								}
								// Only authorized calendars are kept, so a schedule whose
								// calendars are all unauthorized gets an empty list.
								schedule.CalendarKeys = calendarKeysTobeAdded;

								schedulesForAdd.Add(schedule);

								// One user setting is added for each schedule, which keeps both
								// lists index-aligned for assigning keys after the add.
								if (scheduleInfo.ScheduleUserSetting != null)
								{
									scheduleUserSettingsForAdd.Add(new ScheduleUserSetting(scheduleInfo.ScheduleUserSetting));
								}
								else
								{
									scheduleUserSettingsForAdd.Add(new ScheduleUserSetting(true));
								}
							}

							App.Engine.AddScheduleAsync(schedulesForAdd, new Action<AsyncEndedEventArgs<IList<Int32>>>(e2 =>
							{
								dispatcher.BeginInvoke(() =>
								{
									// Schedule 요쳥에 대한 응답 처리
									if (!e2.IsSuccess)
									{
										UIHelper.ShowError(e2.Error.Message);
										return;
									}

									// 추가된 일정의 키를 ScheduleUserSetting 에 반영
									for (var i = 0; i < e2.Result.Count; i++)
									{
										// Pairs key i with setting i, relying on the returned keys
										// coming back in the order the schedules were sent.
										scheduleUserSettingsForAdd[i].ScheduleKey = e2.Result[i];
									}

									// ScheduleUserSetting 을 설정
									App.Engine.SetScheduleUserSettingAsync(scheduleUserSettingsForAdd, callback);
								}, System.Windows.Threading.DispatcherPriority.Loaded);
							}));
						}

#region 복사시킬 작업 항목을 찾아 처리
						if (sourceTasks.Any())
						{
							// Task copies get the day after the target as their DueDate, as in the
							// move path.
							var date = targetDate.AddDays(1);

							var tasksForAdd = new List<Task>();

							foreach (var oldTask in sourceTasks)
							{
								var newTask = new Task(oldTask);
								newTask.DueDate = date;

								tasksForAdd.Add(newTask);
							}

							// Tasks are added independently of the schedule requests and are sent
							// while the schedule add may still be pending.
							App.Engine.AddTaskAsync(tasksForAdd, callback);
						}
#endregion 복사시킬 작업 항목을 찾아 처리
					}, System.Windows.Threading.DispatcherPriority.Loaded);
				}, false);

				return true;
			}
#endregion Copy

			/// <summary>
			/// Accepts only move or copy drags that carry a context from this same process. It
			/// finds the element under the pointer, records its day and whether it is the
			/// anniversary row, and then defers to CanMoveItem or CanCopyItem. When both effects
			/// are allowed, HasFlag picks Move.
			/// </summary>
			public override Boolean IsValidDataObject(DragEventArgs e)
			{
				if ((e.Effects & (DragDropEffects.Move | DragDropEffects.Copy)) == DragDropEffects.None)
				{
					return false;
				}

				var isMoving = e.Effects.HasFlag(DragDropEffects.Move);

				// TargetUI is the element the advisor is attached to, which here is this view.
				var weekScheduleViewModel = ((FrameworkElement)this.TargetUI).DataContext as WeekScheduleViewModel;
				if (weekScheduleViewModel == null)
				{
					return false;
				}

				var dragContext = e.Data.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
				if (dragContext != null)
				{
					if (!dragContext.IsFromTheSameProcess)
					{
						return false;
					}

					var draggedElement = this.TargetUI.FindVisual(e.GetPosition(this.TargetUI), new Type[] { typeof(WeekScheduleBoxDayItem), typeof(ListBox), typeof(OneByOneBox) }, new Type[] { typeof(WeekScheduleBox) }, false) as FrameworkElement;
					if (draggedElement == null)
					{
						return false;
					}

					// A day cell or the spanning list in the week body maps to the normal row; for
					// the list, a second search limited to day items finds the day cell under the
					// pointer.
					if ((draggedElement is WeekScheduleBoxDayItem) || (draggedElement is ColumnSpanableListBox))
					{
						if (!(draggedElement is WeekScheduleBoxDayItem))
						{
							draggedElement = this.TargetUI.FindVisual(e.GetPosition(this.TargetUI), new Type[] { typeof(WeekScheduleBoxDayItem) }, new Type[] { typeof(WeekScheduleBox) }, true) as FrameworkElement;
							if (draggedElement == null)
							{
								return false;
							}
						}

						var weekScheduleDayViewModel = draggedElement.DataContext as WeekScheduleDayViewModel;
						if (weekScheduleDayViewModel == null)
						{
							return false;
						}

						this.targetDate         = weekScheduleDayViewModel.Date;
						this.targetIsAnniversary = false;
					}
					else if (draggedElement is SelectByMouseUpListBox)
					{
						// The overflow list's DataContext is its day, set when the layer opened,
						// and drops there count as the normal row.
						var weekScheduleDayViewModel = draggedElement.DataContext as WeekScheduleDayViewModel;
						if (weekScheduleDayViewModel == null)
						{
							return false;
						}

						this.targetDate         = weekScheduleDayViewModel.Date;
						this.targetIsAnniversary = false;
					}
					else
					{
						// Any other element found, such as a plain ListBox or a OneByOneBox, is
						// treated as the day's anniversary row.
						var weekScheduleDayViewModel = draggedElement.DataContext as WeekScheduleDayViewModel;
						if (weekScheduleDayViewModel == null)
						{
							return false;
						}

						this.targetDate = weekScheduleDayViewModel.Date;
						this.targetIsAnniversary = true;
					}

					if (isMoving)
					{
						// Dispatcher.CurrentDispatcher is this thread's dispatcher; CanMoveItem
						// and CanCopyItem only check it for null.
						return CanMoveItem(System.Windows.Threading.Dispatcher.CurrentDispatcher, this.targetDate, this.targetIsAnniversary, dragContext);
					}
					else
					{
						return CanCopyItem(System.Windows.Threading.Dispatcher.CurrentDispatcher, this.targetDate, this.targetIsAnniversary, dragContext);
					}
				}

				return false;
			}

			/// <summary>
			/// Reports an effect only when the move or copy actually started, using the target
			/// stored by the last IsValidDataObject call.
			/// </summary>
			protected override void OnDropCompletedCore(DragEventArgs e)
			{
				var isMoving = e.Effects.HasFlag(DragDropEffects.Move);

				// Reset first, so every refusal or early exit reports no effect.
				e.Effects = DragDropEffects.None;

				var dragContext = e.Data.GetData(SchedulableItemDragContext.Format) as SchedulableItemDragContext;
				if (dragContext != null)
				{
					if (isMoving)
					{
						if (MoveItem(System.Windows.Threading.Dispatcher.CurrentDispatcher, this.targetDate, this.targetIsAnniversary, dragContext))
							e.Effects = DragDropEffects.Move;
					}
					else
					{
						if (CopyItem(System.Windows.Threading.Dispatcher.CurrentDispatcher, this.targetDate, this.targetIsAnniversary, dragContext))
							e.Effects = DragDropEffects.Copy;
					}
				}
			}

			/// <summary>
			/// Prefers the week-schedule feedback from the base class and falls back to the generic
			/// feedback when that returns null.
			/// </summary>
			protected override UIElement GetVisualFeedbackCore(IDataObject dataObject)
			{
				var feedbackElement = base.GetWeekScheduleVisualFeedbackCore(dataObject);
				if (feedbackElement != null)
				{
					return feedbackElement;
				}

				return base.GetVisualFeedbackCore(dataObject);
			}
		}
#endregion DragDrop

	}
}
