/*
 * Builds the task editor window and attaches file drag-and-drop handling to it. A
 * ContentCompletedHandler callback moves keyboard focus to the content text box.
 */
using System;

using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Windows
{
    public partial class TaskEditorWindow : SimpleWindow
    {
        private ContentCompletedHandler contentCompletedHandler;
        private FileAttachableEditorFileDragDropHandler fileAttachableEditorFileDragDropHandler;

        public TaskEditorWindow()
        {
            this.InitializeComponent();

            this.contentCompletedHandler = new ContentCompletedHandler(this, () =>
            {
                // Deferred at Background priority so focus is set after higher-priority dispatcher
                // work that is already queued.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.contentTextBox.Focus();
                }), System.Windows.Threading.DispatcherPriority.Background);
            });

            this.fileAttachableEditorFileDragDropHandler = new FileAttachableEditorFileDragDropHandler(this);
        }
    }
}
