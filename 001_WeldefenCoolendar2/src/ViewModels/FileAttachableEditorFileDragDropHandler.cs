/*
 * Lets an element accept drops of existing files or of same-process attachment drag data, and adds
 * them to the attachment list exposed by its DataContext. PreviewDragEnter decides once per drag
 * whether to accept and stores that decision in two fields. PreviewDragOver reads those fields to
 * show the Copy effect, and the bubbling DragOver rejects everything else. PreviewDrop inspects
 * the data again and sends file paths to AddNewFile and file-link or file-info keys to
 * AddNewFileLinkAsync. It then updates the editor's more-info panel and command state.
 */
using System;
using System.Windows;
using System.IO;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2Api.DataContracts;
using System.Linq;

namespace Weldefen.Coolendar2.ViewModels
{
    public class FileAttachableEditorFileDragDropHandler
    {
        private FrameworkElement element;
        private bool isHandledInPreviewDragEnter;
        private DragDropEffects dragDropEffectsToUse;

        public FileAttachableEditorFileDragDropHandler(
            FrameworkElement element)
        {
            // The handlers are never removed, so the element's events keep this object alive for
            // as long as the element lives.
            if (element == null)
                throw new ArgumentNullException("element");

            this.element = element;
            this.element.AllowDrop = true;
            this.element.PreviewDragEnter += Element_PreviewDragEnter;
            this.element.PreviewDragOver += Element_PreviewDragOver;
            this.element.DragOver += Element_DragOver;
            this.element.PreviewDrop += Element_PreviewDrop;
        }

        private void Element_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Both fields are reset first, so a rejection, including the early returns below,
            // never inherits acceptance from the previous drag.
            isHandledInPreviewDragEnter = false;
            dragDropEffectsToUse = DragDropEffects.None;

            var container = element.DataContext as IAttachmentListViewModelContainer;
            if (container == null)
                return;
            if (!container.IsAttachmentSupported)
                return;

            try
            {
                var dataObject = e.Data as DataObject;

                if (dataObject != null &&
                    dataObject.ContainsFileDropList())
                {
                    // File.Exists is false for directories and for missing paths. Dropping two
                    // files plus one folder therefore rejects the file list and falls through to
                    // the drag-context checks. An empty list is accepted, because the loop never
                    // sets the flag.
                    bool hasNotExistingFile = false;
                    foreach (var filePath in dataObject.GetFileDropList())
                    {
                        if (!File.Exists(filePath))
                        {
                            hasNotExistingFile = true;
                            break;
                        }
                    }
                    if (!hasNotExistingFile)
                    {
                        isHandledInPreviewDragEnter = true;
                        return;
                    }
                }

                var fileLinkDragContext = e.Data.GetData(FileLinkDragContext.Format) as FileLinkDragContext;
                if (fileLinkDragContext != null && fileLinkDragContext.IsFromTheSameProcess)
                {
                    isHandledInPreviewDragEnter = true;
                    return;
                }

                var fileInfoDragContext = e.Data.GetData(FileInfoDragContext.Format) as FileInfoDragContext;
                if (fileInfoDragContext != null && fileInfoDragContext.IsFromTheSameProcess)
                {
                    isHandledInPreviewDragEnter = true;
                    return;
                }
            }
            finally
            {
                // This block runs on every return from the try, so each acceptance path gets the
                // Copy effect and marks the enter event handled in one place.
                if (isHandledInPreviewDragEnter)
                {
                    dragDropEffectsToUse = DragDropEffects.Copy;
                    e.Handled = true;
                }
            }
        }

        private void Element_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (isHandledInPreviewDragEnter)
            {
                e.Effects = dragDropEffectsToUse;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marking PreviewDragOver handled also marks its paired bubbling DragOver. This handler is
        /// attached without handledEventsToo, so it runs only for drags that were not accepted; it
        /// shows no-drop and stops further bubbling.
        /// </summary>
        private void Element_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void Element_PreviewDrop(object sender, DragEventArgs e)
        {
            var container = element.DataContext as IAttachmentListViewModelContainer;
            if (container == null)
                return;

            try
            {
                // Formats are tried in the same order as in PreviewDragEnter: file list, then file
                // links, then file infos. The first one present wins.
                var dataObject = e.Data as DataObject;

                if (dataObject != null &&
                    dataObject.ContainsFileDropList())
                {
                    // GetFileDropList returns a StringCollection, so Cast<string> is needed to
                    // pass the paths as a typed sequence.
                    container.AttachmentListViewModel.AddNewFile(dataObject.GetFileDropList().Cast<string>());
                    e.Handled = true;
                    return;
                }

                var fileLinkDragContext = e.Data.GetData(FileLinkDragContext.Format) as FileLinkDragContext;
                if (fileLinkDragContext != null)
                {
                    container.AttachmentListViewModel.AddNewFileLinkAsync(
                        fileLinkDragContext.FileLinkInfos.Select(p => p.FileInfo.Key));
                    e.Handled = true;
                    return;
                }

                var fileInfoDragContext = e.Data.GetData(FileInfoDragContext.Format) as FileInfoDragContext;
                if (fileInfoDragContext != null)
                {
                    container.AttachmentListViewModel.AddNewFileLinkAsync(
                        fileInfoDragContext.FileInfos.Select(p => p.Key));
                    e.Handled = true;
                    return;
                }
            }
            finally
            {
                // The post-drop work runs only when one of the branches above set Handled. A drop
                // with no recognized data leaves the panel and command state untouched.
                if (e.Handled)
                {
                    var moreInfoableViewModel = element.DataContext as IMoreInfoableViewModel;
                    if (moreInfoableViewModel != null &&
                        !(moreInfoableViewModel is ScheduleEditorWindowViewModel))
                        // 일정 에디터에서 "더 보기" 화면의 속성을 변경하면 입력에 문제가 생김.
                        moreInfoableViewModel.IsMoreInfoVisible = true;
                    // This still runs after a handled drop in the schedule editor, where the panel
                    // change above is skipped.
                    App.InvalidateRequerySuggestedAsync();
                }
            }
        }
    }
}
