/*
 * Loads a filtered, optionally paged list of tasks from App.Engine, wraps each one in a
 * TaskListItemViewModel along with its attached file links, and keeps that list current as engine
 * change notifications arrive. LoadAsync asks the static LoadDataAsync to fetch tasks and then
 * their file links. It builds the item view models on the callback thread and adds them to
 * RawTaskViewModels through the dispatcher. Update receives task, file-link and color
 * notifications and patches the existing items in place, but only while the content state is
 * Normal or Empty. Every mutating command comes as a static overload taking a Dispatcher, plus an
 * instance overload that also requires Normal or Empty content. Persist and Recover round-trip
 * only the three filter values.
 */
namespace Weldefen.Coolendar2.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Windows.Input;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Weldefen.Coolendar2.SourceLibrary;
    using Weldefen.Coolendar2Api.Client;
    using Weldefen.Coolendar2Api.Client.Tags;
    using Weldefen.Coolendar2Api.DataContracts;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Filter = Weldefen.CoolendarCommonApi.DataContracts.Filter;

    /// <summary>
    /// Bindable task list with importance, completion and search-word filters, paging through
    /// PageRunnerViewModel, selection, and edit/delete commands. The last loaded Range and Sort are
    /// kept so page moves and plain reloads can repeat the request.
    /// </summary>
    public class TaskListViewModel : UpdatableViewModel, IPersistableViewModel, IContentCompletableViewModel
    {
        /// <summary>
        /// Result of LoadDataAsync: the fetched tasks and the file links requested for those tasks.
        /// On a paged load, Tasks can hold one more task than the page shows.
        /// </summary>
        public class LoadDataResult
        {
            public LoadDataResult(IList<Task> tasks, IList<FileLink> fileLinks)
            {
                this.Tasks = tasks;
                this.FileLinks = fileLinks;
            }

            public IList<Task> Tasks
            {
                get;
                private set;
            }

            public IList<FileLink> FileLinks
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Serializable snapshot of the filter settings, written by Persist and read back by
        /// Recover. Only the three filter values are stored; paging and sort are not.
        /// </summary>
        [DataContract]
        private class PersistedData : DataContractBase, IEquatable<PersistedData>
        {
            /// <summary>
            /// A null value means "no filter" for that flag: IsFilterSatisfied skips any flag
            /// without a value, so the defaults match every task.
            /// </summary>
            public static readonly bool? DefaultIsImportant = null;
            public static readonly bool? DefaultIsCompleted = null;
            public const string DefaultSearchWords = null;

            public PersistedData()
                : this(false)
            {
            }

            /// <summary>
            /// With createDefault true, the three filter values are set explicitly to their null
            /// defaults. Recover uses this to rebuild the settings when parsing fails.
            /// </summary>
            public PersistedData(bool createDefault)
                : base(createDefault)
            {
                if (createDefault == true)
                {
                    this.IsImportant = DefaultIsImportant;
                    this.IsCompleted = DefaultIsCompleted;
                    this.SearchWords = DefaultSearchWords;
                }
            }

            /// <summary>
            /// Copy constructor; Import throws ArgumentNullException when the source is null.
            /// </summary>
            public PersistedData(PersistedData objectToImport)
            {
                this.Import(objectToImport);
            }

            [DataMember]
            public bool? IsImportant
            {
                get;
                set;
            }

            [DataMember]
            public bool? IsCompleted
            {
                get;
                set;
            }

            [DataMember]
            public string SearchWords
            {
                get;
                set;
            }

            /// <summary>
            /// Search words are passed through the same Filter.NormalizeSearchWords that
            /// LoadDataAsync applies before querying, so a stored value has the same form as one
            /// sent to the engine.
            /// </summary>
            public override void Normalize()
            {
                base.Normalize();

                this.SearchWords = Filter.NormalizeSearchWords(this.SearchWords);
            }

            /// <summary>
            /// Copies the base data first and then the three filter values. The source must not be
            /// null.
            /// </summary>
            public void Import(PersistedData objectToImport)
            {
                if (objectToImport == null)
                {
                    throw new ArgumentNullException("objectToImport");
                }

                base.Import(objectToImport);

                this.IsImportant = objectToImport.IsImportant;
                this.IsCompleted = objectToImport.IsCompleted;
                this.SearchWords = objectToImport.SearchWords;
            }

            /// <summary>
            /// Each flag maps to a distinct constant for null, true and false, and the results are
            /// XORed with the search-word hash. Example: IsImportant true (2), IsCompleted null
            /// (-4), SearchWords null (-8) gives 2 ^ -4 ^ -8 = 6.
            /// </summary>
            public override int GetHashCode()
            {
                return (this.IsImportant == null ? -2 : (this.IsImportant.Value ? 2 : 0)) ^
                    (this.IsCompleted == null ? -4 : (this.IsCompleted.Value ? 4 : 0)) ^
                    (this.SearchWords != null ? this.SearchWords.GetHashCode() : -8);
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as PersistedData);
            }

            /// <summary>
            /// Equal only when the base data and all three filter values match. SearchWords uses
            /// string ==, which compares by value, so two null search words are equal.
            /// </summary>
            public bool Equals(PersistedData other)
            {
                if (object.ReferenceEquals(other, null) == true)
                {
                    return false;
                }

                if (base.Equals(other) == true &&
                    this.IsImportant == other.IsImportant &&
                    this.IsCompleted == other.IsCompleted &&
                    this.SearchWords == other.SearchWords)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Backing fields for the filter. searchWords starts as null, the same as
        /// PersistedData.DefaultSearchWords.
        /// </summary>
        private string searchWords;
        private bool? isImportant = PersistedData.DefaultIsImportant;
        private bool? isCompleted = PersistedData.DefaultIsCompleted;

        private bool isPageAvailable;
        /// <summary>
        /// Item view models the list shows. The field is private and is only mutated here, through
        /// LoadAsync and the Apply* methods.
        /// </summary>
        private ObservableCollection<TaskListItemViewModel> rawTaskViewModels;
        private ReadOnlyObservableCollection<TaskListItemViewModel> taskViewModels;
        private ListCollectionView taskCollectionView;
        private PageRunnerViewModel pageRunnerViewModel;
        private SelectableViewModelHelper<TaskListItemViewModel> selectableViewModelHelper;
        private DelegateCommand addTaskCommand;
        private DelegateCommand<TaskListItemViewModel> isImportantTaskForRelatedCommand;
        private DelegateCommand<TaskListItemViewModel> isNormalTaskForRelatedCommand;
        private DelegateCommand<TaskListItemViewModel> isCompletedTaskForRelatedCommand;
        private DelegateCommand<TaskListItemViewModel> isNotCompletedTaskForRelatedCommand;
        private DelegateCommand<TaskListItemViewModel> deleteTaskForRelatedCommand;
        private DelegateCommand deleteTaskForSelectedCommand;

        public TaskListViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Filter flag: true or false limits the list to matching tasks, null shows both. Changing
        /// it does not reload; the next LoadAsync reads it.
        /// </summary>
        public bool? IsImportant
        {
            get { return this.isImportant; }
            set { this.SetProperty(ref this.isImportant, value, "IsImportant"); }
        }

        public bool? IsCompleted
        {
            get { return this.isCompleted; }
            set { this.SetProperty(ref this.isCompleted, value, "IsCompleted"); }
        }

        /// <summary>
        /// Raw search text. LoadDataAsync normalizes it before querying, but this property keeps
        /// what was set.
        /// </summary>
        public string SearchWords
        {
            get { return this.searchWords; }
            set { this.SetProperty(ref this.searchWords, value, "SearchWords"); }
        }

        /// <summary>
        /// True when the last paged load was not on the first page, or when the server returned
        /// more tasks than the page holds. It is always false after an unpaged load.
        /// </summary>
        public bool IsPageAvailable
        {
            get { return this.isPageAvailable; }
            set { this.SetProperty(ref this.isPageAvailable, value, "IsPageAvailable"); }
        }

        /// <summary>
        /// Recomputed on demand; RawTaskViewModels raises its change notification whenever the item
        /// count may have changed.
        /// </summary>
        public bool IsLargeEnough
        {
            get { return this.RawTaskViewModels.Count >= LargeEnoughBaseCount; }
        }

        /// <summary>
        /// Created lazily, together with a handler that keeps IsLargeEnough bindings up to date.
        /// </summary>
        private ObservableCollection<TaskListItemViewModel> RawTaskViewModels
        {
            get
            {
                if (this.rawTaskViewModels == null)
                {
                    this.rawTaskViewModels = new ObservableCollection<TaskListItemViewModel>();
                    this.rawTaskViewModels.CollectionChanged += (_, e) =>
                    {
                        // Replace and Move leave the count unchanged, so IsLargeEnough cannot
                        // change. Add, Remove and Reset notify it.
                        switch (e.Action)
                        {
                            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                                break;

                            default:
                                this.OnPropertyChanged("IsLargeEnough");
                                break;
                        }
                    };
                }

                return this.rawTaskViewModels;
            }
        }

        /// <summary>
        /// Read-only view over RawTaskViewModels, so bound consumers see changes but cannot modify
        /// the list.
        /// </summary>
        public ReadOnlyObservableCollection<TaskListItemViewModel> TaskViewModels
        {
            get
            {
                if (this.taskViewModels == null)
                {
                    this.taskViewModels = new ReadOnlyObservableCollection<TaskListItemViewModel>(this.RawTaskViewModels);
                }

                return this.taskViewModels;
            }
        }

        /// <summary>
        /// Collection view over TaskViewModels. It is created once, so sorting or grouping set on
        /// it stays in place across reloads.
        /// </summary>
        public ListCollectionView TaskCollectionView
        {
            get
            {
                if (this.taskCollectionView == null)
                {
                    this.taskCollectionView = new ListCollectionView(this.TaskViewModels);
                }

                return this.taskCollectionView;
            }
        }

        /// <summary>
        /// Created lazily. Its MoveRequested event turns a page move into a reload with the
        /// requested window and the current Sort.
        /// </summary>
        public PageRunnerViewModel PageRunnerViewModel
        {
            get
            {
                if (this.pageRunnerViewModel == null)
                {
                    this.pageRunnerViewModel = new PageRunnerViewModel(10);
                    // The move is ignored while a load is in progress or the engine has no
                    // identity or connection, because CanLoadAsync returns false then.
                    this.pageRunnerViewModel.MoveRequested += (_, e) =>
                    {
                        if (this.CanLoadAsync() == true)
                        {
                            Range range = new Range() { Index = e.FirstItemIndex, Count = e.Count };
                            this.LoadAsync(range, this.Sort);
                        }
                    };
                }

                return this.pageRunnerViewModel;
            }
        }

        /// <summary>
        /// Selection helper bound to the same RawTaskViewModels, so its commands act on whatever
        /// items are currently loaded.
        /// </summary>
        private SelectableViewModelHelper<TaskListItemViewModel> SelectableViewModelHelper
        {
            get
            {
                if (this.selectableViewModelHelper == null)
                {
                    this.selectableViewModelHelper = new SelectableViewModelHelper<TaskListItemViewModel>(this.RawTaskViewModels);
                }

                return this.selectableViewModelHelper;
            }
        }

        /// <summary>
        /// The selection commands are forwarded from the helper.
        /// </summary>
        public ICommand SelectAllCommand
        {
            get { return this.SelectableViewModelHelper.SelectAllCommand; }
        }

        public ICommand SelectCommand
        {
            get { return this.SelectableViewModelHelper.SelectCommand; }
        }

        public ICommand DeselectCommand
        {
            get { return this.SelectableViewModelHelper.DeselectCommand; }
        }

        /// <summary>
        /// Opens the task editor. The new task reaches this list only later, through the TaskAdded
        /// path in Update.
        /// </summary>
        public ICommand AddTaskCommand
        {
            get
            {
                if (this.addTaskCommand == null)
                {
                    this.addTaskCommand = new DelegateCommand(() => this.AddTask(),
                        () => this.CanAddTask());
                }

                return this.addTaskCommand;
            }
        }

        /// <summary>
        /// The command parameter is an item, and the targets are whatever GetRelatedItems returns
        /// for it. The result is copied into an array because the edit methods take an IList.
        /// CanExecute builds the same target set again on every evaluation.
        /// </summary>
        public ICommand IsImportantTaskForRelatedCommand
        {
            get
            {
                if (this.isImportantTaskForRelatedCommand == null)
                {
                    this.isImportantTaskForRelatedCommand = new DelegateCommand<TaskListItemViewModel>((p) =>
                    {
                        // The same target lookup is repeated in both delegates so execute and
                        // CanExecute judge the same items.
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        this.EditIsImportantTask(targets.ToArray(), true);
                    },
                    (p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        return this.CanEditIsImportantTask(targets.ToArray(), true);
                    });
                }

                return this.isImportantTaskForRelatedCommand;
            }
        }

        /// <summary>
        /// Same pattern as IsImportantTaskForRelatedCommand, but it clears the importance flag
        /// instead.
        /// </summary>
        public ICommand IsNormalTaskForRelatedCommand
        {
            get
            {
                if (this.isNormalTaskForRelatedCommand == null)
                {
                    this.isNormalTaskForRelatedCommand = new DelegateCommand<TaskListItemViewModel>((p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        this.EditIsImportantTask(targets.ToArray(), false);
                    },
                    (p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        return this.CanEditIsImportantTask(targets.ToArray(), false);
                    });
                }

                return this.isNormalTaskForRelatedCommand;
            }
        }

        /// <summary>
        /// Marks the related items completed. The command is disabled when every related item is
        /// already completed.
        /// </summary>
        public ICommand IsCompletedTaskForRelatedCommand
        {
            get
            {
                if (this.isCompletedTaskForRelatedCommand == null)
                {
                    this.isCompletedTaskForRelatedCommand = new DelegateCommand<TaskListItemViewModel>((p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        this.EditIsCompletedTask(targets.ToArray(), true);
                    },
                    (p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        return this.CanEditIsCompletedTask(targets.ToArray(), true);
                    });
                }

                return this.isCompletedTaskForRelatedCommand;
            }
        }

        /// <summary>
        /// Marks the related items not completed. The command is disabled when none of them is
        /// completed.
        /// </summary>
        public ICommand IsNotCompletedTaskForRelatedCommand
        {
            get
            {
                if (this.isNotCompletedTaskForRelatedCommand == null)
                {
                    this.isNotCompletedTaskForRelatedCommand = new DelegateCommand<TaskListItemViewModel>((p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        this.EditIsCompletedTask(targets.ToArray(), false);
                    },
                    (p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        return this.CanEditIsCompletedTask(targets.ToArray(), false);
                    });
                }

                return this.isNotCompletedTaskForRelatedCommand;
            }
        }

        /// <summary>
        /// Deletes the related items after the standard confirmation prompt, because askDelete
        /// keeps its default of true.
        /// </summary>
        public ICommand DeleteTaskForRelatedCommand
        {
            get
            {
                if (this.deleteTaskForRelatedCommand == null)
                {
                    this.deleteTaskForRelatedCommand = new DelegateCommand<TaskListItemViewModel>((p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        this.DeleteTask(targets.ToArray());
                    },
                    (p) =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetRelatedItems(p);

                        return this.CanDeleteTask(targets.ToArray());
                    });
                }

                return this.deleteTaskForRelatedCommand;
            }
        }

        /// <summary>
        /// Deletes the currently selected items. CanExecute is false when nothing is selected,
        /// because CanDeleteTask rejects an empty list.
        /// </summary>
        public ICommand DeleteTaskForSelectedCommand
        {
            get
            {
                if (this.deleteTaskForSelectedCommand == null)
                {
                    this.deleteTaskForSelectedCommand = new DelegateCommand(() =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetSelectedItems();

                        this.DeleteTask(targets.ToArray());
                    },
                    () =>
                    {
                        IEnumerable<TaskListItemViewModel> targets = this.RawTaskViewModels.GetSelectedItems();

                        return this.CanDeleteTask(targets.ToArray());
                    });
                }

                return this.deleteTaskForSelectedCommand;
            }
        }

        /// <summary>
        /// Range of the last successful load; null means unpaged. LoadAsync(bool) reuses it, and
        /// ApplyAddedOrChangedTaskAsync uses it to decide whether a new task may be inserted.
        /// </summary>
        private Range Range
        {
            get;
            set;
        }

        /// <summary>
        /// Sort of the last successful load, reused for page moves and plain reloads.
        /// </summary>
        private Sort<TaskSortTarget> Sort
        {
            get;
            set;
        }

        /// <summary>
        /// Checks only the importance and completion flags; search words are not tested. A flag
        /// without a value accepts any task.
        /// </summary>
        private bool IsFilterSatisfied(Task task)
        {
            if (this.IsImportant.HasValue == true &&
                task.IsImportant != this.IsImportant)
            {
                return false;
            }

            if (this.IsCompleted.HasValue == true &&
                task.IsCompleted != this.IsCompleted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps a task and attaches only the file links whose target is this task's key with type
        /// Task. Example: links for tasks 5 and 7 passed with task 5 attach only the first.
        /// </summary>
        private static TaskListItemViewModel CreateTaskViewModel(Dispatcher dispatcher, IList<FileLink> fileLinks, Task task)
        {
            TaskListItemViewModel taskViewModel = new TaskListItemViewModel(dispatcher, task);
            // fileLinks may hold links for many tasks, because LoadDataAsync fetches links for the
            // whole page in one request.
            IEnumerable<FileLink> attachedFileLinks = fileLinks.Where(
                (fileLink) => (fileLink.Key.Target.Type == FileLinkTargetType.Task) && (fileLink.Key.Target.Key == task.Key));

            foreach (FileLink fileLink in attachedFileLinks)
            {
                taskViewModel.AttachedFileLinks.Add(fileLink);
            }
            
            return taskViewModel;
        }

        /// <summary>
        /// Sends edited copies of the targets to the engine. The item view models are not touched
        /// here; an error is shown on the dispatcher at Loaded priority. The checks repeat inside,
        /// so a direct call with no valid targets simply returns.
        /// </summary>
        public static void EditIsImportantTask(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, bool isImportant)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (CanEditIsImportantTask(dispatcher, targets, isImportant) == false)
            {
                return;
            }

            // A new Task is built from each item's task so the view model's own Task object is not
            // modified before the engine accepts the change.
            IList<Task> changedTargets = targets.Select(
                (p) =>
                {
                    Task taskWithEditedField = new Task(p.Task);

                    taskWithEditedField.IsImportant = isImportant;

                    return taskWithEditedField;
                }).ToArray();

            // The completion callback may arrive on another thread, so showing the error is
            // marshalled through the dispatcher.
            App.Engine.EditTaskAsync(changedTargets, (e) =>
            {
                dispatcher.BeginInvoke(() =>
                {
                    if (e.IsSuccess == false)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }, DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// False for null or empty targets, when there is no identity or connection, or when every
        /// target already has the requested value. Example: two targets that are both important and
        /// isImportant true gives false.
        /// </summary>
        public static bool CanEditIsImportantTask(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, bool isImportant)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            if (App.Engine.GetIdentity() == null || App.Engine.ConnectionInfo.IsConnected == false)
            {
                return false;
            }

            // Any, not All: one target still needing the change is enough to enable the edit for
            // the whole set.
            return targets.Any((p) => (p.IsImportant != isImportant) == true);
        }

        /// <summary>
        /// Adds the view's own condition to the static checks: edits are allowed only while the
        /// content state is Normal or Empty, not during loading or an error.
        /// </summary>
        public bool CanEditIsImportantTask(IList<TaskListItemViewModel> targets, bool isImportant)
        {
            if (CanEditIsImportantTask(this.Dispatcher, targets, isImportant) == false)
            {
                return false;
            }

            if (this.IsNormal == false && this.IsEmpty == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Instance entry point for the importance edit. It applies the content-state check before
        /// the static overload runs its own checks.
        /// </summary>
        public void EditIsImportantTask(IList<TaskListItemViewModel> targets, bool isImportant)
        {
            if (this.CanEditIsImportantTask(targets, isImportant) == false)
            {
                return;
            }

            EditIsImportantTask(this.Dispatcher, targets, isImportant);
        }

        /// <summary>
        /// Same flow as EditIsImportantTask, but it sets IsCompleted on the copied tasks.
        /// </summary>
        public static void EditIsCompletedTask(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, bool isCompleted)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (CanEditIsCompletedTask(dispatcher, targets, isCompleted) == false)
            {
                return;
            }

            IList<Task> changedTargets = targets.Select(
                (p) =>
                {
                    Task taskWithEditedField = new Task(p.Task);

                    taskWithEditedField.IsCompleted = isCompleted;

                    return taskWithEditedField;
                }).ToArray();

            App.Engine.EditTaskAsync(changedTargets, (e) =>
            {
                dispatcher.BeginInvoke(() =>
                {
                    if (e.IsSuccess == false)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }, DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Same rules as CanEditIsImportantTask, applied to IsCompleted. Example: targets with
        /// IsCompleted false, false and true and isCompleted true gives true.
        /// </summary>
        public static bool CanEditIsCompletedTask(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, bool isCompleted)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            if (App.Engine.GetIdentity() == null || App.Engine.ConnectionInfo.IsConnected == false)
            {
                return false;
            }

            // The edit is enabled if any target's completion differs from the requested value.
            return targets.Any((p) => (p.IsCompleted != isCompleted) == true);
        }

        public bool CanEditIsCompletedTask(IList<TaskListItemViewModel> targets, bool isCompleted)
        {
            if (CanEditIsCompletedTask(this.Dispatcher, targets, isCompleted) == false)
            {
                return false;
            }

            if (this.IsNormal == false && this.IsEmpty == false)
            {
                return false;
            }

            return true;
        }

        public void EditIsCompletedTask(IList<TaskListItemViewModel> targets, bool isCompleted)
        {
            if (this.CanEditIsCompletedTask(targets, isCompleted) == false)
            {
                return;
            }

            EditIsCompletedTask(this.Dispatcher, targets, isCompleted);
        }

        /// <summary>
        /// Adding needs an identity and a connection, and the content must be Normal or Empty.
        /// </summary>
        public bool CanAddTask()
        {
            if (App.Engine.GetIdentity() == null || App.Engine.ConnectionInfo.IsConnected == false)
            {
                return false;
            }

            if (this.IsNormal == false && this.IsEmpty == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only opens the editor asynchronously. Nothing is added to the list here.
        /// </summary>
        public void AddTask()
        {
            if (this.CanAddTask() == false)
            {
                return;
            }

            App.OpenTaskEditorWindowAsync();
        }

        /// <summary>
        /// Optionally confirms, then sends the targets' keys to the engine. Only OK from the prompt
        /// continues; any other result cancels without a request. The list removes items later,
        /// when TaskDeleted notifications arrive.
        /// </summary>
        public static void DeleteTask(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, bool askDelete = true)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (CanDeleteTask(dispatcher, targets) == false)
            {
                return;
            }

            if (askDelete == true)
            {
                // The prompt is given 0 schedules and the number of targets as the task count.
                if (UIHelper.AskActionForSchedulesNTasks(AskActionForSchedulesNTasksType.Delete, 0, targets.Count) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // Only keys are sent, so deletion does not depend on how current the items' task data
            // is.
            IList<int> targetKeys = targets.Select((p) => p.Key).ToArray();

            App.Engine.DeleteTaskAsync(targetKeys, (e) =>
            {
                dispatcher.BeginInvoke(() =>
                {
                    if (e.IsSuccess == false)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }, DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Unlike the edit checks, this does not look at any item state: any non-empty target list
        /// is deletable while the engine has an identity and a connection.
        /// </summary>
        public static bool CanDeleteTask(Dispatcher dispatcher, IList<TaskListItemViewModel> targets)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            if (App.Engine.GetIdentity() == null || App.Engine.ConnectionInfo.IsConnected == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the Normal-or-Empty content-state requirement to the static checks.
        /// </summary>
        public bool CanDeleteTask(IList<TaskListItemViewModel> targets)
        {
            if (CanDeleteTask(this.Dispatcher, targets) == false)
            {
                return false;
            }

            if (this.IsNormal == false && this.IsEmpty == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// askDelete false skips the confirmation prompt and deletes right away.
        /// </summary>
        public void DeleteTask(IList<TaskListItemViewModel> targets, bool askDelete = true)
        {
            if (this.CanDeleteTask(targets) == false)
            {
                return;
            }

            DeleteTask(this.Dispatcher, targets, askDelete);
        }

        /// <summary>
        /// Sends copies of the targets with the new color. Errors are reported through the
        /// dispatcher, like the other edits.
        /// </summary>
        public static void EditTaskColor(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, Color color)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (CanEditTaskColor(dispatcher, targets, color) == false)
            {
                return;
            }

            IList<Task> changedTargets = targets.Select(
                (p) =>
                {
                    Task taskWithEditedField = new Task(p.Task);

                    taskWithEditedField.Color = color;

                    return taskWithEditedField;
                }).ToArray();

            App.Engine.EditTaskAsync(changedTargets, (e) =>
            {
                dispatcher.BeginInvoke(() =>
                {
                    if (e.IsSuccess == false)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }, DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Only the target list and the connection are checked. The targets' current colors do not
        /// affect the result.
        /// </summary>
        public static bool CanEditTaskColor(Dispatcher dispatcher, IList<TaskListItemViewModel> targets, Color color)
        {
            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            if (App.Engine.GetIdentity() == null || App.Engine.ConnectionInfo.IsConnected == false)
            {
                return false;
            }

            // 여기에 if (t.Color == color) return true; 이런 거 넣지 말기 바람
            return true;
        }

        /// <summary>
        /// Adds the Normal-or-Empty content-state requirement to the static checks.
        /// </summary>
        public bool CanEditTaskColor(IList<TaskListItemViewModel> targets, Color color)
        {
            if (CanEditTaskColor(this.Dispatcher, targets, color) == false)
            {
                return false;
            }

            if (this.IsNormal == false && this.IsEmpty == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls the static overload directly, so only its checks (targets, identity, connection)
        /// apply here.
        /// </summary>
        public void EditTaskColor(IList<TaskListItemViewModel> targets, Color color)
        {
            EditTaskColor(this.Dispatcher, targets, color);
        }

        /// <summary>
        /// On failure, forwards the error to the callback as a failed LoadDataResult and returns
        /// false, so the caller stops its chain. A null callback just drops the error.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            if (e.IsSuccess == false)
            {
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Two-step load: fetch the tasks, then fetch the file links for exactly those tasks. Only
        /// when both succeed is the callback queued on the thread pool with both lists, so callers
        /// must marshal to the UI thread themselves. A failure at either step calls the callback
        /// with the error instead.
        /// </summary>
        public static void LoadDataAsync(bool? isImportant, bool? isComplete, string searchWords, Range range = null, Sort<TaskSortTarget> sort = null, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            // Normalized the same way as PersistedData.Normalize, so stored and typed search text
            // query alike.
            searchWords = CoolendarCommonApi.DataContracts.Filter.NormalizeSearchWords(searchWords);
            
            // A new Range is built, so the caller's object keeps its original count; LoadAsync
            // relies on that to trim the extra item. Example: Index 0, Count 10 is requested as
            // Count 11.
            if (range != null)
            {
                // Next 버튼을 사용가능하게 표시하기 위해 늘림
                range = new Range(range) { Count = range.Count + 1 };
            }

            // The engine filter carries all three criteria, so search words are filtered on the
            // server even though IsFilterSatisfied ignores them.
            Weldefen.Coolendar2Api.DataContracts.TaskFilter taskFilter = new TaskFilter(true)
            {
                IsImportant = isImportant,
                IsCompleted = isComplete,
                SearchWords = searchWords
            };
            
            // forceRefresh is passed to both engine calls, so tasks and file links are fetched
            // under the same refresh setting.
            App.Engine.GetTaskAsync(taskFilter, range, sort,
                (e) =>
                {
                    if (CheckAsyncEndedEventArgs(e, callback) == false)
                    {
                        return;
                    }

                    IList<Task> tasks = e.Result;
                    // One task-type target per fetched task; an empty task list produces an empty
                    // target array.
                    FileLinkTarget[] fileLinkTargets = new FileLinkTarget[tasks.Count];

                    for (int i = 0; i < fileLinkTargets.Length; i++)
                    {
                        fileLinkTargets[i] = new FileLinkTarget(true) 
                        { 
                            Type = FileLinkTargetType.Task, 
                            Key = tasks[i].Key 
                        };
                    }

                    App.Engine.GetFileLinkByTargetAsync(
                        fileLinkTargets,
                        (e2) =>
                        {
                            if (CheckAsyncEndedEventArgs(e2, callback) == false)
                            {
                                return;
                            }

                            IList<FileLink> fileLinks = e2.Result;

                            if (callback != null)
                            {
                                // Queued on the thread pool rather than called inline, so the
                                // callback runs on a worker thread and not on the engine's
                                // callback context.
                                ThreadPool.QueueUserWorkItem(
                                    (s) => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult(tasks, fileLinks))));
                            }
                        },
                        forceRefresh);
                },
                forceRefresh);
        }

        /// <summary>
        /// Refuses without an identity or connection, and while IsInProgress, so page moves and
        /// reloads cannot start overlapping loads.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            if (App.Engine.GetIdentity() == null || App.Engine.ConnectionInfo.IsConnected == false)
            {
                return false;
            }

            if (this.IsInProgress == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows progress, queues a clear of the list, and starts LoadDataAsync. The item view
        /// models are built on the callback thread, and the dispatcher then adds them, updates
        /// paging, stores the Range and Sort, sets Normal or Empty, and raises ContentCompleted. On
        /// failure the list stays cleared and the state becomes Error with the message.
        /// </summary>
        public void LoadAsync(Range range, Sort<TaskSortTarget> sort, bool forceRefresh = false)
        {
            if (this.CanLoadAsync(forceRefresh) == false)
            {
                return;
            }

            // Setting Progress right away also makes IsInProgress true, which blocks further loads
            // through CanLoadAsync until the final state is set.
            this.ContentViewState = ContentViewState.Progress;

            // The clear is queued at Loaded priority before the load starts. The later add is
            // queued at the same priority, so the clear runs first.
            this.BeginInvoke(() =>
            {
                this.RawTaskViewModels.Clear();
            }, DispatcherPriority.Loaded);

            // range here is the caller's original object; LoadDataAsync enlarges only its own
            // copy.
            TaskListViewModel.LoadDataAsync(this.IsImportant,this.IsCompleted, this.SearchWords, range, sort,
                (e) => 
                { 
                    // This runs on a thread-pool thread, so every UI change goes through
                    // BeginInvoke.
                    if (e.IsSuccess == false)
                    {
                        this.BeginInvoke(() =>
                            {
                                this.ContentViewState = ContentViewState.Error;
                                this.ErrorMessage = e.Error.Message;
                            }, DispatcherPriority.Loaded);

                        return;
                    }

                    IList<Task> tasks = e.Result.Tasks;
                    IList<FileLink> fileLinks = e.Result.FileLinks;
                    IList<TaskListItemViewModel> itemViewModels = new List<TaskListItemViewModel>();

                    // Shows at most range.Count items. Example: Count 10 with 11 returned shows
                    // 10, and the 11th only signals a next page; 5 returned shows all 5.
                    if (range != null)
                    {
                        // Next 버튼을 사용할 수 있으면 itemCount를 1 만큼 늘려 놓은 상태다.
                        for (int i = 0; i < Math.Min(tasks.Count, range.Count); i++)
                        {
                            itemViewModels.Add(CreateTaskViewModel(this.Dispatcher, fileLinks, tasks[i]));
                        }
                    }
                    else
                    {
                        foreach (Task p in tasks)
                        {
                            itemViewModels.Add(CreateTaskViewModel(this.Dispatcher, fileLinks, p));
                        }
                    }

                    // The list, the paging state and the content state are all updated in one
                    // dispatcher call, so bindings see the new page at once.
                    this.BeginInvoke(() =>
                        {
                            foreach (TaskListItemViewModel p in itemViewModels)
                            {
                                this.RawTaskViewModels.Add(p);
                            }
                                                        
                            if (range != null)
                            {
                                // Passes the fetched count, which may include the extra item, so
                                // the page runner can tell whether a next page exists.
                                this.PageRunnerViewModel.SetPageInfo(range.Index, tasks.Count, range.Count);

                                // Example: Index 0, Count 10, 11 fetched gives true; Index 0,
                                // Count 10, 7 fetched gives false; Index 20 with any result gives
                                // true.
                                this.IsPageAvailable = (range.Index != 0 || tasks.Count > range.Count) ? true : false;
                            }
                            else
                            {
                                this.IsPageAvailable = false;
                            }

                            // Range and Sort are stored only after success, so a failed load
                            // leaves the previous ones for the next retry.
                            this.Range = range;
                            this.Sort = sort;
                            // An empty result gives Empty rather than Normal; both states still
                            // allow edits and live updates.
                            this.ContentViewState = (this.RawTaskViewModels.Count > 0) ? ContentViewState.Normal : ContentViewState.Empty;
                            this.OnContentCompleted();
                        }, DispatcherPriority.Loaded);
                },
                forceRefresh);
        }

        /// <summary>
        /// Repeats the last successful request; before any load, both are null, which means unpaged
        /// and unsorted.
        /// </summary>
        public void LoadAsync(bool forceRefresh = false)
        {
            this.LoadAsync(this.Range, this.Sort, forceRefresh);
        }

        /// <summary>
        /// Handles a task added or changed elsewhere. A task already in the list is updated in
        /// place. A new task that passes the flag filter is inserted at the top, but only when the
        /// list is unpaged or on its first page. Changes caused by sync are ignored.
        /// </summary>
        private void ApplyAddedOrChangedTaskAsync(Task task, bool isCausedBySync)
        {
            if (isCausedBySync == true)
            {
                return;
            }

            // An existing item is updated even if the change means it no longer passes the filter;
            // it is not removed.
            TaskListItemViewModel itemViewModel = this.RawTaskViewModels.FirstOrDefault((p) => (p.Key == task.Key));

            if (itemViewModel != null)
            {
                itemViewModel.Apply(task);

                return;
            }

            // Search words are not checked here, so a new task that matches the flags is inserted
            // even if it would not match the search.
            if (this.IsFilterSatisfied(task) == false)
            {
                return;
            }

            // On a later page, a new task is not inserted, because top-of-list insertion would
            // only be right on the first page.
            if (this.Range != null)
            {
                if (this.Range.Index != 0)
                {
                    return;
                }
            }

            FileLinkTarget target = new FileLinkTarget(true)
            {
                Type = FileLinkTargetType.Task,
                Key = task.Key
            };

            // The task's file links are fetched before inserting, so the new item arrives with its
            // attachments. If the fetch fails, the task is not inserted.
            App.Engine.GetFileLinkByTargetAsync(
                new FileLinkTarget[] { target },
                (e) =>
                {
                    if (e.IsSuccess == false)
                    {
                        return;
                    }

                    IList<FileLink> fileLinks = e.Result;

                    this.BeginInvoke(() =>
                        {
                            // State, membership and filter are checked again, because a reload,
                            // another notification or a filter change may have happened while the
                            // file links were being fetched.
                            if (this.IsNormal == true || this.IsEmpty == true)
                            {
                                if (this.RawTaskViewModels.Any((p) => (p.Key == task.Key)) == false)
                                {
                                    if (this.IsFilterSatisfied(task) == true)
                                    {
                                        // Inserted at index 0, so the newest task is shown first
                                        // no matter what Sort is in effect.
                                        this.RawTaskViewModels.Insert(0, CreateTaskViewModel(this.Dispatcher, fileLinks, task));

                                        this.ContentViewState = (this.RawTaskViewModels.Count > 0) ? ContentViewState.Normal : ContentViewState.Empty;
                                    }
                                }
                            }
                        }, DispatcherPriority.Loaded);
                },
                false);
        }

        /// <summary>
        /// Removes the item with the given key if it is loaded; an unknown key does nothing.
        /// Sync-caused deletions are ignored.
        /// </summary>
        private void ApplyDeletedTask(int deletedTaskKey, bool isCausedBySync)
        {
            if (isCausedBySync == true)
            {
                return;
            }

            TaskListItemViewModel deletedTaskViewModel = this.RawTaskViewModels.FirstOrDefault((p) => (p.Key == deletedTaskKey));

            if (deletedTaskViewModel != null)
            {
                this.RawTaskViewModels.Remove(deletedTaskViewModel);
            }
        }

        /// <summary>
        /// Each item applies the new default color configuration itself.
        /// </summary>
        private void ApplyChangedDefaultColorConfig(DefaultColorConfig defaultColorConfig)
        {
            foreach (TaskListItemViewModel p in this.RawTaskViewModels)
            {
                p.Apply(defaultColorConfig);
            }
        }

        /// <summary>
        /// Finds the loaded item that owns the link's target and adds or updates the link there.
        /// Links for items not in the list, and sync-caused changes, are ignored.
        /// </summary>
        private void ApplyAddedOrChangedFileLink(FileLink fileLink, bool isCausedBySync)
        {
            if (isCausedBySync == true)
            {
                return;
            }

            IFileLinkContainer fileLinkContainer = FileLinkContainerHelper.FindFileLinkContainer(this.RawTaskViewModels, fileLink.Key.Target);

            if (fileLinkContainer == null)
            {
                return;
            }

            FileLinkContainerHelper.ApplyAddedOrChangedFileLink(fileLinkContainer, fileLink);
        }

        /// <summary>
        /// Removes the link from the owning item if that item is loaded. Sync-caused deletions are
        /// ignored.
        /// </summary>
        private void ApplyDeletedFileLink(FileLinkKey fileLinkKey, bool isCausedBySync)
        {
            if (isCausedBySync == true)
            {
                return;
            }

            IFileLinkContainer fileLinkContainer = FileLinkContainerHelper.FindFileLinkContainer(this.RawTaskViewModels, fileLinkKey.Target);

            if (fileLinkContainer == null)
            {
                return;
            }

            FileLinkContainerHelper.ApplyDeletedFileLink(fileLinkContainer, fileLinkKey);
        }

        /// <summary>
        /// A file can be linked from any item, so every loaded item is visited. Items that do not
        /// implement IFileLinkContainer are skipped.
        /// </summary>
        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            foreach (TaskViewModel p in this.RawTaskViewModels)
            {
                var fileLinkContainer = p as IFileLinkContainer;
                if (fileLinkContainer != null)
                {
                    FileLinkContainerHelper.ApplyDeletedFileLinkByFileInfoKey(fileLinkContainer, fileInfoKey);
                }
            }
        }

        /// <summary>
        /// Drops every link of the matching item at once; if no loaded item matches the target,
        /// nothing happens.
        /// </summary>
        private void ApplyDeletedFileLinkByTarget(FileLinkTarget fileLinkTarget)
        {
            IFileLinkContainer fileLinkContainer = FileLinkContainerHelper.FindFileLinkContainer(this.RawTaskViewModels, fileLinkTarget);

            if (fileLinkContainer == null)
            {
                return;
            }

            fileLinkContainer.FileLinks.Clear();
        }

        /// <summary>
        /// Applies engine notifications to the loaded list on the dispatcher. While the content is
        /// loading or in error, notifications are dropped, since the next load brings fresh data.
        /// After any handled tag, the content state is recomputed from the item count.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);

            // Only the listed tags, or any tag arriving with StateType.Tagged, go on to
            // the dispatch below. The task tags (added, changed, deleted) are not in the list, so
            // they are handled only when the state type is Tagged.
            if (stateType != StateType.Tagged && tagType != TagType.DefaultColorConfigChanged
                && tagType != TagType.FileLinkAdded && tagType != TagType.FileLinkChanged && tagType != TagType.FileLinkDeleted && tagType != TagType.FileLinkDeletedByFileInfoKey
                && tagType != TagType.FileLinkDeletedByTarget)
            {
                return;
            }

            // The tag is handled at Loaded priority, so it runs after any load work already queued
            // at that priority.
            this.BeginInvoke(() =>
            {
                // This return comes before the try, so the finally block does not change the state
                // while the view is loading or in error.
                if (this.IsNormal == false && this.IsEmpty == false)
                {
                    return;
                }

                // Each branch casts tag to the class that matches tagType. A tag of a different
                // class throws InvalidCastException, and the finally block still runs.
                try
                {
                    if (tagType == TagType.TaskAdded)
                    {
                        TaskAddedTag taskAddedTag = (TaskAddedTag)tag;

                        this.ApplyAddedOrChangedTaskAsync(taskAddedTag.Target, taskAddedTag.IsSync);

                        return;
                    }
                    else if (tagType == TagType.TaskChanged)
                    {
                        TaskChangedTag taskChangedTag = (TaskChangedTag)tag;

                        this.ApplyAddedOrChangedTaskAsync(taskChangedTag.Target, taskChangedTag.IsSync);

                        return;
                    }
                    else if (tagType == TagType.TaskDeleted)
                    {
                        TaskDeletedTag taskDeletedTag = (TaskDeletedTag)tag;

                        this.ApplyDeletedTask(taskDeletedTag.Key, taskDeletedTag.IsSync);

                        return;
                    }
                    else if (tagType == TagType.DefaultColorConfigChanged)
                    {
                        DefaultColorConfigChangedTag defaultColorConfigChangedTag = (DefaultColorConfigChangedTag)tag;

                        this.ApplyChangedDefaultColorConfig(defaultColorConfigChangedTag.Target);

                        return;
                    }
                    else if (tagType == TagType.FileLinkAdded)
                    {
                        FileLinkAddedTag fileLinkAddedTag = (FileLinkAddedTag)tag;

                        this.ApplyAddedOrChangedFileLink(fileLinkAddedTag.Target, fileLinkAddedTag.IsSync);

                        return;
                    }
                    else if (tagType == TagType.FileLinkChanged)
                    {
                        FileLinkChangedTag fileLinkChangedTag = (FileLinkChangedTag)tag;

                        this.ApplyAddedOrChangedFileLink(fileLinkChangedTag.Target, fileLinkChangedTag.IsSync);

                        return;
                    }
                    else if (tagType == TagType.FileLinkDeleted)
                    {
                        FileLinkDeletedTag fileLinkDeletedTag = (FileLinkDeletedTag)tag;

                        this.ApplyDeletedFileLink(fileLinkDeletedTag.Key, fileLinkDeletedTag.IsSync);

                        return;
                    }
                    else if (tagType == TagType.FileLinkDeletedByFileInfoKey)
                    {
                        var fileLinkDeletedByFileInfoKeyTag = (FileLinkDeletedByFileInfoKeyTag)tag;

                        this.ApplyDeletedFileLinkByFileInfoKey(fileLinkDeletedByFileInfoKeyTag.FileInfoKey);

                        return;
                    }
                    else if (tagType == TagType.FileLinkDeletedByTarget)
                    {
                        FileLinkDeletedByTargetTag fileLinkDeletedByTargetTag = (FileLinkDeletedByTargetTag)tag;

                        this.ApplyDeletedFileLinkByTarget(fileLinkDeletedByTargetTag.Target);

                        return;
                    }
                }
                finally
                {
                    // Keeps Normal and Empty in step with the item count. Example: deleting the
                    // last loaded task switches to Empty. The insert for a new task happens later,
                    // in its own dispatcher call, which sets the state again.
                    this.ContentViewState = (this.RawTaskViewModels.Count > 0) ? ContentViewState.Normal : ContentViewState.Empty;
                }
            }, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Serializes only the three filter values, so a restored view must run a fresh load to
        /// show data.
        /// </summary>
        public string Persist()
        {
            return new PersistedData(true) 
            {
                IsImportant = this.IsImportant,
                IsCompleted = this.IsCompleted,
                SearchWords = this.SearchWords
            }.Serialize();
        }

        /// <summary>
        /// Restores the filter values through the public setters, which raise change notifications
        /// but do not reload.
        /// </summary>
        public void Recover(string persistedData)
        {
            PersistedData updatedPersistedData;

            try
            {
                updatedPersistedData = DataContractBase.Parse<PersistedData>(persistedData);
            }
            catch
            {
                // Any parse failure, including a null or malformed string, falls back to the
                // default filters, so the view opens unfiltered instead of failing.
                updatedPersistedData = new PersistedData(true);
            }

            this.IsImportant = updatedPersistedData.IsImportant;
            this.IsCompleted = updatedPersistedData.IsCompleted;
            this.SearchWords = updatedPersistedData.SearchWords;
        }

        /// <summary>
        /// Raised on the dispatcher after each successful load, once the items, paging and content
        /// state are set. It is not raised on failure or for live updates.
        /// </summary>
        public event EventHandler ContentCompleted;

        protected virtual void OnContentCompleted()
        {
            if (this.ContentCompleted != null)
            {
                this.ContentCompleted(this, EventArgs.Empty); 
            }
        }
    }
}
