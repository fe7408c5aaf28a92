/*
 * Lets a single group node in the tree be dragged out through the FluidKit drag-drop manager,
 * while rejecting any drop. IsDraggable accepts the press only when the control's DataContext is a
 * GroupTreeViewModel and the pointer is over a TreeViewItem bound to a GroupViewModel. That group
 * must not be the all-groups entry, and its data contract is stored for later. GetDataObject wraps
 * that one stored item in a CommunityItemDragContext, so it depends on IsDraggable having run
 * first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// GroupTreeView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GroupTreeView : UserControl
    {
        public GroupTreeView()
        {
            InitializeComponent();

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

                GroupTreeViewModel groupTreeViewModel = ((FrameworkElement)this.SourceUI).DataContext as GroupTreeViewModel;

                if (groupTreeViewModel == null)
                {
                    return false;
                }

                TreeViewItem draggedTreeViewItem = this.SourceUI.FindTreeViewItem(Mouse.GetPosition(this.SourceUI));

                if (draggedTreeViewItem == null)
                {
                    return false;
                }

                GroupViewModel draggedGroupItemViewModel = draggedTreeViewItem.DataContext as GroupViewModel;

                if (draggedGroupItemViewModel == null)
                {
                    return false;
                }
                else if (draggedGroupItemViewModel.IsAllGroup)
                {
                    return false;
                }

                this.draggedCommunityItem = draggedGroupItemViewModel.ToDataContract();

                return true;
            }

            public override DataObject GetDataObject(UIElement draggedElt)
            {
                CommunityItemDragContext plainDataObject = null;

                // Unlike the list views, selection is ignored here: the payload always holds
                // exactly one item, the last one accepted by IsDraggable.
                CommunityItem[] groupTreeItems = new CommunityItem[] { this.draggedCommunityItem };

                plainDataObject = new CommunityItemDragContext(groupTreeItems);

                return new DataObject(CommunityItemDragContext.Format, plainDataObject);
            }

            private CommunityItem draggedCommunityItem;
        }

        private class DropTargetAdvisor : UIHelper.DropTargetAdvisorBase
        {
            public override bool IsValidDataObject(DragEventArgs e)
            {
                // Always false, so the tree accepts no drops.
                return false;
            }
        }
    }
}
