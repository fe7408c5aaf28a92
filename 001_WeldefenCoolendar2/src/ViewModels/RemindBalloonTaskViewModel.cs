/*
 * Extends the task view model with what a reminder balloon entry needs: a text describing when the
 * reminder falls, and commands to toggle the important and completed flags, open the task editor
 * and change the color. The toggle and color commands pass this item to ListScheduleViewModel as a
 * one-item array, together with this view model's dispatcher, which reuses the collection-based
 * helpers there. Every command is created on first access and then cached. RemindTimingString is
 * recomputed whenever ApplyDateTime receives a new time.
 */
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.DataContracts;
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// リマインダ バルーンのスケジュール項目としての作業のビューモデルを表わすクラスです。
    /// </summary>
    public class RemindBalloonTaskViewModel : TaskViewModel, IRemindBalloonItemViewModel
    {
        /// <summary>
        /// UI スレッドの dispatcher と対応する作業のデータコントラクトインスタンスを指定して、リマインダ バルーンのスケジュール項目としての作業のビューモデルのインスタンスを初期化します。
        /// </summary>
        public RemindBalloonTaskViewModel(Dispatcher dispatcher, Task task)
            : base(dispatcher, SyncStateChecker.AlwaysSynchronized, task)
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

        #region ToggleIsImportantCommand

        /// <summary>
        /// 重要項目状態の切り替えを要求するコマンドを取得します。
        /// </summary>
        public ICommand ToggleIsImportantCommand
        {
            get
            {
                // Created once and kept, so every binding receives the same command instance.
                if (this.toggleIsImportantCommand == null)
                    this.toggleIsImportantCommand = new DelegateCommand(this.ToggleIsImportant, this.CanToggleIsImportant);

                return this.toggleIsImportantCommand;
            }
        }

        /// <summary>
        /// 重要項目状態の切り替えを要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanToggleIsImportant()
        {
            // Asks about the opposite of the current flag: for an important task, the check is
            // whether it may be set to not important.
            return ListScheduleViewModel.CanEditIsImportantItem(this.Dispatcher, new[] { this }, !this.IsImportant);
        }

        /// <summary>
        /// 重要項目状態の切り替えを要求します。
        /// </summary>
        public void ToggleIsImportant()
        {
            if (!this.CanToggleIsImportant())
                return;

            // The new value comes from IsImportant at call time, so each call flips it; with
            // IsImportant false, the request is to set it true.
            ListScheduleViewModel.EditIsImportantItem(this.Dispatcher, new[] { this }, !this.IsImportant);
        }

        #endregion

        #region ToggleIsCompletedCommand

        /// <summary>
        /// 完了作業状態の切り替えを要求するコマンドを取得します。
        /// </summary>
        public ICommand ToggleIsCompletedCommand
        {
            get
            {
                if (this.toggleIsCompletedCommand == null)
                    this.toggleIsCompletedCommand = new DelegateCommand(this.ToggleIsCompleted, this.CanToggleIsCompleted);

                return this.toggleIsCompletedCommand;
            }
        }

        /// <summary>
        /// 完了作業状態の切り替えを要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanToggleIsCompleted()
        {
            // Follows the same pattern as the important flag: the check targets the negated
            // IsCompleted.
            return ListScheduleViewModel.CanEditIsCompletedTask(this.Dispatcher, new[] { this }, !this.IsCompleted);
        }

        /// <summary>
        /// 完了作業状態の切り替えを要求します。
        /// </summary>
        public void ToggleIsCompleted()
        {
            if (!this.CanToggleIsCompleted())
                return;

            // With IsCompleted true, this asks ListScheduleViewModel to mark the task as not
            // completed.
            ListScheduleViewModel.EditIsCompletedTask(this.Dispatcher, new[] { this }, !this.IsCompleted);
        }

        #endregion

        #region EditCommand

        /// <summary>
        /// 編集を要求するコマンドを取得します。
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                if (this.editCommand == null)
                    this.editCommand = new DelegateCommand(this.Edit, this.CanEdit);

                return this.editCommand;
            }
        }

        /// <summary>
        /// 編集を要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanEdit()
        {
            // Editing needs both an identity from the engine and a live connection; if either is
            // missing, the command is disabled.
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// 編集を要求します。
        /// </summary>
        public void Edit()
        {
            if (!this.CanEdit())
                return;

            // Only the task's key is passed; the editor window is opened by key, not with this
            // view model.
            App.OpenTaskEditorWindowAsync(this.Key);
        }

        #endregion

        #region EditColorCommand

        /// <summary>
        /// 色の編集を要求するコマンドを取得します。
        /// </summary>
        public ICommand EditColorCommand
        {
            get
            {
                // Typed on Color so the chosen color arrives as the command parameter and is
                // passed to both the check and the edit.
                if (this.editColorCommand == null)
                    this.editColorCommand = new DelegateCommand<Color>(this.EditColor, this.CanEditColor);

                return this.editColorCommand;
            }
        }

        /// <summary>
        /// 指定する色への色の編集を要求することが可能である場合は<c>true</c>、それ以外の場合は<c>false</c>を返します。
        /// </summary>
        public bool CanEditColor(Color color)
        {
            return ListScheduleViewModel.CanEditItemColor(this.Dispatcher, new[] { this }, color);
        }

        /// <summary>
        /// 指定する色への色の編集を要求します。
        /// </summary>
        public void EditColor(Color color)
        {
            ListScheduleViewModel.EditItemColor(this.Dispatcher, new[] { this }, color);
        }

        #endregion

        public override void ApplyDateTime(DateTime now)
        {
            // The base update runs first. The timing string is then built from DisplayedStartDate,
            // DisplayedEndDate and the same now, with true as the first argument where the topic
            // version passes false.
            base.ApplyDateTime(now);

            this.RemindTimingString = RemindBalloonScheduleViewModel.GetRemindTimingString(true, this.DisplayedStartDate, this.DisplayedEndDate, now);
        }

        private DelegateCommand toggleIsImportantCommand;

        private DelegateCommand toggleIsCompletedCommand;

        private DelegateCommand editCommand;

        private DelegateCommand<Color> editColorCommand;
    }
}
