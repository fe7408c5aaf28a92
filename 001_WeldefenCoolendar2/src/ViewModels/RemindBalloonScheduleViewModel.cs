/*
 * Builds the view model for one schedule item shown in a remind balloon, on top of
 * ScheduleViewModel with a sync checker that reports it as always synchronized. Each time
 * ApplyDateTime runs, it turns the item's displayed start and end into a countdown or status
 * string. Its commands wrap this single item in a one-element array and pass it to
 * ListScheduleViewModel's static helpers for importance and color changes. Editing opens the
 * schedule editor by Key, and only when there is an identity and a live connection.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// 리마인드 풍선창 일정 뷰모델 입니다.
    /// </summary>
    public class RemindBalloonScheduleViewModel : ScheduleViewModel, IRemindBalloonItemViewModel
    {
        #region Fields

        /// <summary>
        /// Created on the first read of the matching command property and reused after that.
        /// </summary>
        private DelegateCommand toggleIsImportantCommand;
        private DelegateCommand editCommand;
        private DelegateCommand<Color> editColorCommand;

        private string remindTimingString;

        #endregion

        #region Constructors

        /// <summary>
        /// 새로운 인스턴스를 초기화합니다.
        /// </summary>
        public RemindBalloonScheduleViewModel(Dispatcher dispatcher, Period actualPeriod, Schedule schedule, ScheduleUserSetting scheduleUserSetting = null, User owner = null)
            : base(dispatcher, SyncStateChecker.AlwaysSynchronized, actualPeriod, schedule, scheduleUserSetting, owner)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// 중요등급 토글 명령을 가져옵니다.
        /// </summary>
        public ICommand ToggleIsImportantCommand
        {
            // The can-execute check is the same method that ToggleIsImportant runs again before
            // acting, so a direct call is gated the same way as the command.
            get { return this.toggleIsImportantCommand ?? (this.toggleIsImportantCommand = new DelegateCommand(this.ToggleIsImportant, this.CanToggleIsImportant)); }
        }

        /// <summary>
        /// 수정 명령을 가져옵니다.
        /// </summary>
        public ICommand EditCommand
        {
            get { return this.editCommand ?? (this.editCommand = new DelegateCommand(this.Edit, this.CanEdit)); }
        }

        /// <summary>
        /// 색상 변경 명령을 가져옵니다.
        /// </summary>
        public ICommand EditColorCommand
        {
            get { return this.editColorCommand ?? (this.editColorCommand = new DelegateCommand<Color>(this.EditColor, this.CanEditColor)); }
        }

        /// <summary>
        /// 리마인드 발생 까지 남은 시간 표시 문자열을 가져옵니다.
        /// </summary>
        public string RemindTimingString
        {
            get { return this.remindTimingString; }
            private set { this.SetProperty(ref this.remindTimingString, value, "RemindTimingString"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 디스플레이할 리마인드 발생 까지 남은 시간을 나타내는 문자열을 반환합니다.
        /// </summary>
        public static string GetRemindTimingString(bool isTask, DateTime startDate, DateTime endDate, DateTime now)
        {
            // The order matters: ended wins over in progress, and both win over any countdown. The
            // countdown then uses the largest unit that reaches at least one.
            if (now >= endDate)
            {
                return Properties.Resources.RemindTimingString_Ended;
            }
            if (now >= startDate)
            {
                // An item that is not a task gets the in-progress text, and a task gets the
                // due-date text.
                return isTask == false
                    ? Properties.Resources.RemindTimingString_InProgress
                    : Properties.Resources.RemindTimingString_DueDate;
            }

            // The casts cut off the fraction. With 36 hours left, days is 1 and the singular day
            // format is used. With 2 hours 30 minutes left, days is 0, so it falls through to
            // hours, which is 2, and the plural hour format is used.
            var days = (int)(startDate - now).TotalDays;
            if (days > 0)
            {
                return string.Format(days > 1
                    ? Properties.Resources.RemindTimingString_BeforeTheDays
                    : Properties.Resources.RemindTimingString_BeforeTheDay, days);
            }

            var hours = (int)(startDate - now).TotalHours;
            if (hours > 0)
            {
                return string.Format(hours > 1
                    ? Properties.Resources.RemindTimingString_BeforeTheHours
                    : Properties.Resources.RemindTimingString_BeforeTheHour, hours);
            }

            var minutes = (int)(startDate - now).TotalMinutes;
            if (minutes > 0)
            {
                return string.Format(minutes > 1
                    ? Properties.Resources.RemindTimingString_BeforeTheMinutes
                    : Properties.Resources.RemindTimingString_BeforeTheMinute, minutes);
            }

            // Reached with under a minute left. Since the test is greater than 1, both 0 and 1
            // seconds use the singular format, so half a second left shows as 0.
            var seconds = (int)(startDate - now).TotalSeconds;
            return string.Format(seconds > 1
                ? Properties.Resources.RemindTimingString_BeforeTheSeconds
                : Properties.Resources.RemindTimingString_BeforeTheSecond, seconds);
        }

        /// <summary>
        /// 날짜/시각으로부터 표시되는 정보를 갱신합니다.
        /// </summary>
        public override void ApplyDateTime(DateTime now)
        {
            base.ApplyDateTime(now);
            // Always passes false for isTask, so this view model shows the in-progress text and
            // never the due-date text. It runs after the base update, with the same now value.
            this.RemindTimingString = GetRemindTimingString(false, this.DisplayedStartDate, this.DisplayedEndDate, now);
        }

        /// <summary>
        /// 수정 가능 여부를 가져옵니다.
        /// </summary>
        public bool CanEdit()
        {
            // Editing needs both a signed-in identity and a live connection, so it stays disabled
            // while offline.
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// 수정합니다.
        /// </summary>
        public void Edit()
        {
            // Checked again here because Edit can be called directly, not only through
            // EditCommand.
            if (this.CanEdit() == false)
            {
                return;
            }

            App.OpenScheduleEditorWindowAsync(this.Key);
        }

        /// <summary>
        /// 중요등급 명령 실행 가능 여부를 가져옵니다.
        /// </summary>
        public bool CanToggleIsImportant()
        {
            // The requested value is the opposite of the current IsImportant, and it matches what
            // ToggleIsImportant then applies.
            return ListScheduleViewModel.CanEditIsImportantItem(this.Dispatcher, new SchedulableItemViewModel[] { this }, !this.IsImportant);
        }

        /// <summary>
        /// 중요등급을 토글합니다.
        /// </summary>
        public void ToggleIsImportant()
        {
            if (this.CanToggleIsImportant() == false)
            {
                return;
            }

            ListScheduleViewModel.EditIsImportantItem(this.Dispatcher, new SchedulableItemViewModel[] { this }, !this.IsImportant);
        }

        /// <summary>
        /// 색상 변경 명령 실행 가능 여부를 가져옵니다.
        /// </summary>
        public bool CanEditColor(Color color)
        {
            return ListScheduleViewModel.CanEditItemColor(this.Dispatcher, new SchedulableItemViewModel[] { this }, color);
        }

        /// <summary>
        /// 색상을 변경합니다.
        /// </summary>
        public void EditColor(Color color)
        {
            // Sends the same one-item array with the chosen color to the shared list helper, which
            // the command's CanEditColor check gates.
            ListScheduleViewModel.EditItemColor(this.Dispatcher, new SchedulableItemViewModel[] { this }, color);
        }

        #endregion
    }
}
