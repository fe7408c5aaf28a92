/*
 * Builds and maintains a day-grouped list of schedules, public schedules, topics and tasks for a
 * range of days around a base date. LoadAsync fixes that range in Period and fetches every related
 * list through a strict chain of App.Engine callbacks. On the dispatcher it then expands each item
 * into one row per listed day with the AddXToList helpers, which all append to the one
 * SchedulableItemViewModels collection shown through a sorted, grouped ListCollectionView. After
 * loading, Update receives engine change notifications and patches that collection through the
 * ApplyX methods, or only flags a reload while a load is still running. Most operations come as
 * two pairs: a static Can/do pair that takes the dispatcher and rows, and an instance pair that
 * adds a view-state check and backs an ICommand.
 */
namespace Weldefen.Coolendar2.ViewModels
{
    using Weldefen.Coolendar2.Properties;
    using Weldefen.Coolendar2.SourceLibrary;
    using Weldefen.Coolendar2Api.Client;
    using Weldefen.Coolendar2Api.Client.Tags;
    using Weldefen.Coolendar2Api.DataContracts;
    using Weldefen.CoolendarCommonApi.Collections;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Weldefen.CoolendarPublicApi.DataContracts;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// Rows are per day: an item covering three listed days yields three row view models with the
    /// same Key. This is why the schedule and topic removal and update methods below scan the whole
    /// collection by key instead of stopping at the first match. Tasks get at most one row, so
    /// their methods stop at the first match.
    /// </summary>
    public class ListScheduleViewModel : UpdatableViewModel, IContentCompletableViewModel
    {
        /// <summary>
        /// Parsed once from a resource string when the type is initialized. double.Parse uses the
        /// current culture, and a string it cannot parse makes the type initializer throw on first
        /// use of the class.
        /// </summary>
        public static readonly GridLength ListTimeColumnWidth = new GridLength(double.Parse(Resources.ListScheduleListView_Constant_TimeColumnWidth));

        /// <summary>
        /// Defaults to the current date and time. The time part has no effect, because GetPeriod
        /// and the loaders use only baseDate.Date.
        /// </summary>
        private DateTime baseDate = DateTime.Now;
        /// <summary>
        /// Created on first use by the ApplyingFilterDelayedAction property; read it through that
        /// property, not this field.
        /// </summary>
        private DelayedAction applyingFilterDelayedAction;
        private SchedulableItemFilterViewModel schedulableItemFilterViewModel;
        private bool isFirstItemSelectionRequiredWhenLoaded;
        /// <summary>
        /// Both counts default to 0, which lists only the base day. GetPeriod and the range-based
        /// LoadDataAsync throw for negative values.
        /// </summary>
        private int dayCountBeforeBaseDate;
        private int dayCountAfterBaseDate;
        /// <summary>
        /// Null until the first LoadAsync. AdjustPeriod sets it at the start of every load, and it
        /// keeps the loaded range while BaseDate and the counts change, until the next load.
        /// </summary>
        private Period period;
        private ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels;
        private ListCollectionView schedulableItemCollectionView;
        private DelegateCommand selectAllCommand;
        private DelegateCommand<SchedulableItemViewModel> selectCommand;
        private DelegateCommand<SchedulableItemViewModel> deselectCommand;
        private DelegateCommand<DateTime?> addScheduleCommand;
        private DelegateCommand<DateTime?> addTaskCommand;
        private DelegateCommand openTaskManagementWindowCommand;
        private DelegateCommand openPrintPreviewWindowCommand;
        private DelegateCommand<SchedulableItemViewModel> isImportantItemForRelatedCommand;
        private DelegateCommand<SchedulableItemViewModel> isNormalItemForRelatedCommand;
        private DelegateCommand<SchedulableItemViewModel> isCompletedTaskForRelatedCommand;
        private DelegateCommand<SchedulableItemViewModel> isNotCompletedTaskForRelatedCommand;
        private DelegateCommand<SchedulableItemViewModel> editItemCommand;
        private DelegateCommand<SchedulableItemViewModel> deleteItemForRelatedCommand;
        private DelegateCommand deleteItemForSelectedCommand;
        /// <summary>
        /// Set by Update when a change notification arrives while a load is running inside the sync
        /// period. LoadAsync clears it when it starts and reads it once the rows are built, to
        /// decide whether to load again.
        /// </summary>
        private bool isReloadRequiredByInProgressUpdate;

        public ListScheduleViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// One DelayedAction per view model, bound to this view model's dispatcher at Loaded
        /// priority. Every filter request, from the setter and from FilterChanged alike, goes
        /// through this same instance.
        /// </summary>
        private DelayedAction ApplyingFilterDelayedAction
        {
            get
            {
                if (this.applyingFilterDelayedAction == null)
                {
                    this.applyingFilterDelayedAction = new DelayedAction(() => this.ApplySchedulableItemFilter(), DispatcherPriority.Loaded, this.Dispatcher, 500);
                }
                return this.applyingFilterDelayedAction;
            }
        }

        /// <summary>
        /// Reruns the current filter on every existing row. Rows added later get the filter from
        /// the AddXToList helpers, so this pass is needed only when the filter itself changes.
        /// </summary>
        private void ApplySchedulableItemFilter()
        {
            // Nothing is done in the Initiation, Progress or Error states. A load in progress
            // filters each new row as it is added, so skipping here loses no filter result.
            if (!this.IsNormal && !this.IsEmpty)
            {
                return;
            }
            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                schedulableItemViewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
            }
        }

        public SchedulableItemFilterViewModel SchedulableItemFilterViewModel
        {
            get
            {
                return this.schedulableItemFilterViewModel;
            }

            set
            {
                // Assigning the same filter again is ignored, which keeps the handler from being
                // attached twice.
                if (ReferenceEquals(this.schedulableItemFilterViewModel, value))
                {
                    return;
                }
                // The old filter is detached first, so its FilterChanged events no longer reach
                // this view model.
                if (this.schedulableItemFilterViewModel != null)
                {
                    this.schedulableItemFilterViewModel.FilterChanged -= this.SchedulableItemFilterViewModel_FilterChanged;
                }
                this.schedulableItemFilterViewModel = value;
                if (this.schedulableItemFilterViewModel != null)
                {
                    this.schedulableItemFilterViewModel.FilterChanged += this.SchedulableItemFilterViewModel_FilterChanged;
                    // A new non-null filter is applied to the existing rows through the delayed
                    // action. Setting null only detaches the old filter; rows keep the
                    // IsFilterSatisfied state from the last filter applied.
                    this.ApplyingFilterDelayedAction.OverrideNRun();
                }
            }
        }

        /// <summary>
        /// Edits to the filter take the same delayed path as replacing the filter.
        /// </summary>
        private void SchedulableItemFilterViewModel_FilterChanged(object sender, EventArgs e)
        {
            this.ApplyingFilterDelayedAction.OverrideNRun();
        }

        /// <summary>
        /// Read at the end of a successful LoadAsync. When it is true and no row is current, the
        /// first row in view order that passes the filter is selected.
        /// </summary>
        public bool IsFirstItemSelectionRequiredWhenLoaded
        {
            get
            {
                return this.isFirstItemSelectionRequiredWhenLoaded;
            }

            set
            {
                this.SetProperty(ref this.isFirstItemSelectionRequiredWhenLoaded, value, "IsFirstItemSelectionRequiredWhenLoaded");
            }
        }

        /// <summary>
        /// Changing BaseDate or the day counts only raises PropertyChanged; nothing reloads here. A
        /// load that is running when they change notices the difference at its end and loads again.
        /// </summary>
        public DateTime BaseDate
        {
            get
            {
                return this.baseDate;
            }

            set
            {
                this.SetProperty(ref this.baseDate, value, "BaseDate");
            }
        }

        public int DayCountBeforeBaseDate
        {
            get
            {
                return this.dayCountBeforeBaseDate;
            }

            set
            {
                this.SetProperty(ref this.dayCountBeforeBaseDate, value, "DayCountBeforeBaseDate");
            }
        }

        public int DayCountAfterBaseDate
        {
            get
            {
                return this.dayCountAfterBaseDate;
            }

            set
            {
                this.SetProperty(ref this.dayCountAfterBaseDate, value, "DayCountAfterBaseDate");
            }
        }

        /// <summary>
        /// The setter is private, and only AdjustPeriod writes this property.
        /// </summary>
        public Period Period
        {
            get
            {
                return this.period;
            }

            private set
            {
                this.SetProperty(ref this.period, value, "Period");
            }
        }

        /// <summary>
        /// Created on first use and shared by the collection view and by every add, update and
        /// removal path. The load and update paths change it inside BeginInvoke callbacks on the
        /// dispatcher.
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
        /// Built once over SchedulableItemViewModels. GetSelectedUserFriendlyPeriod,
        /// GetRelatedUserFriendlyPeriod, GetViewPeriod, ApplyChangedTick and LoadAsync all cast
        /// GroupDescriptions[0] of this view.
        /// </summary>
        public ListCollectionView SchedulableItemCollectionView
        {
            get
            {
                if (this.schedulableItemCollectionView == null)
                {
                    this.schedulableItemCollectionView = CreateSchedulableItemCollectionView(this.SchedulableItemViewModels);
                    // Forwards the view's current-item changes as a SelectedItem change, so
                    // bindings to SelectedItem refresh.
                    this.schedulableItemCollectionView.CurrentChanged += (d, e) => this.OnPropertyChanged("SelectedItem");
                }
                return this.schedulableItemCollectionView;
            }
        }

        /// <summary>
        /// SelectedItem reads and moves the view's current item. The select and delete commands
        /// work on the rows' IsSelected flags instead.
        /// </summary>
        public SchedulableItemViewModel SelectedItem
        {
            get
            {
                return (SchedulableItemViewModel)this.SchedulableItemCollectionView.CurrentItem;
            }

            set
            {
                this.SchedulableItemCollectionView.MoveCurrentTo(value);
            }
        }

        /// <summary>
        /// Iterates the live collection lazily. If SchedulableItemViewModels changes while a caller
        /// is still enumerating, the enumerator throws InvalidOperationException.
        /// </summary>
        public IEnumerable<SchedulableItemViewModel> AllSchedulableViewModels
        {
            get
            {
                foreach (SchedulableItemViewModel viewModel in this.SchedulableItemViewModels)
                {
                    yield return viewModel;
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached. Most pair an instance method with
        /// its Can method, which serves as CanExecute.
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
                    // Select and Deselect share SelectOrDeselect and differ only in the flag
                    // passed.
                    this.selectCommand = new DelegateCommand<SchedulableItemViewModel>(p => this.SelectOrDeselect(p, true), p => this.CanSelectOrDeselect(p, true));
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
                    this.deselectCommand = new DelegateCommand<SchedulableItemViewModel>(p => this.SelectOrDeselect(p, false), p => this.CanSelectOrDeselect(p, false));
                }
                return this.deselectCommand;
            }
        }

        public ICommand AddScheduleCommand
        {
            get
            {
                if (this.addScheduleCommand == null)
                {
                    this.addScheduleCommand = new DelegateCommand<DateTime?>(p => this.AddSchedule(p), p => this.CanAddSchedule(p));
                }
                return this.addScheduleCommand;
            }
        }

        public ICommand AddTaskCommand
        {
            get
            {
                if (this.addTaskCommand == null)
                {
                    this.addTaskCommand = new DelegateCommand<DateTime?>(p => this.AddTask(p), p => this.CanAddTask(p));
                }
                return this.addTaskCommand;
            }
        }

        public ICommand OpenTaskManagementWindowCommand
        {
            get
            {
                if (this.openTaskManagementWindowCommand == null)
                {
                    // No CanExecute delegate is given, so this command does not depend on
                    // connection or view state.
                    this.openTaskManagementWindowCommand = new DelegateCommand(() => App.OpenTaskManagementWindowAsync());
                }
                return this.openTaskManagementWindowCommand;
            }
        }

        public ICommand OpenPrintPreviewWindowCommand
        {
            get
            {
                if (this.openPrintPreviewWindowCommand == null)
                {
                    this.openPrintPreviewWindowCommand = new DelegateCommand(this.OpenPrintPreviewWindow, this.CanOpenPrintPreviewWindow);
                }
                return this.openPrintPreviewWindowCommand;
            }
        }

        public ICommand IsImportantItemForRelatedCommand
        {
            get
            {
                if (this.isImportantItemForRelatedCommand == null)
                {
                    // The related rows are computed again from the parameter row on every Execute
                    // and every CanExecute call. They are copied to an array so the methods get an
                    // IList.
                    this.isImportantItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), true),
                        p => this.CanEditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), true));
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
                    this.isNormalItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), false),
                        p => this.CanEditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), false));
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
                    this.isCompletedTaskForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.EditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), true),
                        p => this.CanEditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), true));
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
                        p => this.EditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), false),
                        p => this.CanEditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray(), false));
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
                    this.deleteItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => this.DeleteItem(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray()),
                        p => this.CanDeleteItem(SelectableViewModelHelper.GetRelatedItems(this.SchedulableItemViewModels, p).ToArray()));
                }
                return this.deleteItemForRelatedCommand;
            }
        }

        /// <summary>
        /// Unlike the related-item commands, this one takes no parameter and works on the rows
        /// whose IsSelected is set.
        /// </summary>
        public ICommand DeleteItemForSelectedCommand
        {
            get
            {
                if (this.deleteItemForSelectedCommand == null)
                {
                    this.deleteItemForSelectedCommand = new DelegateCommand(
                        () => this.DeleteItem(SelectableViewModelHelper.GetSelectedItems(this.SchedulableItemViewModels).ToArray()),
                        () => this.CanDeleteItem(SelectableViewModelHelper.GetSelectedItems(this.SchedulableItemViewModels).ToArray()));
                }
                return this.deleteItemForSelectedCommand;
            }
        }

        /// <summary>
        /// Sorting comes from SchedulableItemCollectionViewSorter and grouping from a single
        /// ListScheduleGroupDescription. That description must stay at index 0, because several
        /// methods cast GroupDescriptions[0]. A null collection throws ArgumentNullException.
        /// </summary>
        public static ListCollectionView CreateSchedulableItemCollectionView(ObservableCollection<SchedulableItemViewModel> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            return new ListCollectionView(collection)
            {
                CustomSort = new SchedulableItemCollectionViewSorter(),
                GroupDescriptions = { new ListScheduleGroupDescription() }
            };
        }

        /// <summary>
        /// Returns a period whose EndDate is exclusive, one day past the last listed day. The time
        /// of day of baseDate is dropped. Example: base 10th, 2 before, 3 after gives Start = 8th and
        /// End = 14th, which lists the 8th to the 13th (6 days). Negative counts throw.
        /// </summary>
        public static Period GetPeriod(DateTime baseDate, int dayCountBeforeBaseDate, int dayCountAfterBaseDate)
        {
            if (dayCountBeforeBaseDate < 0)
            {
                throw new ArgumentOutOfRangeException("dayCountBeforeBaseDate");
            }
            if (dayCountAfterBaseDate < 0)
            {
                throw new ArgumentOutOfRangeException("dayCountAfterBaseDate");
            }

            return new Period(true)
            {
                StartDate = baseDate.Date.AddDays(-dayCountBeforeBaseDate),
                EndDate = baseDate.Date.AddDays(dayCountAfterBaseDate + 1),
            };
        }
        
        /// <summary>
        /// Formats the range inclusively with the short date pattern "d". Example: base 10th with 0
        /// and 0 gives Start 10th and End 11th; End minus one day equals Start, so a single date is
        /// returned. With 2 and 3, the text is the 8th, then " ~ ", then the 13th.
        /// </summary>
        public static string GetPeriodText(DateTime baseDate, int dayCountBeforeBaseDate, int dayCountAfterBaseDate)
        {
            Period period = GetPeriod(baseDate, dayCountBeforeBaseDate, dayCountAfterBaseDate);

            if (period.StartDate.Value == period.EndDate.Value.AddDays(-1))
            {
                return period.StartDate.Value.ToString("d");
            }
            else
            {
                return string.Format("{0:d} ~ {1:d}", period.StartDate.Value, period.EndDate.Value.AddDays(-1));
            }
        }

        /// <summary>
        /// Answers whether an item occupies the day that starts at date; callers pass midnights.
        /// Example, all-day: start 10th, end 12th covers the 10th and the 11th. Example, timed:
        /// 10th 23:00 to 11th 01:00 covers the 10th and the 11th.
        /// </summary>
        public static bool IsInPeriod(bool isAllDay, DateTime startDate, DateTime endDate, DateTime date)
        {
            if (isAllDay)
            {
                // The range is half-open, so the end instant is excluded: an all-day item ending
                // at 12th 00:00 is not on the 12th.
                return date >= startDate && date < endDate;
            }
            // The time parts of start and end are dropped, and the end day is included. So any
            // overlap with a calendar day counts, and a timed item ending exactly at 11th 00:00 is
            // also listed on the 11th.
            return date >= startDate.Date && date <= endDate.Date;
        }

        /// <summary>
        /// True for every all-day item. A timed item qualifies when it starts no later than date
        /// and ends no earlier than the next midnight. Example: an item from 9th 20:00 to 11th
        /// 08:00 gives true for date 10th 00:00. It gives false for the 9th, because 20:00 is after
        /// midnight, and false for the 11th, because 08:00 is before 12th 00:00.
        /// </summary>
        public static bool IsDisplayedAllDay(bool isAllDay, DateTime startDate, DateTime endDate, DateTime date)
        {
            if (isAllDay)
            {
                return true;
            }
            return startDate <= date && endDate >= date.AddDays(1);
        }

        /// <summary>
        /// Returns true as soon as any period covers any listed day in [listStartDate,
        /// listEndDate), tested with IsInPeriod. An empty period list gives false. The update paths
        /// use this to choose between adding rows and removing them.
        /// </summary>
        public static bool IsInList(DateTime listStartDate, DateTime listEndDate, bool isAllDay, IList<Period> periods)
        {
            foreach (Period period in periods)
            {
                for (DateTime date = listStartDate; date < listEndDate; date = date.AddDays(1))
                {
                    if (IsInPeriod(isAllDay, period.StartDate.Value, period.EndDate.Value, date))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recomputes Period from the current BaseDate and counts. LoadAsync calls it first, so the
        /// sync check, the day groups and the rows all use the same range.
        /// </summary>
        private void AdjustPeriod()
        {
            this.Period = GetPeriod(this.BaseDate, this.DayCountBeforeBaseDate, this.DayCountAfterBaseDate);
        }
        
        /// <summary>
        /// Returns false while Period is null, so sync-caused changes are ignored by the ApplyX
        /// methods until a range is loaded. Otherwise the test goes to ClientEngine with an offset
        /// built from the loaded Period.
        /// </summary>
        private bool IsInSyncPeriod()
        {
            if (this.Period == null)
            {
                return false;
            }
            return ClientEngine.IsInSyncPeriod(new PeriodOffset(this.Period));
        }

        /// <summary>
        /// Adds one row for each pair of expanded occurrence and listed day that IsInPeriod
        /// accepts. Example: an all-day schedule from the 10th to the 12th that expands to two
        /// occurrences in a list from the 8th to the 21st. Each occurrence covers two days, so four
        /// rows are added, each with its own date and occurrence period.
        /// </summary>
        public static void AddScheduleToList(
            Dispatcher dispatcher,
            Period containerPeriod,
            ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels,
            DateTime listStartDate,
            DateTime listEndDate,
            IList<Calendar> calendars,
            IList<CalendarUserSetting> calendarUserSettings,
            IList<Group> groups,
            IList<User> users,
            IList<FileLink> fileLinks,
            Schedule schedule,
            ScheduleUserSetting scheduleUserSetting = null,
            User owner = null,
            SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            {
                // Only reference arguments are checked. The list dates are used as given, and
                // scheduleUserSetting, owner and the filter may be null.
                if (dispatcher == null)
                {
                    throw new ArgumentNullException("dispatcher");
                }
                if (containerPeriod == null)
                {
                    throw new ArgumentNullException("containerPeriod");
                }
                if (schedulableItemViewModels == null)
                {
                    throw new ArgumentNullException("schedulableItemViewModels");
                }
                if (calendars == null)
                {
                    throw new ArgumentNullException("calendars");
                }
                if (calendarUserSettings == null)
                {
                    throw new ArgumentNullException("calendarUserSettings");
                }
                if (groups == null)
                {
                    throw new ArgumentNullException("groups");
                }
                if (users == null)
                {
                    throw new ArgumentNullException("users");
                }
                if (fileLinks == null)
                {
                    throw new ArgumentNullException("fileLinks");
                }
                if (schedule == null)
                {
                    throw new ArgumentNullException("schedule");
                }
            }

            // The offset and the checker are made once per schedule and shared by all its rows.
            // The checker holds a lambda rather than a result, so the sync test runs against
            // containerPeriod whenever the checker calls it, not when the row is created.
            PeriodOffset containerPeriodOffset = new PeriodOffset(containerPeriod);

            SyncStateChecker syncStateChecker = new SyncStateChecker(() => ClientEngine.IsInSyncPeriod(containerPeriodOffset));
            // Expansion is limited to the listed range, so occurrences outside it produce no rows.
            IList<Period> scheduleExpandedPeriods = schedule.ExpandRepeat(listStartDate, listEndDate);
            // When no occurrence falls in range, no rows are added and the identity lookup below
            // is skipped.
            if (scheduleExpandedPeriods.Count == 0)
            {
                return;
            }

            // Delete permission is evaluated once per schedule, with the identity current at this
            // moment, and shared by its rows. ApplyChangedIdentity recomputes it on the rows when
            // the identity changes.
            Identity identity = App.Engine.GetIdentity();
            bool isDeletable = Authorizer.CanDeleteSchedule(identity, schedule);

            foreach (Period scheduleExpandedPeriod in scheduleExpandedPeriods)
            {
                // date advances one whole day at a time from listStartDate. When the start is a
                // midnight, as in LoadAsync, each date is the start of one listed day.
                for (DateTime date = listStartDate; date < listEndDate; date = date.AddDays(1))
                {
                    if (IsInPeriod(schedule.IsAllDay, scheduleExpandedPeriod.StartDate.Value, scheduleExpandedPeriod.EndDate.Value, date))
                    {
                        ListScheduleScheduleViewModel viewModel = new ListScheduleScheduleViewModel(
                            dispatcher,
                            syncStateChecker,
                            date,
                            scheduleExpandedPeriod,
                            schedule,
                            isDeletable,
                            scheduleUserSetting,
                            owner);
                        
                        // A calendar key with no matching Calendar adds nothing. Unknown group and
                        // user keys below still get placeholder view models built from the key
                        // alone. A missing CalendarUserSetting is passed as null.
                        foreach (int calendarKey in schedule.CalendarKeys)
                        {
                            Calendar calendar = calendars
                                .FirstOrDefault(p => p.Key == calendarKey);
                            if (calendar != null)
                            {
                                CalendarUserSetting calendarUserSetting = calendarUserSettings
                                    .FirstOrDefault(p => p.CalendarKey == calendarKey);
                                viewModel.CalendarViewModels.Add(new CalendarViewModel(dispatcher, calendar, calendarUserSetting));
                            }
                        }

                        // Every shared group key yields exactly one entry, whether or not the
                        // group was fetched.
                        foreach (int groupKey in schedule.SharedGroupKeys)
                        {
                            Group group = groups
                                .FirstOrDefault(p => p.Key == groupKey);
                            // Groups and users share one SharedCommunityItemViewModels list, with
                            // groups added first. ApplyAddedOrChangedScheduleAsync tells them
                            // apart by IsGroup.
                            viewModel.SharedCommunityItemViewModels.Add(group != null
                                ? new GroupViewModel(dispatcher, group)
                                : new GroupViewModel(dispatcher, groupKey));
                        }

                        foreach (int userKey in schedule.SharedUserKeys)
                        {
                            User user = users
                                .FirstOrDefault(p => p.Key == userKey);
                            viewModel.SharedCommunityItemViewModels.Add(user != null
                                ? new UserViewModel(dispatcher, user)
                                : new UserViewModel(dispatcher, userKey));
                        }
                        
                        // Only links whose target is this schedule's key as a Schedule are
                        // attached. Every row of a multi-day or repeated schedule gets the same
                        // links.
                        foreach (FileLink fileLink in fileLinks
                            .Where(fileLink => fileLink.Key.Target.Type == FileLinkTargetType.Schedule &&
                                fileLink.Key.Target.Key == schedule.Key))
                        {
                            viewModel.AttachedFileLinks.Add(fileLink);
                        }

                        // The filter is applied before Add, so the row enters the collection with
                        // its filter state already set. A null filter is passed on as is.
                        viewModel.ApplyFilter(schedulableItemFilterViewModel);
                        schedulableItemViewModels.Add(viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Binds the static helper to this instance's dispatcher, collection and filter, with
        /// Period as the container period. Period must already be set, as AdjustPeriod does in
        /// LoadAsync, or the static helper throws ArgumentNullException.
        /// </summary>
        private void AddScheduleToList(
            DateTime listStartDate,
            DateTime listEndDate,
            IList<Calendar> calendars,
            IList<CalendarUserSetting> calendarUserSettings,
            IList<Group> groups,
            IList<User> users,
            IList<FileLink> fileLinks,
            Schedule schedule,
            ScheduleUserSetting scheduleUserSetting = null,
            User owner = null)
        {
            AddScheduleToList(this.Dispatcher, this.Period, this.SchedulableItemViewModels, listStartDate, listEndDate, calendars, calendarUserSettings, groups, users, fileLinks, schedule, scheduleUserSetting, owner, this.SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// Uses the same per-day expansion as AddScheduleToList. Public rows get no sync checker,
        /// permission, sharing or file links; only their public calendars are attached.
        /// </summary>
        public static void AddPublicScheduleToList(
            Dispatcher dispatcher,
            ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels,
            DateTime listStartDate,
            DateTime listEndDate,
            IList<PublicCalendar> publicCalendars,
            IList<PublicCalendarUserSetting> publicCalendarUserSettings,
            PublicSchedule publicSchedule,
            SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            {
                if (dispatcher == null)
                {
                    throw new ArgumentNullException("dispatcher");
                }
                if (schedulableItemViewModels == null)
                {
                    throw new ArgumentNullException("schedulableItemViewModels");
                }
                if (publicCalendars == null)
                {
                    throw new ArgumentNullException("publicCalendars");
                }
                if (publicCalendarUserSettings == null)
                {
                    throw new ArgumentNullException("publicCalendarUserSettings");
                }
                if (publicSchedule == null)
                {
                    throw new ArgumentNullException("publicSchedule");
                }
            }

            IList<Period> publicScheduleExpandedPeriods = publicSchedule.ExpandRepeat(listStartDate, listEndDate);
            if (publicScheduleExpandedPeriods.Count == 0)
            {
                return;
            }

            foreach (Period publicScheduleExpandedPeriod in publicScheduleExpandedPeriods)
            {
                for (DateTime date = listStartDate; date < listEndDate; date = date.AddDays(1))
                {
                    if (IsInPeriod(publicSchedule.IsAllDay, publicScheduleExpandedPeriod.StartDate.Value, publicScheduleExpandedPeriod.EndDate.Value, date))
                    {
                        ListSchedulePublicScheduleViewModel viewModel = new ListSchedulePublicScheduleViewModel(
                            dispatcher,
                            date,
                            publicScheduleExpandedPeriod,
                            publicSchedule);

                        // Unknown public calendar keys are skipped, and a missing user setting is
                        // passed as null.
                        foreach (int publicCalendarKey in publicSchedule.PublicCalendarKeys)
                        {
                            PublicCalendar publicCalendar = publicCalendars
                                .FirstOrDefault(p => p.Key == publicCalendarKey);
                            if (publicCalendar != null)
                            {
                                PublicCalendarUserSetting publicCalendarUserSetting = publicCalendarUserSettings
                                    .FirstOrDefault(p => p.PublicCalendarKey == publicCalendarKey);
                                viewModel.PublicCalendarViewModels.Add(new PublicCalendarViewModel(dispatcher, publicCalendar, publicCalendarUserSetting));
                            }
                        }
                        viewModel.ApplyFilter(schedulableItemFilterViewModel);
                        schedulableItemViewModels.Add(viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Needs no Period, so, unlike the schedule and task wrappers, it can run before the first
        /// load.
        /// </summary>
        private void AddPublicScheduleToList(
            DateTime listStartDate,
            DateTime listEndDate,
            IList<PublicCalendar> publicCalendars,
            IList<PublicCalendarUserSetting> publicCalendarUserSettings,
            PublicSchedule publicSchedule)
        {
            AddPublicScheduleToList(this.Dispatcher, this.SchedulableItemViewModels, listStartDate, listEndDate, publicCalendars, publicCalendarUserSettings, publicSchedule, this.SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// A topic of type Task is left out on each listed day up to and including its
        /// LocalStartDate. Example: LocalStartDate 12th 09:00 skips the row for 12th 00:00, since
        /// 12th 00:00 &lt;= 12th 09:00, and keeps the 13th. Other topic types are never skipped
        /// here. A null topic throws.
        /// </summary>
        private static bool IsIgnoredTopicForAddToList(Topic topic, DateTime targetDate)
        {
            if (topic == null)
            {
                throw new ArgumentNullException("topic");
            }
            return topic.Type == TopicType.Task && targetDate <= topic.LocalStartDate;
        }

        public static void AddTopicToList(
            Dispatcher dispatcher,
            ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels,
            DateTime listStartDate,
            DateTime listEndDate,
            Topic topic,
            IList<User> users,
            SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            {
                if (dispatcher == null)
                {
                    throw new ArgumentNullException("dispatcher");
                }
                if (schedulableItemViewModels == null)
                {
                    throw new ArgumentNullException("schedulableItemViewModels");
                }
                if (topic == null)
                {
                    throw new ArgumentNullException("topic");
                }
                if (users == null)
                {
                    throw new ArgumentNullException("users");
                }
            }

            // Occurrences outside the listed range produce nothing; an empty expansion returns
            // before any row is built.
            IList<Period> topicExpandedPeriods = topic.ExpandRepeat(listStartDate, listEndDate);
            if (topicExpandedPeriods.Count == 0)
            {
                return;
            }

            foreach (Period scheduleExpandedPeriod in topicExpandedPeriods)
            {
                for (DateTime date = listStartDate; date < listEndDate; date = date.AddDays(1))
                {
                    if (IsInPeriod(topic.IsAllDay, scheduleExpandedPeriod.StartDate.Value, scheduleExpandedPeriod.EndDate.Value, date))
                    {
                        // The skip test runs per day, so a multi-day Task topic loses only the
                        // days up to its start and keeps the later ones.
                        if (IsIgnoredTopicForAddToList(topic, date))
                        {
                            continue;
                        }
                        ListScheduleTopicViewModel viewModel = new ListScheduleTopicViewModel(
                            dispatcher,
                            date,
                            scheduleExpandedPeriod,
                            topic);

                        // Every user key yields one entry: the fetched user, or a placeholder
                        // built from the key when that user was not returned.
                        foreach (int userKey in topic.UserKeys)
                        {
                            User user = users
                                .FirstOrDefault(p => p.Key == userKey);
                            if (user != null)
                            {
                                viewModel.UserViewModels.Add(new UserViewModel(dispatcher, user));
                            }
                            else
                            {
                                viewModel.UserViewModels.Add(new UserViewModel(dispatcher, userKey));
                            }
                        }
                        viewModel.ApplyFilter(schedulableItemFilterViewModel);
                        schedulableItemViewModels.Add(viewModel);
                    }
                }
            }
        }

        private void AddTopicToList(
            DateTime listStartDate,
            DateTime listEndDate,
            Topic topic,
            IList<User> users)
        {
            AddTopicToList(this.Dispatcher, this.SchedulableItemViewModels, listStartDate, listEndDate, topic, users, this.SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// A task gets at most one row, on its user-friendly due date, however many days it spans.
        /// A task without a DueDate adds nothing.
        /// </summary>
        public static void AddTaskToList(
            Dispatcher dispatcher,
            Period containerPeriod,
            ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels,
            DateTime listStartDate,
            DateTime listEndDate,
            IList<FileLink> fileLinks,
            Task task,
            SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            {
                if (dispatcher == null)
                {
                    throw new ArgumentNullException("dispatcher");
                }
                if (containerPeriod == null)
                {
                    throw new ArgumentNullException("containerPeriod");
                }
                if (schedulableItemViewModels == null)
                {
                    throw new ArgumentNullException("schedulableItemViewModels");
                }
                if (fileLinks == null)
                {
                    throw new ArgumentNullException("fileLinks");
                }
                if (task == null)
                {
                    throw new ArgumentNullException("task");
                }
            }
            
            if (!task.DueDate.HasValue)
            {
                return;
            }

            // The row date is the converted user-friendly due date, not LocalDueDate.
            // ApplyAddedOrChangedTaskAsync uses the same conversion to decide whether an existing
            // row can be updated in place.
            DateTime actualDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate).Value;
            // Tested as all-day, meaning half-open. For a list from the 8th to the 14th, a due
            // date of 13th 15:00 is listed and 14th 00:00 is not.
            if (!IsInPeriod(true, listStartDate, listEndDate, actualDate))
            {
                return;
            }

            // Tasks get a sync checker built the same way as schedules, from the container period.
            PeriodOffset containerPeriodOffset = new PeriodOffset(containerPeriod);

            SyncStateChecker syncStateChecker = new SyncStateChecker(() => ClientEngine.IsInSyncPeriod(containerPeriodOffset));
            ListScheduleTaskViewModel viewModel = new ListScheduleTaskViewModel(
                dispatcher,
                syncStateChecker,
                actualDate,
                task);
            
            // Only links whose target is this task's key as a Task are attached.
            foreach (FileLink fileLink in fileLinks
                .Where(fileLink => fileLink.Key.Target.Type == FileLinkTargetType.Task &&
                    fileLink.Key.Target.Key == task.Key))
            {
                viewModel.AttachedFileLinks.Add(fileLink);
            }

            viewModel.ApplyFilter(schedulableItemFilterViewModel);
            schedulableItemViewModels.Add(viewModel);
        }

        private void AddTaskToList(
            DateTime listStartDate,
            DateTime listEndDate,
            IList<FileLink> fileLinks,
            Task task)
        {
            AddTaskToList(this.Dispatcher, this.Period, this.SchedulableItemViewModels, listStartDate, listEndDate, fileLinks, task, this.SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// Walks the day groups in the order GroupNames yields them. The first selected day becomes
        /// StartDate, and every later selected day overwrites EndDate. Example: with the 9th and
        /// 11th selected, the result is the 9th to the 11th, including the unselected 10th. EndDate
        /// here is the last day itself, not the exclusive end that GetPeriod uses.
        /// </summary>
        public Period GetSelectedUserFriendlyPeriod()
        {
            ListScheduleGroupDescription description = (ListScheduleGroupDescription)this.SchedulableItemCollectionView.GroupDescriptions[0];
            Period period = new Period(true);
            foreach (ListScheduleGroupDescription.GroupName groupName in description.GroupNames)
            {
                if (groupName.IsSelected)
                {
                    if (!period.StartDate.HasValue)
                    {
                        period.StartDate = groupName.Date;
                    }
                    else
                    {
                        period.EndDate = groupName.Date;
                    }
                }
            }
            
            // When no day is selected, the result is null.
            if (!period.StartDate.HasValue)
            {
                return null;
            }
            
            // When only one day is selected, StartDate and EndDate are the same day.
            if (!period.EndDate.HasValue)
            {
                period.EndDate = period.StartDate;
            }
            
            return period;
        }

        /// <summary>
        /// When dateTime falls on an unselected day group, the result is that single moment as both
        /// StartDate and EndDate, with the time of day kept. When the day is selected, or has no
        /// group, the current selection span is returned instead.
        /// </summary>
        private Period GetRelatedUserFriendlyPeriod(DateTime dateTime)
        {
            ListScheduleGroupDescription description = (ListScheduleGroupDescription)this.SchedulableItemCollectionView.GroupDescriptions[0];
            
            // FirstOrDefault compared with null only tests whether such an unselected group
            // exists.
            if (description.GroupNames.Cast<ListScheduleGroupDescription.GroupName>().FirstOrDefault(p => !p.IsSelected && p.Date == dateTime.Date) != null)
            {
                return new Period(true)
                {
                    StartDate = dateTime,
                    EndDate = dateTime
                };
            }

            return GetSelectedUserFriendlyPeriod();
        }

        /// <summary>
        /// Requires an identity, a connection, at least one row passing the filter, and a count of
        /// passing rows that differs from the count of selected rows. Example: 5 passing and 5
        /// selected gives false; 5 passing and 3 selected gives true. Null arguments throw.
        /// </summary>
        public static bool CanSelectAll(Dispatcher dispatcher, IEnumerable<SchedulableItemViewModel> viewModels)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (viewModels == null)
            {
                throw new ArgumentNullException("viewModels");
            }

            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected &&
                viewModels.Any(p => p.IsFilterSatisfied) && viewModels.Count(p => p.IsFilterSatisfied) != viewModels.Count(p => p.IsSelected);
        }

        /// <summary>
        /// Sets IsSelected only on rows that pass the filter; it never clears a selection.
        /// </summary>
        public static void SelectAll(Dispatcher dispatcher, IEnumerable<SchedulableItemViewModel> viewModels)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (viewModels == null)
            {
                throw new ArgumentNullException("viewModels");
            }

            if (!CanSelectAll(dispatcher, viewModels))
            {
                return;
            }

            foreach (var viewModel in viewModels)
            {
                if (viewModel.IsFilterSatisfied)
                {
                    viewModel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The instance form also requires the Normal state, while the add and edit checks
        /// elsewhere accept Empty as well.
        /// </summary>
        public bool CanSelectAll()
        {
            return this.IsNormal && CanSelectAll(this.Dispatcher, this.SchedulableItemViewModels);
        }

        public void SelectAll()
        {
            if (!this.CanSelectAll())
            {
                return;
            }

            SelectAll(this.Dispatcher, this.SchedulableItemViewModels);
        }

        /// <summary>
        /// Returns false for a null row, for a row hidden by the filter, and for a row already in
        /// the requested state, so selecting an already selected row is refused.
        /// </summary>
        public static bool CanSelectOrDeselect(Dispatcher dispatcher, SchedulableItemViewModel viewModel, bool selection)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            return viewModel != null && viewModel.IsFilterSatisfied && viewModel.IsSelected != selection;
        }

        public static void SelectOrDeselect(Dispatcher dispatcher, SchedulableItemViewModel viewModel, bool selection)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (!CanSelectOrDeselect(dispatcher, viewModel, selection))
            {
                return;
            }

            viewModel.IsSelected = selection;
        }

        public bool CanSelectOrDeselect(SchedulableItemViewModel viewModel, bool selection)
        {
            return CanSelectOrDeselect(this.Dispatcher, viewModel, selection);
        }

        public void SelectOrDeselect(SchedulableItemViewModel viewModel, bool selection)
        {
            if (!CanSelectOrDeselect(viewModel, selection))
            {
                return;
            }

            SelectOrDeselect(this.Dispatcher, viewModel, selection);
        }

        /// <summary>
        /// baseDate is not consulted. The check is identity, connection, and a list in the Normal
        /// or Empty state; CanAddTask reuses it unchanged.
        /// </summary>
        public bool CanAddSchedule(DateTime? baseDate)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected &&
                (this.IsNormal || this.IsEmpty);
        }

        public void AddSchedule(DateTime? baseDate)
        {
            if (!CanAddSchedule(baseDate))
            {
                return;
            }

            // Without a date, the schedule editor opens with no period.
            if (!baseDate.HasValue)
            {
                App.OpenScheduleEditorWindowAsync();
                return;
            }

            // Example: invoking on the 12th while the 12th is unselected opens the editor for the
            // 12th to the 12th. Invoking on a day inside a selection of the 9th to the 11th opens
            // it for the 9th to the 11th.
            Period period = GetRelatedUserFriendlyPeriod(baseDate.Value);
            App.OpenScheduleEditorWindowAsync(period.StartDate.Value, period.EndDate.Value);
        }

        public bool CanAddTask(DateTime? baseDate)
        {
            return CanAddSchedule(baseDate);
        }

        public void AddTask(DateTime? baseDate)
        {
            if (!CanAddTask(baseDate))
            {
                return;
            }

            // baseDate goes straight to the task editor; the day selection is not used for tasks.
            App.OpenTaskEditorWindowAsync(baseDate);
        }

        /// <summary>
        /// A null isImportant counts as false. The result is true when at least one schedule or
        /// task row differs from the requested value. Topic and public schedule rows never make it
        /// true, and an empty or null list gives false.
        /// </summary>
        public static bool CanEditIsImportantItem(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected &&
                targets.Any(p => (p is ScheduleViewModel && (p as ScheduleViewModel).IsImportant != (isImportant ?? false)) || (p is TaskViewModel && (p as TaskViewModel).IsImportant != (isImportant ?? false)));
        }

        public static void EditIsImportantItem(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (!CanEditIsImportantItem(dispatcher, targets, isImportant))
            {
                return;
            }

            // Three separate writes follow. Owned schedules get DefaultIsImportant on a new
            // Schedule built from the row's schedule, schedules owned by others get a per-user
            // ScheduleUserSetting, and tasks get IsImportant. Each call is issued even when its
            // list is empty, and nothing here orders their completion.
            IList<Schedule> scheduleRows = targets
                .Where(p => p is ScheduleViewModel && (p as ScheduleViewModel).IsOwner)
                .Select(p =>
                {
                    Schedule schedule = new Schedule((p as ScheduleViewModel).Schedule);
                    schedule.DefaultIsImportant = isImportant ?? false;
                    return schedule;
                })
                .ToArray();
            // Only failures are handled; their message is shown through dispatcher.BeginInvoke at
            // Loaded priority.
            App.Engine.EditScheduleAsync(scheduleRows, e => dispatcher.BeginInvoke(new Action(() =>
            {
                if (!e.IsSuccess)
                {
                    UIHelper.ShowError(e.Error.Message);
                }
            }), DispatcherPriority.Loaded));

            // isImportant stays nullable here, so null is stored on the user setting as null. The
            // schedule and task writes turn null into false.
            IList<ScheduleUserSetting> scheduleUserSettingRows = targets
                .Where(p => p is ScheduleViewModel && !(p as ScheduleViewModel).IsOwner)
                .Select(p => new ScheduleUserSetting((p as ScheduleViewModel).ScheduleUserSetting) { IsImportant = isImportant })
                .ToArray();
            App.Engine.SetScheduleUserSettingAsync(scheduleUserSettingRows, e => dispatcher.BeginInvoke(new Action(() =>
            {
                if (!e.IsSuccess)
                {
                    UIHelper.ShowError(e.Error.Message);
                }
            }), DispatcherPriority.Loaded));

            // Tasks get IsImportant directly, with null turned into false.
            IList<Task> taskRows = targets
                .Where(p => p is TaskViewModel)
                .Select(p =>
                {
                    Task task = new Task((p as TaskViewModel).Task);
                    task.IsImportant = isImportant ?? false;
                    return task;
                })
                .ToArray();
            App.Engine.EditTaskAsync(taskRows, e => dispatcher.BeginInvoke(new Action(() =>
            {
                if (!e.IsSuccess)
                {
                    UIHelper.ShowError(e.Error.Message);
                }
            }), DispatcherPriority.Loaded));
        }

        /// <summary>
        /// Adds the view-state condition: the list must be Normal or Empty.
        /// </summary>
        public bool CanEditIsImportantItem(IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            return CanEditIsImportantItem(this.Dispatcher, targets, isImportant) && (this.IsNormal || this.IsEmpty);
        }

        public void EditIsImportantItem(IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            if (!CanEditIsImportantItem(targets, isImportant))
            {
                return;
            }

            EditIsImportantItem(this.Dispatcher, targets, isImportant);
        }

        /// <summary>
        /// Only task rows count. The result is true when at least one task's IsCompleted differs
        /// from isCompleted; an empty or null list gives false.
        /// </summary>
        public static bool CanEditIsCompletedTask(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected &&
                targets.Any(p => p is TaskViewModel && (p as TaskViewModel).IsCompleted != isCompleted);
        }

        public static void EditIsCompletedTask(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (!CanEditIsCompletedTask(dispatcher, targets, isCompleted))
            {
                return;
            }

            // Every task row is written, including rows already in the requested state. Schedules,
            // topics and public schedules are ignored.
            IList<Task> taskRows = targets
                .Where(p => p is TaskViewModel)
                .Select(p =>
                {
                    Task task = new Task((p as TaskViewModel).Task);
                    task.IsCompleted = isCompleted;
                    return task;
                })
                .ToArray();
            App.Engine.EditTaskAsync(taskRows, e => dispatcher.BeginInvoke(new Action(() =>
            {
                if (!e.IsSuccess)
                {
                    UIHelper.ShowError(e.Error.Message);
                }
            }), DispatcherPriority.Loaded));
        }

        public bool CanEditIsCompletedTask(IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            return CanEditIsCompletedTask(this.Dispatcher, targets, isCompleted) && (this.IsNormal || this.IsEmpty);
        }

        public void EditIsCompletedTask(IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            if (!CanEditIsCompletedTask(targets, isCompleted))
            {
                return;
            }

            EditIsCompletedTask(this.Dispatcher, targets, isCompleted);
        }

        /// <summary>
        /// A schedule row is deletable when Authorizer allows it for the identity. A task row is
        /// deletable without any check. IsDeletableItem combines the two, so topics and public
        /// schedules are never deletable.
        /// </summary>
        private static bool IsDeletableSchedule(Identity identity, SchedulableItemViewModel viewModel)
        {
            return viewModel is ScheduleViewModel &&
                Authorizer.CanDeleteSchedule(
                    identity,
                    (viewModel as ScheduleViewModel).Schedule);
        }

        private static bool IsDeletableTask(SchedulableItemViewModel viewModel)
        {
            return viewModel is TaskViewModel;
        }

        private static bool IsDeletableItem(Identity identity, SchedulableItemViewModel viewModel)
        {
            return IsDeletableTask(viewModel) || IsDeletableSchedule(identity, viewModel);
        }

        /// <summary>
        /// Checks only identity, connection and a non-empty list, not the kinds of rows. DeleteItem
        /// shows a message when no row can be deleted.
        /// </summary>
        public static bool CanDeleteItem(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        public static void DeleteItem(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, bool askDelete = true)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (!CanDeleteItem(dispatcher, targets))
            {
                return;
            }

            // When there is no schedule or task row, the message depends on what remains. No
            // public schedule means topics only; public schedules without topics get their own
            // message; a mix of both gets the combined message. Example: two topic rows show
            // S_CanNotDeleteTopic.
            if (!targets.Any(p => p.IsSchedule || p.IsTask))
            {
                if (!targets.Any(p => p.IsPublicSchedule))
                {
                    UIHelper.ShowError(Resources.S_CanNotDeleteTopic);
                }
                else if (!targets.Any(p => p.IsTopic))
                {
                    UIHelper.ShowError(Resources.S_CanNotDeletePublicSchedule);
                }
                else
                {
                    UIHelper.ShowError(Resources.S_CanNotDeletePublicScheduleNTopic);
                }
                return;
            }

            // When askDelete is false, this confirmation is skipped. The counts shown are counts
            // of target rows.
            if (askDelete)
            {
                if (UIHelper.AskActionForSchedulesNTasks(
                        AskActionForSchedulesNTasksType.Delete,
                        targets.Count(p => p.IsSchedule),
                        targets.Count(p => p.IsTask)) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            // The identity is read again after the dialog; if it is missing, the operation ends
            // with an error message.
            Identity identity = App.Engine.GetIdentity();
            if (identity == null)
            {
                UIHelper.ShowError(Resources.S_NoIdentity);
                return;
            }

            // Only schedule and task rows go on. Topics and public schedules in a mixed list are
            // dropped without a message.
            IList<SchedulableItemViewModel> deletables = targets
                .Where(p => p.IsSchedule || p.IsTask)
                .ToArray();
            // Example: four schedule or task rows, one of them a schedule without delete
            // authority, give deletableCount 3. The user is asked whether to continue without 1
            // item, and on OK the list is cut to the 3 deletable rows.
            int deletableCount = deletables.Count(p => IsDeletableItem(identity, p));
            if (deletableCount == 0)
            {
                UIHelper.ShowError(Resources.S_NoAuthority);
                return;
            }

            if (deletables.Count != deletableCount)
            {
                if (UIHelper.AskOkCancel(
                        string.Format(Resources.S_AskContinueExceptTheNItemBecauseNoDeleteAuthority, deletables.Count - deletableCount),
                        MessageBoxResult.OK) != MessageBoxResult.OK)
                {
                    return;
                }
                deletables = deletables
                    .Where(p => IsDeletableItem(identity, p))
                    .ToArray();
            }
            
            bool wholeSchedules = true;
            // Asked only when a repeated schedule row is among the deletables. Yes deletes whole
            // schedules, No deletes only the listed occurrences, and Cancel stops before anything
            // is sent.
            if (deletables.Any(p => p.IsSchedule && (p as ScheduleViewModel).IsRepeated))
            {
                MessageBoxResult messageBoxResult = UIHelper.AskYesNoCancel(Resources.S_AskDeleteRepeatedSchedule, MessageBoxResult.Cancel);
                if (messageBoxResult == MessageBoxResult.Cancel)
                {
                    return;
                }
                // No sets wholeSchedules to false, which selects the per-occurrence path below.
                wholeSchedules = messageBoxResult == MessageBoxResult.Yes;
            }

            // One callback serves every engine call below; only failures are shown, on the
            // dispatcher.
            Action<AsyncEndedEventArgs> asyncEndedCallback = e => dispatcher.BeginInvoke(new Action(() =>
            {
                if (!e.IsSuccess)
                {
                    UIHelper.ShowError(e.Error.Message);
                }
            }), DispatcherPriority.Loaded);
            // Deleting whole schedules sends the key of every deletable schedule row, whether
            // repeated or not.
            if (wholeSchedules)
            {
                IList<int> scheduleKeys = deletables
                    .Where(p => IsDeletableSchedule(identity, p))
                    .Select(p => ((ScheduleViewModel)p).Key)
                    .ToArray();
                App.Engine.DeleteScheduleAsync(scheduleKeys, asyncEndedCallback);
            }
            else
            {
                // When deleting occurrences, non-repeated schedules are still deleted by key.
                // Repeated ones are rewritten below with new exceptions.
                IList<int> scheduleKeys = deletables
                    .Where(p => IsDeletableSchedule(identity, p) && !(((ScheduleViewModel)p).IsRepeated))
                    .Select(p => ((ScheduleViewModel)p).Key)
                    .ToArray();
                App.Engine.DeleteScheduleAsync(scheduleKeys, asyncEndedCallback);

                IEnumerable<ScheduleViewModel> repeatedScheduleViewModels = deletables
                    .Where(p => IsDeletableSchedule(identity, p) && ((ScheduleViewModel)p).IsRepeated)
                    .Cast<ScheduleViewModel>();
                // One Schedule is collected per key, so several listed occurrences of one repeated
                // schedule add their indexes to the same object. Example: rows for occurrences 2
                // and 5 of one schedule yield one Schedule whose Exceptions gain 2 and 5.
                List<Schedule> repeatedScheduleRows = new List<Schedule>();
                foreach (var repeatedScheduleViewModel in repeatedScheduleViewModels)
                {
                    Schedule scheduleRow = repeatedScheduleRows
                        .FirstOrDefault(p => p.Key == repeatedScheduleViewModel.Key);
                    if (scheduleRow == null)
                    {
                        scheduleRow = new Schedule(repeatedScheduleViewModel.Schedule);
                        repeatedScheduleRows.Add(scheduleRow);
                    }
                    // The occurrence index is looked up from the row's ActualPeriod. On -1, an
                    // error names the schedule and its period, and the method returns. At that
                    // point the DeleteScheduleAsync call above has already been issued, while the
                    // edit below and the task deletion have not.
                    int expandedPeriodIndex = scheduleRow.IndexOfExpandedRepeat(repeatedScheduleViewModel.ActualPeriod);
                    if (expandedPeriodIndex == -1)
                    {
                        UIHelper.ShowError(string.Format(Resources.S_ThePeriodOfTheScheduleIsNotValid, scheduleRow.Name, repeatedScheduleViewModel.ActualPeriod.StartDate.Value.ToString("f") + "~" + repeatedScheduleViewModel.ActualPeriod.EndDate.Value.ToString("f")));
                        return;
                    }
                    // An index that is already excluded is not added a second time.
                    if (!scheduleRow.Repeat.Exceptions.Contains(expandedPeriodIndex))
                    {
                        // Exceptions is replaced with a new array holding the old values plus the
                        // new index.
                        scheduleRow.Repeat.Exceptions = scheduleRow.Repeat.Exceptions.Concat(new int[] { expandedPeriodIndex }).ToArray();
                    }
                }
                // All rewritten repeated schedules are sent in one edit call.
                App.Engine.EditScheduleAsync(repeatedScheduleRows, asyncEndedCallback);
            }

            {
                // Task rows are deleted outright by key, whatever the answer about repeated
                // schedules.
                IList<int> taskKeys = deletables
                    .Where(p => p is TaskViewModel)
                    .Select(p => ((TaskViewModel)p).Key)
                    .ToArray();
                App.Engine.DeleteTaskAsync(taskKeys, asyncEndedCallback);
            }
        }

        /// <summary>
        /// Adds the view-state condition: the list must be Normal or Empty.
        /// </summary>
        public bool CanDeleteItem(IList<SchedulableItemViewModel> targets)
        {
            return CanDeleteItem(this.Dispatcher, targets) && (this.IsNormal || this.IsEmpty);
        }

        public void DeleteItem(IList<SchedulableItemViewModel> targets, bool askDelete = true)
        {
            if (!CanDeleteItem(targets))
            {
                return;
            }

            DeleteItem(this.Dispatcher, targets, askDelete);
        }

        /// <summary>
        /// Mirrors the delete checks: schedules need Authorizer.CanEditSchedule, tasks need no
        /// further check, and other kinds are not editable.
        /// </summary>
        private static bool IsEditableSchedule(Identity identity, SchedulableItemViewModel viewModel)
        {
            return viewModel is ScheduleViewModel &&
                Authorizer.CanEditSchedule(
                    identity,
                    (viewModel as ScheduleViewModel).Schedule);
        }

        private static bool IsEditableTask(SchedulableItemViewModel viewModel)
        {
            return viewModel is TaskViewModel;
        }

        private static bool IsEditableItem(Identity identity, SchedulableItemViewModel viewModel)
        {
            return IsEditableTask(viewModel) || IsEditableSchedule(identity, viewModel);
        }

        /// <summary>
        /// A null target gives false, and topic and public schedule rows fail IsEditableItem.
        /// </summary>
        public static bool CanEditItem(Dispatcher dispatcher, SchedulableItemViewModel target)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (target == null)
            {
                return false;
            }

            Identity identity = App.Engine.GetIdentity();
            return identity != null && App.Engine.ConnectionInfo.IsConnected && IsEditableItem(identity, target);
        }

        public static void EditItem(Dispatcher dispatcher, SchedulableItemViewModel target)
        {
            if (!CanEditItem(dispatcher, target))
            {
                return;
            }

            // Schedules and tasks each open their own editor by key. Other row kinds are rejected
            // by CanEditItem before this point.
            if (target is ScheduleViewModel)
            {
                App.OpenScheduleEditorWindowAsync((target as ScheduleViewModel).Key);
            }
            else if (target is TaskViewModel)
            {
                App.OpenTaskEditorWindowAsync((target as TaskViewModel).Key);
            }
        }

        /// <summary>
        /// Requires the Normal state, not Empty.
        /// </summary>
        public bool CanEditItem(SchedulableItemViewModel target)
        {
            return this.IsNormal && CanEditItem(this.Dispatcher, target);
        }

        public void EditItem(SchedulableItemViewModel target)
        {
            if (!CanEditItem(target))
            {
                return;
            }

            EditItem(this.Dispatcher, target);
        }

        /// <summary>
        /// color is not consulted. The check is the dispatcher, a non-empty list, identity and
        /// connection.
        /// </summary>
        public static bool CanEditItemColor(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, Color? color = default(Color?))
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (targets == null || targets.Count == 0)
            {
                return false;
            }

            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        public static void EditItemColor(Dispatcher dispatcher, IList<SchedulableItemViewModel> targets, Color? color = default(Color?))
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (!CanEditItemColor(dispatcher, targets, color))
            {
                return;
            }
            // When every row is a public schedule or a topic, nothing is written and a config
            // window opens instead. It shows the Color page when none of the rows is a public
            // schedule, meaning topics only, and the PublicSchedule page when at least one is.
            if (!targets.Any(p => !p.IsPublicSchedule && !p.IsTopic))
            {
                if (!targets.Any(p => p.IsPublicSchedule))
                {
                    App.OpenConfigWindowAsync(ConfigWindowViewMode.Color);
                }
                else
                {
                    App.OpenConfigWindowAsync(ConfigWindowViewMode.PublicSchedule);
                }
                return;
            }

            // In mixed lists only the schedule and task rows are written; public schedules and
            // topics among them are passed over.
            List<ScheduleUserSetting> scheduleUserSettingRows = new List<ScheduleUserSetting>();
            List<Task> taskRows = new List<Task>();
            foreach (SchedulableItemViewModel target in targets)
            {
                if (target is ScheduleViewModel)
                {
                    ScheduleViewModel scheduleViewModel = (ScheduleViewModel)target;
                    // A schedule row without a ScheduleUserSetting is skipped, because the color
                    // is stored on that setting.
                    if (scheduleViewModel.ScheduleUserSetting != null)
                    {
                        scheduleUserSettingRows.Add(new ScheduleUserSetting(scheduleViewModel.ScheduleUserSetting) { Color = color });
                    }
                }
                else if (target is TaskViewModel)
                {
                    TaskViewModel taskViewModel = (TaskViewModel)target;
                    // Tasks carry the color on the task itself.
                    taskRows.Add(new Task(taskViewModel.Task) { Color = color });
                }
            }

            Action<AsyncEndedEventArgs> asyncEndedCallback = e => dispatcher.BeginInvoke(new Action(() =>
            {
                if (!e.IsSuccess)
                {
                    UIHelper.ShowError(e.Error.Message);
                }
            }), DispatcherPriority.Loaded);

            // Both writes are issued, each possibly with an empty list, and they share the failure
            // callback.
            App.Engine.SetScheduleUserSettingAsync(scheduleUserSettingRows, asyncEndedCallback);
            App.Engine.EditTaskAsync(taskRows, asyncEndedCallback);
        }

        public bool CanEditItemColor(IList<SchedulableItemViewModel> targets)
        {
            return CanEditItemColor(this.Dispatcher, targets) && (this.IsNormal || this.IsEmpty);
        }

        public void EditItemColor(IList<SchedulableItemViewModel> targets)
        {
            if (!CanEditItemColor(targets))
            {
                return;
            }

            EditItemColor(this.Dispatcher, targets);
        }

        /// <summary>
        /// Used at each step of the load chains. On success the step continues. On failure the
        /// error is handed to callback as a typed failure, and false stops the chain, so the caller
        /// hears only of the first failure.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs<T>(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<T>> callback)
        {
            if (e.IsSuccess)
            {
                return true;
            }
            // With a null callback, a failure ends the chain silently.
            if (callback != null)
            {
                callback(new AsyncEndedEventArgs<T>(e.Error));
            }
            return false;
        }

        /// <summary>
        /// Collects every owner key, the shared user keys when asked, and every topic user key.
        /// Duplicates are kept, so one user key may appear more than once.
        /// </summary>
        private static IList<int> CollectUserKeys(IList<Schedule> schedules, bool includeScheduleSharedUserKey, IList<Topic> topics)
        {
            IList<int> userKeys = new List<int>();
            foreach (Schedule schedule in schedules)
            {
                userKeys.Add(schedule.OwnerKey);
                if (includeScheduleSharedUserKey)
                {
                    foreach (int sharedUserKey in schedule.SharedUserKeys)
                    {
                        userKeys.Add(sharedUserKey);
                    }
                }
            }
            foreach (Topic topic in topics)
            {
                foreach (int userKey in topic.UserKeys)
                {
                    userKeys.Add(userKey);
                }
            }
            return userKeys;
        }

        /// <summary>
        /// Returns the shared empty array when shared groups are not wanted.
        /// </summary>
        private static IList<int> CollectGroupKeys(IList<Schedule> schedules, bool includeScheduleSharedGroupKey)
        {
            if (!includeScheduleSharedGroupKey)
            {
                return EmptyArray<int>.Value;
            }
            IList<int> groupKeys = new List<int>();
            foreach (Schedule schedule in schedules)
            {
                foreach (int sharedGroupKey in schedule.SharedGroupKeys)
                {
                    groupKeys.Add(sharedGroupKey);
                }
            }
            return groupKeys;
        }

        /// <summary>
        /// Carries the three public-schedule lists from LoadPublicScheduleRelatedDataAsync to the
        /// load chains.
        /// </summary>
        private class LoadPublicScheduleRelatedDataResult
        {
            private static LoadPublicScheduleRelatedDataResult theEmpty;

            /// <summary>
            /// A single cached instance with empty lists, handed out when public schedules are not
            /// in use.
            /// </summary>
            public static LoadPublicScheduleRelatedDataResult Empty
            {
                get
                {
                    if (theEmpty == null)
                    {
                        theEmpty = new LoadPublicScheduleRelatedDataResult();
                    }
                    return theEmpty;
                }
            }

            public LoadPublicScheduleRelatedDataResult(
                IList<PublicCalendar> publicCalendars,
                IList<PublicCalendarUserSetting> publicCalendarUserSettings,
                IList<PublicSchedule> publicSchedules)
            {
                this.PublicCalendars = publicCalendars;
                this.PublicCalendarUserSettings = publicCalendarUserSettings;
                this.PublicSchedules = publicSchedules;
            }

            /// <summary>
            /// Called only by Empty; it fills the three lists with empty arrays.
            /// </summary>
            private LoadPublicScheduleRelatedDataResult()
            {
                this.PublicCalendars = EmptyArray<PublicCalendar>.Value;
                this.PublicCalendarUserSettings = EmptyArray<PublicCalendarUserSetting>.Value;
                this.PublicSchedules = EmptyArray<PublicSchedule>.Value;
            }

            public IList<PublicCalendar> PublicCalendars { get; private set; }
            public IList<PublicCalendarUserSetting> PublicCalendarUserSettings { get; private set; }
            public IList<PublicSchedule> PublicSchedules { get; private set; }
        }

        /// <summary>
        /// Runs three chained calls: the public schedule config, then the public calendars, then
        /// the public schedules of the in-use calendars over a widened range. The callback receives
        /// Empty when the config is not in use, and otherwise the first failure or the full result.
        /// </summary>
        private static void LoadPublicScheduleRelatedDataAsync(DateTime startDate, DateTime endDate, Action<AsyncEndedEventArgs<LoadPublicScheduleRelatedDataResult>> callback = null, bool forceRefresh = false)
        {
            App.Engine.GetPublicScheduleConfigAsync(
                e =>
                {
                    if (!CheckAsyncEndedEventArgs(e, callback))
                    {
                        return;
                    }
                    PublicScheduleConfig publicScheduleConfig = e.Result;
                    // A config that is not in use ends the chain with a successful Empty result,
                    // and no calendars are fetched.
                    if (!publicScheduleConfig.IsInUse)
                    {
                        if (callback != null)
                        {
                            callback(new AsyncEndedEventArgs<LoadPublicScheduleRelatedDataResult>(null, LoadPublicScheduleRelatedDataResult.Empty));
                        }
                        return;
                    }
                    App.Engine.GetPublicCalendarAsync(
                        new PublicCalendarFilter(true),
                        null,
                        null,
                        e2 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e2, callback))
                            {
                                return;
                            }
                            IList<PublicCalendar> publicCalendars = e2.Result;
                            List<int> publicCalendarKeys = new List<int>();
                            foreach (PublicCalendar publicCalendar in publicCalendars)
                            {
                                // Only in-use calendars go into the schedule filter. The result
                                // still returns every fetched calendar, together with the config's
                                // user settings.
                                bool isInUse = PublicCalendarViewModel.GetActualIsInUse(
                                    publicCalendar,
                                    publicScheduleConfig.PublicCalendarUserSettings.FirstOrDefault(p => p.PublicCalendarKey == publicCalendar.Key));
                                if (isInUse)
                                {
                                    publicCalendarKeys.Add(publicCalendar.Key);
                                }
                            }
                            // startDate and endDate are the captured parameters, changed in place
                            // here. A start with a time part first moves back one day.
                            if (startDate != startDate.Date)
                            {
                                startDate = startDate.AddDays(-1);
                            }
                            {
                                // The start is then rounded down to the first day of its quarter.
                                // Example: 10 Feb gives (2 - 1) / 3 * 3 + 1 = 1, so 1 Jan; 20 Aug
                                // gives (8 - 1) / 3 * 3 + 1 = 7, so 1 Jul; 1 Apr stays 1 Apr.
                                startDate = new DateTime(startDate.Year, (startDate.Month - 1) / 3 * 3 + 1, 1);
                            }
                            // An end with a time part moves forward one day and is then rounded up
                            // to the next quarter start.
                            if (endDate != endDate.Date)
                            {
                                endDate = endDate.AddDays(1);
                            }
                            // Example: 15 May is after 1 Apr but not after 1 Jul, so it becomes 1
                            // Jul, and 3 Nov becomes 1 Jan of the next year. An end exactly on 1
                            // Jan, 1 Apr, 1 Jul or 1 Oct matches no branch and stays as it is.
                            if (endDate > new DateTime(endDate.Year, 10, 1))
                            {
                                endDate = new DateTime(endDate.Year + 1, 1, 1);
                            }
                            else if (endDate > new DateTime(endDate.Year, 7, 1))
                            {
                                endDate = new DateTime(endDate.Year, 10, 1);
                            }
                            else if (endDate > new DateTime(endDate.Year, 4, 1))
                            {
                                endDate = new DateTime(endDate.Year, 7, 1);
                            }
                            else if (endDate > new DateTime(endDate.Year, 1, 1))
                            {
                                endDate = new DateTime(endDate.Year, 4, 1);
                            }
                            // The filter property name PublicCalenarKeys is used as declared.
                            RealPublicScheduleFilter realPublicScheduleFilter = new RealPublicScheduleFilter(true)
                            {
                                PublicCalenarKeys = publicCalendarKeys,
                                StartDate = startDate,
                                EndDate = endDate,
                            };
                            App.Engine.GetRealPublicScheduleAsync(
                                realPublicScheduleFilter,
                                e3 =>
                                {
                                    if (!CheckAsyncEndedEventArgs(e3, callback))
                                    {
                                        return;
                                    }
                                    if (callback != null)
                                    {
                                        callback(new AsyncEndedEventArgs<LoadPublicScheduleRelatedDataResult>(null, new LoadPublicScheduleRelatedDataResult(publicCalendars, publicScheduleConfig.PublicCalendarUserSettings, e3.Result)));
                                    }
                                },
                                forceRefresh);
                        },
                        forceRefresh);
                },
                forceRefresh);
        }

        /// <summary>
        /// Bundles every list a load produces. Both loaders fill it the same way, and LoadAsync
        /// reads it on the dispatcher.
        /// </summary>
        public class LoadDataResult
        {
            public LoadDataResult(
                IList<Calendar> syncCalendars,
                IList<CalendarUserSetting> syncCalendarUserSettings,
                IList<Schedule> schedules,
                IList<ScheduleUserSetting> scheduleUserSettings,
                IList<Topic> topics,
                IList<Task> tasks,
                IList<Group> groups,
                IList<User> users,
                IList<FileLink> fileLinks,
                IList<PublicCalendar> publicCalendars,
                IList<PublicCalendarUserSetting> publicCalendarUserSettings,
                IList<PublicSchedule> publicSchedules)
            {
                this.SyncCalendars = syncCalendars;
                this.SyncCalendarUserSettings = syncCalendarUserSettings;
                this.Schedules = schedules;
                this.ScheduleUserSettings = scheduleUserSettings;
                this.Topics = topics;
                this.Tasks = tasks;
                this.Groups = groups;
                this.Users = users;
                this.FileLinks = fileLinks;
                this.PublicCalendars = publicCalendars;
                this.PublicCalendarUserSettings = publicCalendarUserSettings;
                this.PublicSchedules = publicSchedules;
            }

            public IList<Calendar> SyncCalendars { get; private set; }
            public IList<CalendarUserSetting> SyncCalendarUserSettings { get; private set; }
            public IList<Schedule> Schedules { get; private set; }
            public IList<ScheduleUserSetting> ScheduleUserSettings { get; private set; }
            public IList<Topic> Topics { get; private set; }
            public IList<Task> Tasks { get; private set; }
            public IList<Group> Groups { get; private set; }
            public IList<User> Users { get; private set; }
            public IList<FileLink> FileLinks { get; private set; }
            public IList<PublicCalendar> PublicCalendars { get; private set; }
            public IList<PublicCalendarUserSetting> PublicCalendarUserSettings { get; private set; }
            public IList<PublicSchedule> PublicSchedules { get; private set; }
        }

        /// <summary>
        /// Ten engine calls run strictly one after another, because later requests need earlier
        /// results. Schedule user settings need the schedule keys, group and user keys come from
        /// schedules and topics, and file link targets come from schedules and tasks. Each step
        /// checks its result with CheckAsyncEndedEventArgs, so the first failure ends the chain.
        /// </summary>
        private static void LoadDataAsync(
            DateTime baseDate,
            int datesBeforeBaseDate,
            int datesAfterBaseDate,
            bool includeScheduleSharedGroupNUser,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback = null,
            bool forceRefresh = false)
        {
            // Negative counts throw before any request is made.
            if (datesBeforeBaseDate < 0)
            {
                throw new ArgumentOutOfRangeException("datesBeforeBaseDate");
            }
            if (datesAfterBaseDate < 0)
            {
                throw new ArgumentOutOfRangeException("datesAfterBaseDate");
            }

            App.Engine.GetSyncCalendarAsync(
                e =>
                {
                    if (!CheckAsyncEndedEventArgs(e, callback))
                    {
                        return;
                    }
                    IList<Calendar> syncCalendars = e.Result;
                    App.Engine.GetSyncCalendarUserSettingAsync(
                        e2 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e2, callback))
                            {
                                return;
                            }
                            IList<CalendarUserSetting> syncCalendarUserSettings = e2.Result;
                            // The search range equals GetPeriod for the same arguments: the 8th to
                            // the exclusive 14th for base 10th, 2 before and 3 after.
                            DateTime searchStartDate = baseDate.Date.AddDays(-datesBeforeBaseDate);
                            DateTime searchEndDate = baseDate.Date.AddDays(datesAfterBaseDate + 1);
                            // Calendars are split by the IsInUse flag in their user settings.
                            // Calendars with no user setting fall into neither list.
                            IList<int> includedCalendarKeys = syncCalendarUserSettings.Where(p => p.IsInUse).Select(p => p.CalendarKey).ToArray();
                            IList<int> excludedCalendarKeys = syncCalendarUserSettings.Where(p => !p.IsInUse).Select(p => p.CalendarKey).ToArray();
                            // IncludedKeys is set only when some calendar is excluded; otherwise
                            // it stays null and ExcludedKeys is empty. Example: A in use and B not
                            // gives included [A] and excluded [B]; A and B both in use gives null
                            // and an empty list.
                            RealScheduleFilter realScheduleFilter = new RealScheduleFilter(true)
                            {
                                CalendarFilter = new ScheduleCalendarFilter(true)
                                {
                                    IncludedKeys = excludedCalendarKeys.Any() ? includedCalendarKeys : null,
                                    ExcludedKeys = excludedCalendarKeys
                                },
                                StartDate = searchStartDate,
                                EndDate = searchEndDate,
                            };
                            App.Engine.GetRealScheduleAsync(
                                realScheduleFilter,
                                e3 =>
                                {
                                    if (!CheckAsyncEndedEventArgs(e3, callback))
                                    {
                                        return;
                                    }
                                    IList<Schedule> schedules = e3.Result;
                                    // User settings are requested only for the keys of the
                                    // schedules just returned.
                                    App.Engine.GetScheduleUserSettingAsync(
                                        schedules.Select(p => p.Key).ToArray(),
                                        e4 =>
                                        {
                                            if (!CheckAsyncEndedEventArgs(e4, callback))
                                            {
                                                return;
                                            }
                                            IList<ScheduleUserSetting> scheduleUserSettings = e4.Result;
                                            RealTopicFilter realTopicFilter = new RealTopicFilter(true)
                                            {
                                                StartDate = searchStartDate,
                                                EndDate = searchEndDate,
                                            };
                                            App.Engine.GetRealTopicAsync(
                                                realTopicFilter,
                                                e5 =>
                                                {
                                                    if (!CheckAsyncEndedEventArgs(e5, callback))
                                                    {
                                                        return;
                                                    }
                                                    IList<Topic> topics = e5.Result;
                                                    TaskFilter taskFilter = new TaskFilter(true)
                                                    {
                                                        StartDate = searchStartDate,
                                                        EndDate = searchEndDate,
                                                    };
                                                    App.Engine.GetTaskAsync(
                                                        taskFilter,
                                                        null,
                                                        null,
                                                        e6 =>
                                                        {
                                                            if (!CheckAsyncEndedEventArgs(e6, callback))
                                                            {
                                                                return;
                                                            }
                                                            IList<Task> tasks = e6.Result;
                                                            // The shared-group flag decides whether any group
                                                            // keys are requested; false sends an empty list.
                                                            IList<int> groupKeys = CollectGroupKeys(schedules, includeScheduleSharedGroupNUser);
                                                            App.Engine.GetGroupByKeyAsync(
                                                                groupKeys,
                                                                e7 =>
                                                                {
                                                                    if (!CheckAsyncEndedEventArgs(e7, callback))
                                                                    {
                                                                        return;
                                                                    }
                                                                    IList<Group> groups = e7.Result;
                                                                    // Owner and topic user keys are always collected;
                                                                    // shared user keys depend on the same flag as
                                                                    // groups.
                                                                    IList<int> userKeys = CollectUserKeys(schedules, includeScheduleSharedGroupNUser, topics);
                                                                    App.Engine.GetUserByKeyAsync(
                                                                        userKeys,
                                                                        e8 =>
                                                                        {
                                                                            if (!CheckAsyncEndedEventArgs(e8, callback))
                                                                            {
                                                                                return;
                                                                            }
                                                                            IList<User> users = e8.Result;
                                                                            // With no schedules and no tasks, the shared empty
                                                                            // array is passed and both loops do nothing.
                                                                            // Otherwise a new list gets one target per schedule
                                                                            // and one per task.
                                                                            IList<FileLinkTarget> fileLinkTargets = schedules.Any() || tasks.Any() ? new List<FileLinkTarget>() : EmptyArray<FileLinkTarget>.Value;
                                                                            foreach (Schedule schedule in schedules)
                                                                            {
                                                                                fileLinkTargets.Add(new FileLinkTarget(true) { Type = FileLinkTargetType.Schedule, Key = schedule.Key });
                                                                            }
                                                                            foreach (Task task in tasks)
                                                                            {
                                                                                fileLinkTargets.Add(new FileLinkTarget(true) { Type = FileLinkTargetType.Task, Key = task.Key });
                                                                            }
                                                                            App.Engine.GetFileLinkByTargetAsync(
                                                                                fileLinkTargets,
                                                                                e9 =>
                                                                                {
                                                                                    if (!CheckAsyncEndedEventArgs(e9, callback))
                                                                                    {
                                                                                        return;
                                                                                    }
                                                                                    IList<FileLink> fileLinks = e9.Result;
                                                                                    // Public schedule data is fetched last, for the same
                                                                                    // search range; its widening to whole quarters
                                                                                    // happens inside.
                                                                                    LoadPublicScheduleRelatedDataAsync(
                                                                                        searchStartDate,
                                                                                        searchEndDate,
                                                                                        e10 =>
                                                                                        {
                                                                                            if (!CheckAsyncEndedEventArgs(e10, callback))
                                                                                            {
                                                                                                return;
                                                                                            }
                                                                                            if (callback != null)
                                                                                            {
                                                                                                // The result is queued to the thread pool rather
                                                                                                // than run inside the engine callback, and LoadAsync
                                                                                                // moves it to the dispatcher itself.
                                                                                                ThreadPool.QueueUserWorkItem(s => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult(
                                                                                                    syncCalendars,
                                                                                                    syncCalendarUserSettings,
                                                                                                    schedules,
                                                                                                    scheduleUserSettings,
                                                                                                    topics,
                                                                                                    tasks,
                                                                                                    groups,
                                                                                                    users,
                                                                                                    fileLinks,
                                                                                                    e10.Result.PublicCalendars,
                                                                                                    e10.Result.PublicCalendarUserSettings,
                                                                                                    e10.Result.PublicSchedules))));
                                                                                            }
                                                                                        },
                                                                                        forceRefresh);
                                                                                },
                                                                                forceRefresh);
                                                                        },
                                                                        forceRefresh);
                                                                },
                                                                forceRefresh);
                                                        },
                                                        forceRefresh);
                                                },
                                                forceRefresh);
                                        },
                                        forceRefresh);
                                },
                                forceRefresh);
                        },
                        forceRefresh);
                },
                forceRefresh);
        }

        /// <summary>
        /// Produces the same result shape as the range-based loader, but the GetSync calls take no
        /// range. Here the day counts only shape the public schedule range, and this method has no
        /// range checks of its own.
        /// </summary>
        private static void LoadSyncDataAsync(
            DateTime baseDate,
            int datesBeforeBaseDate,
            int datesAfterBaseDate,
            bool includeScheduleSharedGroupNUser,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback = null,
            bool forceRefresh = false)
        {
            App.Engine.GetSyncCalendarAsync(
                e =>
                {
                    if (!CheckAsyncEndedEventArgs(e, callback))
                    {
                        return;
                    }
                    IList<Calendar> syncCalendars = e.Result;
                    App.Engine.GetSyncCalendarUserSettingAsync(
                        e2 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e2, callback))
                            {
                                return;
                            }
                            IList<CalendarUserSetting> syncCalendarUserSettings = e2.Result;
                            // Schedules and their user settings come from the sync calls in two
                            // steps, without passing keys.
                            App.Engine.GetSyncRealScheduleAsync(
                                e3 =>
                                {
                                    if (!CheckAsyncEndedEventArgs(e3, callback))
                                    {
                                        return;
                                    }
                                    IList<Schedule> schedules = e3.Result;
                                    App.Engine.GetSyncRealScheduleUserSettingAsync(
                                        e4 =>
                                        {
                                            if (!CheckAsyncEndedEventArgs(e4, callback))
                                            {
                                                return;
                                            }
                                            IList<ScheduleUserSetting> scheduleUserSettings = e4.Result;
                                            App.Engine.GetSyncRealTopicAsync(
                                                e5 =>
                                                {
                                                    if (!CheckAsyncEndedEventArgs(e5, callback))
                                                    {
                                                        return;
                                                    }
                                                    IList<Topic> topics = e5.Result;
                                                    App.Engine.GetSyncTaskAsync(
                                                        e6 =>
                                                        {
                                                            if (!CheckAsyncEndedEventArgs(e6, callback))
                                                            {
                                                                return;
                                                            }
                                                            IList<Task> tasks = e6.Result;
                                                            IList<int> groupKeys = CollectGroupKeys(schedules, includeScheduleSharedGroupNUser);
                                                            App.Engine.GetGroupByKeyAsync(
                                                                groupKeys,
                                                                e7 =>
                                                                {
                                                                    if (!CheckAsyncEndedEventArgs(e7, callback))
                                                                    {
                                                                        return;
                                                                    }
                                                                    IList<Group> groups = e7.Result;
                                                                    IList<int> userKeys = CollectUserKeys(schedules, includeScheduleSharedGroupNUser, topics);
                                                                    App.Engine.GetUserByKeyAsync(
                                                                        userKeys,
                                                                        e8 =>
                                                                        {
                                                                            if (!CheckAsyncEndedEventArgs(e8, callback))
                                                                            {
                                                                                return;
                                                                            }
                                                                            IList<User> users = e8.Result;
                                                                            // Sync file links are fetched without targets,
                                                                            // unlike in the range-based loader.
                                                                            App.Engine.GetSyncFileLinkAsync(
                                                                                e9 =>
                                                                                {
                                                                                    if (!CheckAsyncEndedEventArgs(e9, callback))
                                                                                    {
                                                                                        return;
                                                                                    }
                                                                                    IList<FileLink> fileLinks = e9.Result;
                                                                                    // Computed as in GetPeriod, then widened to quarters
                                                                                    // by the public schedule loader.
                                                                                    DateTime searchStartDate = baseDate.Date.AddDays(-datesBeforeBaseDate);
                                                                                    DateTime searchEndDate = baseDate.Date.AddDays(datesAfterBaseDate + 1);
                                                                                    LoadPublicScheduleRelatedDataAsync(
                                                                                        searchStartDate,
                                                                                        searchEndDate,
                                                                                        e10 =>
                                                                                        {
                                                                                            if (!CheckAsyncEndedEventArgs(e10, callback))
                                                                                            {
                                                                                                return;
                                                                                            }
                                                                                            if (callback != null)
                                                                                            {
                                                                                                ThreadPool.QueueUserWorkItem(s => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult(
                                                                                                    syncCalendars,
                                                                                                    syncCalendarUserSettings,
                                                                                                    schedules,
                                                                                                    scheduleUserSettings,
                                                                                                    topics,
                                                                                                    tasks,
                                                                                                    groups,
                                                                                                    users,
                                                                                                    fileLinks,
                                                                                                    e10.Result.PublicCalendars,
                                                                                                    e10.Result.PublicCalendarUserSettings,
                                                                                                    e10.Result.PublicSchedules))));
                                                                                            }
                                                                                        },
                                                                                        forceRefresh);
                                                                                },
                                                                                forceRefresh);
                                                                        },
                                                                        forceRefresh);
                                                                },
                                                                forceRefresh);
                                                        },
                                                        forceRefresh);
                                                },
                                                forceRefresh);
                                        },
                                        forceRefresh);
                                },
                                forceRefresh);
                        },
                        forceRefresh);
                },
                forceRefresh);
        }

        /// <summary>
        /// isSync picks either the sync loader or the range-based one. LoadAsync passes
        /// IsInSyncPeriod for it and true for includeScheduleSharedGroupNUser.
        /// </summary>
        public static void LoadDataAsync(
            bool isSync,
            DateTime baseDate,
            int datesBeforeBaseDate,
            int datesAfterBaseDate,
            bool includeScheduleSharedGroupNUser,
            Action<AsyncEndedEventArgs<LoadDataResult>> callback = null,
            bool forceRefresh = false)
        {
            if (isSync)
            {
                LoadSyncDataAsync(baseDate, datesBeforeBaseDate, datesAfterBaseDate, includeScheduleSharedGroupNUser, callback, forceRefresh);
                return;
            }
            LoadDataAsync(baseDate, datesBeforeBaseDate, datesAfterBaseDate, includeScheduleSharedGroupNUser, callback, forceRefresh);
        }

        /// <summary>
        /// forceRefresh is not consulted. A second load is refused while one is in progress.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected &&
                !this.IsInProgress;
        }

        public void LoadAsync(Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            // A refused load reports LoadAsyncNotAvailableException.Empty synchronously on the
            // caller's thread and changes nothing.
            if (!this.CanLoadAsync(forceRefresh))
            {
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs<LoadDataResult>(LoadAsyncNotAvailableException.Empty));
                }
                return;
            }

            // Progress is set first. It makes CanLoadAsync refuse overlapping loads, and it makes
            // Update only flag changes instead of applying them.
            this.ContentViewState = ContentViewState.Progress;
            // Only changes that arrive after this point can request a reload.
            this.isReloadRequiredByInProgressUpdate = false;
            {
                // The clear is queued at Loaded priority. The rows are added later by another
                // Loaded operation, queued after the data arrives, and dispatcher operations of
                // the same priority run in queue order, so the clear comes first.
                this.BeginInvoke(new Action(() =>
                {
                    this.SchedulableItemViewModels.Clear();
                }), DispatcherPriority.Loaded);
            }

            // AdjustPeriod must run before IsInSyncPeriod, which reads Period, so that the choice
            // of loader matches the new range.
            this.AdjustPeriod();
            // Shared groups and users are always requested for the list, so rows can show their
            // sharing.
            LoadDataAsync(this.IsInSyncPeriod(), this.BaseDate, this.DayCountBeforeBaseDate, this.DayCountAfterBaseDate, true, e =>
            {
                // A failed load leaves the list cleared, switches to the Error state with the
                // message, and passes the failure to the callback on the dispatcher.
                if (!e.IsSuccess)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        this.ContentViewState = ContentViewState.Error;
                        this.ErrorMessage = e.Error.Message;
                        if (callback != null)
                        {
                            callback(e);
                        }
                    }), DispatcherPriority.Loaded);
                    return;
                }
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // The identity is checked again on the dispatcher; without one, the load
                        // ends in the Error state.
                        Identity identity = App.Engine.GetIdentity();
                        if (identity == null)
                        {
                            this.ContentViewState = ContentViewState.Error;
                            this.ErrorMessage = Resources.S_NoIdentity;
                            if (callback != null)
                            {
                                callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Resources.S_NoIdentity)));
                            }
                            return;
                        }

                        // The range set by AdjustPeriod at the start, so the day groups match the
                        // range the data was loaded for.
                        Period period = this.Period;

                        // The day groups are set to the loaded range before any row is added.
                        ListScheduleGroupDescription groupDescription = (ListScheduleGroupDescription)this.SchedulableItemCollectionView.GroupDescriptions[0];
                        groupDescription.SetPeriod(this.Dispatcher, period.StartDate.Value, period.EndDate.Value);
                        // The user setting and the owner may be null when none was returned; the
                        // helpers accept null for both.
                        foreach (Schedule schedule in e.Result.Schedules)
                        {
                            ScheduleUserSetting scheduleUserSetting = e.Result.ScheduleUserSettings.FirstOrDefault(p => p.ScheduleKey == schedule.Key);
                            User owner = e.Result.Users.FirstOrDefault(p => p.Key == schedule.OwnerKey);

                            this.AddScheduleToList(
                                period.StartDate.Value,
                                period.EndDate.Value,
                                e.Result.SyncCalendars,
                                e.Result.SyncCalendarUserSettings,
                                e.Result.Groups,
                                e.Result.Users,
                                e.Result.FileLinks,
                                schedule,
                                scheduleUserSetting,
                                owner);
                        }

                        // Rows are appended as schedules, public schedules, topics, then tasks.
                        // Display order is decided by the view's CustomSort, not by this order.
                        foreach (PublicSchedule publicSchedule in e.Result.PublicSchedules)
                        {
                            this.AddPublicScheduleToList(
                                period.StartDate.Value,
                                period.EndDate.Value,
                                e.Result.PublicCalendars,
                                e.Result.PublicCalendarUserSettings,
                                publicSchedule);
                        }

                        foreach (Topic topic in e.Result.Topics)
                        {
                            this.AddTopicToList(
                                period.StartDate.Value,
                                period.EndDate.Value,
                                topic,
                                e.Result.Users);
                        }
                        
                        // Tasks use the same file link list as schedules; AddTaskToList picks out
                        // the links targeting each task.
                        foreach (Task task in e.Result.Tasks)
                        {
                            this.AddTaskToList(
                                period.StartDate.Value,
                                period.EndDate.Value,
                                e.Result.FileLinks,
                                task);
                        }

                        // The state becomes Normal before the reload check, because CanLoadAsync
                        // would otherwise refuse the nested LoadAsync below as still in progress.
                        this.ContentViewState = ContentViewState.Normal;

                        // A sync-period update came in while loading, or the range properties
                        // changed, so the fresh list may already be out of date. The list loads
                        // again, without forceRefresh, and the caller's callback is kept for the
                        // final result.
                        if (this.isReloadRequiredByInProgressUpdate ||
                            !period.Equals(GetPeriod(this.BaseDate, this.DayCountBeforeBaseDate, this.DayCountAfterBaseDate)))
                        {
                            // When the nested load is allowed to start, it clears the rows just
                            // built and starts over. Its own end forwards the result to the
                            // original callback.
                            this.LoadAsync(e2 => { if (callback != null) { callback(e2); } }, false);
                            return;
                        }
                        {
                            // Queued at Loaded priority, so each row's update date is refreshed
                            // after this operation ends, which is after the callback and
                            // ContentCompleted below.
                            this.BeginInvoke(new Action(() =>
                            {
                                foreach (SchedulableItemViewModel schedulableItemViewModel in this.AllSchedulableViewModels)
                                {
                                    schedulableItemViewModel.UpdateUpdateDate();
                                }
                            }), DispatcherPriority.Loaded);

                            if (callback != null)
                            {
                                callback(e);
                            }

                            // ContentCompleted is raised only when the load succeeded and no
                            // reload was started, and it comes after the callback.
                            OnContentCompleted();

                            if (this.IsFirstItemSelectionRequiredWhenLoaded)
                            {
                                this.BeginInvoke(new Action(() =>
                                {
                                    // Runs only when no row is current and the view has rows. The
                                    // first row, in sorted and grouped view order, that passes the
                                    // filter gets IsSelected, and the search stops there.
                                    if (this.SelectedItem == null && !this.SchedulableItemCollectionView.IsEmpty)
                                    {
                                        foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemCollectionView)
                                        {
                                            if (schedulableItemViewModel.IsFilterSatisfied)
                                            {
                                                schedulableItemViewModel.IsSelected = true;
                                                break;
                                            }
                                        }
                                    }
                                }), DispatcherPriority.Loaded);
                            }
                        }
                    }), DispatcherPriority.Loaded);
                }
            }, forceRefresh);
        }

        public bool CanReset()
        {
            return !this.IsInProgress;
        }

        /// <summary>
        /// Clears the rows synchronously on the calling thread and returns to Initiation. Period
        /// and the day groups keep their values until the next load.
        /// </summary>
        public void Reset()
        {
            if (!CanReset())
            {
                return;
            }

            this.SchedulableItemViewModels.Clear();
            this.ContentViewState = ContentViewState.Initiation;
        }

        /// <summary>
        /// Allowed in the Normal and Empty states, given an identity and a connection.
        /// </summary>
        public bool CanOpenPrintPreviewWindow()
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected &&
                !this.IsInitiation && !this.IsInProgress && !this.IsError;
        }

        public void OpenPrintPreviewWindow()
        {
            if (!this.CanOpenPrintPreviewWindow())
            {
                return;
            }

            // The preview gets the current BaseDate and counts, which may differ from the loaded
            // Period if they changed since the load, plus the current filter.
            App.OpenPrintPreviewWindowForListAsync(this.BaseDate, this.DayCountBeforeBaseDate, this.DayCountAfterBaseDate, this.SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// A per-tick refresh that runs only in the Normal state: the rows go through
        /// SchedulableItemTimer, then IsToday is recomputed on every day group.
        /// </summary>
        public void ApplyChangedTick()
        {
            if (!this.IsNormal)
            {
                return;
            }

            SchedulableItemTimer.ApplyCommonOperationPerTick(this.SchedulableItemViewModels);

            ListScheduleGroupDescription description = (ListScheduleGroupDescription)this.SchedulableItemCollectionView.GroupDescriptions[0];
            foreach (ListScheduleGroupDescription.GroupName groupName in description.GroupNames)
            {
                // The flag follows the clock, so after midnight it moves from one day group to the
                // next.
                groupName.IsToday = groupName.Date.Date == DateTime.Now.Date;
            }
        }

        /// <summary>
        /// The range is taken from the day groups rather than from Period: the first group date to
        /// the day after the last. Example: groups for the 8th to the 13th give the 8th to the
        /// exclusive 14th. With no groups the result is null, and the add-or-change update methods
        /// stop.
        /// </summary>
        private Period GetViewPeriod()
        {
            ListScheduleGroupDescription description = (ListScheduleGroupDescription)this.SchedulableItemCollectionView.GroupDescriptions[0];
            if (!description.GroupNames.Any())
            {
                return null;
            }

            return new Period(true)
            {
                StartDate = ((ListScheduleGroupDescription.GroupName)description.GroupNames[0]).Date,
                EndDate = ((ListScheduleGroupDescription.GroupName)description.GroupNames.Last()).Date.AddDays(1)
            };
        }

        /// <summary>
        /// Notifications caused by sync are ignored when the list lies outside the sync period.
        /// Local changes are applied in either case.
        /// </summary>
        private void ApplyAddedOrChangedScheduleAsync(Schedule schedule, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            Period period = this.GetViewPeriod();
            if (period == null)
            {
                return;
            }
            IList<Period> scheduleExpandedPeriods = schedule.ExpandRepeat(period.StartDate.Value, period.EndDate.Value);
            // A schedule with no occurrence in the view is handled as a deletion, which removes
            // its rows if it has moved out of the range.
            if (!IsInList(period.StartDate.Value, period.EndDate.Value, schedule.IsAllDay, scheduleExpandedPeriods))
            {
                this.ApplyDeletedSchedule(schedule.Key, isCausedBySync);
                return;
            }
            // Five lookups fetch calendars, calendar settings, shared groups, users and the
            // schedule's user setting, without forcing a refresh. Any failure drops the update
            // silently.
            App.Engine.GetSyncCalendarAsync(
                e =>
                {
                    if (!e.IsSuccess)
                    {
                        return;
                    }
                    IList<Calendar> calendars = e.Result;
                    App.Engine.GetSyncCalendarUserSettingAsync(
                        e2 =>
                        {
                            if (!e2.IsSuccess)
                            {
                                return;
                            }
                            IList<CalendarUserSetting> calendarUserSettings = e2.Result;
                            App.Engine.GetGroupByKeyAsync(
                                schedule.SharedGroupKeys,
                                e3 =>
                                {
                                    if (!e3.IsSuccess)
                                    {
                                        return;
                                    }
                                    IList<Group> sharedGroups = e3.Result;
                                    // The owner key is requested together with the shared user
                                    // keys, so the owner can be applied to the rows.
                                    List<int> userKeys = new List<int>();
                                    userKeys.Add(schedule.OwnerKey);
                                    foreach (int userKey in schedule.SharedUserKeys)
                                    {
                                        userKeys.Add(userKey);
                                    }
                                    App.Engine.GetUserByKeyAsync(
                                        userKeys,
                                        e4 =>
                                        {
                                            if (!e4.IsSuccess)
                                            {
                                                return;
                                            }
                                            IList<User> users = e4.Result;
                                            User owner = users.FirstOrDefault(p => p.Key == schedule.OwnerKey);
                                            App.Engine.GetScheduleUserSettingAsync(
                                                new int[] { schedule.Key },
                                                e5 =>
                                                {
                                                    if (!e5.IsSuccess)
                                                    {
                                                        return;
                                                    }
                                                    ScheduleUserSetting scheduleUserSetting = e5.Result.FirstOrDefault(p => p.ScheduleKey == schedule.Key);
                                                    // State and view range are checked again on the
                                                    // dispatcher. If a load started or the range changed
                                                    // meanwhile, the update is dropped.
                                                    this.BeginInvoke(new Action(() =>
                                                    {
                                                        if (!this.IsNormal && !this.IsEmpty)
                                                        {
                                                            return;
                                                        }
                                                        if (!period.Equals(this.GetViewPeriod()))
                                                        {
                                                            return;
                                                        }
                                                        // Null means no row of this schedule exists yet. The
                                                        // first matching row decides for all rows. If start,
                                                        // end, all-day flag and repeat are unchanged, every
                                                        // row is updated in place and keeps its occurrence
                                                        // period; otherwise every row is removed and the
                                                        // schedule is rebuilt below.
                                                        bool? isFoundInPeriodUnchanged = null;
                                                        for (int i = 0; i < this.SchedulableItemViewModels.Count; ++i)
                                                        {
                                                            ListScheduleScheduleViewModel viewModel = this.SchedulableItemViewModels[i] as ListScheduleScheduleViewModel;
                                                            if (viewModel != null && viewModel.Key == schedule.Key)
                                                            {
                                                                if (!isFoundInPeriodUnchanged.HasValue)
                                                                {
                                                                    isFoundInPeriodUnchanged = viewModel.Schedule.LocalStartDate == schedule.LocalStartDate &&
                                                                        viewModel.Schedule.LocalEndDate == schedule.LocalEndDate &&
                                                                        viewModel.Schedule.IsAllDay == schedule.IsAllDay &&
                                                                        DataContractBase.Equals(viewModel.Schedule.Repeat, schedule.Repeat);
                                                                }
                                                                if (isFoundInPeriodUnchanged.Value)
                                                                {
                                                                    viewModel.Apply(viewModel.ActualPeriod, schedule);
                                                                    viewModel.Apply(owner);
                                                                    {
                                                                        // Calendars no longer on the schedule are removed;
                                                                        // --j keeps the next element from being skipped
                                                                        // after RemoveAt.
                                                                        for (int j = 0; j < viewModel.CalendarViewModels.Count; ++j)
                                                                        {
                                                                            if (!schedule.CalendarKeys.Contains(viewModel.CalendarViewModels[j].Key))
                                                                            {
                                                                                viewModel.CalendarViewModels.RemoveAt(j);
                                                                                --j;
                                                                            }
                                                                        }
                                                                    }
                                                                    // The remaining calendars are refreshed and new ones
                                                                    // are added. Keys without a fetched Calendar are
                                                                    // skipped, as in AddScheduleToList.
                                                                    foreach (int calendarKey in schedule.CalendarKeys)
                                                                    {
                                                                        Calendar calendar = calendars.FirstOrDefault(p => p.Key == calendarKey);
                                                                        if (calendar != null)
                                                                        {
                                                                            CalendarUserSetting calendarUserSetting = calendarUserSettings.FirstOrDefault(p => p.CalendarKey == calendarKey);
                                                                            CalendarViewModel calendarViewModel = viewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendarKey);
                                                                            if (calendarViewModel != null)
                                                                            {
                                                                                calendarViewModel.Apply(calendar);
                                                                                calendarViewModel.Apply(calendarUserSetting);
                                                                            }
                                                                            else
                                                                            {
                                                                                viewModel.CalendarViewModels.Add(new CalendarViewModel(this.Dispatcher, calendar, calendarUserSetting));
                                                                            }
                                                                        }
                                                                    }

                                                                    {
                                                                        // A shared entry is kept only when its key is still
                                                                        // in the group or user key list that matches its
                                                                        // IsGroup.
                                                                        for (int j = 0; j < viewModel.SharedCommunityItemViewModels.Count; ++j)
                                                                        {
                                                                            CommunityItemViewModel communityItemViewModel = viewModel.SharedCommunityItemViewModels[j];
                                                                            if (communityItemViewModel.IsGroup)
                                                                            {
                                                                                if (schedule.SharedGroupKeys.Contains(communityItemViewModel.Key))
                                                                                {
                                                                                    continue;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (schedule.SharedUserKeys.Contains(communityItemViewModel.Key))
                                                                                {
                                                                                    continue;
                                                                                }
                                                                            }
                                                                            viewModel.SharedCommunityItemViewModels.RemoveAt(j);
                                                                            --j;
                                                                        }
                                                                    }
                                                                    // An existing group entry is refreshed only when the
                                                                    // group was fetched. A new key gets either the
                                                                    // fetched group or a key-only placeholder, and users
                                                                    // below follow the same rule.
                                                                    foreach (int groupKey in schedule.SharedGroupKeys)
                                                                    {
                                                                        Group group = sharedGroups.FirstOrDefault(p => p.Key == groupKey);
                                                                        GroupViewModel groupViewModel = viewModel.SharedCommunityItemViewModels.FirstOrDefault(p => p.IsGroup && p.Key == groupKey) as GroupViewModel;
                                                                        if (groupViewModel != null)
                                                                        {
                                                                            if (group != null)
                                                                            {
                                                                                groupViewModel.Apply(group);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            viewModel.SharedCommunityItemViewModels.Add(group != null
                                                                                ? new GroupViewModel(this.Dispatcher, group)
                                                                                : new GroupViewModel(this.Dispatcher, groupKey));
                                                                        }
                                                                    }
                                                                    foreach (int userKey in schedule.SharedUserKeys)
                                                                    {
                                                                        User user = users.FirstOrDefault(p => p.Key == userKey);
                                                                        UserViewModel userViewModel = viewModel.SharedCommunityItemViewModels.FirstOrDefault(p => !p.IsGroup && p.Key == userKey) as UserViewModel;
                                                                        if (userViewModel != null)
                                                                        {
                                                                            if (user != null)
                                                                            {
                                                                                userViewModel.Apply(user);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            viewModel.SharedCommunityItemViewModels.Add(user != null
                                                                                ? new UserViewModel(this.Dispatcher, user)
                                                                                : new UserViewModel(this.Dispatcher, userKey));
                                                                        }
                                                                    }

                                                                    // Calendar and sharing changes can change whether
                                                                    // the row passes the filter.
                                                                    viewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
                                                                }
                                                                else
                                                                {
                                                                    {
                                                                        // The timing changed, so the row is removed; --i
                                                                        // compensates for the shift.
                                                                        this.SchedulableItemViewModels.RemoveAt(i);
                                                                        --i;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The in-place update is complete. In the other
                                                        // cases, where no row existed or the timing changed,
                                                        // file links are fetched and rows are added anew.
                                                        if (isFoundInPeriodUnchanged.HasValue && isFoundInPeriodUnchanged.Value)
                                                        {
                                                            return;
                                                        }
                                                        {
                                                            FileLinkTarget fileLinkTarget = new FileLinkTarget(true)
                                                            {
                                                                Type = FileLinkTargetType.Schedule,
                                                                Key = schedule.Key
                                                            };
                                                            App.Engine.GetFileLinkByTargetAsync(
                                                                new FileLinkTarget[] { fileLinkTarget },
                                                                e6 =>
                                                                {
                                                                    if (!e6.IsSuccess)
                                                                    {
                                                                        return;
                                                                    }
                                                                    IList<FileLink> fileLinks = e6.Result;
                                                                    // The state and range are checked once more after
                                                                    // the file link fetch, on the same rule as above.
                                                                    this.BeginInvoke(new Action(() =>
                                                                    {
                                                                        if (!this.IsNormal && !this.IsEmpty)
                                                                        {
                                                                            return;
                                                                        }
                                                                        if (!period.Equals(this.GetViewPeriod()))
                                                                        {
                                                                            return;
                                                                        }
                                                                        // The captured view range is passed as the list
                                                                        // range; by the check above, it equals the current
                                                                        // view range.
                                                                        this.AddScheduleToList(period.StartDate.Value, period.EndDate.Value, calendars, calendarUserSettings, sharedGroups, users, fileLinks, schedule, scheduleUserSetting, owner);
                                                                    }), DispatcherPriority.Loaded);
                                                                },
                                                                false);
                                                        }
                                                    }), DispatcherPriority.Loaded);
                                                },
                                                false);
                                        },
                                        false);
                                },
                                false);
                        },
                        false);
                },
                false);
        }
        
        /// <summary>
        /// Applied to every row of the schedule, and the filter is rerun because the setting may
        /// change which rows pass.
        /// </summary>
        private void ApplyChangedScheduleUserSetting(ScheduleUserSetting scheduleUserSetting, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                ListScheduleScheduleViewModel viewModel = schedulableItemViewModel as ListScheduleScheduleViewModel;
                if (viewModel != null && viewModel.Key == scheduleUserSetting.ScheduleKey)
                {
                    viewModel.Apply(scheduleUserSetting);
                    viewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
                }
            }
        }
        
        /// <summary>
        /// Removes every row with the key, which covers multi-day and repeated schedules.
        /// </summary>
        private void ApplyDeletedSchedule(int scheduleKey, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            {
                for (int i = 0; i < this.SchedulableItemViewModels.Count; ++i)
                {
                    ListScheduleScheduleViewModel viewModel = this.SchedulableItemViewModels[i] as ListScheduleScheduleViewModel;
                    if (viewModel != null)
                    {
                        if (viewModel.Key == scheduleKey)
                        {
                            this.SchedulableItemViewModels.RemoveAt(i);
                            --i;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only rows that already show the calendar are touched. They are refiltered but never
        /// removed here.
        /// </summary>
        private void ApplyChangedCalendar(Calendar calendar, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                ListScheduleScheduleViewModel viewModel = schedulableItemViewModel as ListScheduleScheduleViewModel;
                if (viewModel != null)
                {
                    CalendarViewModel calendarViewModel = viewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendar.Key);
                    if (calendarViewModel != null)
                    {
                        calendarViewModel.Apply(calendar);
                        viewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
                    }
                }
            }
        }

        private void ApplyChangedCalendarUserSetting(CalendarUserSetting calendarUserSetting, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                ListScheduleScheduleViewModel viewModel = schedulableItemViewModel as ListScheduleScheduleViewModel;
                if (viewModel != null)
                {
                    CalendarViewModel calendarViewModel = viewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendarUserSetting.CalendarKey);
                    if (calendarViewModel != null)
                    {
                        calendarViewModel.Apply(calendarUserSetting);
                        viewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// The calendar is removed from each row that shows it; the rows themselves stay.
        /// </summary>
        private void ApplyDeletedCalendar(int calendarKey, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            for (int i = 0; i < this.SchedulableItemViewModels.Count; ++i)
            {
                ListScheduleScheduleViewModel viewModel = this.SchedulableItemViewModels[i] as ListScheduleScheduleViewModel;
                if (viewModel != null)
                {
                    CalendarViewModel calendarViewModel = viewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendarKey);
                    if (calendarViewModel != null)
                    {
                        viewModel.CalendarViewModels.Remove(calendarViewModel);
                        viewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Topics are not updated in place. A topic with no occurrence in view goes through
        /// ApplyDeletedTopic; otherwise its users are fetched and rows are added.
        /// </summary>
        private void ApplyAddedTopicAsync(Topic topic, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            Period period = this.GetViewPeriod();
            if (period == null)
            {
                return;
            }
            IList<Period> scheduleExpandedPeriods = topic.ExpandRepeat(period.StartDate.Value, period.EndDate.Value);
            if (!IsInList(period.StartDate.Value, period.EndDate.Value, topic.IsAllDay, scheduleExpandedPeriods))
            {
                this.ApplyDeletedTopic(topic, isCausedBySync);
                return;
            }
            // Users are fetched without forcing a refresh, and a failure drops the update
            // silently.
            App.Engine.GetUserByKeyAsync(
                topic.UserKeys,
                e =>
                {
                    if (!e.IsSuccess)
                    {
                        return;
                    }
                    IList<User> users = e.Result;
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!this.IsNormal && !this.IsEmpty)
                        {
                            return;
                        }
                        if (!period.Equals(this.GetViewPeriod()))
                        {
                            return;
                        }
                        this.AddTopicToList(period.StartDate.Value, period.EndDate.Value, topic, users);
                    }), DispatcherPriority.Loaded);
                },
                false);
        }

        /// <summary>
        /// Topic rows are matched with Topic.Equals rather than by key, and every matching row is
        /// removed.
        /// </summary>
        private void ApplyDeletedTopic(Topic topic, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            {
                for (int i = 0; i < this.SchedulableItemViewModels.Count; ++i)
                {
                    ListScheduleTopicViewModel viewModel = this.SchedulableItemViewModels[i] as ListScheduleTopicViewModel;
                    if (viewModel != null)
                    {
                        if (viewModel.Topic.Equals(topic))
                        {
                            this.SchedulableItemViewModels.RemoveAt(i);
                            --i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A task without a due date, or with one outside the view, is removed. Otherwise it is
        /// updated in place or added again.
        /// </summary>
        private void ApplyAddedOrChangedTaskAsync(Task task, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            if (!task.DueDate.HasValue)
            {
                this.ApplyDeletedTask(task.Key, isCausedBySync);
                return;
            }
            Period period = this.GetViewPeriod();
            if (period == null)
            {
                return;
            }
            
            // Builds a one-day all-day period on the due day, so IsInList tests whether the due
            // date falls in the view. Example: a task due on the 13th, with a view of the 8th to
            // the 14th, is kept.
            Period scheduleExpandedPeriod = new Period(true);
            scheduleExpandedPeriod.StartDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate).Value;
            scheduleExpandedPeriod.EndDate = scheduleExpandedPeriod.StartDate.Value.AddDays(1);
            if (!IsInList(period.StartDate.Value, period.EndDate.Value, true, new Period[] { scheduleExpandedPeriod }))
            {
                this.ApplyDeletedTask(task.Key, isCausedBySync);
                return;
            }

            DateTime actualDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate).Value;
            for (int i = 0; i < this.SchedulableItemViewModels.Count; ++i)
            {
                ListScheduleTaskViewModel viewModel = this.SchedulableItemViewModels[i] as ListScheduleTaskViewModel;
                if (viewModel != null && viewModel.Key == task.Key)
                {
                    // If the due date is the same, the row is updated and refiltered, and nothing
                    // is fetched. A different due date removes the row, and the code falls through
                    // to adding it again on its new day.
                    if (viewModel.UserFriendlyDueDate.Value == actualDate)
                    {
                        viewModel.Apply(task);
                        viewModel.ApplyFilter(this.SchedulableItemFilterViewModel);
                        return;
                    }
                    else
                    {
                        this.SchedulableItemViewModels.RemoveAt(i);
                    }
                    // A task has at most one row, so the search stops at the first match.
                    break;
                }
            }
            {
                FileLinkTarget fileLinkTarget = new FileLinkTarget(true)
                {
                    Type = FileLinkTargetType.Task,
                    Key = task.Key
                };
                App.Engine.GetFileLinkByTargetAsync(
                    new FileLinkTarget[] { fileLinkTarget },
                    e =>
                    {
                        if (!e.IsSuccess)
                        {
                            return;
                        }
                        IList<FileLink> fileLinks = e.Result;
                        this.BeginInvoke(new Action(() =>
                        {
                            if (!this.IsNormal && !this.IsEmpty)
                            {
                                return;
                            }
                            if (!period.Equals(this.GetViewPeriod()))
                            {
                                return;
                            }
                            this.AddTaskToList(period.StartDate.Value, period.EndDate.Value, fileLinks, task);
                        }), DispatcherPriority.Loaded);
                    },
                    false);
            }
        }

        /// <summary>
        /// Removes the first row with the key and stops, since AddTaskToList adds one row per call.
        /// </summary>
        private void ApplyDeletedTask(int taskKey, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }

            for (int i = 0; i < this.SchedulableItemViewModels.Count; ++i)
            {
                ListScheduleTaskViewModel viewModel = this.SchedulableItemViewModels[i] as ListScheduleTaskViewModel;
                if (viewModel != null && viewModel.Key == taskKey)
                {
                    this.SchedulableItemViewModels.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on identity changes without a sync check. IsDeleteAvailable is recomputed on every
        /// schedule row for the new identity, which may be null.
        /// </summary>
        private void ApplyChangedIdentity()
        {
            Identity identity = App.Engine.GetIdentity();
            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                ListScheduleScheduleViewModel viewModel = schedulableItemViewModel as ListScheduleScheduleViewModel;
                if (viewModel != null)
                {
                    viewModel.IsDeleteAvailable = Authorizer.CanDeleteSchedule(identity, viewModel.Schedule);
                }
            }
        }

        /// <summary>
        /// Rows that are not schedule, topic or task view models are left as they are.
        /// </summary>
        private void ApplyChangedDefaultColorConfig(DefaultColorConfig defaultColorConfig)
        {
            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                if (schedulableItemViewModel is ScheduleViewModel)
                {
                    ((ScheduleViewModel)schedulableItemViewModel).Apply(defaultColorConfig);
                }
                else if (schedulableItemViewModel is TopicViewModel)
                {
                    ((TopicViewModel)schedulableItemViewModel).Apply(defaultColorConfig);
                }
                else if (schedulableItemViewModel is TaskViewModel)
                {
                    ((TaskViewModel)schedulableItemViewModel).Apply(defaultColorConfig);
                }
            }
        }

        /// <summary>
        /// The helper finds the row that holds the link's target. Null means no listed row holds
        /// it, and nothing changes.
        /// </summary>
        private void ApplyAddedOrChangedFileLink(FileLink fileLink, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            IFileLinkContainer container = FileLinkContainerHelper.FindFileLinkContainer(this.SchedulableItemViewModels, fileLink.Key.Target);
            if (container == null)
            {
                return;
            }
            FileLinkContainerHelper.ApplyAddedOrChangedFileLink(container, fileLink);
        }

        private void ApplyDeletedFileLink(FileLinkKey fileLinkKey, bool isCausedBySync)
        {
            if (!this.IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            IFileLinkContainer container = FileLinkContainerHelper.FindFileLinkContainer(this.SchedulableItemViewModels, fileLinkKey.Target);
            if (container == null)
            {
                return;
            }
            FileLinkContainerHelper.ApplyDeletedFileLink(container, fileLinkKey);
        }

        /// <summary>
        /// No sync check is made; every row that holds file links is passed to the helper.
        /// </summary>
        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            foreach (SchedulableItemViewModel schedulableItemViewModel in this.SchedulableItemViewModels)
            {
                IFileLinkContainer container = schedulableItemViewModel as IFileLinkContainer;
                if (container != null)
                {
                    FileLinkContainerHelper.ApplyDeletedFileLinkByFileInfoKey(container, fileInfoKey);
                }
            }
        }

        /// <summary>
        /// The whole link list of the found container is cleared.
        /// </summary>
        private void ApplyDeletedFileLinkByTarget(FileLinkTarget fileLinkTarget)
        {
            IFileLinkContainer container = FileLinkContainerHelper.FindFileLinkContainer(this.SchedulableItemViewModels, fileLinkTarget);
            if (container == null)
            {
                return;
            }
            container.FileLinks.Clear();
        }

        /// <summary>
        /// base.Update runs first. Only tagged changes, identity changes and the listed color and
        /// file link tags go further, and their work is queued to the dispatcher at Loaded
        /// priority.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);
            if (stateType != StateType.Tagged &&
                stateType != StateType.Identity &&
                tagType != TagType.DefaultColorConfigChanged &&
                tagType != TagType.FileLinkAdded &&
                tagType != TagType.FileLinkChanged &&
                tagType != TagType.FileLinkDeleted &&
                tagType != TagType.FileLinkDeletedByFileInfoKey &&
                tagType != TagType.FileLinkDeletedByTarget)
            {
                return;
            }

            this.BeginInvoke(new Action(() =>
            {
                // While a load is running, nothing is applied. The change only requests a reload,
                // and only when the list is in the sync period.
                if (this.IsInProgress)
                {
                    if (this.IsInSyncPeriod())
                    {
                        this.isReloadRequiredByInProgressUpdate = true;
                    }
                    return;
                }
                // In the Initiation and Error states changes are ignored; the next load picks them
                // up.
                if (!this.IsNormal && !this.IsEmpty)
                {
                    return;
                }

                // Each branch casts tag to the class that matches its tag type, so a tag of
                // another class would throw InvalidCastException on the dispatcher.
                if (tagType == TagType.ScheduleAdded)
                {
                    ScheduleAddedTag scheduleAddedTag = (ScheduleAddedTag)tag;
                    this.ApplyAddedOrChangedScheduleAsync(scheduleAddedTag.Target, scheduleAddedTag.IsSync);
                }
                else if (tagType == TagType.ScheduleChanged)
                {
                    ScheduleChangedTag scheduleChangedTag = (ScheduleChangedTag)tag;
                    this.ApplyAddedOrChangedScheduleAsync(scheduleChangedTag.Target, scheduleChangedTag.IsSync);
                }
                else if (tagType == TagType.ScheduleUserSettingChanged)
                {
                    ScheduleUserSettingChangedTag scheduleUserSettingChangedTag = (ScheduleUserSettingChangedTag)tag;
                    this.ApplyChangedScheduleUserSetting(scheduleUserSettingChangedTag.Target, scheduleUserSettingChangedTag.IsSync);
                }
                else if (tagType == TagType.ScheduleDeleted)
                {
                    ScheduleDeletedTag scheduleDeletedTag = (ScheduleDeletedTag)tag;
                    this.ApplyDeletedSchedule(scheduleDeletedTag.Key, scheduleDeletedTag.IsSync);
                }
                else if (tagType == TagType.CalendarChanged)
                {
                    CalendarChangedTag calendarChangedTag = (CalendarChangedTag)tag;
                    this.ApplyChangedCalendar(calendarChangedTag.Target, calendarChangedTag.IsSync);
                }
                else if (tagType == TagType.CalendarUserSettingChanged)
                {
                    CalendarUserSettingChangedTag calendarUserSettingChangedTag = (CalendarUserSettingChangedTag)tag;
                    this.ApplyChangedCalendarUserSetting(calendarUserSettingChangedTag.Target, calendarUserSettingChangedTag.IsSync);
                }
                else if (tagType == TagType.CalendarDeleted)
                {
                    CalendarDeletedTag calendarDeletedTag = (CalendarDeletedTag)tag;
                    this.ApplyDeletedCalendar(calendarDeletedTag.Key, calendarDeletedTag.IsSync);
                }
                else if (tagType == TagType.TopicAdded)
                {
                    TopicAddedTag topicAddedTag = (TopicAddedTag)tag;
                    this.ApplyAddedTopicAsync(topicAddedTag.Target, topicAddedTag.IsSync);
                }
                else if (tagType == TagType.TopicDeleted)
                {
                    TopicDeletedTag topicDeletedTag = (TopicDeletedTag)tag;
                    this.ApplyDeletedTopic(topicDeletedTag.Key, topicDeletedTag.IsSync);
                }
                else if (tagType == TagType.TaskAdded)
                {
                    TaskAddedTag taskAddedTag = (TaskAddedTag)tag;
                    this.ApplyAddedOrChangedTaskAsync(taskAddedTag.Target, taskAddedTag.IsSync);
                }
                else if (tagType == TagType.TaskChanged)
                {
                    TaskChangedTag taskChangedTag = (TaskChangedTag)tag;
                    this.ApplyAddedOrChangedTaskAsync(taskChangedTag.Target, taskChangedTag.IsSync);
                }
                else if (tagType == TagType.TaskDeleted)
                {
                    TaskDeletedTag taskDeletedTag = (TaskDeletedTag)tag;
                    this.ApplyDeletedTask(taskDeletedTag.Key, taskDeletedTag.IsSync);
                }
                else if (stateType == StateType.Identity)
                {
                    this.ApplyChangedIdentity();
                }
                else if (tagType == TagType.DefaultColorConfigChanged)
                {
                    DefaultColorConfigChangedTag defaultColorConfigChangedTag = (DefaultColorConfigChangedTag)tag;
                    this.ApplyChangedDefaultColorConfig(defaultColorConfigChangedTag.Target);
                }
                else if (tagType == TagType.FileLinkAdded)
                {
                    FileLinkAddedTag fileLinkAddedTag = (FileLinkAddedTag)tag;
                    this.ApplyAddedOrChangedFileLink(fileLinkAddedTag.Target, fileLinkAddedTag.IsSync);
                }
                else if (tagType == TagType.FileLinkChanged)
                {
                    FileLinkChangedTag fileLinkChangedTag = (FileLinkChangedTag)tag;
                    this.ApplyAddedOrChangedFileLink(fileLinkChangedTag.Target, fileLinkChangedTag.IsSync);
                }
                else if (tagType == TagType.FileLinkDeleted)
                {
                    FileLinkDeletedTag fileLinkDeletedTag = (FileLinkDeletedTag)tag;
                    this.ApplyDeletedFileLink(fileLinkDeletedTag.Key, fileLinkDeletedTag.IsSync);
                }
                else if (tagType == TagType.FileLinkDeletedByFileInfoKey)
                {
                    FileLinkDeletedByFileInfoKeyTag fileLinkDeletedByFileInfoKeyTag = (FileLinkDeletedByFileInfoKeyTag)tag;
                    this.ApplyDeletedFileLinkByFileInfoKey(fileLinkDeletedByFileInfoKeyTag.FileInfoKey);
                }
                else if (tagType == TagType.FileLinkDeletedByTarget)
                {
                    FileLinkDeletedByTargetTag fileLinkDeletedByTargetTag = (FileLinkDeletedByTargetTag)tag;
                    this.ApplyDeletedFileLinkByTarget(fileLinkDeletedByTargetTag.Target);
                }
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Raised at the end of a LoadAsync that succeeds without starting a reload.
        /// </summary>
        public event EventHandler ContentCompleted;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber that leaves between the null
        /// check and the call cannot cause a NullReferenceException.
        /// </summary>
        protected virtual void OnContentCompleted()
        {
            EventHandler handler = this.ContentCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
