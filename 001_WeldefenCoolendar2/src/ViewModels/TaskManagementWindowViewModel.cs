/*
 * Drives the task management window over one TaskListViewModel, created on first use, which holds
 * the search words, the completion filter, the paging and the loaded tasks. Changing the
 * completion filter, changing the order, cancelling the search and running it all end in Search,
 * which asks the list for its first page with this class's sort target and direction. The three
 * order button texts are raised again after each change of order. The quick add builds and
 * validates a task from the typed content and hands it to the engine, while the detailed add opens
 * the editor with that content. Persisting and recovering pass straight through to the list.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The task management window: search words, whether completed tasks are shown and the sort
    /// order over the existing TaskListViewModel, which lists, pages, edits and deletes the tasks;
    /// and the quick add of a task by its content.
    /// </summary>
    public class TaskManagementWindowViewModel : RefreshableWindowViewModel, IPersistableViewModel, ILoadInitializableViewModel
    {
        private TaskListViewModel taskListViewModel;
        /// <summary>
        /// The starting order is newest created first, the same direction OrderBy gives CreateDate
        /// when it is chosen.
        /// </summary>
        private TaskSortTarget sortTarget = TaskSortTarget.CreateDate;
        private ListSortDirection sortDirection = ListSortDirection.Descending;
        private string newTaskContent;
        private DelegateCommand searchCommand;
        private DelegateCommand cancelSearchCommand;
        private DelegateCommand orderByDueDateCommand;
        private DelegateCommand orderByIsImportantCommand;
        private DelegateCommand orderByCreateDateCommand;
        private DelegateCommand addTaskCommand;
        private DelegateCommand addTaskDetailCommand;

        public TaskManagementWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.WindowTitle = Properties.Resources.TaskManagementWindow_Title;
        }

        public TaskListViewModel TaskListViewModel
        {
            // Created on first read and then kept; every member here reaches the list through this
            // property.
            get { return this.taskListViewModel ?? (this.taskListViewModel = new TaskListViewModel(this.Dispatcher)); }
        }

        /// <summary>
        /// Shows completed tasks too (no completion filter) or only the tasks not yet done. Changing
        /// it searches again at once.
        /// </summary>
        public bool IsCompletedTaskIncluded
        {
            // The list's IsCompleted acts as a three-state filter: null shows all tasks and false
            // only those not done, so anything but false counts as included. Setting true writes
            // null and setting false writes false; true is never written.
            get { return this.TaskListViewModel.IsCompleted != false; }
            set
            {
                // An unchanged value returns before the search, so setting the same value again
                // does not reload the list.
                if (value == this.IsCompletedTaskIncluded)
                    return;

                this.TaskListViewModel.IsCompleted = value ? (bool?)null : false;
                this.OnPropertyChanged("IsCompletedTaskIncluded");
                this.Search();
            }
        }

        public string OrderByDueDateText
        {
            get
            {
                return GetOrderText(TaskSortTarget.DueDate, Properties.Resources.TaskManagementWindow_Button_OrderByDueDate,
                    Properties.Resources.TaskManagementWindow_Button_OrderByDueDateAsc, Properties.Resources.TaskManagementWindow_Button_OrderByDueDateDesc);
            }
        }

        public string OrderByIsImportantText
        {
            get
            {
                return GetOrderText(TaskSortTarget.IsImportant, Properties.Resources.TaskManagementWindow_Button_OrderByIsImportant,
                    Properties.Resources.TaskManagementWindow_Button_OrderByIsImportantAsc, Properties.Resources.TaskManagementWindow_Button_OrderByIsImportantDesc);
            }
        }

        public string OrderByCreateDateText
        {
            get
            {
                return GetOrderText(TaskSortTarget.CreateDate, Properties.Resources.Button_OrderByCreateDate,
                    Properties.Resources.Button_OrderByCreateDateAsc, Properties.Resources.Button_OrderByCreateDateDesc);
            }
        }

        private string GetOrderText(TaskSortTarget target, string text, string ascendingText, string descendingText)
        {
            // Only the button for the active target shows a direction, and the other two show
            // their plain text. For example, with CreateDate descending, OrderByCreateDateText is
            // the descending text while the due-date button reads plainly.
            if (this.sortTarget != target)
                return text;

            return this.sortDirection == ListSortDirection.Ascending ? ascendingText : descendingText;
        }

        /// <summary>
        /// The content of the task the quick add creates.
        /// </summary>
        public string NewTaskContent
        {
            get { return this.newTaskContent; }
            set { this.SetProperty(ref this.newTaskContent, value, "NewTaskContent"); }
        }

        public ICommand SearchCommand
        {
            get { return this.searchCommand ?? (this.searchCommand = new DelegateCommand(this.Search, this.CanSearch)); }
        }

        public ICommand CancelSearchCommand
        {
            get
            {
                return this.cancelSearchCommand ?? (this.cancelSearchCommand = new DelegateCommand(() =>
                {
                    // Clearing the words and then searching reloads the first page without a word
                    // filter, keeping the completion filter and the order.
                    this.TaskListViewModel.SearchWords = null;
                    this.Search();
                }, this.CanSearch));
            }
        }

        public ICommand OrderByDueDateCommand
        {
            get { return this.orderByDueDateCommand ?? (this.orderByDueDateCommand = new DelegateCommand(() => this.OrderBy(TaskSortTarget.DueDate), this.CanSearch)); }
        }

        public ICommand OrderByIsImportantCommand
        {
            get { return this.orderByIsImportantCommand ?? (this.orderByIsImportantCommand = new DelegateCommand(() => this.OrderBy(TaskSortTarget.IsImportant), this.CanSearch)); }
        }

        public ICommand OrderByCreateDateCommand
        {
            get { return this.orderByCreateDateCommand ?? (this.orderByCreateDateCommand = new DelegateCommand(() => this.OrderBy(TaskSortTarget.CreateDate), this.CanSearch)); }
        }

        public ICommand AddTaskCommand
        {
            get { return this.addTaskCommand ?? (this.addTaskCommand = new DelegateCommand(this.AddTask, this.CanAddTask)); }
        }

        public ICommand AddTaskDetailCommand
        {
            // Unlike AddTaskCommand, this is enabled with no content typed, since AddTaskDetail
            // only needs the list to allow adding.
            get { return this.addTaskDetailCommand ?? (this.addTaskDetailCommand = new DelegateCommand(this.AddTaskDetail, this.TaskListViewModel.CanAddTask)); }
        }

        /// <summary>
        /// Choosing the order already in use reverses its direction; another order starts with its
        /// natural direction: nearest due date, important tasks and newest tasks first.
        /// </summary>
        public void OrderBy(TaskSortTarget target)
        {
            // Worked through: with CreateDate descending, choosing CreateDate again makes it
            // ascending; choosing DueDate instead gives DueDate ascending, and choosing
            // IsImportant gives IsImportant descending.
            if (this.sortTarget == target)
            {
                this.sortDirection = this.sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }
            else
            {
                this.sortTarget = target;
                this.sortDirection = target == TaskSortTarget.DueDate ? ListSortDirection.Ascending : ListSortDirection.Descending;
            }

            // All three texts are raised because a change of target alters both the button left
            // and the button chosen.
            this.OnPropertyChanged("OrderByDueDateText", "OrderByIsImportantText", "OrderByCreateDateText");
            this.Search();
        }

        public bool CanSearch()
        {
            return this.TaskListViewModel.CanLoadAsync();
        }

        /// <summary>
        /// Loads the first page for the filters and the order as they are.
        /// </summary>
        public void Search()
        {
            if (!this.CanSearch())
                return;

            // Each search starts again at index 0 with one page of the list's page size, so a
            // changed filter or order never keeps the page shown before.
            var sort = new Sort<TaskSortTarget>(true) { Target = this.sortTarget, Direction = this.sortDirection };
            var range = new Range { Index = 0, Count = this.TaskListViewModel.PageRunnerViewModel.PageSize };
            this.TaskListViewModel.LoadAsync(range, sort);
        }

        public bool CanAddTask()
        {
            return !string.IsNullOrWhiteSpace(this.newTaskContent) && this.TaskListViewModel.CanAddTask();
        }

        /// <summary>
        /// Adds a task with the typed content; the list shows it when the engine reports it added.
        /// </summary>
        public void AddTask()
        {
            if (!this.CanAddTask())
                return;

            // Validation runs before the content box is cleared, so rejected input stays for the
            // user to correct.
            var task = new Task(true) { Content = this.newTaskContent };
            try
            {
                task.Normalize();
                task.Validate();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(Properties.Resources.S_InvalidTask + Environment.NewLine + ex.Message);
                return;
            }

            // The box is cleared before the engine answers; on failure the typed content is not
            // restored, only the error is shown.
            this.NewTaskContent = null;
            App.Engine.AddTaskAsync(new[] { task }, e =>
            {
                if (e.IsSuccess)
                    return;

                // The engine callback shows its error through BeginInvoke; a success needs no
                // action here.
                this.BeginInvoke(() =>
                {
                    UIHelper.ShowError(Properties.Resources.S_FailedToSaveTask + Environment.NewLine + e.Error.Message);
                });
            });
        }

        /// <summary>
        /// Opens the task editor with the typed content.
        /// </summary>
        public void AddTaskDetail()
        {
            // The typed content is read before the box is cleared and is passed on even when empty
            // or blank, so the editor opens with whatever was typed.
            if (!this.TaskListViewModel.CanAddTask())
                return;

            var content = this.newTaskContent;
            this.NewTaskContent = null;
            App.OpenTaskEditorWindowAsync(content);
        }

        public void InitializeLoadAsync()
        {
            // The first load after opening is an ordinary Search, so it uses the newest-first
            // order and the list's filters as they stand.
            this.Search();
        }

        public override void Refresh()
        {
            if (!this.CanRefresh())
                return;

            // Refresh goes to the list's LoadAsync(true) overload rather than to Search, so no new
            // range or sort is built here.
            this.TaskListViewModel.LoadAsync(true);
        }

        public string Persist()
        {
            return this.TaskListViewModel.Persist();
        }

        public void Recover(string persistedData)
        {
            this.TaskListViewModel.Recover(persistedData);
            // The recovered data may change the list's IsCompleted filter, which
            // IsCompletedTaskIncluded reads, so that property's change is raised here.
            this.OnPropertyChanged("IsCompletedTaskIncluded");
        }
    }
}
