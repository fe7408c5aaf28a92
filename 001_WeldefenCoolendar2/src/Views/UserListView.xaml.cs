/*
 * Makes the user list a drag source for the FluidKit drag-drop manager and refuses every drop onto
 * it. IsDraggable accepts a press only when the control's DataContext is a UserListViewModel and
 * the pointer is over a ListBoxItem bound to a UserViewModel. It records that item's selection
 * state and data contract. GetDataObject reads those fields to build a CommunityItemDragContext
 * holding either the whole selection or just the pressed user, so the two calls must happen in
 * that order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Views
{
	/// <summary>
	/// UserListView.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class UserListView : UserControl
    {
        public UserListView()
        {
            InitializeComponent();

            // Each control gets its own advisor instances, so state recorded by this drag source
            // is not shared with other views.
            this.SetValue(FluidKit.Helpers.DragDrop.DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor());
            this.SetValue(FluidKit.Helpers.DragDrop.DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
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

                UserListViewModel userViewModel = ((FrameworkElement)this.SourceUI).DataContext as UserListViewModel;

                if (userViewModel == null)
                {
                    return false;
                }

                // The item is found from the pointer position inside the source control, not from
                // dragElt; if no list item is there, no drag starts.
                ListBoxItem draggedListBoxItem = this.SourceUI.FindListBoxItem(Mouse.GetPosition(this.SourceUI));

                if (draggedListBoxItem == null)
                {
                    return false;
                }

				UserViewModel draggedUserItemViewModel = draggedListBoxItem.DataContext as UserViewModel;

                if (draggedUserItemViewModel == null)
                {
                    return false;
                }

                // For example, with users A and B selected, pressing A later drags both of them,
                // while pressing an unselected C drags C alone.
                this.isDraggedItemSelected = draggedListBoxItem.IsSelected;
                this.draggedCommunityItem = draggedUserItemViewModel.ToDataContract();

                return true;
            }

            public override DataObject GetDataObject(UIElement draggedElt)
            {
                CommunityItemDragContext plainDataObject = null;

                if (this.isDraggedItemSelected)
                {
                    UserListViewModel userListViewModel = ((FrameworkElement)this.SourceUI).DataContext as UserListViewModel;
                    // The cast result is used without a null check; IsDraggable already confirmed
                    // the DataContext type on the same control.
                    IList<UserListItemViewModel> selectedUserListItemViewModels = userListViewModel.GetSelectedItems();

                    CommunityItem[] userListItems = new CommunityItem[selectedUserListItemViewModels.Count];

                    for (int i = 0; i < userListItems.Length; i++)
                    {
                        userListItems[i] = selectedUserListItemViewModels[i].ToDataContract();
                    }

                    plainDataObject = new CommunityItemDragContext(userListItems);
                }
                else
                {
                    CommunityItem[] userListItems = new CommunityItem[] { this.draggedCommunityItem };

                    plainDataObject = new CommunityItemDragContext(userListItems);
                }

                // Both branches use the same format, so a drop target cannot tell a selection drag
                // from a single-item drag by the format alone.
                return new DataObject(CommunityItemDragContext.Format, plainDataObject);
            }

            private bool isDraggedItemSelected;
            private CommunityItem draggedCommunityItem;
        }

        private class DropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            public override bool IsValidDataObject(DragEventArgs e)
            {
                // Always false: the user list accepts no drops.
                return false;
            }
        }
    }
}
