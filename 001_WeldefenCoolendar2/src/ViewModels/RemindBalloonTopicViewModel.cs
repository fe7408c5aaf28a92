/*
 * Gives a topic in a reminder balloon a text describing when the reminder falls, and a single
 * command for editing its color. Unlike the task version, the color command takes no parameter and
 * passes null as the color to ListScheduleViewModel, and the view model is built with the topic's
 * actual period. ApplyDateTime refreshes RemindTimingString each time a new time is applied.
 */
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// リマインダ バルーンのスケジュール項目としての話題のビューモデルを表わすクラスです。
    /// </summary>
    public class RemindBalloonTopicViewModel : TopicViewModel, IRemindBalloonItemViewModel
    {
        /// <summary>
        /// UI スレッドの dispatcher、項目の期間と対応する話題のデータコントラクトインスタンスを指定して、リマインダ バルーンのスケジュール項目としての話題のビューモデルのインスタンスを初期化します。
        /// </summary>
        public RemindBalloonTopicViewModel(Dispatcher dispatcher, Period actualPeriod, Topic topic)
            : base(dispatcher, actualPeriod, topic)
        { }

        private string remindTimingString = default(string);

        /// <summary>
        /// リマインドのタイミングを表わす文字列を取得します。
        /// </summary>
        public string RemindTimingString
        {
            get { return this.remindTimingString; }
            private set { this.SetProperty(ref this.remindTimingString, value, () => this.RemindTimingString); }
        }

        #region EditColorCommand

        /// <summary>
        /// 色の編集を要求するコマンドを取得します。
        /// </summary>
        public ICommand EditColorCommand
        {
            get
            {
                if (this.editColorCommand == null)
                    this.editColorCommand = new DelegateCommand(this.EditColor, this.CanEditColor);

                return this.editColorCommand;
            }
        }

        /// <summary>
        /// 色の編集を要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanEditColor()
        {
            // Null is passed where the task version passes a chosen color; both the check and the
            // edit receive the item as a one-item array.
            return ListScheduleViewModel.CanEditItemColor(this.Dispatcher, new[] { this }, null);
        }

        /// <summary>
        /// 色の編集を要求します。
        /// </summary>
        public void EditColor()
        {
            ListScheduleViewModel.EditItemColor(this.Dispatcher, new[] { this }, null);
        }

        #endregion

        public override void ApplyDateTime(DateTime now)
        {
            base.ApplyDateTime(now);

            // Built after the base update from the displayed dates and now, with false as the
            // first argument where the task version passes true.
            this.RemindTimingString = RemindBalloonScheduleViewModel.GetRemindTimingString(false, this.DisplayedStartDate, this.DisplayedEndDate, now);
        }

        private DelegateCommand editColorCommand;
    }
}
