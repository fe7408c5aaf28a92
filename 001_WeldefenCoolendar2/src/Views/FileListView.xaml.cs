using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FluidKit.Helpers.DragDrop;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;
using static Weldefen.Coolendar2.UIHelper;

namespace Weldefen.Coolendar2.Views
{
    /// <summary>
    /// The file management window's list: a double click saves the file, and files can be dragged
    /// onto an editor to attach them.
    /// </summary>
    public partial class FileListView : UserControl
    {
        public FileListView()
        {
            this.InitializeComponent();

            this.SetValue(DragDropManager.DragSourceAdvisorProperty, new DragSourceAdvisor());
            this.SetValue(DragDropManager.DropTargetAdvisorProperty, new DropTargetAdvisor());
        }

        private void FileListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left double click (ClickCount 2 or more) saves; single clicks are left to
            // selection and dragging.
            if (e.ChangedButton != MouseButton.Left || e.ClickCount <= 1)
                return;

            var fileListViewModel = this.DataContext as FileListViewModel;
            var itemViewModel = ((FrameworkElement)sender).DataContext as FileListItemViewModel;
            if (fileListViewModel == null || itemViewModel == null)
                return;

            fileListViewModel.SaveFileInfo(new[] { itemViewModel }, true);
        }

        /// <summary>
        /// Drags the selection when the pressed file is selected, else the pressed file alone.
        /// </summary>
        private class DragSourceAdvisor : DragSourceAdvisorBase
        {
            private FileListItemViewModel draggedViewModel;

            public override DragDropEffects SupportedEffects
            {
                // Copy only: dragging a file to an editor never removes it from this list.
                get { return DragDropEffects.Copy; }
            }

            public override bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (!base.IsDraggable(dragElt, e))
                    return false;

                // GetDataObject casts this DataContext to FileListViewModel, so any other context
                // refuses the drag here.
                if (!(((FrameworkElement)this.SourceUI).DataContext is FileListViewModel))
                    return false;

                // The item under the mouse at press time is remembered for GetDataObject, since
                // the drop data is built later.
                var item = this.SourceUI.FindListBoxItem(Mouse.GetPosition(this.SourceUI));
                this.draggedViewModel = item != null ? item.DataContext as FileListItemViewModel : null;
                return this.draggedViewModel != null;
            }

            public override DataObject GetDataObject(UIElement draggedElt)
            {
                var listViewModel = (FileListViewModel)((FrameworkElement)this.SourceUI).DataContext;
                // A selected pressed item drags the whole selection in view order. An unselected
                // one drags alone and leaves the selection unchanged.
                var viewModels = this.draggedViewModel.IsSelected
                    ? listViewModel.FileInfoCollectionView.Cast<FileListItemViewModel>().Where(p => p.IsSelected).ToArray()
                    : new[] { this.draggedViewModel };
                return new DataObject(FileInfoDragContext.Format, new FileInfoDragContext(viewModels.Select(p => p.FileInfo).ToArray()));
            }
        }

        private class DropTargetAdvisor : DropTargetAdvisorBase
        {
            public override bool IsValidDataObject(DragEventArgs e)
            {
                // No data object is ever accepted, so this list works as a drag source only.
                return false;
            }
        }
    }
}
