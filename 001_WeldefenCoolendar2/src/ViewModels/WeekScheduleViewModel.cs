/*
 * Builds and keeps up to date a calendar grid for a week range or a month. The grid is a flat list
 * of day cells, seven per row from Sunday, plus a sorted, grouped top-level list of item segments.
 * Each item also gets its own per-day copies. LoadAsync fixes Period, fetches data through
 * ListScheduleViewModel, rebuilds the days and places schedules, public schedules, topics and
 * tasks through the static Add...ToWeekSchedule helpers. After that, Update receives change
 * notifications on the dispatcher and patches, removes or re-adds matching view models, or marks a
 * running load for a rerun. Filtering and the item commands work on these same collections and
 * mostly run only in the normal or empty state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class WeekScheduleViewModel : UpdatableViewModel
    {
        /// <summary>
        /// Created on first use by ApplyingFilterDelayedAction and shared by the filter setter and
        /// the FilterChanged handler, so both schedule their filter passes through the same delayed
        /// action.
        /// </summary>
        private DelayedAction applyingFilterDelayedAction;
        private SchedulableItemFilterViewModel schedulableItemFilterViewModel;
        private bool isMonthlyMode;
        private Period period;
        private ObservableCollection<WeekScheduleDayViewModel> weekScheduleDayViewModels;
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
        /// Update sets this when a change arrives during a load while the loaded period is inside
        /// the sync period. LoadAsync clears it when it starts. It checks it again after
        /// rebuilding, because changes seen mid-load were not applied to the grid being built.
        /// </summary>
        private bool isReloadRequiredByInProgressUpdate;
        /// <summary>
        /// Starts at the current local time, including the time of day. Weekly periods derived from
        /// it keep that time in their start and end, while monthly periods start at midnight.
        /// </summary>
        private DateTime baseDate = DateTime.Now;
        /// <summary>
        /// Weeks shown in weekly mode. GetWeeklyPeriod throws for zero or less, so this must stay
        /// positive before a weekly load.
        /// </summary>
        private int weekCount = 1;
        /// <summary>
        /// RatioBeforeBase and RatioAfterBase share out the weeks other than the base week between
        /// before and after BaseDate. Both must be zero or more.
        /// </summary>
        private int ratioBeforeBase = 1;
        private int ratioAfterBase = 1;

        public WeekScheduleViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Lazily builds the delayed action that runs ApplySchedulableItemFilter on this view
        /// model's dispatcher at Loaded priority, with 500 passed as its delay argument.
        /// </summary>
        private DelayedAction ApplyingFilterDelayedAction
        {
            get
            {
                if (applyingFilterDelayedAction == null)
                {
                    applyingFilterDelayedAction = new DelayedAction(ApplySchedulableItemFilter, DispatcherPriority.Loaded, Dispatcher, 500);
                }
                return applyingFilterDelayedAction;
            }
        }

        /// <summary>
        /// Pushes the current filter into every item view model, both top-level and per-day copies.
        /// It is skipped during initiation, progress or error, because the collections are then
        /// empty, being rebuilt or stale. Items created by a load get the filter when they are
        /// built anyway.
        /// </summary>
        private void ApplySchedulableItemFilter()
        {
            if (!IsNormal && !IsEmpty)
            {
                return;
            }
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                viewModel.ApplyFilter(SchedulableItemFilterViewModel);
            }
        }

        public SchedulableItemFilterViewModel SchedulableItemFilterViewModel
        {
            get { return schedulableItemFilterViewModel; }
            // Moves the FilterChanged subscription from the old filter to the new one, so only the
            // current filter triggers passes, then schedules a pass at once. Assigning the same
            // instance returns early, which avoids a double subscription. Assigning null only
            // detaches; items keep whatever the last filter set on them.
            set
            {
                if (schedulableItemFilterViewModel == value)
                {
                    return;
                }
                if (schedulableItemFilterViewModel != null)
                {
                    schedulableItemFilterViewModel.FilterChanged -= SchedulableItemFilterViewModel_FilterChanged;
                }
                schedulableItemFilterViewModel = value;
                if (schedulableItemFilterViewModel != null)
                {
                    schedulableItemFilterViewModel.FilterChanged += SchedulableItemFilterViewModel_FilterChanged;
                    ApplyingFilterDelayedAction.OverrideNRun();
                }
            }
        }

        /// <summary>
        /// Gated like the pass itself, so filter changes during a load or error schedule nothing.
        /// The load that is running builds its items with the current filter already applied.
        /// </summary>
        private void SchedulableItemFilterViewModel_FilterChanged(object sender, EventArgs e)
        {
            if (!IsNormal && !IsEmpty)
            {
                return;
            }
            ApplyingFilterDelayedAction.OverrideNRun();
        }

        /// <summary>
        /// Setting BaseDate, IsMonthlyMode, WeekCount or either ratio only raises property change
        /// notification. Period and the grid stay as they are until the next LoadAsync.
        /// </summary>
        public DateTime BaseDate
        {
            get { return baseDate; }
            set { SetProperty(ref baseDate, value, new string[] { "BaseDate" }); }
        }

        public bool IsMonthlyMode
        {
            get { return isMonthlyMode; }
            set { SetProperty(ref isMonthlyMode, value, new string[] { "IsMonthlyMode" }); }
        }

        public int WeekCount
        {
            get { return weekCount; }
            set { SetProperty(ref weekCount, value, new string[] { "WeekCount" }); }
        }

        public int RatioBeforeBase
        {
            get { return ratioBeforeBase; }
            set { SetProperty(ref ratioBeforeBase, value, new string[] { "RatioBeforeBase" }); }
        }

        public int RatioAfterBase
        {
            get { return ratioAfterBase; }
            set { SetProperty(ref ratioAfterBase, value, new string[] { "RatioAfterBase" }); }
        }

        /// <summary>
        /// Written only by AdjustPeriod at the start of LoadAsync. Between loads it therefore
        /// describes the grid last requested, not the current property values. The sync-period
        /// checks all read it.
        /// </summary>
        public Period Period
        {
            get { return period; }
            private set { SetProperty(ref period, value, new string[] { "Period" }); }
        }

        /// <summary>
        /// Day cells in display order, seven per row, the first being a Sunday. The placement
        /// helpers index it as Row * 7 + Column, so its start and length must match the view dates
        /// used to compute the places.
        /// </summary>
        public ObservableCollection<WeekScheduleDayViewModel> WeekScheduleDayViewModels
        {
            get
            {
                if (weekScheduleDayViewModels == null)
                {
                    weekScheduleDayViewModels = new ObservableCollection<WeekScheduleDayViewModel>();
                }
                return weekScheduleDayViewModels;
            }
        }

        /// <summary>
        /// One entry per placed segment of each non-anniversary item; a segment may span several
        /// columns. Anniversaries and one-column per-day copies live in the day cells instead.
        /// </summary>
        public ObservableCollection<SchedulableItemViewModel> SchedulableItemViewModels
        {
            get
            {
                if (schedulableItemViewModels == null)
                {
                    schedulableItemViewModels = new ObservableCollection<SchedulableItemViewModel>();
                }
                return schedulableItemViewModels;
            }
        }

        /// <summary>
        /// Built once over SchedulableItemViewModels, with a custom sorter and a single
        /// WeekScheduleGroupDescription. LoadAsync casts GroupDescriptions[0] to that type, so
        /// nothing may be inserted ahead of it. Current-item changes are re-raised as SelectedItem
        /// so bindings follow the view.
        /// </summary>
        public ListCollectionView SchedulableItemCollectionView
        {
            get
            {
                if (schedulableItemCollectionView == null)
                {
                    schedulableItemCollectionView = new ListCollectionView(SchedulableItemViewModels);
                    schedulableItemCollectionView.CustomSort = new SchedulableItemCollectionViewSorter();
                    schedulableItemCollectionView.CurrentChanged += (sender, e) => OnPropertyChanged(new string[] { "SelectedItem" });
                    schedulableItemCollectionView.GroupDescriptions.Add(new WeekScheduleGroupDescription());
                }
                return schedulableItemCollectionView;
            }
        }

        /// <summary>
        /// Backed by the collection view's current item rather than a field, so reading and writing
        /// it always goes through the view's notion of the current item.
        /// </summary>
        public SchedulableItemViewModel SelectedItem
        {
            get { return (SchedulableItemViewModel)SchedulableItemCollectionView.CurrentItem; }
            set { SchedulableItemCollectionView.MoveCurrentTo(value); }
        }

        /// <summary>
        /// Yields the top-level list first, then for each day its anniversary list followed by its
        /// item list. The enumeration is lazy, so days must not be added or removed while a caller
        /// is still iterating.
        /// </summary>
        private IEnumerable<IList<SchedulableItemViewModel>> AllSchedulableItemViewModelCollections
        {
            get
            {
                yield return SchedulableItemViewModels;
                foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
                {
                    yield return dayViewModel.AnniversaryItemViewModels;
                    yield return dayViewModel.SchedulableItemViewModels;
                }
            }
        }

        /// <summary>
        /// Flattens every collection above. One schedule or topic therefore appears several times:
        /// its top-level segment plus one copy per covered day. That is why change handlers look at
        /// every element rather than stopping at the first match.
        /// </summary>
        public IEnumerable<SchedulableItemViewModel> AllSchedulableViewModels
        {
            get
            {
                foreach (IList<SchedulableItemViewModel> viewModels in AllSchedulableItemViewModelCollections)
                {
                    foreach (SchedulableItemViewModel viewModel in viewModels)
                    {
                        yield return viewModel;
                    }
                }
            }
        }

        /// <summary>
        /// Each command is created on first access and cached. It pairs an action with its Can...
        /// method, and each action reruns that check itself, so direct calls are gated the same
        /// way.
        /// </summary>
        public ICommand SelectAllCommand
        {
            get
            {
                if (selectAllCommand == null)
                {
                    selectAllCommand = new DelegateCommand(SelectAll, CanSelectAll);
                }
                return selectAllCommand;
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                if (selectCommand == null)
                {
                    selectCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => SelectOrDeselect(p, true),
                        p => CanSelectOrDeselect(p, true));
                }
                return selectCommand;
            }
        }

        public ICommand DeselectCommand
        {
            get
            {
                if (deselectCommand == null)
                {
                    deselectCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => SelectOrDeselect(p, false),
                        p => CanSelectOrDeselect(p, false));
                }
                return deselectCommand;
            }
        }

        public ICommand AddScheduleCommand
        {
            get
            {
                if (addScheduleCommand == null)
                {
                    addScheduleCommand = new DelegateCommand<DateTime?>(
                        p => AddSchedule(p),
                        p => CanAddSchedule(p));
                }
                return addScheduleCommand;
            }
        }

        public ICommand AddTaskCommand
        {
            get
            {
                if (addTaskCommand == null)
                {
                    addTaskCommand = new DelegateCommand<DateTime?>(
                        p => AddTask(p),
                        p => CanAddTask(p));
                }
                return addTaskCommand;
            }
        }

        public ICommand OpenTaskManagementWindowCommand
        {
            get
            {
                if (openTaskManagementWindowCommand == null)
                {
                    openTaskManagementWindowCommand = new DelegateCommand(() => App.OpenTaskManagementWindowAsync());
                }
                return openTaskManagementWindowCommand;
            }
        }

        public ICommand OpenPrintPreviewWindowCommand
        {
            get
            {
                if (openPrintPreviewWindowCommand == null)
                {
                    openPrintPreviewWindowCommand = new DelegateCommand(OpenPrintPreviewWindow, CanOpenPrintPreviewWindow);
                }
                return openPrintPreviewWindowCommand;
            }
        }

        /// <summary>
        /// The ForRelated commands resolve their targets with
        /// SelectableViewModelHelper.GetRelatedItems over the top-level list and the command
        /// parameter. They resolve separately for the check and for the action, so each sees the
        /// selection as it stands at that moment.
        /// </summary>
        public ICommand IsImportantItemForRelatedCommand
        {
            get
            {
                if (isImportantItemForRelatedCommand == null)
                {
                    isImportantItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => EditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), true),
                        p => CanEditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), true));
                }
                return isImportantItemForRelatedCommand;
            }
        }

        public ICommand IsNormalItemForRelatedCommand
        {
            get
            {
                if (isNormalItemForRelatedCommand == null)
                {
                    isNormalItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => EditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), false),
                        p => CanEditIsImportantItem(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), false));
                }
                return isNormalItemForRelatedCommand;
            }
        }

        public ICommand IsCompletedTaskForRelatedCommand
        {
            get
            {
                if (isCompletedTaskForRelatedCommand == null)
                {
                    isCompletedTaskForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => EditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), true),
                        p => CanEditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), true));
                }
                return isCompletedTaskForRelatedCommand;
            }
        }

        public ICommand IsNotCompletedTaskForRelatedCommand
        {
            get
            {
                if (isNotCompletedTaskForRelatedCommand == null)
                {
                    isNotCompletedTaskForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => EditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), false),
                        p => CanEditIsCompletedTask(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), false));
                }
                return isNotCompletedTaskForRelatedCommand;
            }
        }

        public ICommand EditItemCommand
        {
            get
            {
                if (editItemCommand == null)
                {
                    editItemCommand = new DelegateCommand<SchedulableItemViewModel>(EditItem, CanEditItem);
                }
                return editItemCommand;
            }
        }

        public ICommand DeleteItemForRelatedCommand
        {
            get
            {
                if (deleteItemForRelatedCommand == null)
                {
                    deleteItemForRelatedCommand = new DelegateCommand<SchedulableItemViewModel>(
                        p => DeleteItem(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray(), true),
                        p => CanDeleteItem(SelectableViewModelHelper.GetRelatedItems(SchedulableItemViewModels, p).ToArray()));
                }
                return deleteItemForRelatedCommand;
            }
        }

        /// <summary>
        /// Targets the currently selected top-level items instead of items related to a command
        /// parameter.
        /// </summary>
        public ICommand DeleteItemForSelectedCommand
        {
            get
            {
                if (deleteItemForSelectedCommand == null)
                {
                    deleteItemForSelectedCommand = new DelegateCommand(
                        () => DeleteItem(SelectableViewModelHelper.GetSelectedItems(SchedulableItemViewModels).ToArray(), true),
                        () => CanDeleteItem(SelectableViewModelHelper.GetSelectedItems(SchedulableItemViewModels).ToArray()));
                }
                return deleteItemForSelectedCommand;
            }
        }

        /// <summary>
        /// Returns a half-open, Sunday-aligned run of WeekCount weeks holding BaseDate's week.
        /// Negative ratios and a non-positive count throw before any date arithmetic.
        /// </summary>
        public static Period GetWeeklyPeriod(DateTime baseDate, int weekCount, int ratioBeforeBase, int ratioAfterBase)
        {
            if (weekCount <= 0)
            {
                throw new ArgumentOutOfRangeException("weekCount");
            }
            if (ratioBeforeBase < 0)
            {
                throw new ArgumentOutOfRangeException("ratioBeforeBase");
            }
            if (ratioAfterBase < 0)
            {
                throw new ArgumentOutOfRangeException("ratioAfterBase");
            }
            // Integer division rounds the before-share down. A zero RatioBeforeBase
            // short-circuits, so both ratios at zero never divide by zero. Example: WeekCount 5
            // with ratios 1 and 3 gives 4*1/4 = 1 week before. With BaseDate on a Wednesday
            // (DayOfWeek 3), the start moves back 7+3 = 10 days to the Sunday a week earlier. With
            // RatioAfterBase 0 all four extra weeks go before.
            int weeksBeforeBase = weekCount == 1 || ratioBeforeBase == 0 ? 0 : (weekCount - 1) * ratioBeforeBase / (ratioBeforeBase + ratioAfterBase);
            DateTime startDate = baseDate.AddDays(-(weeksBeforeBase * 7 + (int)baseDate.DayOfWeek));
            // EndDate is exclusive: the last shown day is the day before it, which
            // GetWeeklyPeriodText and the LoadDataAsync day counts account for.
            return new Period(true)
            {
                StartDate = startDate,
                EndDate = startDate.AddDays(weekCount * 7)
            };
        }

        /// <summary>
        /// The calendar month holding baseDate, from its first day at midnight to the first day of
        /// the next month, exclusive. AddMonths carries December into January of the next year.
        /// </summary>
        public static Period GetMonthlyPeriod(DateTime baseDate)
        {
            DateTime nextMonth = baseDate.AddMonths(1);
            return new Period(true)
            {
                StartDate = new DateTime(baseDate.Year, baseDate.Month, 1),
                EndDate = new DateTime(nextMonth.Year, nextMonth.Month, 1)
            };
        }

        /// <summary>
        /// Widens the month to whole weeks. The start backs up to the Sunday on or before the first
        /// of the month. Example: a month starting on a Friday (DayOfWeek 5) starts the grid 5 days
        /// earlier. If the next month begins on a Monday (1), the end moves 6 days on to the
        /// following Sunday, giving six full rows.
        /// </summary>
        public static Period GetMonthlyDisplayedPeriod(DateTime baseDate)
        {
            Period displayedPeriod = GetMonthlyPeriod(baseDate);
            displayedPeriod.StartDate = displayedPeriod.StartDate.Value.AddDays(-(int)displayedPeriod.StartDate.Value.DayOfWeek);
            // An end that already falls on a Sunday is left alone, because the exclusive end then
            // already closes a full week on the Saturday before it.
            if (displayedPeriod.EndDate.Value.DayOfWeek != DayOfWeek.Sunday)
            {
                displayedPeriod.EndDate = displayedPeriod.EndDate.Value.AddDays(7 - (int)displayedPeriod.EndDate.Value.DayOfWeek);
            }
            return displayedPeriod;
        }

        /// <summary>
        /// Feeds AdjustPeriod. In weekly mode it throws ArgumentOutOfRangeException for a
        /// non-positive WeekCount or a negative ratio.
        /// </summary>
        public Period GetDisplayedPeriod()
        {
            if (!IsMonthlyMode)
            {
                return GetWeeklyPeriod(BaseDate, WeekCount, RatioBeforeBase, RatioAfterBase);
            }
            return GetMonthlyDisplayedPeriod(BaseDate);
        }

        public static string GetWeeklyPeriodText(DateTime baseDate, int weekCount, int ratioBeforeBase, int ratioAfterBase)
        {
            Period weeklyPeriod = GetWeeklyPeriod(baseDate, weekCount, ratioBeforeBase, ratioAfterBase);
            // Subtracts one day from the exclusive end so the text shows the inclusive last day.
            // The d format is the current culture's short date pattern.
            return string.Format("{0:d} ~ {1:d}", weeklyPeriod.StartDate.Value, weeklyPeriod.EndDate.Value.AddDays(-1));
        }

        public static string GetMonthlyPeriodText(DateTime baseDate)
        {
            // Y is the standard year-month pattern of the current culture.
            return baseDate.ToString("Y");
        }

        /// <summary>
        /// A timed item whose start and end fall on different dates is shown like an all-day item.
        /// A timed item inside one date is not.
        /// </summary>
        public static bool IsDisplayedAllDay(bool isAllDay, DateTime startDate, DateTime endDate)
        {
            if (isAllDay)
            {
                return true;
            }
            return startDate.Date != endDate.Date;
        }

        /// <summary>
        /// Builds one schedule view model for one span or cell. Only calendar keys that resolve in
        /// calendars get a calendar view model; a resolved calendar without a user setting gets
        /// null. The filter is applied before returning, so every new item enters its collection
        /// already filtered.
        /// </summary>
        private static WeekScheduleScheduleViewModel CreateScheduleViewModel(Dispatcher dispatcher, SyncStateChecker containerSyncStateChecker, Period period, IList<Calendar> calendars, IList<CalendarUserSetting> calendarUserSettings, IList<FileLink> fileLinks, Schedule schedule, ScheduleUserSetting scheduleUserSetting, User owner, bool isDeleteAvailable, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            var viewModel = new WeekScheduleScheduleViewModel(dispatcher, containerSyncStateChecker, period, schedule, column, columnSpan, row, isLeftConnected, isRightConnected, isDeleteAvailable, scheduleUserSetting, owner);
            foreach (int calendarKey in schedule.CalendarKeys)
            {
                Calendar calendar = calendars.FirstOrDefault(p => p.Key == calendarKey);
                if (calendar != null)
                {
                    CalendarUserSetting calendarUserSetting = calendarUserSettings.FirstOrDefault(p => p.CalendarKey == calendarKey);
                    viewModel.CalendarViewModels.Add(new CalendarViewModel(dispatcher, calendar, calendarUserSetting));
                }
            }
            // Only links whose target is a schedule with this key are attached, so task links with
            // an equal key are never picked up.
            IEnumerable<FileLink> attachedFileLinks = fileLinks.Where(fileLink => fileLink.Key.Target.Type == FileLinkTargetType.Schedule && fileLink.Key.Target.Key == schedule.Key);
            foreach (FileLink fileLink in attachedFileLinks)
            {
                viewModel.AttachedFileLinks.Add(fileLink);
            }
            viewModel.ApplyFilter(schedulableItemFilterViewModel);
            return viewModel;
        }

        /// <summary>
        /// Expands the schedule's repeats inside the view and turns each occurrence into grid
        /// places, filling the top-level list and the day cells. viewStartDate must be the date of
        /// the first day cell, and the day list must cover the whole view, or the computed index
        /// lands on the wrong day or past the end.
        /// </summary>
        public static void AddScheduleToWeekSchedule(Dispatcher dispatcher, Period containerPeriod, ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels, ObservableCollection<WeekScheduleDayViewModel> weekScheduleDayViewModels, DateTime viewStartDate, DateTime viewEndDate, IList<Calendar> calendars, IList<CalendarUserSetting> calendarUserSettings, IList<FileLink> fileLinks, Schedule schedule, ScheduleUserSetting scheduleUserSetting = null, User owner = null, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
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
            if (weekScheduleDayViewModels == null)
            {
                throw new ArgumentNullException("weekScheduleDayViewModels");
            }
            if (calendars == null)
            {
                throw new ArgumentNullException("calendars");
            }
            if (calendarUserSettings == null)
            {
                throw new ArgumentNullException("calendarUserSettings");
            }
            if (fileLinks == null)
            {
                throw new ArgumentNullException("fileLinks");
            }
            if (schedule == null)
            {
                throw new ArgumentNullException("schedule");
            }
            // No occurrence inside the view means nothing to add. Null arguments are still
            // rejected first, even for schedules that would add nothing.
            IList<Period> periods = schedule.ExpandRepeat(viewStartDate, viewEndDate);
            if (periods.Count == 0)
            {
                return;
            }
            // One checker per call, shared by every view model created here. Its lambda captures
            // the container period's offset and calls ClientEngine.IsInSyncPeriod whenever the
            // checker invokes it.
            var containerPeriodOffset = new PeriodOffset(containerPeriod);
            var syncStateChecker = new SyncStateChecker(() => ClientEngine.IsInSyncPeriod(containerPeriodOffset));
            // Delete permission is worked out once per schedule from the identity at this moment
            // and passed into every copy. ApplyChangedIdentity recomputes it for schedule copies
            // when the identity changes.
            Identity identity = App.Engine.GetIdentity();
            bool isDeleteAvailable = Authorizer.CanDeleteSchedule(identity, schedule);
            foreach (Period period in periods)
            {
                // Each place gives a row, a starting column, a column span and left/right
                // connected flags, which go straight into the view models.
                IList<WeekSchedulePlace> places = WeekSchedulePlace.CalculatePlaces(viewStartDate, viewEndDate, period);
                foreach (WeekSchedulePlace place in places)
                {
                    // Non-anniversary occurrences get one spanning entry in the top-level list.
                    // Anniversaries get none there and appear only inside day cells.
                    if (!schedule.IsAnniversary)
                    {
                        schedulableItemViewModels.Add(CreateScheduleViewModel(dispatcher, syncStateChecker, period, calendars, calendarUserSettings, fileLinks, schedule, scheduleUserSetting, owner, isDeleteAvailable, place.Column, place.ColumnSpan, place.Row, place.IsLeftConnected, place.IsRightConnected, schedulableItemFilterViewModel));
                    }
                    // Each covered column gets its own one-column copy in its day cell. Interior
                    // copies are connected on both sides, and the end copies take the place's own
                    // flags. Example: Row 2, Column 3, ColumnSpan 3 fills cells 17, 18 and 19. The
                    // middle copy is connected both ways, and the first copy is right-connected
                    // and left-connected only if the place is.
                    for (int i = 0; i < place.ColumnSpan; i++)
                    {
                        WeekScheduleDayViewModel dayViewModel = weekScheduleDayViewModels[place.Row * 7 + place.Column + i];
                        bool isLeftConnected = place.IsLeftConnected || i != 0;
                        bool isRightConnected = place.IsRightConnected || i != place.ColumnSpan - 1;
                        // An anniversary is added to both the day's anniversary list and its
                        // ordinary list as two separate instances, so later handlers must update
                        // both.
                        if (schedule.IsAnniversary)
                        {
                            dayViewModel.AnniversaryItemViewModels.Add(CreateScheduleViewModel(dispatcher, syncStateChecker, period, calendars, calendarUserSettings, fileLinks, schedule, scheduleUserSetting, owner, isDeleteAvailable, place.Column + i, 1, place.Row, isLeftConnected, isRightConnected, schedulableItemFilterViewModel));
                        }
                        dayViewModel.SchedulableItemViewModels.Add(CreateScheduleViewModel(dispatcher, syncStateChecker, period, calendars, calendarUserSettings, fileLinks, schedule, scheduleUserSetting, owner, isDeleteAvailable, place.Column + i, 1, place.Row, isLeftConnected, isRightConnected, schedulableItemFilterViewModel));
                    }
                }
            }
        }

        /// <summary>
        /// Binds the static helper to this view model's dispatcher, current Period, collections and
        /// filter.
        /// </summary>
        private void AddScheduleToWeekSchedule(DateTime viewStartDate, DateTime viewEndDate, IList<Calendar> calendars, IList<CalendarUserSetting> calendarUserSettings, IList<FileLink> fileLinks, Schedule schedule, ScheduleUserSetting scheduleUserSetting = null, User owner = null)
        {
            AddScheduleToWeekSchedule(Dispatcher, Period, SchedulableItemViewModels, WeekScheduleDayViewModels, viewStartDate, viewEndDate, calendars, calendarUserSettings, fileLinks, schedule, scheduleUserSetting, owner, SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// Same pattern as CreateScheduleViewModel for public schedules. There is no sync checker,
        /// owner, delete flag or file links, only the public calendars whose keys resolve, each
        /// with its user setting or null.
        /// </summary>
        private static WeekSchedulePublicScheduleViewModel CreatePublicScheduleViewModel(Dispatcher dispatcher, Period period, IList<PublicCalendar> publicCalendars, IList<PublicCalendarUserSetting> publicCalendarUserSettings, PublicSchedule publicSchedule, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            var viewModel = new WeekSchedulePublicScheduleViewModel(dispatcher, period, publicSchedule, column, columnSpan, row, isLeftConnected, isRightConnected);
            foreach (int publicCalendarKey in publicSchedule.PublicCalendarKeys)
            {
                PublicCalendar publicCalendar = publicCalendars.FirstOrDefault(p => p.Key == publicCalendarKey);
                if (publicCalendar != null)
                {
                    PublicCalendarUserSetting publicCalendarUserSetting = publicCalendarUserSettings.FirstOrDefault(p => p.PublicCalendarKey == publicCalendarKey);
                    viewModel.PublicCalendarViewModels.Add(new PublicCalendarViewModel(dispatcher, publicCalendar, publicCalendarUserSetting));
                }
            }
            viewModel.ApplyFilter(schedulableItemFilterViewModel);
            return viewModel;
        }

        /// <summary>
        /// Same placement rules as AddScheduleToWeekSchedule. No container period is needed because
        /// public items get no sync checker.
        /// </summary>
        public static void AddPublicScheduleToWeekSchedule(Dispatcher dispatcher, ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels, ObservableCollection<WeekScheduleDayViewModel> weekScheduleDayViewModels, DateTime viewStartDate, DateTime viewEndDate, IList<PublicCalendar> publicCalendars, IList<PublicCalendarUserSetting> publicCalendarUserSettings, PublicSchedule publicSchedule, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (schedulableItemViewModels == null)
            {
                throw new ArgumentNullException("schedulableItemViewModels");
            }
            if (weekScheduleDayViewModels == null)
            {
                throw new ArgumentNullException("weekScheduleDayViewModels");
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
            IList<Period> periods = publicSchedule.ExpandRepeat(viewStartDate, viewEndDate);
            if (periods.Count == 0)
            {
                return;
            }
            foreach (Period period in periods)
            {
                IList<WeekSchedulePlace> places = WeekSchedulePlace.CalculatePlaces(viewStartDate, viewEndDate, period);
                foreach (WeekSchedulePlace place in places)
                {
                    if (!publicSchedule.IsAnniversary)
                    {
                        schedulableItemViewModels.Add(CreatePublicScheduleViewModel(dispatcher, period, publicCalendars, publicCalendarUserSettings, publicSchedule, place.Column, place.ColumnSpan, place.Row, place.IsLeftConnected, place.IsRightConnected, schedulableItemFilterViewModel));
                    }
                    for (int i = 0; i < place.ColumnSpan; i++)
                    {
                        WeekScheduleDayViewModel dayViewModel = weekScheduleDayViewModels[place.Row * 7 + place.Column + i];
                        bool isLeftConnected = place.IsLeftConnected || i != 0;
                        bool isRightConnected = place.IsRightConnected || i != place.ColumnSpan - 1;
                        if (publicSchedule.IsAnniversary)
                        {
                            dayViewModel.AnniversaryItemViewModels.Add(CreatePublicScheduleViewModel(dispatcher, period, publicCalendars, publicCalendarUserSettings, publicSchedule, place.Column + i, 1, place.Row, isLeftConnected, isRightConnected, schedulableItemFilterViewModel));
                        }
                        dayViewModel.SchedulableItemViewModels.Add(CreatePublicScheduleViewModel(dispatcher, period, publicCalendars, publicCalendarUserSettings, publicSchedule, place.Column + i, 1, place.Row, isLeftConnected, isRightConnected, schedulableItemFilterViewModel));
                    }
                }
            }
        }

        private void AddPublicScheduleToWeekSchedule(DateTime viewStartDate, DateTime viewEndDate, IList<PublicCalendar> publicCalendars, IList<PublicCalendarUserSetting> publicCalendarUserSettings, PublicSchedule publicSchedule)
        {
            AddPublicScheduleToWeekSchedule(Dispatcher, SchedulableItemViewModels, WeekScheduleDayViewModels, viewStartDate, viewEndDate, publicCalendars, publicCalendarUserSettings, publicSchedule, SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// Every user key yields a user view model: the resolved user when found, otherwise one
        /// built from the key alone, so unresolved users still keep their place in the list.
        /// </summary>
        private static WeekScheduleTopicViewModel CreateTopicViewModel(Dispatcher dispatcher, Period period, Topic topic, IList<User> users, int column, int columnSpan, int row, bool isLeftConnected, bool isRightConnected, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            var viewModel = new WeekScheduleTopicViewModel(dispatcher, period, topic, column, columnSpan, row, isLeftConnected, isRightConnected);
            foreach (int userKey in topic.UserKeys)
            {
                User user = users.FirstOrDefault(p => p.Key == userKey);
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
            return viewModel;
        }

        /// <summary>
        /// Same placement rules as the schedule helper, with users resolved per copy by
        /// CreateTopicViewModel.
        /// </summary>
        public static void AddTopicToWeekSchedule(Dispatcher dispatcher, ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels, ObservableCollection<WeekScheduleDayViewModel> weekScheduleDayViewModels, DateTime viewStartDate, DateTime viewEndDate, Topic topic, IList<User> users, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (schedulableItemViewModels == null)
            {
                throw new ArgumentNullException("schedulableItemViewModels");
            }
            if (weekScheduleDayViewModels == null)
            {
                throw new ArgumentNullException("weekScheduleDayViewModels");
            }
            if (topic == null)
            {
                throw new ArgumentNullException("topic");
            }
            if (users == null)
            {
                throw new ArgumentNullException("users");
            }
            IList<Period> periods = topic.ExpandRepeat(viewStartDate, viewEndDate);
            if (periods.Count == 0)
            {
                return;
            }
            foreach (Period period in periods)
            {
                // For recurring topics, occurrences starting at or before the topic's own
                // LocalStartDate are skipped, so only later repeats reach the grid.
                if (topic.Type == TopicType.Recurring && period.StartDate.Value <= topic.LocalStartDate)
                {
                    continue;
                }
                IList<WeekSchedulePlace> places = WeekSchedulePlace.CalculatePlaces(viewStartDate, viewEndDate, period);
                foreach (WeekSchedulePlace place in places)
                {
                    if (!topic.IsAnniversary)
                    {
                        schedulableItemViewModels.Add(CreateTopicViewModel(dispatcher, period, topic, users, place.Column, place.ColumnSpan, place.Row, place.IsLeftConnected, place.IsRightConnected, schedulableItemFilterViewModel));
                    }
                    for (int i = 0; i < place.ColumnSpan; i++)
                    {
                        WeekScheduleDayViewModel dayViewModel = weekScheduleDayViewModels[place.Row * 7 + place.Column + i];
                        bool isLeftConnected = place.IsLeftConnected || i != 0;
                        bool isRightConnected = place.IsRightConnected || i != place.ColumnSpan - 1;
                        if (topic.IsAnniversary)
                        {
                            dayViewModel.AnniversaryItemViewModels.Add(CreateTopicViewModel(dispatcher, period, topic, users, place.Column + i, 1, place.Row, isLeftConnected, isRightConnected, schedulableItemFilterViewModel));
                        }
                        dayViewModel.SchedulableItemViewModels.Add(CreateTopicViewModel(dispatcher, period, topic, users, place.Column + i, 1, place.Row, isLeftConnected, isRightConnected, schedulableItemFilterViewModel));
                    }
                }
            }
        }

        private void AddTopicToWeekSchedule(DateTime viewStartDate, DateTime viewEndDate, Topic topic, IList<User> users)
        {
            AddTopicToWeekSchedule(Dispatcher, SchedulableItemViewModels, WeekScheduleDayViewModels, viewStartDate, viewEndDate, topic, users, SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// A task occupies a single cell, so only a column and row are passed. Only links whose
        /// target is a task with this key are attached.
        /// </summary>
        private static WeekScheduleTaskViewModel CreateTaskViewModel(Dispatcher dispatcher, SyncStateChecker containerSyncStateChecker, IList<FileLink> fileLinks, Task task, int column, int row, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
        {
            var viewModel = new WeekScheduleTaskViewModel(dispatcher, containerSyncStateChecker, task, column, row);
            IEnumerable<FileLink> attachedFileLinks = fileLinks.Where(fileLink => fileLink.Key.Target.Type == FileLinkTargetType.Task && fileLink.Key.Target.Key == task.Key);
            foreach (FileLink fileLink in attachedFileLinks)
            {
                viewModel.AttachedFileLinks.Add(fileLink);
            }
            viewModel.ApplyFilter(schedulableItemFilterViewModel);
            return viewModel;
        }

        public static void AddTaskToWeekSchedule(Dispatcher dispatcher, Period containerPeriod, ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels, ObservableCollection<WeekScheduleDayViewModel> weekScheduleDayViewModels, DateTime viewStartDate, DateTime viewEndDate, IList<FileLink> fileLinks, Task task, SchedulableItemFilterViewModel schedulableItemFilterViewModel = null)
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
            if (weekScheduleDayViewModels == null)
            {
                throw new ArgumentNullException("weekScheduleDayViewModels");
            }
            if (fileLinks == null)
            {
                throw new ArgumentNullException("fileLinks");
            }
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            // A task without a due date is not placed. ApplyAddedOrChangedTask treats removing a
            // due date as removing the task from the grid.
            if (!task.DueDate.HasValue)
            {
                return;
            }
            var containerPeriodOffset = new PeriodOffset(containerPeriod);
            var syncStateChecker = new SyncStateChecker(() => ClientEngine.IsInSyncPeriod(containerPeriodOffset));
            // The one-day window ends at the local due date and starts a day earlier. Only the
            // first place found is used, so a task gets at most one top-level entry and one
            // day-cell copy, never anniversary copies.
            var duePeriod = new Period(true)
            {
                StartDate = task.LocalDueDate.Value.AddDays(-1),
                EndDate = task.LocalDueDate.Value
            };
            IList<WeekSchedulePlace> places = WeekSchedulePlace.CalculatePlaces(viewStartDate, viewEndDate, duePeriod);
            if (places.Any())
            {
                WeekSchedulePlace place = places.First();
                schedulableItemViewModels.Add(CreateTaskViewModel(dispatcher, syncStateChecker, fileLinks, task, place.Column, place.Row, schedulableItemFilterViewModel));
                weekScheduleDayViewModels[place.Row * 7 + place.Column].SchedulableItemViewModels.Add(CreateTaskViewModel(dispatcher, syncStateChecker, fileLinks, task, place.Column, place.Row, schedulableItemFilterViewModel));
            }
        }

        private void AddTaskToWeekSchedule(DateTime viewStartDate, DateTime viewEndDate, IList<FileLink> fileLinks, Task task)
        {
            AddTaskToWeekSchedule(Dispatcher, Period, SchedulableItemViewModels, WeekScheduleDayViewModels, viewStartDate, viewEndDate, fileLinks, task, SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// Fixes Period from the current mode, base date and week settings. LoadAsync calls it
        /// before loading, so later code sees the period of the grid being built.
        /// </summary>
        private void AdjustPeriod()
        {
            Period = GetDisplayedPeriod();
        }

        /// <summary>
        /// A null period, as before the first load, counts as outside the sync period.
        /// </summary>
        public static bool IsInSyncPeriod(Period period)
        {
            if (period == null)
            {
                return false;
            }
            return ClientEngine.IsInSyncPeriod(new PeriodOffset(period));
        }

        /// <summary>
        /// Reads the Period of the last load. Every change handler with isCausedBySync uses it as
        /// its gate, and so does Update when deciding whether a mid-load change forces a reload.
        /// </summary>
        private bool IsInSyncPeriod()
        {
            return IsInSyncPeriod(Period);
        }

        /// <summary>
        /// Spans from the first selected day to the last selected day in grid order, both
        /// inclusive, ignoring gaps between them. It returns null when nothing is selected, and
        /// equal start and end when exactly one day is selected.
        /// </summary>
        public Period GetSelectedUserFriendlyPeriod()
        {
            var selectedPeriod = new Period(true);
            foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
            {
                if (dayViewModel.IsSelected)
                {
                    if (!selectedPeriod.StartDate.HasValue)
                    {
                        selectedPeriod.StartDate = dayViewModel.Date;
                    }
                    else
                    {
                        selectedPeriod.EndDate = dayViewModel.Date;
                    }
                }
            }
            if (!selectedPeriod.StartDate.HasValue)
            {
                return null;
            }
            if (!selectedPeriod.EndDate.HasValue)
            {
                selectedPeriod.EndDate = selectedPeriod.StartDate;
            }
            return selectedPeriod;
        }

        /// <summary>
        /// A date on an unselected day gives a one-day period at exactly that date and time. A date
        /// on a selected day, or one outside the grid, falls back to the whole current selection.
        /// </summary>
        private Period GetRelatedUserFriendlyPeriod(DateTime dateTime)
        {
            if (WeekScheduleDayViewModels.FirstOrDefault(p => !p.IsSelected && p.Date == dateTime.Date) != null)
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
        /// Select-all works only in the normal state and only over the top-level list, so per-day
        /// copies are left to ListScheduleViewModel's handling of that list.
        /// </summary>
        public bool CanSelectAll()
        {
            return IsNormal && ListScheduleViewModel.CanSelectAll(Dispatcher, SchedulableItemViewModels);
        }

        public void SelectAll()
        {
            if (!CanSelectAll())
            {
                return;
            }
            ListScheduleViewModel.SelectAll(Dispatcher, SchedulableItemViewModels);
        }

        public bool CanSelectOrDeselect(SchedulableItemViewModel viewModel, bool selection)
        {
            return ListScheduleViewModel.CanSelectOrDeselect(Dispatcher, viewModel, selection);
        }

        public void SelectOrDeselect(SchedulableItemViewModel viewModel, bool selection)
        {
            if (!CanSelectOrDeselect(viewModel, selection))
            {
                return;
            }
            ListScheduleViewModel.SelectOrDeselect(Dispatcher, viewModel, selection);
        }

        /// <summary>
        /// Adding needs a signed-in identity, a live connection and the normal or empty state.
        /// AddTask reuses the same check.
        /// </summary>
        public bool CanAddSchedule(DateTime? baseDate)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && (IsNormal || IsEmpty);
        }

        /// <summary>
        /// Without a date the schedule editor opens with no period. With a date it opens on the
        /// clicked day or on the current day selection, whichever GetRelatedUserFriendlyPeriod
        /// chooses.
        /// </summary>
        public void AddSchedule(DateTime? baseDate)
        {
            if (!CanAddSchedule(baseDate))
            {
                return;
            }
            if (!baseDate.HasValue)
            {
                App.OpenScheduleEditorWindowAsync((string)null, (IEnumerable<int>)null);
                return;
            }
            Period relatedPeriod = GetRelatedUserFriendlyPeriod(baseDate.Value);
            App.OpenScheduleEditorWindowAsync(relatedPeriod.StartDate.Value, relatedPeriod.EndDate.Value);
        }

        public bool CanAddTask(DateTime? baseDate)
        {
            return CanAddSchedule(baseDate);
        }

        /// <summary>
        /// The date, null or not, is passed straight to the task editor; no day selection is
        /// consulted.
        /// </summary>
        public void AddTask(DateTime? baseDate)
        {
            if (!CanAddTask(baseDate))
            {
                return;
            }
            App.OpenTaskEditorWindowAsync(baseDate);
        }

        /// <summary>
        /// These wrappers add the view-state gate on top of ListScheduleViewModel's own check. The
        /// actions rerun that check, so a command fired during a load or error does nothing.
        /// </summary>
        public bool CanEditIsImportantItem(IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            return ListScheduleViewModel.CanEditIsImportantItem(Dispatcher, targets, isImportant) && (IsNormal || IsEmpty);
        }

        public void EditIsImportantItem(IList<SchedulableItemViewModel> targets, bool? isImportant)
        {
            if (!CanEditIsImportantItem(targets, isImportant))
            {
                return;
            }
            ListScheduleViewModel.EditIsImportantItem(Dispatcher, targets, isImportant);
        }

        public bool CanEditIsCompletedTask(IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            return ListScheduleViewModel.CanEditIsCompletedTask(Dispatcher, targets, isCompleted) && (IsNormal || IsEmpty);
        }

        public void EditIsCompletedTask(IList<SchedulableItemViewModel> targets, bool isCompleted)
        {
            if (!CanEditIsCompletedTask(targets, isCompleted))
            {
                return;
            }
            ListScheduleViewModel.EditIsCompletedTask(Dispatcher, targets, isCompleted);
        }

        public bool CanDeleteItem(IList<SchedulableItemViewModel> targets)
        {
            return ListScheduleViewModel.CanDeleteItem(Dispatcher, targets) && (IsNormal || IsEmpty);
        }

        public void DeleteItem(IList<SchedulableItemViewModel> targets, bool askDelete = true)
        {
            if (!CanDeleteItem(targets))
            {
                return;
            }
            ListScheduleViewModel.DeleteItem(Dispatcher, targets, askDelete);
        }

        /// <summary>
        /// Editing one item requires the normal state, whereas the bulk edits and deletes above
        /// also allow the empty state.
        /// </summary>
        public bool CanEditItem(SchedulableItemViewModel target)
        {
            return IsNormal && ListScheduleViewModel.CanEditItem(Dispatcher, target);
        }

        public void EditItem(SchedulableItemViewModel target)
        {
            if (!CanEditItem(target))
            {
                return;
            }
            ListScheduleViewModel.EditItem(Dispatcher, target);
        }

        /// <summary>
        /// Turns the month grid into day counts before and after baseDate for
        /// ListScheduleViewModel.LoadDataAsync. The after count is the distance to the exclusive
        /// end minus one.
        /// </summary>
        public static void LoadDataAsync(bool isSync, DateTime baseDate, Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            Period displayedPeriod = GetMonthlyDisplayedPeriod(baseDate);
            // The grid edges are at midnight while baseDate may carry a time, so the spans can be
            // fractional. Convert.ToInt32 rounds them to the nearest integer, with halves going to
            // the even neighbour.
            ListScheduleViewModel.LoadDataAsync(isSync, baseDate, Convert.ToInt32((baseDate - displayedPeriod.StartDate.Value).TotalDays), Convert.ToInt32((displayedPeriod.EndDate.Value - baseDate).TotalDays) - 1, false, callback, forceRefresh);
        }

        /// <summary>
        /// Weekly version of the same conversion. Example: a period starting 10 days before
        /// baseDate and ending 25 days after it, exclusive, passes 10 and 24. Here the counts are
        /// whole because the start keeps baseDate's time of day.
        /// </summary>
        public static void LoadDataAsync(bool isSync, DateTime baseDate, int weekCount, int ratioBeforeBase, int ratioAfterBase, Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            Period weeklyPeriod = GetWeeklyPeriod(baseDate, weekCount, ratioBeforeBase, ratioAfterBase);
            ListScheduleViewModel.LoadDataAsync(isSync, baseDate, Convert.ToInt32((baseDate - weeklyPeriod.StartDate.Value).TotalDays), Convert.ToInt32((weeklyPeriod.EndDate.Value - baseDate).TotalDays) - 1, false, callback, forceRefresh);
        }

        /// <summary>
        /// Chooses the monthly or weekly day counts, matching what GetDisplayedPeriod would choose
        /// for the same inputs.
        /// </summary>
        public static void LoadDataAsync(bool isSync, DateTime baseDate, bool isMonthlyMode, int weekCount, int ratioBeforeBase, int ratioAfterBase, Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            if (isMonthlyMode)
            {
                LoadDataAsync(isSync, baseDate, callback, forceRefresh);
                return;
            }
            LoadDataAsync(isSync, baseDate, weekCount, ratioBeforeBase, ratioAfterBase, callback, forceRefresh);
        }

        /// <summary>
        /// Loading needs an identity, a live connection and no load already running, so loads never
        /// overlap.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !IsInProgress;
        }

        /// <summary>
        /// Rebuilds the whole grid. It enters Progress, clears the collections, fixes Period,
        /// fetches data, then on the dispatcher recreates the days and places every item. The
        /// callback receives the outcome, or is handed on to a reload when changes arrived
        /// meanwhile.
        /// </summary>
        public void LoadAsync(Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            if (!CanLoadAsync(forceRefresh))
            {
                // A refused load is still reported, as a failure carrying
                // LoadAsyncNotAvailableException.Empty, so a caller waiting on the callback hears
                // back.
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>(LoadAsyncNotAvailableException.Empty));
                }
                return;
            }
            // Progress must be set before anything else: it makes Update record changes instead of
            // applying them, blocks a second load and disables the gated commands.
            ContentViewState = ContentViewState.Progress;
            isReloadRequiredByInProgressUpdate = false;
            // The clear is queued at Loaded priority rather than run here. The rebuild that the
            // completion queues uses the same priority and is queued later, so the dispatcher runs
            // the clear first.
            BeginInvoke(new Action(() =>
            {
                WeekScheduleDayViewModels.Clear();
                SchedulableItemViewModels.Clear();
            }), DispatcherPriority.Loaded, new object[0]);
            // Period must be fixed before loading, because IsInSyncPeriod below and the rebuild
            // both read it.
            AdjustPeriod();
            LoadDataAsync(IsInSyncPeriod(), BaseDate, IsMonthlyMode, WeekCount, RatioBeforeBase, RatioAfterBase, e =>
            {
                // On failure the error message is shown and the callback gets the failed result,
                // on the dispatcher. The grid stays empty from the earlier clear.
                if (!e.IsSuccess)
                {
                    BeginInvoke(new Action(() =>
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = e.Error.Message;
                        if (callback != null)
                        {
                            callback(e);
                        }
                    }), DispatcherPriority.Loaded, new object[0]);
                    return;
                }
                BeginInvoke(new Action(() =>
                {
                    // The identity may be lost while the data loads. In that case the grid stays
                    // empty, the state becomes Error and the callback gets a failure with the same
                    // message.
                    Identity identity = App.Engine.GetIdentity();
                    if (identity == null)
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = Resources.S_NoIdentity;
                        if (callback != null)
                        {
                            callback(new AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>(new Exception(Resources.S_NoIdentity)));
                        }
                        return;
                    }
                    Period displayedPeriod = Period;
                    // Group names are rebuilt in step with the days, one per Sunday, so the n-th
                    // group name belongs to the n-th row of seven cells.
                    var groupDescription = (WeekScheduleGroupDescription)SchedulableItemCollectionView.GroupDescriptions[0];
                    groupDescription.GroupNames.Clear();
                    // Walks the half-open period one day at a time. Each day keeps the period's
                    // time of day, so IsToday compares only dates, and IsInBaseMonth compares only
                    // the month number.
                    for (DateTime date = displayedPeriod.StartDate.Value; date < displayedPeriod.EndDate.Value; date = date.AddDays(1))
                    {
                        if (date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            groupDescription.AddGroupName(date);
                        }
                        WeekScheduleDayViewModels.Add(new WeekScheduleDayViewModel(Dispatcher, AddScheduleCommand, AddTaskCommand, OpenPrintPreviewWindowCommand)
                        {
                            Date = date,
                            IsToday = date.Date == DateTime.Now.Date,
                            IsInBaseMonth = BaseDate.Month == date.Month
                        });
                        // Each Saturday closes a row. The handler captures that row's seven cells
                        // and its group name and copies overflow counts into the cells, with zero
                        // for any cell the list does not cover. This relies on the period starting
                        // on a Sunday, as both period methods ensure.
                        if (date.DayOfWeek == DayOfWeek.Saturday)
                        {
                            var weekGroupName = (WeekScheduleGroupDescription.GroupName)groupDescription.GroupNames.Last();
                            WeekScheduleDayViewModel[] weekDayViewModels = WeekScheduleDayViewModels.Skip(WeekScheduleDayViewModels.Count - 7).ToArray();
                            weekGroupName.OverflowCountsChanged += (sender, eventArgs) =>
                            {
                                for (int index = 0; index < weekDayViewModels.Length; index++)
                                {
                                    weekDayViewModels[index].OverflowCount = weekGroupName.OverflowCounts != null && weekGroupName.OverflowCounts.Count > index ? weekGroupName.OverflowCounts[index] : 0;
                                }
                            };
                        }
                    }
                    // Items are placed only after every day exists, because placement indexes into
                    // the finished day list. A schedule's user setting and owner are looked up by
                    // key and may be null.
                    foreach (Schedule schedule in e.Result.Schedules)
                    {
                        ScheduleUserSetting scheduleUserSetting = e.Result.ScheduleUserSettings.FirstOrDefault(p => p.ScheduleKey == schedule.Key);
                        User owner = e.Result.Users.FirstOrDefault(p => p.Key == schedule.OwnerKey);
                        AddScheduleToWeekSchedule(displayedPeriod.StartDate.Value, displayedPeriod.EndDate.Value, e.Result.SyncCalendars, e.Result.SyncCalendarUserSettings, e.Result.FileLinks, schedule, scheduleUserSetting, owner);
                    }
                    foreach (PublicSchedule publicSchedule in e.Result.PublicSchedules)
                    {
                        AddPublicScheduleToWeekSchedule(displayedPeriod.StartDate.Value, displayedPeriod.EndDate.Value, e.Result.PublicCalendars, e.Result.PublicCalendarUserSettings, publicSchedule);
                    }
                    foreach (Topic topic in e.Result.Topics)
                    {
                        AddTopicToWeekSchedule(displayedPeriod.StartDate.Value, displayedPeriod.EndDate.Value, topic, e.Result.Users);
                    }
                    foreach (Task task in e.Result.Tasks)
                    {
                        AddTaskToWeekSchedule(displayedPeriod.StartDate.Value, displayedPeriod.EndDate.Value, e.Result.FileLinks, task);
                    }
                    // Leaves each day's anniversary view with no current item, so none starts out
                    // selected after the rebuild.
                    foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
                    {
                        dayViewModel.AnniversaryItemCollectionView.MoveCurrentTo(null);
                    }
                    ContentViewState = ContentViewState.Normal;
                    // If Update saw an in-sync change during this load, the new grid may already
                    // be stale. The whole load runs again, and the caller's callback goes to that
                    // reload instead of being called now.
                    if (isReloadRequiredByInProgressUpdate)
                    {
                        LoadAsync(e3 =>
                        {
                            if (callback != null)
                            {
                                callback(e3);
                            }
                        }, false);
                        return;
                    }
                    // Otherwise, in a later dispatcher pass, each item's UpdateUpdateDate is
                    // called with null, and the caller is told of success right away.
                    BeginInvoke(new Action(() =>
                    {
                        foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
                        {
                            viewModel.UpdateUpdateDate(default(DateTime?));
                        }
                    }), DispatcherPriority.Loaded, new object[0]);
                    if (callback != null)
                    {
                        callback(e);
                    }
                }), DispatcherPriority.Loaded, new object[0]);
            }, forceRefresh);
        }

        public bool CanReset()
        {
            return !IsInProgress;
        }

        /// <summary>
        /// Empties the grid and returns to the initiation state. It is refused during a load, since
        /// the load's own rebuild would refill the collections.
        /// </summary>
        public void Reset()
        {
            if (!CanReset())
            {
                return;
            }
            WeekScheduleDayViewModels.Clear();
            SchedulableItemViewModels.Clear();
            ContentViewState = ContentViewState.Initiation;
        }

        /// <summary>
        /// The print preview needs a completed, non-failed load as well as an identity and
        /// connection.
        /// </summary>
        public bool CanOpenPrintPreviewWindow()
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !IsInitiation && !IsInProgress && !IsError;
        }

        public void OpenPrintPreviewWindow()
        {
            if (!CanOpenPrintPreviewWindow())
            {
                return;
            }
            if (IsMonthlyMode)
            {
                App.OpenPrintPreviewWindowForMonthAsync(BaseDate, SchedulableItemFilterViewModel);
                return;
            }
            App.OpenPrintPreviewWindowForWeekAsync(BaseDate, WeekCount, RatioBeforeBase, RatioAfterBase, SchedulableItemFilterViewModel);
        }

        /// <summary>
        /// Runs only in the normal state. Recomputing IsToday on each call lets the today marker
        /// move to the next day without a reload.
        /// </summary>
        public void ApplyChangedTick()
        {
            if (!IsNormal)
            {
                return;
            }
            SchedulableItemTimer.ApplyCommonOperationPerTick(AllSchedulableViewModels);
            foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
            {
                dayViewModel.IsToday = dayViewModel.Date.Date == DateTime.Now.Date;
            }
        }

        /// <summary>
        /// Derived from the day cells actually built rather than from Period, so it is null before
        /// a load or after Reset, and its end is the day after the last cell. Async handlers
        /// compare it before and after their fetches to notice a reload or navigation in between.
        /// </summary>
        private Period GetViewPeriod()
        {
            if (!WeekScheduleDayViewModels.Any())
            {
                return null;
            }
            return new Period(true)
            {
                StartDate = WeekScheduleDayViewModels.First().Date,
                EndDate = WeekScheduleDayViewModels.Last().Date.AddDays(1)
            };
        }

        /// <summary>
        /// True as soon as any occurrence yields at least one place in the view. An empty list of
        /// periods is never in view.
        /// </summary>
        private bool IsPeriodsInView(Period viewPeriod, IList<Period> periods)
        {
            foreach (Period period in periods)
            {
                if (WeekSchedulePlace.CalculatePlaces(viewPeriod.StartDate.Value, viewPeriod.EndDate.Value, period).Any())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates or removes the copies of one schedule in one collection. The outcome for all
        /// collections is decided by the shared isTheSamePlace flag that the caller passes through
        /// each call.
        /// </summary>
        private void ApplyAddedOrChangedScheduleRaw(ObservableCollection<SchedulableItemViewModel> viewModels, IList<Calendar> calendars, IList<CalendarUserSetting> calendarUserSettings, Schedule schedule, User scheduleOwner, ref bool? isTheSamePlace)
        {
            for (int index = 0; index < viewModels.Count; index++)
            {
                var scheduleViewModel = viewModels[index] as ScheduleViewModel;
                if (scheduleViewModel == null || scheduleViewModel.Key != schedule.Key)
                {
                    continue;
                }
                // Decided once, from the first matching copy in any collection, and carried by ref
                // through every call for one change, so all copies are treated alike. It stays
                // null when no copy exists, which tells the caller to add the schedule fresh.
                if (!isTheSamePlace.HasValue)
                {
                    isTheSamePlace = scheduleViewModel.Schedule.LocalStartDate == schedule.LocalStartDate
                        && scheduleViewModel.Schedule.LocalEndDate == schedule.LocalEndDate
                        && scheduleViewModel.Schedule.IsAllDay == schedule.IsAllDay
                        && DataContractBase.Equals<Repeat>(scheduleViewModel.Schedule.Repeat, schedule.Repeat)
                        && scheduleViewModel.Schedule.IsAnniversary == schedule.IsAnniversary;
                }
                // Equal dates, all-day flag, repeat and anniversary flag mean every place is
                // unchanged. Each copy is then updated in place with its own ActualPeriod, so
                // per-occurrence dates are kept.
                if (isTheSamePlace.Value)
                {
                    scheduleViewModel.Apply(scheduleViewModel.ActualPeriod, schedule);
                    scheduleViewModel.Apply(scheduleOwner);
                    // Calendars the schedule no longer lists are removed, stepping the index back
                    // after each removal so the next entry is not skipped.
                    for (int i = 0; i < scheduleViewModel.CalendarViewModels.Count; i++)
                    {
                        if (!schedule.CalendarKeys.Contains(scheduleViewModel.CalendarViewModels[i].Key))
                        {
                            scheduleViewModel.CalendarViewModels.RemoveAt(i);
                            i--;
                        }
                    }
                    // Each calendar key that resolves is then refreshed in place or added.
                    // Unresolved keys are skipped, so an attached calendar that still appears in
                    // the schedule's calendar keys stays even when it no longer resolves.
                    foreach (int calendarKey in schedule.CalendarKeys)
                    {
                        Calendar calendar = calendars.FirstOrDefault(p => p.Key == calendarKey);
                        if (calendar == null)
                        {
                            continue;
                        }
                        CalendarUserSetting calendarUserSetting = calendarUserSettings.FirstOrDefault(p => p.CalendarKey == calendarKey);
                        CalendarViewModel calendarViewModel = scheduleViewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendarKey);
                        if (calendarViewModel != null)
                        {
                            calendarViewModel.Apply(calendar);
                            calendarViewModel.Apply(calendarUserSetting);
                        }
                        else
                        {
                            scheduleViewModel.CalendarViewModels.Add(new CalendarViewModel(Dispatcher, calendar, calendarUserSetting));
                        }
                    }
                    scheduleViewModel.ApplyFilter(SchedulableItemFilterViewModel);
                }
                else
                {
                    // A changed placement removes every copy, stepping the index back to stay on
                    // the next item. The caller then places the schedule again from scratch.
                    viewModels.RemoveAt(index);
                    index--;
                }
            }
        }

        /// <summary>
        /// Handles added and changed schedules alike. Sync-caused changes are ignored while the
        /// shown period lies outside the sync period.
        /// </summary>
        private void ApplyAddedOrChangedScheduleAsync(Schedule schedule, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            Period viewPeriod = GetViewPeriod();
            if (viewPeriod == null)
            {
                return;
            }
            // A schedule with no occurrence left in the view is handled as a deletion from the
            // grid. Otherwise calendars, calendar settings, the owner and the schedule setting are
            // fetched one after another, and any failed fetch silently abandons the update.
            IList<Period> periods = schedule.ExpandRepeat(viewPeriod.StartDate.Value, viewPeriod.EndDate.Value);
            if (!IsPeriodsInView(viewPeriod, periods))
            {
                ApplyDeletedSchedule(schedule.Key, isCausedBySync);
                return;
            }
            App.Engine.GetSyncCalendarAsync(e =>
            {
                if (!e.IsSuccess)
                {
                    return;
                }
                IList<Calendar> calendars = e.Result;
                App.Engine.GetSyncCalendarUserSettingAsync(e2 =>
                {
                    if (!e2.IsSuccess)
                    {
                        return;
                    }
                    IList<CalendarUserSetting> calendarUserSettings = e2.Result;
                    App.Engine.GetUserByKeyAsync(new int[] { schedule.OwnerKey }, e3 =>
                    {
                        if (!e3.IsSuccess)
                        {
                            return;
                        }
                        User owner = e3.Result.FirstOrDefault(p => p.Key == schedule.OwnerKey);
                        App.Engine.GetScheduleUserSettingAsync(new int[] { schedule.Key }, e4 =>
                        {
                            if (!e4.IsSuccess)
                            {
                                return;
                            }
                            ScheduleUserSetting scheduleUserSetting = e4.Result.FirstOrDefault(p => p.ScheduleKey == schedule.Key);
                            // Back on the dispatcher, the state must still be normal or empty and
                            // the view period unchanged. Otherwise a reload, reset or navigation
                            // happened, and the fetched data no longer fits the grid.
                            BeginInvoke(new Action(() =>
                            {
                                if (!IsNormal && !IsEmpty)
                                {
                                    return;
                                }
                                if (!viewPeriod.Equals(GetViewPeriod()))
                                {
                                    return;
                                }
                                bool? isTheSamePlace = null;
                                ApplyAddedOrChangedScheduleRaw(SchedulableItemViewModels, calendars, calendarUserSettings, schedule, owner, ref isTheSamePlace);
                                foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
                                {
                                    ApplyAddedOrChangedScheduleRaw(dayViewModel.AnniversaryItemViewModels, calendars, calendarUserSettings, schedule, owner, ref isTheSamePlace);
                                    ApplyAddedOrChangedScheduleRaw(dayViewModel.SchedulableItemViewModels, calendars, calendarUserSettings, schedule, owner, ref isTheSamePlace);
                                }
                                // An unchanged placement is fully handled by the in-place update.
                                // Otherwise, whether copies were removed or none existed, file
                                // links are fetched and the schedule is placed anew after the same
                                // two checks.
                                if (isTheSamePlace.HasValue && isTheSamePlace.Value)
                                {
                                    return;
                                }
                                var fileLinkTarget = new FileLinkTarget(true)
                                {
                                    Type = FileLinkTargetType.Schedule,
                                    Key = schedule.Key
                                };
                                App.Engine.GetFileLinkByTargetAsync(new FileLinkTarget[] { fileLinkTarget }, e5 =>
                                {
                                    if (!e5.IsSuccess)
                                    {
                                        return;
                                    }
                                    IList<FileLink> fileLinks = e5.Result;
                                    BeginInvoke(new Action(() =>
                                    {
                                        if (!IsNormal && !IsEmpty)
                                        {
                                            return;
                                        }
                                        if (!viewPeriod.Equals(GetViewPeriod()))
                                        {
                                            return;
                                        }
                                        AddScheduleToWeekSchedule(viewPeriod.StartDate.Value, viewPeriod.EndDate.Value, calendars, calendarUserSettings, fileLinks, schedule, scheduleUserSetting, owner);
                                    }), DispatcherPriority.Loaded, new object[0]);
                                }, false);
                            }), DispatcherPriority.Loaded, new object[0]);
                        }, false);
                    }, false);
                }, false);
            }, false);
        }

        /// <summary>
        /// Applies the setting to every copy of the matching schedule and reapplies the filter to
        /// each. Other item types are skipped by the type test.
        /// </summary>
        private void ApplyChangedScheduleUserSetting(ScheduleUserSetting scheduleUserSetting, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                var scheduleViewModel = viewModel as ScheduleViewModel;
                if (scheduleViewModel != null && scheduleViewModel.Key == scheduleUserSetting.ScheduleKey)
                {
                    scheduleViewModel.Apply(scheduleUserSetting);
                    scheduleViewModel.ApplyFilter(SchedulableItemFilterViewModel);
                }
            }
        }

        /// <summary>
        /// Removes every schedule view model with this key, stepping the index back after each
        /// removal so adjacent matches are all caught.
        /// </summary>
        private static void ApplyDeletedScheduleRaw(ObservableCollection<SchedulableItemViewModel> viewModels, int scheduleKey)
        {
            for (int index = 0; index < viewModels.Count; index++)
            {
                var scheduleViewModel = viewModels[index] as ScheduleViewModel;
                if (scheduleViewModel != null && scheduleViewModel.Key == scheduleKey)
                {
                    viewModels.RemoveAt(index);
                    index--;
                }
            }
        }

        private void ApplyDeletedSchedule(int scheduleKey, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            ApplyDeletedScheduleRaw(SchedulableItemViewModels, scheduleKey);
            foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
            {
                ApplyDeletedScheduleRaw(dayViewModel.AnniversaryItemViewModels, scheduleKey);
                ApplyDeletedScheduleRaw(dayViewModel.SchedulableItemViewModels, scheduleKey);
            }
        }

        /// <summary>
        /// Only schedules that already list this calendar are touched. Each gets the new calendar
        /// data and a fresh filter pass.
        /// </summary>
        private void ApplyChangedCalendar(Calendar calendar, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                var scheduleViewModel = viewModel as ScheduleViewModel;
                if (scheduleViewModel == null)
                {
                    continue;
                }
                CalendarViewModel calendarViewModel = scheduleViewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendar.Key);
                if (calendarViewModel != null)
                {
                    calendarViewModel.Apply(calendar);
                    scheduleViewModel.ApplyFilter(SchedulableItemFilterViewModel);
                }
            }
        }

        private void ApplyChangedCalendarUserSetting(CalendarUserSetting calendarUserSetting, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                var scheduleViewModel = viewModel as ScheduleViewModel;
                if (scheduleViewModel == null)
                {
                    continue;
                }
                CalendarViewModel calendarViewModel = scheduleViewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendarUserSetting.CalendarKey);
                if (calendarViewModel != null)
                {
                    calendarViewModel.Apply(calendarUserSetting);
                    scheduleViewModel.ApplyFilter(SchedulableItemFilterViewModel);
                }
            }
        }

        /// <summary>
        /// Removes the calendar from each schedule that lists it and refilters that schedule. The
        /// schedule itself stays on the grid.
        /// </summary>
        private void ApplyDeletedCalendar(int calendarKey, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                var scheduleViewModel = viewModel as ScheduleViewModel;
                if (scheduleViewModel == null)
                {
                    continue;
                }
                CalendarViewModel calendarViewModel = scheduleViewModel.CalendarViewModels.FirstOrDefault(p => p.Key == calendarKey);
                if (calendarViewModel != null)
                {
                    scheduleViewModel.CalendarViewModels.Remove(calendarViewModel);
                    scheduleViewModel.ApplyFilter(SchedulableItemFilterViewModel);
                }
            }
        }

        /// <summary>
        /// Topics are only added here: a topic with no occurrence in view is removed instead, and
        /// nothing updates topic copies in place. The users for its keys are fetched first, and the
        /// placement is dropped if the state or view period changed meanwhile.
        /// </summary>
        private void ApplyAddedTopicAsync(Topic topic, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            Period viewPeriod = GetViewPeriod();
            if (viewPeriod == null)
            {
                return;
            }
            IList<Period> periods = topic.ExpandRepeat(viewPeriod.StartDate.Value, viewPeriod.EndDate.Value);
            if (!IsPeriodsInView(viewPeriod, periods))
            {
                ApplyDeletedTopic(topic, isCausedBySync);
                return;
            }
            App.Engine.GetUserByKeyAsync(topic.UserKeys, e =>
            {
                if (!e.IsSuccess)
                {
                    return;
                }
                IList<User> users = e.Result;
                BeginInvoke(new Action(() =>
                {
                    if (!IsNormal && !IsEmpty)
                    {
                        return;
                    }
                    if (!viewPeriod.Equals(GetViewPeriod()))
                    {
                        return;
                    }
                    AddTopicToWeekSchedule(viewPeriod.StartDate.Value, viewPeriod.EndDate.Value, topic, users);
                }), DispatcherPriority.Loaded, new object[0]);
            }, false);
        }

        /// <summary>
        /// Matches by Topic.Equals on the whole topic rather than by a key, so only copies whose
        /// topic compares equal are removed.
        /// </summary>
        private void ApplyDeletedTopicRaw(ObservableCollection<SchedulableItemViewModel> viewModels, Topic topic)
        {
            for (int index = 0; index < viewModels.Count; index++)
            {
                var topicViewModel = viewModels[index] as TopicViewModel;
                if (topicViewModel != null && topicViewModel.Topic.Equals(topic))
                {
                    viewModels.RemoveAt(index);
                    index--;
                }
            }
        }

        private void ApplyDeletedTopic(Topic topic, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            ApplyDeletedTopicRaw(SchedulableItemViewModels, topic);
            foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
            {
                ApplyDeletedTopicRaw(dayViewModel.AnniversaryItemViewModels, topic);
                ApplyDeletedTopicRaw(dayViewModel.SchedulableItemViewModels, topic);
            }
        }

        /// <summary>
        /// Returns true when a copy in this collection with the same user-friendly due date was
        /// updated in place. A copy whose due date moved is removed and false is returned at once,
        /// so later copies in the same collection are not examined.
        /// </summary>
        private bool ApplyAddedOrChangedTaskRaw(ObservableCollection<SchedulableItemViewModel> viewModels, Task task)
        {
            DateTime userFriendlyDueDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate).Value;
            for (int index = 0; index < viewModels.Count; index++)
            {
                var taskViewModel = viewModels[index] as TaskViewModel;
                if (taskViewModel != null && taskViewModel.Key == task.Key)
                {
                    if (taskViewModel.UserFriendlyDueDate.Value == userFriendlyDueDate)
                    {
                        taskViewModel.Apply(task);
                        taskViewModel.ApplyFilter(SchedulableItemFilterViewModel);
                        return true;
                    }
                    viewModels.RemoveAt(index);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing a due date, or moving it out of view, removes the task from the grid.
        /// Sync-caused changes outside the sync period are ignored.
        /// </summary>
        private void ApplyAddedOrChangedTask(Task task, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            if (!task.DueDate.HasValue)
            {
                ApplyDeletedTask(task.Key, isCausedBySync);
                return;
            }
            Period viewPeriod = GetViewPeriod();
            if (viewPeriod == null)
            {
                return;
            }
            // This window starts at the user-friendly due date and lasts one day. It only decides
            // whether the task is in view; AddTaskToWeekSchedule works out the cell from its own
            // window.
            var duePeriod = new Period(true);
            duePeriod.StartDate = RawTask.GetLocalUserFriendlyDueDate(task.LocalDueDate).Value;
            duePeriod.EndDate = duePeriod.StartDate.Value.AddDays(1);
            if (!IsPeriodsInView(viewPeriod, new Period[] { duePeriod }))
            {
                ApplyDeletedTask(task.Key, isCausedBySync);
                return;
            }
            // Each Raw call comes before the OR, so every collection is visited even after an
            // earlier copy has been updated.
            bool isApplied = ApplyAddedOrChangedTaskRaw(SchedulableItemViewModels, task);
            foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
            {
                isApplied = ApplyAddedOrChangedTaskRaw(dayViewModel.AnniversaryItemViewModels, task) || isApplied;
                isApplied = ApplyAddedOrChangedTaskRaw(dayViewModel.SchedulableItemViewModels, task) || isApplied;
            }
            // Any in-place update counts as enough. Only when none happened are the task's file
            // links fetched, and the task is placed again if the state and view period are
            // unchanged.
            if (isApplied)
            {
                return;
            }
            var fileLinkTarget = new FileLinkTarget(true)
            {
                Type = FileLinkTargetType.Task,
                Key = task.Key
            };
            App.Engine.GetFileLinkByTargetAsync(new FileLinkTarget[] { fileLinkTarget }, e =>
            {
                if (!e.IsSuccess)
                {
                    return;
                }
                IList<FileLink> fileLinks = e.Result;
                BeginInvoke(new Action(() =>
                {
                    if (!IsNormal && !IsEmpty)
                    {
                        return;
                    }
                    if (!viewPeriod.Equals(GetViewPeriod()))
                    {
                        return;
                    }
                    AddTaskToWeekSchedule(viewPeriod.StartDate.Value, viewPeriod.EndDate.Value, fileLinks, task);
                }), DispatcherPriority.Loaded, new object[0]);
            }, false);
        }

        /// <summary>
        /// Removes only the first task view model with this key in the collection, then stops.
        /// </summary>
        private void ApplyDeletedTaskRaw(ObservableCollection<SchedulableItemViewModel> viewModels, int taskKey)
        {
            for (int index = 0; index < viewModels.Count; index++)
            {
                var taskViewModel = viewModels[index] as TaskViewModel;
                if (taskViewModel != null && taskViewModel.Key == taskKey)
                {
                    viewModels.RemoveAt(index);
                    return;
                }
            }
        }

        private void ApplyDeletedTask(int taskKey, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            ApplyDeletedTaskRaw(SchedulableItemViewModels, taskKey);
            foreach (WeekScheduleDayViewModel dayViewModel in WeekScheduleDayViewModels)
            {
                ApplyDeletedTaskRaw(dayViewModel.AnniversaryItemViewModels, taskKey);
                ApplyDeletedTaskRaw(dayViewModel.SchedulableItemViewModels, taskKey);
            }
        }

        /// <summary>
        /// Recomputes the delete permission for every schedule copy from the new identity. Public
        /// schedules, topics and tasks are left as they are.
        /// </summary>
        private void ApplyChangedIdentity()
        {
            Identity identity = App.Engine.GetIdentity();
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                var scheduleViewModel = viewModel as WeekScheduleScheduleViewModel;
                if (scheduleViewModel != null)
                {
                    scheduleViewModel.IsDeleteAvailable = Authorizer.CanDeleteSchedule(identity, scheduleViewModel.Schedule);
                }
            }
        }

        /// <summary>
        /// Pushes the new default colours into schedules, topics and tasks. Items of any other type
        /// are skipped.
        /// </summary>
        private void ApplyChangedDefaultColorConfig(DefaultColorConfig defaultColorConfig)
        {
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                if (viewModel is ScheduleViewModel)
                {
                    ((ScheduleViewModel)viewModel).Apply(defaultColorConfig);
                }
                else if (viewModel is TopicViewModel)
                {
                    ((TopicViewModel)viewModel).Apply(defaultColorConfig);
                }
                else if (viewModel is TaskViewModel)
                {
                    ((TaskViewModel)viewModel).Apply(defaultColorConfig);
                }
            }
        }

        /// <summary>
        /// Searches each collection separately, because each day holds its own copies.
        /// FileLinkContainerHelper picks the container matching the link's target in that
        /// collection, if any.
        /// </summary>
        private void ApplyAddedOrChangedFileLink(FileLink fileLink, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            foreach (IList<SchedulableItemViewModel> viewModels in AllSchedulableItemViewModelCollections)
            {
                IFileLinkContainer container = FileLinkContainerHelper.FindFileLinkContainer(viewModels, fileLink.Key.Target);
                if (container != null)
                {
                    FileLinkContainerHelper.ApplyAddedOrChangedFileLink(container, fileLink);
                }
            }
        }

        private void ApplyDeletedFileLink(FileLinkKey fileLinkKey, bool isCausedBySync)
        {
            if (!IsInSyncPeriod() && isCausedBySync)
            {
                return;
            }
            foreach (IList<SchedulableItemViewModel> viewModels in AllSchedulableItemViewModelCollections)
            {
                IFileLinkContainer container = FileLinkContainerHelper.FindFileLinkContainer(viewModels, fileLinkKey.Target);
                if (container != null)
                {
                    FileLinkContainerHelper.ApplyDeletedFileLink(container, fileLinkKey);
                }
            }
        }

        /// <summary>
        /// No target is given here, so every file-link container in every collection is passed the
        /// file info key.
        /// </summary>
        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            foreach (SchedulableItemViewModel viewModel in AllSchedulableViewModels)
            {
                var container = viewModel as IFileLinkContainer;
                if (container != null)
                {
                    FileLinkContainerHelper.ApplyDeletedFileLinkByFileInfoKey(container, fileInfoKey);
                }
            }
        }

        /// <summary>
        /// Empties the whole link list of the container matching the target in each collection.
        /// </summary>
        private void ApplyDeletedFileLinkByTarget(FileLinkTarget fileLinkTarget)
        {
            foreach (IList<SchedulableItemViewModel> viewModels in AllSchedulableItemViewModelCollections)
            {
                IFileLinkContainer container = FileLinkContainerHelper.FindFileLinkContainer(viewModels, fileLinkTarget);
                if (container != null)
                {
                    container.FileLinks.Clear();
                }
            }
        }

        /// <summary>
        /// The base class handles the state first. All further handling is queued to the dispatcher
        /// at Loaded priority, so the collections are changed only on that thread.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);
            // Only tagged changes and identity states, and the listed colour and file-link
            // tags, get through. Everything else has nothing to update in this view.
            if (stateType != StateType.Tagged
                && stateType != StateType.Identity
                && tagType != TagType.DefaultColorConfigChanged
                && tagType != TagType.FileLinkAdded
                && tagType != TagType.FileLinkChanged
                && tagType != TagType.FileLinkDeleted
                && tagType != TagType.FileLinkDeletedByFileInfoKey
                && tagType != TagType.FileLinkDeletedByTarget)
            {
                return;
            }
            BeginInvoke(new Action(() =>
            {
                // Nothing is applied during a load, because the grid is about to be rebuilt. An
                // in-sync change marks the load for a rerun, and out-of-sync changes are dropped.
                if (IsInProgress)
                {
                    if (IsInSyncPeriod())
                    {
                        isReloadRequiredByInProgressUpdate = true;
                    }
                    return;
                }
                if (!IsNormal && !IsEmpty)
                {
                    return;
                }
                // Each tag type is cast to its matching tag class. Added and changed schedules
                // share one path, as do added and changed tasks and added and changed file links.
                if (tagType == TagType.ScheduleAdded)
                {
                    var scheduleAddedTag = (ScheduleAddedTag)tag;
                    ApplyAddedOrChangedScheduleAsync(scheduleAddedTag.Target, scheduleAddedTag.IsSync);
                    return;
                }
                if (tagType == TagType.ScheduleChanged)
                {
                    var scheduleChangedTag = (ScheduleChangedTag)tag;
                    ApplyAddedOrChangedScheduleAsync(scheduleChangedTag.Target, scheduleChangedTag.IsSync);
                    return;
                }
                if (tagType == TagType.ScheduleUserSettingChanged)
                {
                    var scheduleUserSettingChangedTag = (ScheduleUserSettingChangedTag)tag;
                    ApplyChangedScheduleUserSetting(scheduleUserSettingChangedTag.Target, scheduleUserSettingChangedTag.IsSync);
                    return;
                }
                if (tagType == TagType.ScheduleDeleted)
                {
                    var scheduleDeletedTag = (ScheduleDeletedTag)tag;
                    ApplyDeletedSchedule(scheduleDeletedTag.Key, scheduleDeletedTag.IsSync);
                    return;
                }
                if (tagType == TagType.CalendarChanged)
                {
                    var calendarChangedTag = (CalendarChangedTag)tag;
                    ApplyChangedCalendar(calendarChangedTag.Target, calendarChangedTag.IsSync);
                    return;
                }
                if (tagType == TagType.CalendarUserSettingChanged)
                {
                    var calendarUserSettingChangedTag = (CalendarUserSettingChangedTag)tag;
                    ApplyChangedCalendarUserSetting(calendarUserSettingChangedTag.Target, calendarUserSettingChangedTag.IsSync);
                    return;
                }
                if (tagType == TagType.CalendarDeleted)
                {
                    var calendarDeletedTag = (CalendarDeletedTag)tag;
                    ApplyDeletedCalendar(calendarDeletedTag.Key, calendarDeletedTag.IsSync);
                    return;
                }
                if (tagType == TagType.TopicAdded)
                {
                    var topicAddedTag = (TopicAddedTag)tag;
                    ApplyAddedTopicAsync(topicAddedTag.Target, topicAddedTag.IsSync);
                    return;
                }
                if (tagType == TagType.TopicDeleted)
                {
                    var topicDeletedTag = (TopicDeletedTag)tag;
                    ApplyDeletedTopic(topicDeletedTag.Key, topicDeletedTag.IsSync);
                    return;
                }
                if (tagType == TagType.TaskAdded)
                {
                    var taskAddedTag = (TaskAddedTag)tag;
                    ApplyAddedOrChangedTask(taskAddedTag.Target, taskAddedTag.IsSync);
                    return;
                }
                if (tagType == TagType.TaskChanged)
                {
                    var taskChangedTag = (TaskChangedTag)tag;
                    ApplyAddedOrChangedTask(taskChangedTag.Target, taskChangedTag.IsSync);
                    return;
                }
                if (tagType == TagType.TaskDeleted)
                {
                    var taskDeletedTag = (TaskDeletedTag)tag;
                    ApplyDeletedTask(taskDeletedTag.Key, taskDeletedTag.IsSync);
                    return;
                }
                // Identity is tested after the tag branches, so an identity state whose tag
                // matches one of them takes that tag's branch instead.
                if (stateType == StateType.Identity)
                {
                    ApplyChangedIdentity();
                    return;
                }
                // This branch has no return, but the file-link checks below cannot match the same
                // tag type, so nothing further runs for a colour change.
                if (tagType == TagType.DefaultColorConfigChanged)
                {
                    var defaultColorConfigChangedTag = (DefaultColorConfigChangedTag)tag;
                    ApplyChangedDefaultColorConfig(defaultColorConfigChangedTag.Target);
                }
                if (tagType == TagType.FileLinkAdded)
                {
                    var fileLinkAddedTag = (FileLinkAddedTag)tag;
                    ApplyAddedOrChangedFileLink(fileLinkAddedTag.Target, fileLinkAddedTag.IsSync);
                    return;
                }
                if (tagType == TagType.FileLinkChanged)
                {
                    var fileLinkChangedTag = (FileLinkChangedTag)tag;
                    ApplyAddedOrChangedFileLink(fileLinkChangedTag.Target, fileLinkChangedTag.IsSync);
                    return;
                }
                if (tagType == TagType.FileLinkDeleted)
                {
                    var fileLinkDeletedTag = (FileLinkDeletedTag)tag;
                    ApplyDeletedFileLink(fileLinkDeletedTag.Key, fileLinkDeletedTag.IsSync);
                    return;
                }
                if (tagType == TagType.FileLinkDeletedByFileInfoKey)
                {
                    var fileLinkDeletedByFileInfoKeyTag = (FileLinkDeletedByFileInfoKeyTag)tag;
                    ApplyDeletedFileLinkByFileInfoKey(fileLinkDeletedByFileInfoKeyTag.FileInfoKey);
                    return;
                }
                if (tagType == TagType.FileLinkDeletedByTarget)
                {
                    var fileLinkDeletedByTargetTag = (FileLinkDeletedByTargetTag)tag;
                    ApplyDeletedFileLinkByTarget(fileLinkDeletedByTargetTag.Target);
                }
            }), DispatcherPriority.Loaded, new object[0]);
        }
    }
}
