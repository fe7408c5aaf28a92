/*
 * Code-behind for the attachment list, handling double-click saving and dragging attachments out
 * of the list. A double left click saves the clicked item's file link through the list's view
 * model. For dragging, the source advisor decides in IsDraggable whether a drag may start and
 * remembers the pressed item. GetDataObject then packs either the whole selection or that single
 * item into a FileLinkDragContext. The drop advisor rejects every data object, so the list serves
 * only as a drag source.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.SourceLibrary;
using static Weldefen.Coolendar2.UIHelper;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Views
{
    public partial class AttachmentListView : UserControl
    {
        public AttachmentListView()
        {
            InitializeComponent();

            // Both advisors are attached to this control through FluidKit's DragDropManager
            // attached properties.
            SetValue(DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor());
            SetValue(DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
        }

        private void AttachmentListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    // A single click returns at once, so only double (or higher) left clicks reach
                    // the save call.
                    if (e.ClickCount <= 1) return;

                    var fileLinkListViewModel = this.DataContext as AttachmentListViewModel;
                    if (fileLinkListViewModel == null) return;

                    var itemViewModel = ((FrameworkElement)sender).DataContext as AttachmentListItemViewModel;
                    if (itemViewModel == null) return;

                    // Only the clicked item is saved, even when other items are selected.
                    fileLinkListViewModel.SaveFileLink(new[] { itemViewModel }, true);
                    break;
            }
        }

        #region DragSourceAdvisor
        /// <summary>
        /// Its fields are filled in IsDraggable and read back in GetDataObject, so the two calls
        /// have to come in that order for the same drag.
        /// </summary>
        private class DragSourceAdvisor : DragSourceAdvisorBase
        {
            private bool isDraggedItemSelected;
            private FileLink draggedFileLink;
            private FileInfo draggedFileInfo;
            
            public override DragDropEffects SupportedEffects
            {
                get { return DragDropEffects.Copy | DragDropEffects.Move; }
            }

            public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (!base.IsDraggable(dragElt, e))
                {
                    return false;
                }

                // The list's view model comes from SourceUI's DataContext, not from the item that
                // was pressed.
                var dataContext = ((FrameworkElement)SourceUI).DataContext as AttachmentListViewModel;
                if (dataContext == null)
                {
                    return false;
                }

                // The item is found under the current mouse position over SourceUI; pressing empty
                // space gives null and no drag starts.
                var item = SourceUI.FindListBoxItem(Mouse.GetPosition(SourceUI));
                if (item == null)
                {
                    return false;
                }

                var viewModel = item.DataContext as AttachmentListItemViewModel;
                if (viewModel == null)
                {
                    return false;
                }

                // New attachments can't be dragged.
                if (viewModel.IsNew)
                {
                    return false;
                }

                // A selected item drags the whole selection, so one new item anywhere in the
                // selection blocks the drag. For example, three selected items with one of them
                // new gives false.
                if (item.IsSelected)
                {
                    if ((from p in dataContext.FileLinkCollectionView.Cast<AttachmentListItemViewModel>()
                         where p.IsSelected
                         where p.IsNew
                         select p).Any())
                    {
                        return false;
                    }
                }

                // Whether the pressed item was selected decides in GetDataObject between dragging
                // the selection and dragging this item alone.
                this.isDraggedItemSelected = item.IsSelected;
                this.draggedFileLink = viewModel.FileLink;
                this.draggedFileInfo = viewModel.FileInfo;
                return true;
            }

            public override System.Windows.DataObject GetDataObject(UIElement draggedElt)
            {
                FileLinkDragContext dragContext = null;
                // The selection is read again from the collection view at this point rather than
                // stored in IsDraggable.
                if (isDraggedItemSelected)
                {
                    var viewModels = (from p in (((FrameworkElement)SourceUI).DataContext as AttachmentListViewModel).FileLinkCollectionView.Cast<AttachmentListItemViewModel>()
                                      where p.IsSelected
                                      select p);
                    dragContext = new FileLinkDragContext((from p in viewModels
                                                          select new FileLinkDragContext.FileLinkInfo(p.FileInfo, p.FileLink)).ToArray());                 
                }
                else
                {
                    // An unselected item is dragged by itself, even when other items are selected.
                    dragContext = new FileLinkDragContext(new[] { new FileLinkDragContext.FileLinkInfo(draggedFileInfo, draggedFileLink) });
                }

                // Drop targets read the payload under FileLinkDragContext.Format.
                return new DataObject(FileLinkDragContext.Format, dragContext);
            }
        }
        #endregion

        #region DropTargetAdvisor
        private class DropTargetAdvisor : DropTargetAdvisorBase
        {
            /// <summary>
            /// Returning false turns away every drag, including ones that start in this same list.
            /// </summary>
            public override bool IsValidDataObject(DragEventArgs e)
            {
                return false;
            }
        }
        #endregion
    }
}
