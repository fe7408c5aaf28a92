/*
 * Runs a schedule window that shows a day, week, month or list view (the list in a list or tile
 * layout) around a base date, and keeps that choice across sessions. Outside initialization,
 * changing the view mode, day or week count, list layout or base date queues a delayed reload and
 * recomputes Period and PeriodText from the cached display configuration. LoadAsync runs three
 * asynchronous steps in order: it fetches the display configuration, then loads the shared filter,
 * then resets the inactive child view models and configures and loads the active one. A timer tick
 * sets the refresh mode, moves the view to the new day at midnight and passes the tick to the
 * shown child view model. Update reacts to engine notifications by refreshing the connection flag
 * and reloading when the display configuration or the filter changes. Persist and Recover
 * round-trip the settings as a serialized PersistedData, and Recover sits between BeginInit and
 * EndInit so that its setters trigger no reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.ServiceModel;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;

using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using System.Runtime.Serialization;

namespace Weldefen.Coolendar2.ViewModels {
    public class ScheduleWindowViewModel : RefreshableWindowViewModel, IPersistableViewModel, ILoadInitializableViewModel, ISupportInitialize {
        #region Constant 클래스 형식 필드
        public static readonly double TabWidth;
        #endregion

        #region Constant/Readonly 클래스 형식 필드
        // View Mode
        public static readonly int[] DayCounts;
        /// <summary>
        /// The static constructor fills these with the day counts 1 to 7 and the week counts 1 to
        /// 4; the DayCount and WeekCount setters do not check their values against these arrays.
        /// </summary>
        public static readonly int[] WeekCounts;
        #endregion

        /// <summary>
        /// Serialized form of the window settings: a null BaseDate stands for whatever day it is at
        /// recovery, and the filter state is kept as its own persisted string.
        /// </summary>
        [DataContract]
        private class PersistedData : DataContractBase, IEquatable<PersistedData> {
            #region Constant 클래스 형식 필드
            /// <summary>
            /// These defaults apply when createDefault is true, which is also the fallback Recover
            /// uses when parsing fails.
            /// </summary>
            public const ScheduleWindowViewMode DefaultViewMode = ScheduleWindowViewMode.Week;
            public const int DefaultDayCount = 1;
            public const int DefaultWeekCount = 2;
            public const ScheduleWindowListViewMode DefaultListViewMode = ScheduleWindowListViewMode.List;
            public const string DefaultPersistedSchedulableItemFilterViewModel = null;
            #endregion


            #region 생성자
            public PersistedData()
                : this(false) {
            }

            /// <summary>
            /// With createDefault false the properties keep their type defaults (counts of 0, enum
            /// zero values, null strings); only true applies the Default constants.
            /// </summary>
            public PersistedData(Boolean createDefault)
                : base(createDefault) {
                if (createDefault) {
                    ViewMode = DefaultViewMode;
                    DayCount = DefaultDayCount;
                    WeekCount = DefaultWeekCount;

                    ListViewMode = DefaultListViewMode;

                    // Null makes Recover start the view on the current day rather than on a stored
                    // date.
                    BaseDate = null;
                    PersistedSchedulableItemFilterViewModel = DefaultPersistedSchedulableItemFilterViewModel;
                }
            }

            /// <summary>
            /// Makes a copy through Import, so a null argument throws ArgumentNullException.
            /// </summary>
            public PersistedData(PersistedData objectToImport) {
                Import(objectToImport);
            }
            #endregion

            #region 속성
            [DataMember]
            public ScheduleWindowViewMode ViewMode { get; set; }

            [DataMember]
            public int DayCount { get; set; }

            [DataMember]
            public int WeekCount { get; set; }

            [DataMember]
            public ScheduleWindowListViewMode ListViewMode { get; set; }

            [DataMember]
            public DateTime? BaseDate { get; set; }

            [DataMember]
            public string PersistedSchedulableItemFilterViewModel { get; set; }
            #endregion

            #region 메서드
            #region 공용 메서드
            /// <summary>
            /// A blank or whitespace-only filter string becomes null, so blank and absent filters
            /// compare equal in Equals and take the same -8 branch in GetHashCode.
            /// </summary>
            public override void Normalize() {
                base.Normalize();

                if (String.IsNullOrWhiteSpace(PersistedSchedulableItemFilterViewModel))
                    PersistedSchedulableItemFilterViewModel = null;
            }

            /// <summary>
            /// Calls base.Import before copying the six members, so the base state is copied as
            /// well as every member compared in Equals.
            /// </summary>
            public void Import(PersistedData objectToImport) {
                if (objectToImport == null)
                    throw new ArgumentNullException("objectToImport");

                base.Import(objectToImport);

                ViewMode = objectToImport.ViewMode;
                DayCount = objectToImport.DayCount;
                WeekCount = objectToImport.WeekCount;
                ListViewMode = objectToImport.ListViewMode;
                BaseDate = objectToImport.BaseDate;
                PersistedSchedulableItemFilterViewModel = objectToImport.PersistedSchedulableItemFilterViewModel;
            }
            #endregion

            #region 공용 상속 개체 메서드
            public override int GetHashCode() {
                // Hashes a subset of the fields that Equals compares, so equal objects always get
                // equal hashes. Example with the defaults DayCount 1, WeekCount 2 and a null
                // filter: 1 ^ 2 = 3, and 3 ^ -8 = -5.
                return DayCount ^ WeekCount ^ (PersistedSchedulableItemFilterViewModel == null ? -8 : PersistedSchedulableItemFilterViewModel.GetHashCode());
            }

            public override Boolean Equals(Object obj) {
                return Equals(obj as PersistedData);
            }
            #endregion

            #region 공용 인터페이스 메서드
            /// <summary>
            /// Two null BaseDates compare equal and a null against a value does not; the filter
            /// strings compare by value.
            /// </summary>
            public Boolean Equals(PersistedData other) {
                if (other == null)
                    return false;

                return
                    base.Equals(other) &&
                    ViewMode == other.ViewMode &&
                    DayCount == other.DayCount &&
                    WeekCount == other.WeekCount &&
                    ListViewMode == other.ListViewMode &&
                    BaseDate == other.BaseDate &&
                    PersistedSchedulableItemFilterViewModel == other.PersistedSchedulableItemFilterViewModel;
            }
            #endregion
            #endregion
        }

        #region Static/Constant 클래스 형식 필드
        /// <summary>
        /// These names are raised together whenever ViewMode changes, so that the derived
        /// Is...ViewMode bindings refresh. Each entry must match a property name exactly.
        /// </summary>
        private static string[] affectedPropertiesOfViewMode = new string[] {
            "ViewMode", "IsDayViewMode", "IsWeekViewMode", "IsMonthViewMode", "IsWeekOrMonthViewMode", "IsListViewMode",
        };

        /// <summary>
        /// These names are raised when ListViewMode changes, so that both layout flags refresh.
        /// </summary>
        private static string[] affectedPropertiesOfListViewMode = new string[] {
            "ListViewMode", "IsListListViewMode", "IsTileListViewMode",
        };
        #endregion


        #region 클래스 생성자
        static ScheduleWindowViewModel() {
            DayCounts = new int[] { 1, 2, 3, 4, 5, 6, 7 };
            WeekCounts = new int[] { 1, 2, 3, 4 };

            ListViewModes = new ScheduleWindowListViewMode[] { ScheduleWindowListViewMode.List, ScheduleWindowListViewMode.Tile };

            // The resource must hold a number that Double.Parse accepts under the current culture.
            // Otherwise the static constructor throws, and the type then fails with
            // TypeInitializationException on first use.
            TabWidth = Double.Parse(Properties.Resources.ScheduleWindow_Constant_TabWidth);
        }
        #endregion


        #region Field
        /// <summary>
        /// Started in the constructor. Its ticks drive timer_Tick for as long as the instance
        /// lives.
        /// </summary>
        private SchedulableItemTimer timer;

        /// <summary>
        /// Counter rather than flag, so nested BeginInit/EndInit pairs keep IsInInitialization true
        /// until the outermost EndInit.
        /// </summary>
        private int initializationCount;
        /// <summary>
        /// Created lazily by ReloadDelayedAction and reused, so every setter that queues a reload
        /// goes through this one instance.
        /// </summary>
        private DelayedAction reloadDelayedAction;

        // ViewMode
        private ScheduleWindowViewMode viewMode = ScheduleWindowViewMode.Week;
        /// <summary>
        /// These start values match the PersistedData defaults, so an instance that is never
        /// recovered opens in week view over two weeks of today.
        /// </summary>
        private int dayCount = PersistedData.DefaultDayCount;
        private int weekCount = PersistedData.DefaultWeekCount;
        /// <summary>
        /// Taken at construction time. If the window stays open past midnight, timer_Tick moves it
        /// forward.
        /// </summary>
        private DateTime baseDate = DateTime.Now.Date;

        // ListViewMode
        private ScheduleWindowListViewMode listViewMode = ScheduleWindowListViewMode.List;
        /// <summary>
        /// Assigned in the static constructor: the two list layouts, List and Tile.
        /// </summary>
        public static readonly ScheduleWindowListViewMode[] ListViewModes;

        private Boolean isConnected;

        /// <summary>
        /// Set by timer_Tick from IsInSyncPeriod, and also by the IsAutomaticRefreshMode and
        /// IsNormalRefreshMode setters.
        /// </summary>
        private RefreshMode refreshMode;

        private Period period;
        private String periodText;

        private SchedulableItemFilterButtonViewModel schedulableItemFilterButtonViewModel;
        private WeekScheduleViewModel weekScheduleViewModel;
        private ListScheduleViewModel listScheduleListViewModel;
        private ListScheduleViewModel listScheduleTileViewModel;

        /// <summary>
        /// Today's date as it was when BaseDate last changed. timer_Tick compares the two to tell
        /// whether the user was looking at "today" and should follow the date rollover.
        /// </summary>
        private DateTime todayWhenBaseDateSet = DateTime.Now.Date;
        #endregion


        #region 생성자
        /// <summary>
        /// The timer starts ticking at once, before Recover or any load. timer_Tick ignores ticks
        /// until the base state reports IsNormal.
        /// </summary>
        public ScheduleWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher) {
            timer = new SchedulableItemTimer(dispatcher);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
        #endregion


        #region ISupportInitialize 인터페이스 메서드
        public void BeginInit() {
            initializationCount++;
        }

        /// <summary>
        /// Only lowers the counter. Nothing reloads here, so after Recover a load still has to be
        /// started, for example through InitializeLoadAsync.
        /// </summary>
        public void EndInit() {
            initializationCount--;
        }
        #endregion


        #region 공용 속성
        public Boolean IsInInitialization { get { return initializationCount > 0; } }

        private DelayedAction ReloadDelayedAction {
            get {
                if (reloadDelayedAction == null)
                    reloadDelayedAction = new DelayedAction(() => { LoadAsync(); }, DispatcherPriority.Loaded, Dispatcher, 100);

                return reloadDelayedAction;
            }
        }
        #endregion

        #region 상태 정보 속성
        public Boolean IsConnected {
            get { return isConnected; }
            private set { SetProperty(ref isConnected, value, "IsConnected"); }
        }

        public RefreshMode RefreshMode {
            get { return refreshMode; }
            // Raising the two derived names keeps the radio-style bindings in step with the enum.
            private set { SetProperty(ref refreshMode, value, "RefreshMode", "IsAutomaticRefreshMode", "IsNormalRefreshMode"); }
        }

        /// <summary>
        /// Each tick sets the refresh mode, follows the date rollover and then passes the tick only
        /// to the child view model of the shown view.
        /// </summary>
        private void timer_Tick(Object sender, EventArgs e) {
            // While initiating, loading or in error, ticks are dropped entirely, including the
            // rollover check.
            if (!IsNormal)
                return;

            // In Day view Period is null, so IsInSyncPeriod returns false and the mode is always
            // Normal.
            RefreshMode = IsInSyncPeriod() ? RefreshMode.Automatic : RefreshMode.Normal;

            var currentDateTime = DateTime.Now;
            var today = currentDateTime.Date;

            // Follows midnight only if the view was on today. Example: BaseDate set to day D while
            // today was D; at the first tick on D+1, today differs and BaseDate still equals D, so
            // BaseDate becomes D+1. If the user had moved to another date, BaseDate no longer
            // equals the stored today and nothing changes.
            if (today != todayWhenBaseDateSet && BaseDate == todayWhenBaseDateSet)
                BaseDate = today;

            // Day view has no child view model to notify. An unknown mode throws inside the tick
            // handler.
            switch (ViewMode) {
                case ScheduleWindowViewMode.Day:
                    // Do nothing.
                    break;

                case ScheduleWindowViewMode.Week:
                case ScheduleWindowViewMode.Month:
                    WeekScheduleViewModel.ApplyChangedTick();
                    break;

                case ScheduleWindowViewMode.List:
                    switch (ListViewMode) {
                        case ScheduleWindowListViewMode.List:
                            ListScheduleListViewModel.ApplyChangedTick();
                            break;

                        case ScheduleWindowListViewMode.Tile:
                            ListScheduleTileViewModel.ApplyChangedTick();
                            break;

                        default:
                            throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ListViewMode", ListViewMode));
                    }
                    break;

                default:
                    throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ViewMode", ViewMode));
            }
        }

        public Boolean IsAutomaticRefreshMode {
            get { return refreshMode == RefreshMode.Automatic; }
            // Setting false leaves the mode as it is, so only the radio button that becomes
            // checked changes the state.
            set { RefreshMode = value ? RefreshMode.Automatic : RefreshMode; }
        }

        public Boolean IsNormalRefreshMode {
            get { return refreshMode == RefreshMode.Normal; }
            set { RefreshMode = value ? RefreshMode.Normal : RefreshMode; }
        }
        #endregion

        #region ViewMode 속성
        public ScheduleWindowViewMode ViewMode {
            get { return viewMode; }
            set {
                // SetProperty's result gates the work, so assigning the current mode again neither
                // reloads nor recomputes the period.
                if (SetProperty(ref viewMode, value, affectedPropertiesOfViewMode) && !IsInInitialization) {
                    // 초기화 중이 아니라면 UI 처럼 갱신하고, 데이터는 메모리에 있는 걸 활용
                    ReloadDelayedAction.OverrideNRun();

                    AdjustPeriod();
                }
            }
        }
        public Boolean IsDayViewMode {
            get { return viewMode == ScheduleWindowViewMode.Day; }
            // Same pattern as the other mode flags: true selects Day, false is ignored. Unchecking
            // one radio never clears the mode; checking another does.
            set { ViewMode = value ? ScheduleWindowViewMode.Day : ViewMode; }
        }
        public Boolean IsWeekViewMode {
            get { return viewMode == ScheduleWindowViewMode.Week; }
            set { ViewMode = value ? ScheduleWindowViewMode.Week : ViewMode; }
        }
        public Boolean IsMonthViewMode {
            get { return viewMode == ScheduleWindowViewMode.Month; }
            set { ViewMode = value ? ScheduleWindowViewMode.Month : ViewMode; }
        }
        /// <summary>
        /// Read-only. Its change notification comes from affectedPropertiesOfViewMode when ViewMode
        /// changes.
        /// </summary>
        public Boolean IsWeekOrMonthViewMode {
            get { return IsWeekViewMode || IsMonthViewMode; }
        }
        public Boolean IsListViewMode {
            get { return viewMode == ScheduleWindowViewMode.List; }
            set { ViewMode = value ? ScheduleWindowViewMode.List : ViewMode; }
        }

        public int DayCount {
            get { return dayCount; }
            set {
                // A changed day count also switches to Day view. If the mode was different, the
                // ViewMode setter queues the reload and adjusts the period first, and the two
                // calls below then run again.
                if (SetProperty(ref dayCount, value, "DayCount") && !IsInInitialization) {
                    IsDayViewMode = true;

                    // 초기화 중이 아니라면 UI 처럼 갱신하고, 데이터는 메모리에 있는 걸 활용
                    ReloadDelayedAction.OverrideNRun();

                    AdjustPeriod();
                }
            }
        }
        public int WeekCount {
            get { return weekCount; }
            set {
                if (SetProperty(ref weekCount, value, "WeekCount") && !IsInInitialization) {
                    // A changed week count switches to Week view, with the same double reload and
                    // adjust as DayCount when the mode changes.
                    IsWeekViewMode = true;

                    // 초기화 중이 아니라면 UI 처럼 갱신하고, 데이터는 메모리에 있는 걸 활용
                    ReloadDelayedAction.OverrideNRun();

                    AdjustPeriod();
                }
            }
        }
        #endregion

        #region ListViewMode 속성
        public ScheduleWindowListViewMode ListViewMode {
            get { return listViewMode; }
            set {
                // A changed layout also switches to List view, so picking a layout from another
                // view jumps straight into the list.
                if (SetProperty(ref listViewMode, value, affectedPropertiesOfListViewMode) && !IsInInitialization) {
                    IsListViewMode = true;

                    // 초기화 중이 아니라면 UI 처럼 갱신하고, 데이터는 메모리에 있는 걸 활용
                    ReloadDelayedAction.OverrideNRun();

                    AdjustPeriod();
                }
            }
        }
        public Boolean IsListListViewMode {
            get { return listViewMode == ScheduleWindowListViewMode.List; }
            set { ListViewMode = value ? ScheduleWindowListViewMode.List : ListViewMode; }
        }
        public Boolean IsTileListViewMode {
            get { return listViewMode == ScheduleWindowListViewMode.Tile; }
            set { ListViewMode = value ? ScheduleWindowListViewMode.Tile : ListViewMode; }
        }
        #endregion

        #region Base 날짜 속성
        public DateTime BaseDate {
            get { return baseDate; }
            set {
                // The stored today is updated on every actual change, even during initialization,
                // so a date restored by Recover also counts for the midnight check.
                if (SetProperty(ref baseDate, value, "BaseDate")) {
                    todayWhenBaseDateSet = DateTime.Today;

                    if (!IsInInitialization) {
                        // 초기화 중이 아니라면 UI 처럼 갱신하고, 데이터는 메모리에 있는 걸 활용
                        ReloadDelayedAction.OverrideNRun();

                        AdjustPeriod();
                    }
                }
            }
        }
        #endregion

        #region Period 정보 속성
        public Period Period {
            get { return period; }
            // Null in Day view or when no display configuration is cached. IsInSyncPeriod then
            // returns false.
            private set { SetProperty(ref period, value, "Period"); }
        }

        public String PeriodText {
            get { return periodText; }
            private set { SetProperty(ref periodText, value, "PeriodText"); }
        }
        #endregion

        #region 속성
        /// <summary>
        /// Created lazily. Its SchedulableItemFilterViewModel is the one instance that all three
        /// schedule view models and Persist/Recover share.
        /// </summary>
        public SchedulableItemFilterButtonViewModel SchedulableItemFilterButtonViewModel {
            get {
                if (schedulableItemFilterButtonViewModel == null)
                    schedulableItemFilterButtonViewModel = new SchedulableItemFilterButtonViewModel(Dispatcher);

                return schedulableItemFilterButtonViewModel;
            }
        }

        public WeekScheduleViewModel WeekScheduleViewModel {
            get {
                if (weekScheduleViewModel == null) {
                    weekScheduleViewModel = new WeekScheduleViewModel(Dispatcher);
                    // Sharing the filter instance means a filter change applies to the week, list
                    // and tile views alike.
                    weekScheduleViewModel.SchedulableItemFilterViewModel = SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel;
                }

                return weekScheduleViewModel;
            }
        }

        public ListScheduleViewModel ListScheduleListViewModel {
            get {
                if (listScheduleListViewModel == null) {
                    listScheduleListViewModel = new ListScheduleViewModel(Dispatcher);
                    listScheduleListViewModel.SchedulableItemFilterViewModel = SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel;
                    // Only the list layout selects its first item after loading. The tile layout
                    // leaves the selection as it is.
                    listScheduleListViewModel.IsFirstItemSelectionRequiredWhenLoaded = true;
                }

                return listScheduleListViewModel;
            }
        }

        public ListScheduleViewModel ListScheduleTileViewModel {
            get {
                if (listScheduleTileViewModel == null) {
                    listScheduleTileViewModel = new ListScheduleViewModel(Dispatcher);
                    listScheduleTileViewModel.SchedulableItemFilterViewModel = SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel;
                }

                return listScheduleTileViewModel;
            }
        }
        #endregion


        #region 커맨드
        private DelegateCommand openScheduleEditorWindowCommand;
        /// <summary>
        /// The command's can-execute uses the same identity, connection and in-progress check that
        /// also gates the move commands.
        /// </summary>
        public ICommand OpenScheduleEditorWindowCommand {
            get {
                if (openScheduleEditorWindowCommand == null)
                    openScheduleEditorWindowCommand = new DelegateCommand(OpenScheduleEditorWindow, CanOpenScheduleEditorWindow);

                return openScheduleEditorWindowCommand;
            }
        }


        private DelegateCommand openPrintPreviewWindowCommand;
        public ICommand OpenPrintPreviewWindowCommand {
            get {
                if (openPrintPreviewWindowCommand == null)
                    openPrintPreviewWindowCommand = new DelegateCommand(OpenPrintPreviewWindow, CanOpenPrintPreviewWindow);

                return openPrintPreviewWindowCommand;
            }
        }


        private DelegateCommand viewDailyCommand;
        public ICommand ViewDailyCommand {
            get {
                if (viewDailyCommand == null) {
                    // Each view command is enabled only while CanLoadAsync holds, so the view
                    // cannot be switched while any child view model cannot load or reset.
                    viewDailyCommand = new DelegateCommand(
                        () => { IsDayViewMode = true; },
                        () => { return CanLoadAsync(); }
                        );
                }

                return viewDailyCommand;
            }
        }

        private DelegateCommand viewWeeklyCommand;
        public ICommand ViewWeeklyCommand {
            get {
                if (viewWeeklyCommand == null) {
                    viewWeeklyCommand = new DelegateCommand(
                        () => { IsWeekViewMode = true; },
                        () => { return CanLoadAsync(); }
                        );
                }

                return viewWeeklyCommand;
            }
        }

        private DelegateCommand viewMonthlyCommand;
        public ICommand ViewMonthlyCommand {
            get {
                if (viewMonthlyCommand == null) {
                    viewMonthlyCommand = new DelegateCommand(
                        () => { IsMonthViewMode = true; },
                        () => { return CanLoadAsync(); }
                        );
                }

                return viewMonthlyCommand;
            }
        }

        private DelegateCommand viewListCommand;
        public ICommand ViewListCommand {
            get {
                if (viewListCommand == null) {
                    viewListCommand = new DelegateCommand(
                        () => { IsListViewMode = true; },
                        () => { return CanLoadAsync(); }
                        );
                }

                return viewListCommand;
            }
        }


        private DelegateCommand movePreviousCommand;
        public ICommand MovePreviousCommand {
            get {
                if (movePreviousCommand == null) {
                    // The lambda drops nothing here: MovePreviousAsync returns void and performs
                    // the move at once.
                    movePreviousCommand = new DelegateCommand(
                        () => { MovePreviousAsync(); },
                        CanMovePrevious
                        );
                }

                return movePreviousCommand;
            }
        }

        private DelegateCommand moveNextCommand;
        public ICommand MoveNextCommand {
            get {
                if (moveNextCommand == null) {
                    moveNextCommand = new DelegateCommand(
                        () => { MoveNextAsync(); },
                        CanMoveNext
                        );
                }

                return moveNextCommand;
            }
        }

        private DelegateCommand moveToTodayCommand;
        public ICommand MoveToTodayCommand {
            get {
                if (moveToTodayCommand == null) {
                    // Passed as a method group because MoveToTodayAsync already matches the action
                    // signature.
                    moveToTodayCommand = new DelegateCommand(
                        MoveToTodayAsync,
                        CanMoveToToday
                        );
                }

                return moveToTodayCommand;
            }
        }
        #endregion


        #region 헬퍼 메서드
        #region 공용 메서드
        /// <summary>
        /// Computes Period and PeriodText for the current mode from the cached display
        /// configuration. With nothing cached, both are cleared.
        /// </summary>
        private void AdjustPeriod() {
            var displayConfig = App.Engine.GetCachedDataDisplayConfig();
            if (displayConfig == null) {
                Period = null;
                PeriodText = null;

                return;
            }

            switch (ViewMode) {
                case ScheduleWindowViewMode.Day:
                    Period = null;
                    // Day view has no date span, so Period stays null and the text is the literal
                    // "N/A".
                    PeriodText = "N/A";

                    break;

                case ScheduleWindowViewMode.Week:
                    // Week uses BaseDate, WeekCount and the before/after ratios from the
                    // configuration, not the ratios last loaded into the week view model.
                    Period = WeekScheduleViewModel.GetWeeklyPeriod(BaseDate, WeekCount, displayConfig.RatioBeforeBase, displayConfig.RatioAfterBase);
                    PeriodText = WeekScheduleViewModel.GetWeeklyPeriodText(BaseDate, WeekCount, displayConfig.RatioBeforeBase, displayConfig.RatioAfterBase);

                    break;

                case ScheduleWindowViewMode.Month:
                    // Month depends only on BaseDate. WeekCount and the ratios play no part.
                    Period = WeekScheduleViewModel.GetMonthlyDisplayedPeriod(BaseDate);
                    PeriodText = WeekScheduleViewModel.GetMonthlyPeriodText(BaseDate);

                    break;

                case ScheduleWindowViewMode.List:
                    switch (ListViewMode) {
                        case ScheduleWindowListViewMode.List:
                        case ScheduleWindowListViewMode.Tile:
                            // Both list layouts share one period, built from the configured day
                            // counts before and after the base date.
                            Period = ListScheduleViewModel.GetPeriod(BaseDate, displayConfig.DayCountBeforeBaseDate, displayConfig.DayCountAfterBaseDate);
                            PeriodText = ListScheduleViewModel.GetPeriodText(BaseDate, displayConfig.DayCountBeforeBaseDate, displayConfig.DayCountAfterBaseDate);

                            break;

                        default:
                            throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ListViewMode", ListViewMode));
                    }

                    break;

                default:
                    throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ViewMode", ViewMode));
            }
        }
        #endregion

        /// <summary>
        /// Wraps Period in a PeriodOffset for the engine's sync-period check. A null Period returns
        /// false.
        /// </summary>
        private Boolean IsInSyncPeriod() {
            if (Period == null)
                return false;

            return ClientEngine.IsInSyncPeriod(new PeriodOffset(Period));
        }

        /// <summary>
        /// Requires a signed-in identity, a live connection and no load in progress. The move,
        /// move-to-today and load checks all build on this.
        /// </summary>
        public Boolean CanOpenScheduleEditorWindow() {
            return
                App.Engine.GetIdentity() != null &&
                App.Engine.ConnectionInfo.IsConnected &&
                !IsInProgress;
        }

        public void OpenScheduleEditorWindow() {
            if (!CanOpenScheduleEditorWindow())
                return;

            // Opens the editor with no schedule name, that is, for a new schedule.
            App.OpenScheduleEditorWindowAsync(/* scheduleName */ (String)null, null);
        }

        /// <summary>
        /// Print preview is also blocked while the view is initiating or in error, not only while a
        /// load is in progress, and in Day mode, which has no print.
        /// </summary>
        public Boolean CanOpenPrintPreviewWindow() {
            // Day mode is rejected first, which makes the Day case in OpenPrintPreviewWindow
            // unreachable through the guard.
            return
                !IsDayViewMode &&
                App.Engine.GetIdentity() != null &&
                App.Engine.ConnectionInfo.IsConnected &&
                !IsInitiation && !IsInProgress && !IsError;
        }

        public void OpenPrintPreviewWindow() {
            if (!CanOpenPrintPreviewWindow())
                return;

            switch (ViewMode) {
                case ScheduleWindowViewMode.Week:
                    // Week printing takes the ratios the week view model last loaded, so the
                    // preview matches what is on screen even if the configuration has changed
                    // since.
                    App.OpenPrintPreviewWindowForWeekAsync(BaseDate, WeekCount, WeekScheduleViewModel.RatioBeforeBase, WeekScheduleViewModel.RatioAfterBase, SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel);

                    break;

                case ScheduleWindowViewMode.Month:
                    App.OpenPrintPreviewWindowForMonthAsync(BaseDate, SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel);

                    break;

                case ScheduleWindowViewMode.List:
                    // The day counts of the layout that is shown (only that one is loaded).
                    var shownListViewModel = IsTileListViewMode ? ListScheduleTileViewModel : ListScheduleListViewModel;
                    App.OpenPrintPreviewWindowForListAsync(BaseDate, shownListViewModel.DayCountBeforeBaseDate, shownListViewModel.DayCountAfterBaseDate, SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel);

                    break;

                default:
                    // Reached only for a mode outside Week, Month and List. Day is already
                    // filtered out by the guard above.
                    throw new ArgumentException(String.Format("The {0} \"{1}\" is not supported.", "ViewMode", viewMode));
            }
        }

        /// <summary>
        /// Moves BaseDate one step in the list view. A list view model that is still initiating has
        /// no loaded day counts yet, so the date stays put.
        /// </summary>
        private void AdjustBaseDateForMoveForListScheduleViewModel(DataDisplayConfig displayConfig, ListScheduleViewModel listScheduleViewModel, Boolean isNext) {
            if (!listScheduleViewModel.IsInitiation) {
                // DayCountForMove from the configuration wins when set. Otherwise one full span is
                // used: with 3 days before and 3 after the step is 3 + 3 + 1 = 7 days.
                var dayCount = displayConfig != null && displayConfig.DayCountForMove != null ? displayConfig.DayCountForMove.Value : listScheduleViewModel.DayCountBeforeBaseDate + listScheduleViewModel.DayCountAfterBaseDate + 1;
                BaseDate = BaseDate.AddDays(isNext ? dayCount : -dayCount);
            }
        }

        /// <summary>
        /// Each branch sets BaseDate, and its setter queues the reload and recomputes the period.
        /// No separate load call is needed here.
        /// </summary>
        private void AdjustBaseDateForMove(Boolean isNext) {
            var displayConfig = App.Engine.GetCachedDataDisplayConfig();

            switch (ViewMode) {
                case ScheduleWindowViewMode.Day:
                    // Example with no DayCountForMove configured and DayCount 3: moving back
                    // subtracts 3 days.
                    var dayCount = displayConfig != null && displayConfig.DayCountForMove != null ? displayConfig.DayCountForMove.Value : this.DayCount;
                    BaseDate = BaseDate.AddDays(isNext ? dayCount : -dayCount);

                    break;

                case ScheduleWindowViewMode.Week:
                    // Weeks become days. With no WeekCountForMove and WeekCount 2, moving forward
                    // adds 14 days.
                    var daysToMove = displayConfig != null && displayConfig.WeekCountForMove != null ? displayConfig.WeekCountForMove.Value * 7 : this.WeekCount * 7;
                    BaseDate = BaseDate.AddDays(isNext ? daysToMove : -daysToMove);

                    break;

                case ScheduleWindowViewMode.Month:
                    // AddMonths clamps to the last day of the target month. For example, the 31st
                    // moved forward into a 30-day month lands on the 30th.
                    BaseDate = BaseDate.AddMonths(isNext ? 1 : -1);

                    break;

                case ScheduleWindowViewMode.List:
                    switch (ListViewMode) {
                        case ScheduleWindowListViewMode.List:
                            AdjustBaseDateForMoveForListScheduleViewModel(displayConfig, ListScheduleListViewModel, isNext);

                            break;

                        case ScheduleWindowListViewMode.Tile:
                            AdjustBaseDateForMoveForListScheduleViewModel(displayConfig, ListScheduleTileViewModel, isNext);

                            break;

                        default:
                            throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ListViewMode", ListViewMode));
                    }

                    break;

                default:
                    throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ViewMode", ViewMode));
            }
        }

        public Boolean CanMovePrevious() {
            return CanOpenScheduleEditorWindow();
        }

        /// <summary>
        /// Runs synchronously despite its name. The data refresh happens later through the delayed
        /// reload that the BaseDate setter queues.
        /// </summary>
        public void MovePreviousAsync() {
            if (!CanMovePrevious())
                return;

            AdjustBaseDateForMove(false);
        }

        public Boolean CanMoveNext() {
            return CanMovePrevious();
        }

        public void MoveNextAsync() {
            if (!CanMoveNext())
                return;

            AdjustBaseDateForMove(true);
        }

        public Boolean CanMoveToToday() {
            return CanMovePrevious();
        }

        public void MoveToTodayAsync() {
            if (!CanMoveToToday())
                return;

            // If the view already shows today, the user gets an info message and BaseDate is left
            // alone, so no reload is queued.
            if (BaseDate == DateTime.Now.Date) {
                UIHelper.ShowInfo(Properties.Resources.S_AlreadyToday);
                return;
            }

            BaseDate = DateTime.Now.Date;
        }
        #endregion


        #region ILoadableWindowViewModel 인터페이스 메서드
        #region Load 관련 메서드
        /// <summary>
        /// Going through the properties creates all three child view models if they do not exist
        /// yet. Each one must be able to both load and reset, because LoadAsync resets the inactive
        /// ones.
        /// </summary>
        public Boolean CanLoadAsync(Boolean forceRefresh = false) {
            return
                CanOpenScheduleEditorWindow() &&
                WeekScheduleViewModel.CanLoadAsync(forceRefresh) &&
                WeekScheduleViewModel.CanReset() &&
                ListScheduleListViewModel.CanLoadAsync(forceRefresh) &&
                ListScheduleListViewModel.CanReset() &&
                ListScheduleTileViewModel.CanLoadAsync(forceRefresh) &&
                ListScheduleTileViewModel.CanReset();
        }

        /// <summary>
        /// For an intermediate step: a failure sets Error and the message and returns false, so the
        /// caller stops the chain. Success leaves the state at Progress because more steps follow.
        /// </summary>
        private Boolean CheckAsyncResult(AsyncEndedEventArgs e) {
            if (!e.IsSuccess) {
                ContentViewState = ContentViewState.Error;
                ErrorMessage = e.Error.Message;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Callback for the final child load. Only here does the view go from Progress back to
        /// Normal, or to Error with the child's message.
        /// </summary>
        private void CheckLastAsyncResult(AsyncEndedEventArgs e) {
            // Nested 이므로 BeginInvoke 해야 합니다. 그렇지 않으면, Resuest 가 비동기로 되지 않고, Service 으로부터 결과를 받을 때까지 UI 가 Blocking 됩니다.
            // Line invoke, same thread 라면, 비동기 Request 되지 않고 동기 Request 될 뿐입니다.
            // 동기 Request 될 때, blocking 을 피하기 위해서는 application 수준으로 스레드를 분리하든가, 아니면 ThreadPool 을 사용해야 합니다.
            BeginInvoke(() => {
                if (!e.IsSuccess) {
                    ContentViewState = ContentViewState.Error;
                    ErrorMessage = e.Error.Message;
                }
                else {
                    ContentViewState = ContentViewState.Normal;
                }
            });
        }

        /// <summary>
        /// The steps nest so that each starts only after the previous one has succeeded and been
        /// marshalled back through BeginInvoke. A failure at any step ends the chain in Error
        /// state.
        /// </summary>
        public void LoadAsync(Boolean forceRefresh = false) {
            if (!CanLoadAsync(forceRefresh))
                return;

            // Progress makes CanOpenScheduleEditorWindow false, and with it CanLoadAsync, so a
            // second load cannot start until this one ends in Normal or Error.
            ContentViewState = ContentViewState.Progress;

            App.Engine.GetDataDisplayConfigAsync(e => {
                BeginInvoke(() => {
                    if (!CheckAsyncResult(e))
                        return;

                    // Recomputes Period once the configuration request has succeeded, before the
                    // filter load.
                    AdjustPeriod();

                    // The configuration from this result, not the cache, supplies the ratios and
                    // day counts handed to the child view models below.
                    var displayConfig = e.Result;

                    SchedulableItemFilterButtonViewModel.LoadAsync(e2 => {
                        BeginInvoke(() => {
                            if (!CheckAsyncResult(e2))
                                return;

                            // Day view loads no child data, so the chain ends here and the state
                            // is set to Normal directly.
                            if (IsDayViewMode) {
                                WeekScheduleViewModel.Reset();
                                ListScheduleListViewModel.Reset();
                                ListScheduleTileViewModel.Reset();

                                ContentViewState = ContentViewState.Normal;
                            }
                            else if (IsWeekViewMode || IsMonthViewMode) {
                                ListScheduleListViewModel.Reset();
                                ListScheduleTileViewModel.Reset();

                                // The field is used directly here. It cannot be null because
                                // CanLoadAsync at the top already created it through the property.
                                weekScheduleViewModel.IsMonthlyMode = IsMonthViewMode;

                                // The base date and week count are copied before LoadAsync, so the
                                // child loads exactly the span this view shows.
                                weekScheduleViewModel.BaseDate = BaseDate;
                                weekScheduleViewModel.WeekCount = WeekCount;

                                weekScheduleViewModel.RatioBeforeBase = displayConfig.RatioBeforeBase;
                                weekScheduleViewModel.RatioAfterBase = displayConfig.RatioAfterBase;

                                weekScheduleViewModel.LoadAsync(CheckLastAsyncResult, forceRefresh);
                            }
                            else if (IsListViewMode) {
                                // Only the shown layout is configured and loaded. The other layout
                                // is reset so it holds no data.
                                WeekScheduleViewModel.Reset();

                                switch (ListViewMode) {
                                    case ScheduleWindowListViewMode.List:
                                        ListScheduleTileViewModel.Reset();

                                        ListScheduleListViewModel.BaseDate = BaseDate;

                                        ListScheduleListViewModel.DayCountBeforeBaseDate = displayConfig.DayCountBeforeBaseDate;
                                        ListScheduleListViewModel.DayCountAfterBaseDate = displayConfig.DayCountAfterBaseDate;

                                        ListScheduleListViewModel.LoadAsync(CheckLastAsyncResult, forceRefresh);

                                        break;

                                    case ScheduleWindowListViewMode.Tile:
                                        ListScheduleListViewModel.Reset();

                                        ListScheduleTileViewModel.BaseDate = BaseDate;

                                        ListScheduleTileViewModel.DayCountBeforeBaseDate = displayConfig.DayCountBeforeBaseDate;
                                        ListScheduleTileViewModel.DayCountAfterBaseDate = displayConfig.DayCountAfterBaseDate;

                                        ListScheduleTileViewModel.LoadAsync(CheckLastAsyncResult, forceRefresh);

                                        break;

                                    default:
                                        throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ListViewMode", ListViewMode));
                                }
                            }
                            else {
                                // Fallback for a mode outside the four known ones: every child is
                                // cleared and the view ends in Normal.
                                WeekScheduleViewModel.Reset();
                                ListScheduleListViewModel.Reset();
                                ListScheduleTileViewModel.Reset();

                                ContentViewState = ContentViewState.Normal;
                            }
                        });
                    }, forceRefresh);
                });
            }, forceRefresh);
        }

        /// <summary>
        /// A user refresh is a forced load, with forceRefresh passed down to every step.
        /// </summary>
        public override void Refresh() {
            LoadAsync(true);
        }
        #endregion

        #region ILoadInitializableViewModel 인터페이스 메서드
        /// <summary>
        /// Loads only while the view is still initiating, so repeated calls after the first load do
        /// nothing.
        /// </summary>
        public void InitializeLoadAsync() {
            if (!IsInitiation)
                return;

            LoadAsync();
        }
        #endregion
        #endregion

        #region IPersistableViewModel 인터페이스 메서드
        /// <summary>
        /// Starts from the defaults, then overwrites every member with the current state and
        /// serializes it.
        /// </summary>
        public String Persist() {
            var persistedData = new PersistedData(true);

            persistedData.ViewMode = ViewMode;
            persistedData.DayCount = DayCount;
            persistedData.WeekCount = WeekCount;
            persistedData.ListViewMode = ListViewMode;
            // Today is stored as null. Example: saved while viewing day D, which was today, and
            // recovered on D+2, the view opens on D+2 rather than D.
            persistedData.BaseDate = BaseDate == DateTime.Now.Date ? (DateTime?)null : BaseDate;

            // The filter state is saved as a string nested inside this object, and Recover hands
            // it back the same way.
            persistedData.PersistedSchedulableItemFilterViewModel = SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel.Persist();

            return persistedData.Serialize();
        }

        public void Recover(String persistedData) {
            PersistedData persistedDataObject = null;
            // Any parse failure falls back to the defaults, so Recover never throws for a
            // malformed input string.
            try {
                // 대상 자료가 null 또는 xml 형식이 아닐 때
                persistedDataObject = DataContractBase.Parse<PersistedData>(persistedData);
            }
            catch {
                // 복구 실패 시 기본 값을 설정.
                persistedDataObject = new PersistedData(true);
            }

            // During initialization the setters below only store values and raise notifications.
            // No reload is queued and no period is computed.
            BeginInit();

            ViewMode = persistedDataObject.ViewMode;
            DayCount = persistedDataObject.DayCount;
            WeekCount = persistedDataObject.WeekCount;
            ListViewMode = persistedDataObject.ListViewMode;
            // A null date means the view was on today when saved, so it starts on the current day.
            BaseDate = persistedDataObject.BaseDate ?? DateTime.Now.Date;

            SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel.Recover(persistedDataObject.PersistedSchedulableItemFilterViewModel);

            EndInit();
        }
        #endregion


        #region ClientEngine event access method
        private void ApplyChangedConnection() {
            IsConnected = App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// Filters the engine notifications before doing anything. Only display-configuration
        /// changes, filter changes and connection state changes matter here.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, Object tag) {
            base.Update(stateType, tagType, tag);

            // Every other combination returns, so unrelated tag changes cost no dispatcher round
            // trip.
            if (tagType != TagType.DataDisplayConfig && tagType != TagType.SchedulableItemFilterRelated && stateType != StateType.Connection)
                return;

            // Nested 이므로 BeginInvoke 해야 합니다. 그렇지 않으면, Resuest 가 비동기로 되지 않고, Service 으로부터 결과를 받을 때까지 UI 가 Blocking 됩니다.
            // Line invoke, same thread 라면, 비동기 Request 되지 않고 동기 Request 될 뿐입니다.
            // 동기 Request 될 때, blocking 을 피하기 위해서는 application 수준으로 스레드를 분리하든가, 아니면 ThreadPool 을 사용해야 합니다.
            BeginInvoke(() => {
                // The connection flag is updated before the IsNormal check, so it stays current
                // even during a load or while an error is shown.
                if (stateType == StateType.Connection)
                    ApplyChangedConnection();

                if (!IsNormal)
                    return;

                if (tagType == TagType.DataDisplayConfig) {
                    var changedTag = (DataDisplayConfigChangedTag)tag;

                    // Reloads only when the change affects the shown view: Month ignores the
                    // configuration; Week and List compare the new values with those last loaded.
                    switch (viewMode) {
                        case ScheduleWindowViewMode.Month:
                            break;

                        case ScheduleWindowViewMode.Week:
                            // Week reloads only when WeekCount is not 1 and a ratio differs from
                            // the loaded one. With one week, ratio changes are ignored.
                            if (WeekCount != 1 && (changedTag.Target.RatioBeforeBase != WeekScheduleViewModel.RatioBeforeBase || changedTag.Target.RatioAfterBase != WeekScheduleViewModel.RatioAfterBase))
                                LoadAsync();

                            break;

                        case ScheduleWindowViewMode.List:
                            switch (ListViewMode) {
                                case ScheduleWindowListViewMode.List:
                                    // The new day counts are compared with those the list layout
                                    // last loaded. Equal values mean the shown data is still
                                    // current.
                                    if (changedTag.Target.DayCountBeforeBaseDate != ListScheduleListViewModel.DayCountBeforeBaseDate || changedTag.Target.DayCountAfterBaseDate != ListScheduleListViewModel.DayCountAfterBaseDate)
                                        LoadAsync();

                                    break;

                                case ScheduleWindowListViewMode.Tile:
                                    if (changedTag.Target.DayCountBeforeBaseDate != ListScheduleTileViewModel.DayCountBeforeBaseDate || changedTag.Target.DayCountAfterBaseDate != ListScheduleTileViewModel.DayCountAfterBaseDate)
                                        LoadAsync();

                                    break;

                                default:
                                    throw new InvalidOperationException(String.Format("The {0} '{1}' is not known.", "ListViewMode", ListViewMode));
                            }
                            break;

                        default:
                            // Reached for Day view and any other mode, which always reload on a
                            // configuration change.
                            LoadAsync();

                            break;
                    }
                }

                if (tagType == TagType.SchedulableItemFilterRelated) {
                    // A filter change always reloads, whatever the view, because all child view
                    // models share the filter instance.
                    LoadAsync();
                }
            });
        }

        /// <summary>
        /// The parameterless overload only refreshes the connection flag, marshalled the same way
        /// as the tagged overload.
        /// </summary>
        protected override void Update() {
            base.Update();

            // Nested 이므로 BeginInvoke 해야 합니다. 그렇지 않으면, Resuest 가 비동기로 되지 않고, Service 으로부터 결과를 받을 때까지 UI 가 Blocking 됩니다.
            // Line invoke, same thread 라면, 비동기 Request 되지 않고 동기 Request 될 뿐입니다.
            // 동기 Request 될 때, blocking 을 피하기 위해서는 application 수준으로 스레드를 분리하든가, 아니면 ThreadPool 을 사용해야 합니다.
            BeginInvoke(() => {
                ApplyChangedConnection();
            });
        }
        #endregion
    }
}
