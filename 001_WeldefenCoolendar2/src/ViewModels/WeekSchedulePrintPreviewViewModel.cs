/*
 * Holds the settings for printing a weekly or monthly schedule and loads the items to print.
 * AdjustPeriod turns the settings into Period and PeriodText through static helpers of
 * WeekScheduleViewModel. LoadAsync calls it first, then requests the data for that period. On the
 * dispatcher it rebuilds the lazily created WeekSchedulePrintViewModel: one day model per date, a
 * week group name at each Sunday, and every schedule, public schedule, topic and task added
 * through the matching WeekScheduleViewModel helper. Every outcome, refusal included, is reported
 * through the optional callback.
 */
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi;
using Weldefen.CoolendarCommonApi.DataContracts;
using System;
using System.Linq;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 주간일정 인쇄 미리보기 / 주간 일정 인쇄 시 설정을 위한 ViewModel입니다.
    /// </summary>
    public class WeekSchedulePrintPreviewViewModel : PrintPreviewViewModel
    {
        public WeekSchedulePrintPreviewViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Overrides the base orientation with a constant, so week previews always print in
        /// landscape.
        /// </summary>
        public override PrintOrientation PrintOrientation { get { return PrintOrientation.Landscape; } }

        #region BaseDate
        /// <summary>
        /// Set when the instance is created, so it defaults to the current date and time.
        /// </summary>
        private DateTime baseDate = DateTime.Now;

        /// <summary>
        /// 주간 일정 인쇄의 기준 일자를 나타냅니다.
        /// </summary>
        public DateTime BaseDate
        {
            get { return baseDate; }
            set { SetProperty(ref baseDate, value, "BaseDate"); }
        }
        #endregion BaseDate

        #region IsMonthlyMode
        private bool isMonthlyMode;

        /// <summary>
        /// 인쇄 모드가 월간 모드인지 나타냅니다.
        /// </summary>
        public bool IsMonthlyMode
        {
            get { return isMonthlyMode; }
            set { SetProperty(ref isMonthlyMode, value, "IsMonthlyMode"); }
        }
        #endregion IsMonthlyMode

        #region WeekCount
        /// <summary>
        /// AdjustPeriod uses WeekCount and both ratios only outside monthly mode, but LoadAsync
        /// passes them to the data load in both modes.
        /// </summary>
        private int weekCount = 1;

        /// <summary>
        /// 인쇄 모드가 월간 모드가 아닐 때, 몇 주 분량을 출력할 것인지를 나타냅니다.
        /// </summary>
        public int WeekCount
        {
            get { return weekCount; }
            set { SetProperty(ref weekCount, value, "WeekCount"); }
        }
        #endregion WeekCount

        #region RatioBeforeBase
        private int ratioBeforeBase = 1;
        /// <summary>
        /// 인쇄 모드가 월간 모드가 아닐 경우, baseDate 기준 주간을 시작으로 이전 주간에 대한 분량 비율을 나타냅니다.
        /// </summary>
        public int RatioBeforeBase
        {
            get { return ratioBeforeBase; }
            set { SetProperty(ref ratioBeforeBase, value, "RatioBeforeBase"); }
        }
        #endregion RatioBeforeBase

        #region RatioAfterBase
        private int ratioAfterBase = 1;
        /// <summary>
        /// 인쇄 모드가 월간 모드가 아닐 경우, baseDate  기준 주간을 시작으로 이후 주간에 대한 분량 비율을 나타냅니다.
        /// </summary>
        public int RatioAfterBase
        {
            get { return ratioAfterBase; }
            set { SetProperty(ref ratioAfterBase, value, "RatioAfterBase"); }
        }
        #endregion RatioAfterBase

        #region Period
        /// <summary>
        /// Written only by AdjustPeriod, so it reflects the settings as of the last LoadAsync, not
        /// any later changes.
        /// </summary>
        private Period period;

        public Period Period
        {
            get { return period; }
            private set { SetProperty(ref period, value, "Period"); }
        }
        #endregion Period

        #region PeriodText
        private string periodText;

        public string PeriodText
        {
            get { return periodText; }
            private set { SetProperty(ref periodText, value, "PeriodText"); }
        }
        #endregion PeriodText

        private WeekSchedulePrintViewModel weekSchedulePrintViewModel;

        #region WeekScheduleViewModel
        /// <summary>
        /// Created on first access with this instance passed in, then kept for the object's
        /// lifetime. Each load clears and refills it rather than replacing it.
        /// </summary>
        public WeekSchedulePrintViewModel WeekSchedulePrintViewModel
        {
            get
            {
                if (weekSchedulePrintViewModel == null)
                {
                    weekSchedulePrintViewModel = new WeekSchedulePrintViewModel(this.Dispatcher, this);
                }

                return weekSchedulePrintViewModel;
            }
        }
        #endregion WeekScheduleViewModel

        private void AdjustPeriod()
        {
            if (IsMonthlyMode == true)
            {
                Period = WeekScheduleViewModel.GetMonthlyDisplayedPeriod(BaseDate);
                PeriodText = WeekScheduleViewModel.GetMonthlyPeriodText(BaseDate);
            }
            else
            {
                Period = WeekScheduleViewModel.GetWeeklyPeriod(BaseDate, WeekCount, RatioBeforeBase, RatioAfterBase);
                PeriodText = WeekScheduleViewModel.GetWeeklyPeriodText(BaseDate, WeekCount, RatioBeforeBase, RatioAfterBase);
            }
        }

        /// <summary>
        /// Refuses when the engine has no identity, when it is disconnected, or when a load is
        /// already in progress.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            if (App.Engine.GetIdentity() == null
                || App.Engine.ConnectionInfo.IsConnected == false
                || this.IsInProgress == true)
            {
                return false;
            }
            return true;
        }

        public void LoadAsync(Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            if (CanLoadAsync(forceRefresh) == false)
            {
                // A refused load changes no state; the callback receives
                // LoadAsyncNotAvailableException.Empty instead of a result.
                if (callback != null) { callback(new AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>(LoadAsyncNotAvailableException.Empty)); }
                return;
            }

            ContentViewState = ContentViewState.Progress;

            // Clearing is queued at Loaded priority before the load begins. It therefore runs
            // ahead of the result handlers queued later at the same priority, so old items are
            // gone before new ones are added.
            BeginInvoke(new Action(() =>
                {
                    WeekSchedulePrintViewModel.ClearAllSchedulableViewModels();

                }), DispatcherPriority.Loaded);

            // Must run before the load so that Period, and the sync-period check below, match the
            // current settings.
            AdjustPeriod();

            // Each branch of the completion applies its UI changes through BeginInvoke, so they
            // run on this view model's dispatcher whatever thread the result arrives on.
            WeekScheduleViewModel.LoadDataAsync(WeekScheduleViewModel.IsInSyncPeriod(Period), BaseDate, IsMonthlyMode, WeekCount, RatioBeforeBase, RatioAfterBase, loadDataResult =>
            {
                if (loadDataResult.IsSuccess == false)
                {
                    BeginInvoke(new Action(() =>
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = loadDataResult.Error.Message;
                        if (callback != null) { callback(loadDataResult); }

                    }), DispatcherPriority.Loaded);
                    return;
                }

                BeginInvoke(new Action(() =>
                {
                    // Identity is checked again because it may have been lost while the data
                    // loaded. Its absence is reported as an error using S_NoIdentity.
                    Identity identity = App.Engine.GetIdentity();
                    if (identity == null)
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = Properties.Resources.S_NoIdentity;
                        if (callback != null) { callback(new AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>(new Exception(Properties.Resources.S_NoIdentity))); }
                        return;
                    }

                    // Snapshot of Period, used for all of the day-range bounds below.
                    Period viewPeriod = Period;

                    // Assumes the collection view's first group description is a
                    // WeekScheduleGroupDescription; the cast throws otherwise. Its old week names
                    // are cleared before new ones are added.
                    WeekScheduleGroupDescription weekScheduleGroupDescription = (WeekScheduleGroupDescription)WeekSchedulePrintViewModel.SchedulableItemCollectionView.GroupDescriptions[0];
                    weekScheduleGroupDescription.GroupNames.Clear();

                    // EndDate is exclusive, and each Sunday opens a new week group. A seven-day
                    // period starting Sunday the 3rd therefore adds one group name and seven day
                    // models.
                    for (DateTime date = viewPeriod.StartDate.Value; date < viewPeriod.EndDate.Value; date = date.AddDays(1))
                    {
                        // Add WeekGroupName to WeekScheduleDescription.
                        if (date.DayOfWeek == DayOfWeek.Sunday)
                            weekScheduleGroupDescription.AddGroupName(date);

                        // Day models get do-nothing commands, so days in the print view carry no
                        // actions. IsInBaseMonth compares only the month number with BaseDate's.
                        WeekSchedulePrintViewModel.WeekScheduleDayViewModels.Add(new WeekScheduleDayViewModel(Dispatcher, CommandHelper.DoNothingCommand, CommandHelper.DoNothingCommand, CommandHelper.DoNothingCommand)
                        {
                            Date = date,
                            IsToday = date.Date == DateTime.Now.Date,
                            IsInBaseMonth = BaseDate.Month == date.Month
                        });

                        // Add events to all counterparts.
                        if (date.DayOfWeek == DayOfWeek.Saturday)
                        {
                            // When the period starts on a Sunday, the newest group name and the
                            // last seven day models form the week ending on this Saturday. ToArray
                            // fixes that set so later additions do not shift it.
                            var weekGroupName = (WeekScheduleGroupDescription.GroupName)weekScheduleGroupDescription.GroupNames.Last();
                            var weekDayViewModels = WeekSchedulePrintViewModel.WeekScheduleDayViewModels.Skip(WeekSchedulePrintViewModel.WeekScheduleDayViewModels.Count - 7).ToArray();
                            // Each subscription captures its own week. It copies each overflow
                            // count to the day at the same index, and uses 0 where the counts are
                            // null or shorter than that index.
                            weekGroupName.OverflowCountsChanged += (_, eventArgs) =>
                            {
                                for (int index = 0; index < weekDayViewModels.Length; index++)
                                {
                                    weekDayViewModels[index].OverflowCount = weekGroupName.OverflowCounts != null && weekGroupName.OverflowCounts.Count > index ? weekGroupName.OverflowCounts[index] : 0;
                                }
                            };
                        }
                    }

                    // Add Schedule to WeekSchedule
                    foreach (Schedule schedule in loadDataResult.Result.Schedules)
                    {
                        // FirstOrDefault leaves the setting or owner null when nothing matches,
                        // and takes the first match when there are several.
                        ScheduleUserSetting scheduleUserSetting = loadDataResult.Result.ScheduleUserSettings.FirstOrDefault(p => p.ScheduleKey == schedule.Key);
                        User owner = loadDataResult.Result.Users.FirstOrDefault(p => p.Key == schedule.OwnerKey);

                        WeekScheduleViewModel.AddScheduleToWeekSchedule(
                            Dispatcher,
                            Period,                     
                            WeekSchedulePrintViewModel.SchedulableItemViewModels,
                            WeekSchedulePrintViewModel.WeekScheduleDayViewModels,
                            viewPeriod.StartDate.Value,
                            viewPeriod.EndDate.Value,
                            loadDataResult.Result.SyncCalendars,
                            loadDataResult.Result.SyncCalendarUserSettings,
                            loadDataResult.Result.FileLinks,
                            schedule,
                            scheduleUserSetting,
                            owner,
                            WeekSchedulePrintViewModel.SchedulableItemFilterViewModel);
                    }

                    // Add Public Calendar Schedules to PublicCalendar
                    foreach (var publicSchedule in loadDataResult.Result.PublicSchedules)
                    {
                        // Public schedules are added without a user setting, owner or Period,
                        // using the public calendars and their user settings instead.
                        WeekScheduleViewModel.AddPublicScheduleToWeekSchedule(
                            Dispatcher,
                            WeekSchedulePrintViewModel.SchedulableItemViewModels,
                            WeekSchedulePrintViewModel.WeekScheduleDayViewModels,
                            viewPeriod.StartDate.Value,
                            viewPeriod.EndDate.Value,
                            loadDataResult.Result.PublicCalendars,
                            loadDataResult.Result.PublicCalendarUserSettings,
                            publicSchedule,
                            WeekSchedulePrintViewModel.SchedulableItemFilterViewModel);
                    }

                    // Add Topics to WeekSchedule
                    foreach (var topic in loadDataResult.Result.Topics)
                    {
                        // Topics get the full user list rather than a single owner, passed as
                        // named arguments together with the filter.
                        WeekScheduleViewModel.AddTopicToWeekSchedule(
                            Dispatcher,
                            WeekSchedulePrintViewModel.SchedulableItemViewModels,
                            WeekSchedulePrintViewModel.WeekScheduleDayViewModels,
                            viewPeriod.StartDate.Value,
                            viewPeriod.EndDate.Value,
                            topic,
                            users: loadDataResult.Result.Users,
                            schedulableItemFilterViewModel: WeekSchedulePrintViewModel.SchedulableItemFilterViewModel);
                    }

                    // Add Tasks to WeekSchedule
                    foreach (var task in loadDataResult.Result.Tasks)
                    {
                        // Tasks, like schedules, receive Period and the file links.
                        WeekScheduleViewModel.AddTaskToWeekSchedule(
                            Dispatcher,
                            Period,
                            WeekSchedulePrintViewModel.SchedulableItemViewModels,
                            WeekSchedulePrintViewModel.WeekScheduleDayViewModels,
                            viewPeriod.StartDate.Value,
                            viewPeriod.EndDate.Value,
                            loadDataResult.Result.FileLinks,
                            task,
                            WeekSchedulePrintViewModel.SchedulableItemFilterViewModel);
                    }

                    // The view returns to normal only after every item has been added, and then
                    // the callback gets the same successful result.
                    ContentViewState = ContentViewState.Normal;
                    if (callback != null) { callback(loadDataResult); }

                }), DispatcherPriority.Loaded);

            }, forceRefresh);
        }
    }
}
