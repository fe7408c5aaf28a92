/*
 * Presents one day of a week schedule to the view: it holds the date and the day flags, two item
 * lists (anniversaries and schedulable items), each wrapped in a sorted collection view that
 * tracks the current item, and a set of lazily created commands. The holiday flag is derived: any
 * change to the anniversary list, or to an item's DisplayedIsHoliday, triggers a delayed recount
 * that feeds IsHolidayCount and so IsHoliday. Every edit, select and delete command checks its Can
 * method and then passes its targets and this view model's Dispatcher to the static helpers on
 * ListScheduleViewModel. The add-schedule, add-task and print-preview commands come from the
 * caller and are exposed as they are.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class WeekScheduleDayViewModel : DispatcherViewModel
	{
        #region Private variables

        /// <summary>
        /// Starts at the current local date and time until the owner assigns the day shown.
        /// </summary>
        DateTime date = DateTime.Now;

        bool isToday;

        /// <summary>
        /// Number of anniversary items whose DisplayedIsHoliday is true, as last counted by
        /// RefreshIsHolidayCountDelayedAction; only compared with zero.
        /// </summary>
        int isHolidayCount;

        bool isInBaseMonth;

        int overflowCount;

        bool isSelected;

        ObservableCollection<SchedulableItemViewModel> anniversaryItemViewModels;

        /// <summary>
        /// Created on first use by RefreshIsHolidayCountDelayedAction and reused, so every trigger
        /// goes through the same delayed action.
        /// </summary>
        DelayedAction refreshIsHolidayCountDelayedAction;

        ListCollectionView anniversaryItemCollectionView;

        ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels;

        ListCollectionView schedulableItemCollectionView;

        DelegateCommand selectAllCommand;

        DelegateCommand<SchedulableItemViewModel> selectCommand, deselectCommand;

        DelegateCommand openTaskManagementWindowCommand;

        DelegateCommand<SchedulableItemViewModel> isImportantItemForRelatedCommand;

        DelegateCommand<SchedulableItemViewModel> isNormalItemForRelatedCommand;

        DelegateCommand<SchedulableItemViewModel> isCompletedTaskForRelatedCommand;

        DelegateCommand<SchedulableItemViewModel> isNotCompletedTaskForRelatedCommand;

        DelegateCommand<SchedulableItemViewModel> editItemCommand;

        DelegateCommand<SchedulableItemViewModel> deleteItemForRelatedCommand;

        DelegateCommand deleteItemForSelectedCommand;

        #endregion


        #region Ctors

        /// <summary>
        /// All three injected commands are required; a null one throws ArgumentNullException before
        /// any property is set.
        /// </summary>
        public WeekScheduleDayViewModel(Dispatcher dispatcher, ICommand addScheduleCommand, ICommand addTaskCommand, ICommand openPrintPreviewWindowCommand)
            : base(dispatcher)
        {
            if (addScheduleCommand == null)
            {
                throw new ArgumentNullException("addScheduleCommand");
            }
            if (addTaskCommand == null)
            {
                throw new ArgumentNullException("addTaskCommand");
            }
            if (openPrintPreviewWindowCommand == null)
            {
                throw new ArgumentNullException("openPrintPreviewWindowCommand");
            }

            this.AddScheduleCommand = addScheduleCommand;
            this.AddTaskCommand = addTaskCommand;
            this.OpenPrintPreviewWindowCommand = openPrintPreviewWindowCommand;
        }

        #endregion


        #region Properties
        
        public DateTime Date
        {
            get { return this.date; }
            // IsSaturday, IsSunday and IsHoliday have no fields of their own and are computed from
            // Date, so their names are listed here to be raised together with Date.
            set { this.SetProperty(ref this.date, value, new[] { "Date", "IsSaturday", "IsSunday", "IsHoliday" }); }
        }

        public bool IsSaturday
        {
            get { return this.Date.DayOfWeek == DayOfWeek.Saturday; }
        }

        public bool IsSunday
        {
            get { return this.Date.DayOfWeek == DayOfWeek.Sunday; }
        }

        public bool IsToday
        {
            get { return this.isToday; }
            set { this.SetProperty(ref this.isToday, value, new[] { "IsToday" }); }
        }

        /// <summary>
        /// Private; its setter raises IsHoliday rather than its own name, because the view binds
        /// only to the derived flag.
        /// </summary>
        int IsHolidayCount
        {
            get { return this.isHolidayCount; }
            set { this.SetProperty(ref this.isHolidayCount, value, new[] { "IsHoliday" }); }
        }

        /// <summary>
        /// Sunday counts as a holiday on its own; any other day needs at least one holiday
        /// anniversary. For example, a Wednesday with a count of 2 gives true, and a Saturday with
        /// a count of 0 gives false.
        /// </summary>
        public bool IsHoliday
        {
            get { return this.IsSunday || this.IsHolidayCount > 0; }
        }

        public bool IsInBaseMonth
        {
            get { return this.isInBaseMonth; }
            set { this.SetProperty(ref this.isInBaseMonth, value, new[] { "IsInBaseMonth" }); }
        }

        public int OverflowCount
        {
            get { return this.overflowCount; }
            set { this.SetProperty(ref this.overflowCount, value, new[] { "OverflowCount" }); }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.SetProperty(ref this.isSelected, value, new[] { "IsSelected" }); }
        }

        /// <summary>
        /// Created lazily together with its CollectionChanged handler, which keeps each contained
        /// item subscribed to AnniversaryItemViewModel_PropertyChanged and schedules a holiday
        /// recount after every change.
        /// </summary>
        public ObservableCollection<SchedulableItemViewModel> AnniversaryItemViewModels
        {
            get
            {
                if (this.anniversaryItemViewModels == null)
                {
                    this.anniversaryItemViewModels = new ObservableCollection<SchedulableItemViewModel>();
                    this.anniversaryItemViewModels.CollectionChanged += (_, e) =>
                        {
                            switch (e.Action)
                            {
                                case NotifyCollectionChangedAction.Add:
                                case NotifyCollectionChangedAction.Remove:
                                case NotifyCollectionChangedAction.Replace:
                                    // Items that leave the list are unsubscribed, so a removed
                                    // anniversary can no longer trigger a recount.
                                    if (e.OldItems != null)
                                    {
                                        foreach (SchedulableItemViewModel item in e.OldItems)
                                        {
                                            item.PropertyChanged -= new PropertyChangedEventHandler(this.AnniversaryItemViewModel_PropertyChanged);
                                        }
                                    }
                                    if (e.NewItems != null)
                                    {
                                        foreach (SchedulableItemViewModel item in e.NewItems)
                                        {
                                            // The handler is removed before it is added, so an
                                            // item that is already subscribed ends up with exactly
                                            // one subscription and does not trigger the recount
                                            // twice.
                                            item.PropertyChanged -= new PropertyChangedEventHandler(this.AnniversaryItemViewModel_PropertyChanged);
                                            item.PropertyChanged += new PropertyChangedEventHandler(this.AnniversaryItemViewModel_PropertyChanged);
                                        }
                                    }
                                    break;
                                // A Reset carries no item lists, so the handler resubscribes
                                // everything the collection currently holds, again removing first
                                // to avoid duplicates.
                                case NotifyCollectionChangedAction.Reset:
                                    foreach (SchedulableItemViewModel item in this.AnniversaryItemViewModels)
                                    {
                                        item.PropertyChanged -= new PropertyChangedEventHandler(this.AnniversaryItemViewModel_PropertyChanged);
                                        item.PropertyChanged += new PropertyChangedEventHandler(this.AnniversaryItemViewModel_PropertyChanged);
                                    }
                                    break;
                            }

                            // Runs for every action, including Move, which matches no case above;
                            // the recount is cheap and always reflects the current contents.
                            this.RefreshIsHolidayCountDelayedAction.OverrideNRun();
                        };
                }
                return this.anniversaryItemViewModels;
            }
        }

        /// <summary>
        /// Wraps the recount in a DelayedAction that is given this view model's Dispatcher, the
        /// Loaded priority and the value 100. A burst of collection and property changes is passed
        /// through OverrideNRun instead of recounting on each one.
        /// </summary>
        DelayedAction RefreshIsHolidayCountDelayedAction
        {
            get
            {
                if (this.refreshIsHolidayCountDelayedAction == null)
                {
                    this.refreshIsHolidayCountDelayedAction = new DelayedAction(
                        () =>
                            {
                                // Counts the items currently flagged DisplayedIsHoliday. For
                                // example, three anniversaries of which one is a holiday set the
                                // count to 1, which makes IsHoliday true.
                                this.IsHolidayCount = this.AnniversaryItemViewModels.Count(p => p.DisplayedIsHoliday);
                            },
                        DispatcherPriority.Loaded,
                        this.Dispatcher,
                        100);
                }
                return this.refreshIsHolidayCountDelayedAction;
            }
        }

        /// <summary>
        /// Reacts only to DisplayedIsHoliday; changes to other properties of an anniversary do not
        /// affect the holiday count.
        /// </summary>
        void AnniversaryItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayedIsHoliday")
            {
                this.RefreshIsHolidayCountDelayedAction.OverrideNRun();
            }
        }

        /// <summary>
        /// Reading this view also forces creation of AnniversaryItemViewModels and its change
        /// handler. Changes of the current item are raised as SelectedAnniversaryItem, and sorting
        /// uses SchedulableItemCollectionViewSorter.
        /// </summary>
        public ListCollectionView AnniversaryItemCollectionView
        {
            get
            {
                if (this.anniversaryItemCollectionView == null)
                {
                    this.anniversaryItemCollectionView = new ListCollectionView(this.AnniversaryItemViewModels);
                    this.anniversaryItemCollectionView.CurrentChanged += (d, e) =>
                    {
                        this.OnPropertyChanged(new[] { "SelectedAnniversaryItem" });
                    };
                    this.anniversaryItemCollectionView.CustomSort = new SchedulableItemCollectionViewSorter();
                }
                return this.anniversaryItemCollectionView;
            }
        }

        /// <summary>
        /// Reads and moves the view's current item. The getter yields null when there is no current
        /// item or when it is not a SchedulableItemViewModel.
        /// </summary>
        public SchedulableItemViewModel SelectedAnniversaryItem
        {
            get { return this.AnniversaryItemCollectionView.CurrentItem as SchedulableItemViewModel; }
            set { this.AnniversaryItemCollectionView.MoveCurrentTo(value); }
        }



        /// <summary>
        /// Unlike the anniversary list, no per-item handlers are attached here; the items feed the
        /// selection, edit and delete commands.
        /// </summary>
        public ObservableCollection<SchedulableItemViewModel> SchedulableItemViewModels
        {
            get
            {
                if (this.schedulableItemViewModels == null)
                {
                    this.schedulableItemViewModels = new ObservableCollection<SchedulableItemViewModel>();
                }
                return this.schedulableItemViewModels;
            }
        }

        /// <summary>
        /// Built the same way as the anniversary view: changes of the current item are raised as
        /// SelectedItem, and the same sorter orders the items.
        /// </summary>
        public ListCollectionView SchedulableItemCollectionView
        {
            get
            {
                if (this.schedulableItemCollectionView == null)
                {
                    this.schedulableItemCollectionView = new ListCollectionView(this.SchedulableItemViewModels);
                    this.schedulableItemCollectionView.CurrentChanged += (d, e) =>
                        {
                            this.OnPropertyChanged(new[] { "SelectedItem" });
                        };
                    this.schedulableItemCollectionView.CustomSort = new SchedulableItemCollectionViewSorter();
                }
                return this.schedulableItemCollectionView;
            }
        }

        public SchedulableItemViewModel SelectedItem
        {
            get { return this.SchedulableItemCollectionView.CurrentItem as SchedulableItemViewModel; }
            set { this.SchedulableItemCollectionView.MoveCurrentTo(value); }
        }

        /// <summary>
        /// Each command property creates its DelegateCommand on first read and caches it, so
        /// bindings share one instance per day.
        /// </summary>
        public ICommand SelectAllCommand
        {
            get
            {
                if (this.selectAllCommand == null)
                {
                    this.selectAllCommand = new DelegateCommand(this.SelectAll, this.CanSelectAll);
                }
                return this.selectAllCommand;
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                if (this.selectCommand == null)
                {
                    // One method pair serves both SelectCommand and DeselectCommand; the bool
                    // passed in tells them apart (true selects, false deselects).
                    this.selectCommand = new DelegateCommand<SchedulableItemViewModel>((p) => this.SelectOrDeselect(p, true), (p) => this.CanSelectOrDeselect(p, true));
                }
                return this.selectCommand;
            }
        }

        public ICommand DeselectCommand
        {
            get
            {
                if (this.deselectCommand == null)
                {
                    this.deselectCommand = new DelegateCommand<SchedulableItemViewModel>((p) => this.SelectOrDeselect(p, false), (p) => this.CanSelectOrDeselect(p, false));
                }
                return this.deselectCommand;
            }
        }

        public ICommand AddScheduleCommand
        {
            get;
            private set;
        }

        public ICommand AddTaskCommand
        {
            get;
            private set;
        }

        public ICommand OpenPrintPreviewWindowCommand
        {
            get;
            private set;
        }

        public ICommand OpenTaskManagementWindowCommand
        {
            get
            {
                if (this.openTaskManagementWindowCommand == null)
                {
                    this.openTaskManagementWindowCommand = new DelegateCommand(() =>
                    {
                        // The task-management window is opened through the application class, and
                        // the command does not wait for it.
                        App.OpenTaskManagementWindowAsync();
                    });
                }
                return this.openTaskManagementWindowCommand;
            }
        }

        public ICommand IsImportantItemForRelatedCommand
        {
            get
            {
                if (this.isImportantItemForRelatedCommand == null)
                {
                    // The command parameter is the item the user acted on. GetRelatedItems expands
                    // it, and ToArray takes a snapshot that is passed as the target list. This
                    // happens again on every CanExecute query, so enablement follows the current
                    // contents of SchedulableItemViewModels.
                    this.isImportantItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsImportantItem(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), true),
                        p => this.CanEditIsImportantItem(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), true));
                }
                return this.isImportantItemForRelatedCommand;
            }
        }

        public ICommand IsNormalItemForRelatedCommand
        {
            get
            {
                if (this.isNormalItemForRelatedCommand == null)
                {
                    // Same path as IsImportantItemForRelatedCommand, with false passed as
                    // isImportant.
                    this.isNormalItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsImportantItem(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), false),
                        p => this.CanEditIsImportantItem(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), false));
                }
                return this.isNormalItemForRelatedCommand;
            }
        }

        public ICommand IsCompletedTaskForRelatedCommand
        {
            get
            {
                if (this.isCompletedTaskForRelatedCommand == null)
                {
                    // Marks the related items as completed by passing true;
                    // IsNotCompletedTaskForRelatedCommand passes false.
                    this.isCompletedTaskForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsCompletedTask(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), true),
                        p => this.CanEditIsCompletedTask(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), true));
                }
                return this.isCompletedTaskForRelatedCommand;
            }
        }

        public ICommand IsNotCompletedTaskForRelatedCommand
        {
            get
            {
                if (this.isNotCompletedTaskForRelatedCommand == null)
                {
                    this.isNotCompletedTaskForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsCompletedTask(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), false),
                        p => this.CanEditIsCompletedTask(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray(), false));
                }
                return this.isNotCompletedTaskForRelatedCommand;
            }
        }

        public ICommand EditItemCommand
        {
            get
            {
                if (this.editItemCommand == null)
                {
                    // Acts only on the single item given as the parameter, without expanding it to
                    // related items.
                    this.editItemCommand = new DelegateCommand<SchedulableItemViewModel>(this.EditItem, this.CanEditItem);
                }
                return this.editItemCommand;
            }
        }

        public ICommand DeleteItemForRelatedCommand
        {
            get
            {
                if (this.deleteItemForRelatedCommand == null)
                {
                    // DeleteItem is called with only the targets, so askDelete keeps its default
                    // of true.
                    this.deleteItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.DeleteItem(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray()),
                        p => this.CanDeleteItem(this.SchedulableItemViewModels.GetRelatedItems(p).ToArray()));
                }
                return this.deleteItemForRelatedCommand;
            }
        }

        public ICommand DeleteItemForSelectedCommand
        {
            get
            {
                if (this.deleteItemForSelectedCommand == null)
                {
                    // Takes its targets from GetSelectedItems on the schedulable list instead of
                    // from a command parameter, so it needs no parameter.
                    this.deleteItemForSelectedCommand = new DelegateCommand(
                        () => this.DeleteItem(this.SchedulableItemViewModels.GetSelectedItems().ToArray()),
                        () => this.CanDeleteItem(this.SchedulableItemViewModels.GetSelectedItems().ToArray()));
                }
                return this.deleteItemForSelectedCommand;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// All Can methods pass this day's Dispatcher and the arguments to ListScheduleViewModel
        /// and return its answer unchanged.
        /// </summary>
        public bool CanSelectAll()
        {
            return ListScheduleViewModel.CanSelectAll(this.Dispatcher, this.SchedulableItemViewModels);
        }

        public void SelectAll()
        {
            // Each action method repeats its Can check and returns silently when it fails, so a
            // direct call (not through a command) cannot act on an invalid target.
            if (!this.CanSelectAll())
            {
                return;                
            }

            ListScheduleViewModel.SelectAll(this.Dispatcher, this.SchedulableItemViewModels);
        }

        public bool CanSelectOrDeselect(SchedulableItemViewModel viewModel, bool selection)
        {
            return ListScheduleViewModel.CanSelectOrDeselect(this.Dispatcher, viewModel, selection);
        }

        public void SelectOrDeselect(SchedulableItemViewModel viewModel, bool selection)
        {
            if (!this.CanSelectOrDeselect(viewModel, selection))
            {
                return;                
            }

            ListScheduleViewModel.SelectOrDeselect(this.Dispatcher, viewModel, selection);
        }

        /// <summary>
        /// isImportant is nullable here, but the commands in this class pass only true or false.
        /// </summary>
        public bool CanEditIsImportantItem(IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            return ListScheduleViewModel.CanEditIsImportantItem(this.Dispatcher, targets, isImportant);
        }

        public void EditIsImportantItem(IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            if (!this.CanEditIsImportantItem(targets, isImportant))
            {
                return;
            }

            ListScheduleViewModel.EditIsImportantItem(this.Dispatcher, targets, isImportant);
        }

        public bool CanEditIsCompletedTask(IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            return ListScheduleViewModel.CanEditIsCompletedTask(this.Dispatcher, targets, isCompleted);
        }

        public void EditIsCompletedTask(IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            if (!this.CanEditIsCompletedTask(targets, isCompleted))
            {
                return;
            }

            ListScheduleViewModel.EditIsCompletedTask(this.Dispatcher, targets, isCompleted);
        }

        public bool CanDeleteItem(IList<SchedulableItemViewModel> targets)
        {
            return ListScheduleViewModel.CanDeleteItem(this.Dispatcher, targets);
        }

        /// <summary>
        /// askDelete is forwarded to ListScheduleViewModel.DeleteItem; callers can pass false to
        /// delete without the prompt parameter set.
        /// </summary>
        public void DeleteItem(IList<SchedulableItemViewModel> targets, bool askDelete = true)
        {
            if (!this.CanDeleteItem(targets))
            {
                return;                
            }

            ListScheduleViewModel.DeleteItem(this.Dispatcher, targets, askDelete);
        }

        public bool CanEditItem(SchedulableItemViewModel target)
        {
            return ListScheduleViewModel.CanEditItem(this.Dispatcher, target);
        }

        public void EditItem(SchedulableItemViewModel target)
        {
            if (!this.CanEditItem(target))
            {
                return;
            }
            ListScheduleViewModel.EditItem(this.Dispatcher, target);
        }

        #endregion
    }
}
