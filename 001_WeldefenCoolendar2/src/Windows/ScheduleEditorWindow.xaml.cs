/*
 * Sets up drag-and-drop and a shared member-picker popup for the schedule editor window. A drag
 * source on the read-authority list box packs the pressed item, or the whole selection when the
 * pressed item is selected, into a CommunityItemDragContext. Drop targets on that list box and on
 * the owner panel check this context against the ScheduleEditorWindowViewModel in the target's
 * DataContext. They then either move the items into the authority list or replace the owner. One
 * popup serves both adding members and choosing an owner: each click handler sets the dialog mode
 * and placement before opening it. The dialog view model is created once and reused, and its
 * events call the same view model methods the drops use.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Windows
{
    public partial class ScheduleEditorWindow : MoreInfoableSimpleWindow
    {
        /// <summary>
        /// Decides whether a press on the authority list starts a drag, and builds the dragged
        /// data. IsDraggable records state that GetDataObject reads later, so for one drag they
        /// must run in that order.
        /// </summary>
        private class AuthorityDragSourceAdvisor : UIHelper.DragSourceAdvisorBase
        {
            /// <summary>
            /// List box whose SelectedItems supply the payload when the pressed item is part of the
            /// selection.
            /// </summary>
            private System.Windows.Controls.ListBox sourceListBox;
            /// <summary>
            /// Set by IsDraggable; GetDataObject uses it to choose between dragging the whole
            /// selection and only the pressed item.
            /// </summary>
            private bool isDraggedItemSelected;
            /// <summary>
            /// Data-contract snapshot of the pressed item, used only when that item was not
            /// selected.
            /// </summary>
            private CommunityItem draggedCommunityItem;

            public AuthorityDragSourceAdvisor(System.Windows.Controls.ListBox sourceListBox)
            {
                this.sourceListBox = sourceListBox;
            }

            #region DragDropManager.DragSourceAdvisor 구현

            /// <summary>
            /// Refuses the drag if the base check fails, if the source's DataContext is not a
            /// ScheduleEditorWindowViewModel, or if that view model is in view mode. It also
            /// refuses if no list box item bound to a CommunityItemViewModel lies under the mouse.
            /// </summary>
            public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (!base.IsDraggable(dragElt, e))
                    return false;

                ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = ((FrameworkElement)SourceUI).DataContext as ScheduleEditorWindowViewModel;
                if (scheduleEditorWindowViewModel == null)
                    return false;

                if (scheduleEditorWindowViewModel.IsViewMode)
                    return false;

                // The item is hit-tested at the current mouse position relative to SourceUI, not
                // taken from the event arguments.
                System.Windows.Controls.ListBoxItem listBoxItem = Extensions.FindListBoxItem(SourceUI, Mouse.GetPosition(SourceUI));
                if (listBoxItem == null)
                    return false;

                CommunityItemViewModel communityItemViewModel = listBoxItem.DataContext as CommunityItemViewModel;
                if (communityItemViewModel == null)
                    return false;

                // Both fields are written only when the drag is accepted, so a refused press
                // leaves the values from the last accepted drag.
                this.isDraggedItemSelected = listBoxItem.IsSelected;
                this.draggedCommunityItem = communityItemViewModel.ToDataContract();

                return true;
            }

            /// <summary>
            /// Example: with three items selected and the pressed one among them, the payload holds
            /// all three in SelectedItems order. Pressing an unselected item drags only that item,
            /// even while others stay selected.
            /// </summary>
            public override DataObject GetDataObject(UIElement draggedElt)
            {
                CommunityItemDragContext dragContext = null;
                if (this.isDraggedItemSelected)
                {
                    CommunityItem[] draggedCommunityItems = new CommunityItem[this.sourceListBox.SelectedItems.Count];

                    for (int i = 0; i < draggedCommunityItems.Length; i++)
                        draggedCommunityItems[i] = ((CommunityItemViewModel)this.sourceListBox.SelectedItems[i]).ToDataContract();

                    dragContext = new CommunityItemDragContext(draggedCommunityItems);
                }
                else
                {
                    CommunityItem[] draggedCommunityItems = new CommunityItem[] { draggedCommunityItem };
                    dragContext = new CommunityItemDragContext(draggedCommunityItems);
                }

                // Stored under CommunityItemDragContext.Format, the same key both drop targets
                // read back.
                return new System.Windows.DataObject(CommunityItemDragContext.Format, dragContext);
            }

            #endregion DragDropManager.DragSourceAdvisor 구현
        }

        /// <summary>
        /// Accepts community-item drags onto the authority list and passes the items to the view
        /// model's MoveAuthorityCommunityItem.
        /// </summary>
        private class AuthorityDropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            #region DragDropManager.DropTargetAdvisor 구현

            /// <summary>
            /// Checks run in order: the effects allow copy or move, the DataContext is the view
            /// model, and CanDropCommunityItem passes. Then a drag context must be present under
            /// its format, come from the same process, and be accepted by
            /// CanMoveAuthorityCommunityItem. Data in any other format is refused.
            /// </summary>
            public override bool IsValidDataObject(DragEventArgs e)
            {
                // If the source offers neither Copy nor Move, for example Link only, the masked
                // value is zero and the drop is refused.
                if ((e.Effects & (System.Windows.DragDropEffects.Copy | DragDropEffects.Move)) == 0)
                    return false;

                ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = ((FrameworkElement)TargetUI).DataContext as ScheduleEditorWindowViewModel;
                if (scheduleEditorWindowViewModel == null)
                    return false;

                if (!scheduleEditorWindowViewModel.CanDropCommunityItem())
                    return false;

                CommunityItemDragContext communityItemDragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
                if (communityItemDragContext != null)
                {
                    if (!communityItemDragContext.IsFromTheSameProcess)
                        return false;

                    if (!scheduleEditorWindowViewModel.CanMoveAuthorityCommunityItem(communityItemDragContext.CommunityItems))
                        return false;

                    return true;
                }

                return false;
            }

            protected override void OnDropCompletedCore(DragEventArgs e)
            {
                // Effects start as None, so a drop without a drag context reports that nothing
                // happened. Only after the move does it report Move.
                e.Effects = System.Windows.DragDropEffects.None;

                CommunityItemDragContext communityItemDragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
                if (communityItemDragContext != null)
                {
                    ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = ((FrameworkElement)TargetUI).DataContext as ScheduleEditorWindowViewModel;
                    scheduleEditorWindowViewModel.MoveAuthorityCommunityItem(communityItemDragContext.CommunityItems);

                    e.Effects = System.Windows.DragDropEffects.Move;
                }
            }

            #endregion DragDropManager.DropTargetAdvisor 구현
        }

        /// <summary>
        /// Accepts exactly one user dropped on the owner panel and makes that user the owner.
        /// </summary>
        private class OwnerDropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            #region DragDropManager.DropTargetAdvisor 구현

            public override bool IsValidDataObject(DragEventArgs e)
            {
                if ((e.Effects & (System.Windows.DragDropEffects.Copy | DragDropEffects.Move)) == 0)
                    return false;

                ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = ((FrameworkElement)TargetUI).DataContext as ScheduleEditorWindowViewModel;
                if (scheduleEditorWindowViewModel == null)
                    return false;

                if (!scheduleEditorWindowViewModel.CanDropCommunityItem())
                    return false;

                CommunityItemDragContext communityItemDragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
                if (communityItemDragContext != null)
                {
                    if (!communityItemDragContext.IsFromTheSameProcess)
                        return false;

                    var dragCommunityItems = communityItemDragContext.CommunityItems;
                    // Dragging two users, or a user together with a group, is refused here.
                    if (dragCommunityItems.Count > 1)
                        return false;
                    
                    // A group dragged on its own is refused, because only a User can pass this
                    // check.
                    if (!(dragCommunityItems[0] is User))
                        return false;

                    User dragUser = dragCommunityItems[0] as User;
                    // Dropping the current owner again is refused by comparing Key. When no owner
                    // is set, any user passes.
                    if (scheduleEditorWindowViewModel.OwnerViewModel != null && scheduleEditorWindowViewModel.OwnerViewModel.Key == dragUser.Key)
                        return false;

                    return true;
                }

                return false;
            }

            protected override void OnDropCompletedCore(DragEventArgs e)
            {
                // Effects stay None until the owner is replaced; then Copy is reported, unlike the
                // Move reported by the authority target.
                e.Effects = System.Windows.DragDropEffects.None;

                CommunityItemDragContext communityItemDragContext = e.Data.GetData(CommunityItemDragContext.Format) as CommunityItemDragContext;
                if (communityItemDragContext != null)
                {
                    ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = ((FrameworkElement)TargetUI).DataContext as ScheduleEditorWindowViewModel;
                    // The owner becomes a new UserViewModel built from the single dragged user, on
                    // the current thread's dispatcher.
                    scheduleEditorWindowViewModel.OwnerViewModel = new UserViewModel(System.Windows.Threading.Dispatcher.CurrentDispatcher, communityItemDragContext.CommunityItems[0] as User);

                    e.Effects = System.Windows.DragDropEffects.Copy;
                }
            }

            #endregion DragDropManager.DropTargetAdvisor 구현
        }

        /// <summary>
        /// Registered with communityItemSelectorPopup in the constructor, and used to open that
        /// popup from the button click handlers.
        /// </summary>
        private PopupCloser popupCloser;
        private ContentCompletedHandler contentCompletedHandler;
        private FileAttachableEditorFileDragDropHandler fileAttachableEditorFileDragDropHandler;

        public ScheduleEditorWindow()
        {
            this.InitializeComponent();

            // Only the authority list is both a drag source and a drop target, so a drag within
            // that list also goes through AuthorityDropTargetAdvisor. The owner panel only
            // receives drops.
            this.readAuthorityCommunityItemListBox.SetValue(DragDropManager.DragSourceAdvisorProperty, new AuthorityDragSourceAdvisor(this.readAuthorityCommunityItemListBox));
            this.readAuthorityCommunityItemListBox.SetValue(DragDropManager.DropTargetAdvisorProperty, new AuthorityDropTargetAdvisor());

            this.ownerPanel.SetValue(DragDropManager.DropTargetAdvisorProperty, new OwnerDropTargetAdvisor());

            this.popupCloser = new PopupCloser(this.Dispatcher, this);
            this.popupCloser.Register(this.communityItemSelectorPopup);

            this.contentCompletedHandler = new ContentCompletedHandler(this, () =>
            {
                // BeginInvoke at Background priority defers the focus call until dispatcher work
                // queued at higher priority has run.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.nameTextBox.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            });

            this.fileAttachableEditorFileDragDropHandler = new FileAttachableEditorFileDragDropHandler(this);
        }

        /// <summary>
        /// Matches the popup's width to the target, with a minimum of 610. A narrower target shifts
        /// the popup left by half the shortfall so it stays centred; for a 500-wide target the
        /// offset is -55 and the width 610. The vertical offset places it 4 away from the target:
        /// -4 above for Top, +4 below for any other mode.
        /// </summary>
        public static void AdjustCommunityItemSelectorPopup(Popup communityItemSelectorPopup, PlacementMode placementMode, FrameworkElement placementTarget)
        {
            communityItemSelectorPopup.PlacementTarget = placementTarget;
            communityItemSelectorPopup.Placement = placementMode;
            communityItemSelectorPopup.Width = placementTarget.ActualWidth;
            if (communityItemSelectorPopup.Width < 610)
            {
                communityItemSelectorPopup.HorizontalOffset = -((610 - communityItemSelectorPopup.Width) / 2);
                communityItemSelectorPopup.Width = 610;
            }
            communityItemSelectorPopup.VerticalOffset = (placementMode == PlacementMode.Top) ? (-4) : (4);
        }

        /// <summary>
        /// On first use, the view model is created and stored in the dialog view's DataContext.
        /// Later calls find it there and return it without subscribing to events again or calling
        /// LoadAsync again, so each handler is attached only once.
        /// </summary>
        private CommunityItemSelectorDialogViewModel InitializeCommunityItemSelectorDialogViewModel()
        {
            CommunityItemSelectorDialogViewModel communityItemSelectorDialogViewModel = this.communityItemSelectorDialogView.DataContext as CommunityItemSelectorDialogViewModel;
            if (communityItemSelectorDialogViewModel == null)
            {
                communityItemSelectorDialogViewModel = new CommunityItemSelectorDialogViewModel(this.Dispatcher);

                communityItemSelectorDialogViewModel.CloseRequested += (_, __) => this.communityItemSelectorPopup.IsOpen = false;
                communityItemSelectorDialogViewModel.AddGroupRequested += (_, e) =>
                {
                    ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = this.DataContext as ScheduleEditorWindowViewModel;
                    // Groups chosen in the dialog take the same MoveAuthorityCommunityItem path as
                    // a drop onto the authority list.
                    scheduleEditorWindowViewModel.MoveAuthorityCommunityItem(e.Groups.Cast<CommunityItem>().ToArray());
                };
                communityItemSelectorDialogViewModel.AddUserRequested += (_, e) =>
                {
                    ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = this.DataContext as ScheduleEditorWindowViewModel;
                    scheduleEditorWindowViewModel.MoveAuthorityCommunityItem(e.Users.Cast<CommunityItem>().ToArray());
                };
                communityItemSelectorDialogViewModel.SetOwnerRequested += (_, e) =>
                {
                    ScheduleEditorWindowViewModel scheduleEditorWindowViewModel = this.DataContext as ScheduleEditorWindowViewModel;
                    // Mirrors the owner drop: the chosen user is wrapped in a new UserViewModel
                    // and set as owner.
                    scheduleEditorWindowViewModel.OwnerViewModel = new UserViewModel(System.Windows.Threading.Dispatcher.CurrentDispatcher, e.User);
                };

                this.communityItemSelectorDialogView.DataContext = communityItemSelectorDialogViewModel;
                communityItemSelectorDialogViewModel.LoadAsync(false);
            }
            return communityItemSelectorDialogViewModel;
        }

        /// <summary>
        /// The same popup and view model serve both member and owner selection, so Mode is set on
        /// every call, replacing the previous mode.
        /// </summary>
        private void InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode dialogMode, PlacementMode placementMode, FrameworkElement placementTarget)
        {
            CommunityItemSelectorDialogViewModel communityItemSelectorDialogViewModel = this.InitializeCommunityItemSelectorDialogViewModel();
            communityItemSelectorDialogViewModel.Mode = dialogMode;

            AdjustCommunityItemSelectorPopup(this.communityItemSelectorPopup, placementMode, placementTarget);
        }

        private void AddCommunityItemIconButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens above the sharing placement element, via popupCloser because the open happens
            // from a mouse click.
            this.InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.ReadGroupNUserSelection, PlacementMode.Top, this.communityViewForSharePlacementHelperElement);

            this.popupCloser.OpenPopupInMouseEvent(this.communityItemSelectorPopup);
        }

        private void AddCommunityItemMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.ReadGroupNUserSelection, PlacementMode.Top, this.communityViewForSharePlacementHelperElement);

            // The menu item path sets IsOpen directly instead of going through popupCloser.
            this.communityItemSelectorPopup.IsOpen = true;
        }

        private void ChangeOwnerButton_Click(object sender, RoutedEventArgs e)
        {
            // Owner selection opens below the owner placement element, whereas member selection
            // opens above its own element.
            this.InitializeCommunityItemSelectorPopup(CommunityItemSelectorDialogMode.OwnerSelection, PlacementMode.Bottom, this.communityViewForOwnerPlacementHelperElement);

            this.popupCloser.OpenPopupInMouseEvent(this.communityItemSelectorPopup);
        }
    }
}
