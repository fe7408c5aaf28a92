/*
 * Code-behind for a window that edits a calendar's owner and its read and write authority lists of
 * groups and users, working through the CalendarEditorWindowViewModel in DataContext. The
 * constructor attaches drag source and drop target advisors to the two authority list boxes and
 * the owner panel, registers the selector popup with a PopupCloser, and moves focus to the name
 * box once content completes. Button and menu handlers set up one shared selector view model, set
 * its mode, position the popup and open it. The selector's events then pass chosen groups, users
 * or an owner to the window's view model. Drags between lists carry items in a
 * CommunityItemDragContext, and drop targets accept only same-process contexts the view model
 * allows before moving items or replacing the owner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Windows
{
	/// <summary>
	/// CalendarEditorWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class CalendarEditorWindow : MoreInfoableSimpleWindow
	{
		/// <summary>
		/// Created in the constructor with this window's dispatcher; button handlers open the popup
		/// through it from the mouse event, while menu item handlers set IsOpen directly.
		/// </summary>
		private PopupCloser popupCloser;
		private ContentCompletedHandler contentCompletedHandler;
		private FileAttachableEditorFileDragDropHandler fileAttachableEditorFileDragDropHandler;

		public CalendarEditorWindow()
		{
			InitializeComponent();
			// The write list's drop advisor gets true and the read list's gets false, so a drop
			// passes the matching flag to the view model; each source advisor keeps its own list
			// box to read the selection from.
			writeAuthorityCommunityItemListBox.SetValue(DragDropManager.DragSourceAdvisorProperty, new AuthorityDragSourceAdvisor(writeAuthorityCommunityItemListBox));
			writeAuthorityCommunityItemListBox.SetValue(DragDropManager.DropTargetAdvisorProperty, new AuthorityDropTargetAdvisor(true));
			readAuthorityCommunityItemListBox.SetValue(DragDropManager.DragSourceAdvisorProperty, new AuthorityDragSourceAdvisor(readAuthorityCommunityItemListBox));
			readAuthorityCommunityItemListBox.SetValue(DragDropManager.DropTargetAdvisorProperty, new AuthorityDropTargetAdvisor(false));
			ownerPanel.SetValue(DragDropManager.DropTargetAdvisorProperty, new OwnerDropTargetAdvisor());
			popupCloser = new PopupCloser(Dispatcher, this);
			popupCloser.Register(communityItemSelectorPopup);
			contentCompletedHandler = new ContentCompletedHandler(this, () =>
			{
				// Queued at Background priority, below layout and render, so the focus request
				// runs after that pending dispatcher work.
				Extensions.BeginInvoke(Dispatcher, new Action(() =>
				{
					nameTextBox.Focus();
				}), DispatcherPriority.Background, new object[0]);
			});
			fileAttachableEditorFileDragDropHandler = new FileAttachableEditorFileDragDropHandler(this);
		}



		/// <summary>
		/// Reuses the selector view model already stored as the dialog view's DataContext and
		/// creates it only on the first call, so the event subscriptions and LoadAsync(false)
		/// happen once per window and later opens only change Mode.
		/// </summary>
		CommunityItemSelectorDialogViewModel InitializeCommunityItemSelectorDialogViewModel()
		{
			var viewModel = communityItemSelectorDialogView.DataContext as CommunityItemSelectorDialogViewModel;
			if (viewModel == null)
			{
				viewModel = new CommunityItemSelectorDialogViewModel(Dispatcher);
				viewModel.CloseRequested += (_, __) => communityItemSelectorPopup.IsOpen = false;
				viewModel.AddGroupRequested += (_, e) =>
				{
					var calendarEditorWindowViewModel = DataContext as CalendarEditorWindowViewModel;
					// Mode is read when the event fires: ReadWriteGroupNUserSelection passes true
					// (write list), every other mode passes false.
					calendarEditorWindowViewModel.MoveAuthorityCommunityItem(e.Groups.Cast<CommunityItem>().ToArray(), viewModel.Mode == CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection);
				};
				viewModel.AddUserRequested += (_, e) =>
				{
					var calendarEditorWindowViewModel = DataContext as CalendarEditorWindowViewModel;
					calendarEditorWindowViewModel.MoveAuthorityCommunityItem(e.Users.Cast<CommunityItem>().ToArray(), viewModel.Mode == CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection);
				};
				viewModel.SetOwnerRequested += (_, e) =>
				{
					var calendarEditorWindowViewModel = DataContext as CalendarEditorWindowViewModel;
					// Replaces the owner with a new UserViewModel wrapping the chosen user rather
					// than editing the existing one.
					calendarEditorWindowViewModel.OwnerViewModel = new UserViewModel(Dispatcher.CurrentDispatcher, e.User);
				};
				communityItemSelectorDialogView.DataContext = viewModel;
				viewModel.LoadAsync(false);
			}
			return viewModel;
		}
		/// <summary>
		/// Sets the mode and placement but leaves opening to the caller; placement reuses
		/// ScheduleEditorWindow's static helper.
		/// </summary>
		void InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode dialogMode, PlacementMode placementMode, FrameworkElement placementTarget)
		{
			var viewModel = InitializeCommunityItemSelectorDialogViewModel();
			viewModel.Mode = dialogMode;
			ScheduleEditorWindow.AdjustCommunityItemSelectorPopup(communityItemSelectorPopup, placementMode, placementTarget);
		}

		void AddReadWriteCommunityItemIconButton_Click(object sender, RoutedEventArgs e)
		{
			InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection, PlacementMode.Top, communityViewForReadWriteAuthorityPlacementHelperElement);
			popupCloser.OpenPopupInMouseEvent(communityItemSelectorPopup);
		}

		void AddReadCommunityItemIconButton_Click(object sender, RoutedEventArgs e)
		{
			InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.ReadGroupNUserSelection, PlacementMode.Top, communityViewForReadAuthorityPlacementHelperElement);
			popupCloser.OpenPopupInMouseEvent(communityItemSelectorPopup);
		}

		void AddReadWriteCommunityItemMenuItem_Click(object sender, RoutedEventArgs e)
		{
			InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.ReadWriteGroupNUserSelection, PlacementMode.Top, communityViewForReadWriteAuthorityPlacementHelperElement);
			communityItemSelectorPopup.IsOpen = true;
		}

		void AddReadCommunityItemMenuItem_Click(object sender, RoutedEventArgs e)
		{
			InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.ReadGroupNUserSelection, PlacementMode.Top, communityViewForReadAuthorityPlacementHelperElement);
			communityItemSelectorPopup.IsOpen = true;
		}

		void ChangeOwnerButton_Click(object sender, RoutedEventArgs e)
		{
			InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.OwnerSelection,
				PlacementMode.Bottom, communityViewForOwnerPlacementHelperElement);
			popupCloser.OpenPopupInMouseEvent(communityItemSelectorPopup);
		}



		/// <summary>
		/// Decides whether a press on a list item starts a drag and builds the dragged data.
		/// IsDraggable records whether the pressed item was selected and its data contract, and
		/// GetDataObject relies on that state, so it only makes sense after IsDraggable returned
		/// true.
		/// </summary>
		class AuthorityDragSourceAdvisor : UIHelper.DragSourceAdvisorBase
		{
			ListBox sourceListBox;
			bool isDraggedItemSelected;
			CommunityItem draggedCommunityItem;

			public AuthorityDragSourceAdvisor(ListBox sourceListBox)
			{
				this.sourceListBox = sourceListBox;
			}

			public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
			{
				if (!base.IsDraggable(dragElt, e))
				{
					return false;
				}
				// Refuses to drag when DataContext is not the editor view model or IsViewMode is
				// true, so a window in view mode cannot change authority by dragging.
				var viewModel = ((FrameworkElement)SourceUI).DataContext as CalendarEditorWindowViewModel;

				if (viewModel == null)
				{
					return false;
				}
				if (viewModel.IsViewMode)
				{
					return false;
				}

				ListBoxItem item = SourceUI.FindListBoxItem(Mouse.GetPosition(SourceUI));
				if (item == null)
				{
					return false;
				}

				CommunityItemViewModel communityItemViewModel = item.DataContext as CommunityItemViewModel;
				if (communityItemViewModel == null)
				{
					return false;
				}

				// Example: with three items selected, pressing one of them drags all three;
				// pressing an unselected item drags only that one.
				this.isDraggedItemSelected = item.IsSelected;
				this.draggedCommunityItem = communityItemViewModel.ToDataContract();
				return true;
			}

			public override DataObject GetDataObject(UIElement draggedElt)
			{
				CommunityItemDragContext dragContext = null;
				if (isDraggedItemSelected)
				{
					// Copies in SelectedItems order, casting each entry to CommunityItemViewModel.
					Coolendar2Api.DataContracts.CommunityItem[] communityItems = new Coolendar2Api.DataContracts.CommunityItem[sourceListBox.SelectedItems.Count];
					for (int i = 0; i < communityItems.Length; i++)
					{
						communityItems[i] = ((CommunityItemViewModel)sourceListBox.SelectedItems[i]).ToDataContract();
					}
					dragContext = new CommunityItemDragContext(communityItems);
				}
				else
				{
					Coolendar2Api.DataContracts.CommunityItem[] communityItems = new[] { this.draggedCommunityItem };
					dragContext = new CommunityItemDragContext(communityItems);
				}
				return new DataObject(CommunityItemDragContext.Format, dragContext);
			}
		}

		/// <summary>
		/// Holds the target list's flag, given to both CanMoveAuthorityCommunityItem and
		/// MoveAuthorityCommunityItem so the check and the move agree on the destination.
		/// </summary>
		class AuthorityDropTargetAdvisor : UIHelper.DropTargetAdvisorBase
		{
			bool isWriteAuthority;

			public AuthorityDropTargetAdvisor(bool isWriteAuthority)
			{
				this.isWriteAuthority = isWriteAuthority;
			}

			public override bool IsValidDataObject(DragEventArgs e)
			{
				// A drag offering neither Move nor Copy is rejected before the view model is
				// consulted.
				if ((e.Effects & (DragDropEffects.Move | DragDropEffects.Copy)) == 0)
				{
					return false;
				}

				var viewModel = ((FrameworkElement)TargetUI).DataContext as CalendarEditorWindowViewModel;
				if (viewModel == null)
				{
					return false;
				}

				if (!viewModel.CanDropCommunityItem())
				{
					return false;
				}

				var dragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
				if (dragContext != null)
				{
					// Contexts not marked as coming from this process are refused, as are data
					// objects without a CommunityItemDragContext.
					if (!dragContext.IsFromTheSameProcess)
					{
						return false;
					}
					if (!(viewModel.CanMoveAuthorityCommunityItem(dragContext.CommunityItems, isWriteAuthority)))
					{
						return false;
					}
					return true;
				}
				return false;
			}

			protected override void OnDropCompletedCore(DragEventArgs e)
			{
				// Effects start as None so a drop without a context reports no effect; a completed
				// move reports Move.
				e.Effects = DragDropEffects.None;
				var dragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
				if (dragContext != null)
				{
					var viewModel = ((FrameworkElement)TargetUI).DataContext as CalendarEditorWindowViewModel;
					viewModel.MoveAuthorityCommunityItem(dragContext.CommunityItems, isWriteAuthority);
					e.Effects = DragDropEffects.Move;
				}
			}
		}

		/// <summary>
		/// Accepts a drop only when it holds one item that is a User whose Key differs from the
		/// current owner's, then makes that user the owner.
		/// </summary>
		class OwnerDropTargetAdvisor : UIHelper.DropTargetAdvisorBase
		{
			public override bool IsValidDataObject(DragEventArgs e)
			{
				if ((e.Effects & (DragDropEffects.Move | DragDropEffects.Copy)) == 0)
				{
					return false;
				}

				var viewModel = ((FrameworkElement)TargetUI).DataContext as CalendarEditorWindowViewModel;
				if (viewModel == null)
				{
					return false;
				}

				if (!viewModel.CanDropCommunityItem())
				{
					return false;
				}

				var dragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
				if (dragContext != null)
				{
					if (!dragContext.IsFromTheSameProcess)
					{
						return false;
					}
					var communityItems = dragContext.CommunityItems;
					// Any drag carrying more than one item is rejected, since only a single user
					// can become owner.
					if (communityItems.Count > 1)
					{
						return false;
					}
					if (!((communityItems[0]) is Coolendar2Api.DataContracts.User))
					{
						return false;
					}

					var communityItem = (communityItems[0]) as Coolendar2Api.DataContracts.User;
					// With no current owner any user passes; dropping the current owner again is
					// rejected as no change.
					if (viewModel.OwnerViewModel != null && viewModel.OwnerViewModel.Key == communityItem.Key)
					{
						return false;
					}

					return true;
				}
				return false;
			}

			protected override void OnDropCompletedCore(DragEventArgs e)
			{
				e.Effects = DragDropEffects.None;
				var dragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
				if (dragContext != null)
				{
					var viewModel = ((FrameworkElement)TargetUI).DataContext as CalendarEditorWindowViewModel;
					viewModel.OwnerViewModel = new UserViewModel(Dispatcher.CurrentDispatcher, dragContext.CommunityItems[0] as Coolendar2Api.DataContracts.User);
					// Owner drops report Copy, unlike authority drops, which report Move.
					e.Effects = DragDropEffects.Copy;
				}
			}
		}
	}
}
