using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// An item of the task list: the task with its selection and its editor.
    /// </summary>
    public class TaskListItemViewModel : TaskViewModel, ISelectableViewModel
    {
        public TaskListItemViewModel(Dispatcher dispatcher, Task task)
            : base(dispatcher, SyncStateChecker.AlwaysSynchronized, task)
        {
        }

        private bool isSelected;

        /// <summary>
        /// The list's own selection: the schedule views' IsSelected holds only while their filter
        /// is satisfied, which the task list never evaluates.
        /// </summary>
        public new bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value, "IsSelected"); }
        }

        private DelegateCommand editCommand;

        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    editCommand = new DelegateCommand(Edit, CanEdit);
                }
                return editCommand;
            }
        }

        private DelegateCommand toggleIsCompletedCommand;

        /// <summary>
        /// Marks the task done, or not done again, through the engine; the item changes when the
        /// engine reports the edit.
        /// </summary>
        public ICommand ToggleIsCompletedCommand
        {
            get
            {
                if (toggleIsCompletedCommand == null)
                {
                    toggleIsCompletedCommand = new DelegateCommand(
                        () => TaskListViewModel.EditIsCompletedTask(Dispatcher, new[] { this }, !IsCompleted),
                        () => TaskListViewModel.CanEditIsCompletedTask(Dispatcher, new[] { this }, !IsCompleted));
                }
                return toggleIsCompletedCommand;
            }
        }

        private DelegateCommand toggleIsImportantCommand;

        public ICommand ToggleIsImportantCommand
        {
            get
            {
                if (toggleIsImportantCommand == null)
                {
                    toggleIsImportantCommand = new DelegateCommand(
                        () => TaskListViewModel.EditIsImportantTask(Dispatcher, new[] { this }, !IsImportant),
                        () => TaskListViewModel.CanEditIsImportantTask(Dispatcher, new[] { this }, !IsImportant));
                }
                return toggleIsImportantCommand;
            }
        }

        public bool CanEdit()
        {
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// Opens the task editor on this task.
        /// </summary>
        public void Edit()
        {
            if (!CanEdit())
            {
                return;
            }

            App.OpenTaskEditorWindowAsync(Key);
        }
    }
}
