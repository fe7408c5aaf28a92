using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FluidKit.Helpers.DragDrop;
using Microsoft.Win32;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// Messages, questions, file dialogs, opening files and folders, and the bases of the views'
    /// drag-and-drop advisors. Message boxes may be shown from any thread.
    /// </summary>
    public static partial class UIHelper
    {
        #region Messages and questions

        private static string ProductName
        {
            get { return Properties.Resources.NotifyIconToolTipView_Label_ProductName; }
        }

        public static void ShowError(string message, string caption = null)
        {
            MessageBox.Show(message, caption ?? ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInfo(string message, string caption = null)
        {
            MessageBox.Show(message, caption ?? ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns OK or Cancel; <paramref name="defaultResult"/> is the button Enter presses.
        /// </summary>
        public static MessageBoxResult AskOkCancel(string message, MessageBoxResult defaultResult = MessageBoxResult.OK)
        {
            return MessageBox.Show(message, ProductName, MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultResult);
        }

        public static MessageBoxResult AskYesNo(string message, MessageBoxResult defaultResult = MessageBoxResult.Yes)
        {
            return MessageBox.Show(message, ProductName, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultResult);
        }

        public static MessageBoxResult AskYesNoCancel(string message, MessageBoxResult defaultResult = MessageBoxResult.Yes)
        {
            return MessageBox.Show(message, ProductName, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, defaultResult);
        }

        /// <summary>
        /// Deleting defaults to Cancel, so Enter removes nothing.
        /// </summary>
        public static MessageBoxResult AskDeleteCalendars(int count)
        {
            return AskOkCancel(string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNCalendars, count), MessageBoxResult.Cancel);
        }

        public static MessageBoxResult AskDeleteFileInfos(int count)
        {
            return AskOkCancel(string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNFiles, count), MessageBoxResult.Cancel);
        }

        public static MessageBoxResult AskDeleteFileLinks(int count)
        {
            return AskOkCancel(string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNFiles, count), MessageBoxResult.Cancel);
        }

        #endregion

        #region File dialogs

        /// <summary>
        /// Asks where to save a file named <paramref name="fileName"/>, starting in the download
        /// folder; null when the user cancels.
        /// </summary>
        public static string AskFilePathToSave(string fileName)
        {
            var extension = Path.GetExtension(fileName ?? "");
            var filter = Properties.Resources.UIHelper_FileDialog_AllFiles + "|*.*";
            if (!string.IsNullOrEmpty(extension))
                filter = string.Format(Properties.Resources.UIHelper_FileDialog_TheExtensionFile, extension.TrimStart('.')) + "|*" + extension + "|" + filter;

            var dialog = new SaveFileDialog
            {
                FileName = fileName ?? "",
                Filter = filter,
                InitialDirectory = DownloadConfig.Load().DefaultFolderPath,
                OverwritePrompt = true,
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Asks for the files to upload; null when the user cancels.
        /// </summary>
        public static IEnumerable<string> AskFilePathToUpload()
        {
            var dialog = new OpenFileDialog
            {
                Filter = Properties.Resources.UIHelper_FileDialog_AllFiles + "|*.*",
                Multiselect = true,
                CheckFileExists = true,
            };
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        #endregion

        #region Files and folders

        /// <summary>
        /// Opens the file with the program Windows associates with it.
        /// </summary>
        public static void RunFile(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            try
            {
                if (!File.Exists(filePath))
                {
                    ShowError(string.Format(Properties.Resources.S_TheFileNotExist, filePath));
                    return;
                }
                Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        public static void OpenFolder(string folderPath)
        {
            if (folderPath == null)
                throw new ArgumentNullException("folderPath");

            try
            {
                Directory.CreateDirectory(folderPath);
                Process.Start(new ProcessStartInfo(folderPath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        public static void OpenDefaultDownloadFolder()
        {
            OpenFolder(DownloadConfig.Load().DefaultFolderPath);
        }

        /// <summary>
        /// Opens the editor of a new schedule, task or calendar with the files attached.
        /// </summary>
        public static void OpenFileAttachableEditorWindow(FileLinkTargetType fileLinkTargetType, IEnumerable<int> fileInfoKeys)
        {
            var keys = fileInfoKeys.ToArray();
            switch (fileLinkTargetType)
            {
                case FileLinkTargetType.Schedule:
                    App.OpenScheduleEditorWindowAsync(attachedFileInfoKeys: keys);
                    break;
                case FileLinkTargetType.Task:
                    App.OpenTaskEditorWindowAsync(attachedFileInfoKeys: keys);
                    break;
                case FileLinkTargetType.Calendar:
                    App.OpenCalendarEditorWindowAsync(attachedFileInfoKeys: keys);
                    break;
                default:
                    throw new ArgumentException(string.Format("The FileLinkTargetType '{0}' can not be attached to a new item.", fileLinkTargetType));
            }
        }

        #endregion

        #region Drag and drop

        /// <summary>
        /// Base of the views' drag sources (FluidKit's DragDropManager drives them). A press on a
        /// scroll bar or on a disabled source does not start a drag.
        /// </summary>
        public abstract class DragSourceAdvisorBase : IDragSourceAdvisor
        {
            public UIElement SourceUI { get; set; }

            public bool IsMouseDown { get; set; }

            /// <summary>
            /// Copy and move, unless a view offers less.
            /// </summary>
            public virtual DragDropEffects SupportedEffects
            {
                get { return DragDropEffects.Copy | DragDropEffects.Move; }
            }

            public abstract DataObject GetDataObject(UIElement draggedElt);

            public virtual bool IsDraggable(UIElement dragElt, MouseButtonEventArgs e)
            {
                if (this.SourceUI == null || !this.SourceUI.IsEnabled)
                    return false;

                var pressed = e.OriginalSource as DependencyObject;
                return pressed == null || !(pressed is ScrollBar || pressed.FindFirstParent(typeof(ScrollBar)) != null);
            }

            /// <summary>
            /// The pressed point within the item under the pointer, so the preview keeps it under
            /// the pointer.
            /// </summary>
            public virtual Point GetOffset(UIElement dragElt, MouseButtonEventArgs e)
            {
                var item = dragElt.FindVisual(e.GetPosition(dragElt), new[] { typeof(ListBoxItem), typeof(TreeViewItem) }, null) as UIElement;
                return e.GetPosition(item ?? dragElt);
            }

            public virtual void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects)
            {
                this.IsMouseDown = false;
            }

            /// <summary>
            /// The window's content, whose adorner layer shows the drop preview.
            /// </summary>
            public virtual UIElement GetTopContainer()
            {
                return GetWindowContent(this.SourceUI);
            }
        }

        /// <summary>
        /// Base of the views' drop targets. A drop of data the target refuses changes nothing.
        /// </summary>
        public abstract partial class DropTargetAdvisorBase : IDropTargetAdvisor
        {
            public UIElement TargetUI { get; set; }

            public virtual bool ApplyMouseOffset
            {
                get { return true; }
            }

            public abstract bool IsValidDataObject(DragEventArgs e);

            public void OnDropCompleted(DragEventArgs e)
            {
                if (!this.IsValidDataObject(e))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                this.OnDropCompletedCore(e);
            }

            protected virtual void OnDropCompletedCore(DragEventArgs e)
            {
                e.Effects = DragDropEffects.None;
            }

            public UIElement GetVisualFeedback(IDataObject obj)
            {
                return this.GetVisualFeedbackCore(obj);
            }

            /// <summary>
            /// A plain box naming the dropped files, or an empty marker for other data.
            /// </summary>
            protected virtual UIElement GetVisualFeedbackCore(IDataObject dataObject)
            {
                var files = dataObject.GetDataPresent(DataFormats.FileDrop) ? dataObject.GetData(DataFormats.FileDrop) as string[] : null;
                return new Border
                {
                    BorderThickness = new Thickness(1),
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    Background = SystemColors.WindowBrush,
                    Padding = new Thickness(4, 2, 4, 2),
                    MinWidth = 16,
                    MinHeight = 16,
                    Opacity = 0.8,
                    IsHitTestVisible = false,
                    Child = new TextBlock { Text = files == null ? "" : string.Join(Environment.NewLine, files.Select(Path.GetFileName)) },
                };
            }

            public virtual UIElement GetTopContainer()
            {
                return GetWindowContent(this.TargetUI);
            }
        }

        private static UIElement GetWindowContent(UIElement element)
        {
            if (element == null)
                return null;
            var window = Window.GetWindow(element);
            return (window != null ? window.Content as UIElement : null) ?? element;
        }

        #endregion
    }
}
