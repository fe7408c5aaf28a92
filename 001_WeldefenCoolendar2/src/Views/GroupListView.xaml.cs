/*
 * Makes the group list a drag source for the FluidKit drag-drop manager while refusing every drop
 * onto it. On a press, IsDraggable checks that the control's DataContext is a GroupListViewModel
 * and that the pointer is over a ListBoxItem bound to a GroupViewModel. It then records whether
 * that item is selected, along with its data contract. GetDataObject packages either every
 * selected item or only the pressed one into a CommunityItemDragContext, so IsDraggable must run
 * first to fill the advisor's fields.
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
    /// GroupListView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GroupListView : UserControl
    {
        public GroupListView()
        {
            InitializeComponent();

            // Each control gets its own advisor instances, and the drag source's fields are
            // overwritten by every accepted IsDraggable call.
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

                GroupListViewModel groupViewModel = ((FrameworkElement)this.SourceUI).DataContext as GroupListViewModel;

                if (groupViewModel == null)
                {
                    return false;
                }

                // The item is located from the pointer position inside the source control rather
                // than from dragElt; if no list item is found there, no drag starts.
                ListBoxItem draggedListBoxItem = this.SourceUI.FindListBoxItem(Mouse.GetPosition(this.SourceUI));

                if (draggedListBoxItem == null)
                {
                    return false;
                }

                GroupViewModel draggedGroupItemViewModel = draggedListBoxItem.DataContext as GroupViewModel;

                if (draggedGroupItemViewModel == null)
                {
                    return false;
                }

                // The selection flag picks GetDataObject's branch: pressing a selected item drags
                // the whole selection, while pressing an unselected item drags only that item. For
                // example, with three items selected and a fourth pressed, just the fourth is
                // carried.
                this.isDraggedItemSelected = draggedListBoxItem.IsSelected;
                this.draggedCommunityItem = draggedGroupItemViewModel.ToDataContract();

                return true;
            }

            public override DataObject GetDataObject(UIElement draggedElt)
            {
                CommunityItemDragContext plainDataObject = null;

                if (this.isDraggedItemSelected)
                {
                    GroupListViewModel groupListViewModel = ((FrameworkElement)this.SourceUI).DataContext as GroupListViewModel;
                    // The cast result is used without a null check, relying on IsDraggable having
                    // already seen a GroupListViewModel on the same control.
                    IList<GroupListItemViewModel> selectedGroupListItemViewModels = groupListViewModel.GetSelectedItems();

                    CommunityItem[] groupListItems = new CommunityItem[selectedGroupListItemViewModels.Count];

                    for (int i = 0; i < groupListItems.Length; i++)
                    {
                        // Items are copied in the order the view model returns them, so the
                        // payload keeps that order.
                        groupListItems[i] = selectedGroupListItemViewModels[i].ToDataContract();
                    }

                    plainDataObject = new CommunityItemDragContext(groupListItems);
                }
                else
                {
                    CommunityItem[] groupListItems = new CommunityItem[] { this.draggedCommunityItem };

                    plainDataObject = new CommunityItemDragContext(groupListItems);
                }

                return new DataObject(CommunityItemDragContext.Format, plainDataObject);
            }

            private bool isDraggedItemSelected;
            private CommunityItem draggedCommunityItem;
        }

        private class DropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            public override bool IsValidDataObject(DragEventArgs e)
            {
                // Always false, so nothing can be dropped onto the group list, not even its own
                // items.
                return false;
            }
        }
    }
}
