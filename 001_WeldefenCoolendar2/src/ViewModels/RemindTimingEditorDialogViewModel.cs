/*
 * Holds the fields of the add or edit dialog for one remind timing: the number as typed, its unit
 * and whether it is used. BeginInit and EndInit bracket setup so that filling the fields does not
 * count as an edit. OK is enabled once the text parses as a whole number. Pressing it validates
 * the range with RemindTiming.ValidateTime and rejects a timing equal in minutes to any timing in
 * the collection given. The dialog closes accepted only when that validation passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Adds or edits one remind timing: a whole number of minutes, hours, days or weeks, up to
    /// four weeks, not equal in minutes to another timing of the list.
    /// </summary>
    public class RemindTimingEditorDialogViewModel : WindowViewModel, IDirtyableViewModel, ISupportInitialize
    {
        /// <summary>
        /// A list built from the sequence given, so later changes to the caller's sequence do not
        /// reach the duplicate check.
        /// </summary>
        private readonly IList<RemindTiming> targetCollection;
        /// <summary>
        /// A nesting count of open BeginInit calls. Edits made while it is above zero do not set
        /// IsDirty.
        /// </summary>
        private int initCount;
        private bool isNew;
        private bool isDirty;
        /// <summary>
        /// Empty text does not parse, so OK starts disabled.
        /// </summary>
        private string timeString = "";
        private RemindTimingTimeType timeType;
        private bool isInUse = true;
        private DelegateCommand okCommand;
        private DelegateCommand cancelCommand;

        /// <summary>
        /// <paramref name="targetCollection"/>: the other timings of the list.
        /// </summary>
        public RemindTimingEditorDialogViewModel(Dispatcher dispatcher, IEnumerable<RemindTiming> targetCollection)
            : base(dispatcher)
        {
            if (targetCollection == null)
                throw new ArgumentNullException("targetCollection");

            this.targetCollection = targetCollection.ToList();
        }

        public void BeginInit()
        {
            this.initCount++;
        }

        public void EndInit()
        {
            // The guard stops an unmatched EndInit from driving the count below zero.
            if (this.initCount > 0)
                this.initCount--;
        }

        public bool IsNew
        {
            get { return this.isNew; }
            // WindowTitle is raised too, because the title depends on IsNew.
            set { this.SetProperty(ref this.isNew, value, "IsNew", "WindowTitle"); }
        }

        public override string WindowTitle
        {
            get { return this.IsNew ? Resources.RemindTimingEditorDialog_Title_AddRemindTiming : Resources.RemindTimingEditorDialog_Title_EditRemindTiming; }
        }

        public bool IsDirty
        {
            get { return this.isDirty; }
            set { this.SetProperty(ref this.isDirty, value, "IsDirty"); }
        }

        public string TimeString
        {
            get { return this.timeString; }
            set { this.SetEditedProperty(ref this.timeString, value, "TimeString"); }
        }

        public RemindTimingTimeType TimeType
        {
            get { return this.timeType; }
            set { this.SetEditedProperty(ref this.timeType, value, "TimeType"); }
        }

        public bool IsInUse
        {
            get { return this.isInUse; }
            set { this.SetEditedProperty(ref this.isInUse, value, "IsInUse"); }
        }

        public ICommand OkCommand
        {
            get
            {
                if (this.okCommand == null)
                    this.okCommand = new DelegateCommand(this.Ok, this.CanOk);
                return this.okCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                    this.cancelCommand = new DelegateCommand(() => this.OnDialogCloseRequested(false));
                return this.cancelCommand;
            }
        }

        private bool SetEditedProperty<T>(ref T target, T value, string propertyName)
        {
            if (!this.SetProperty(ref target, value, propertyName))
                return false;
            // IsDirty is only ever set to true here, never cleared.
            if (this.initCount == 0)
                this.IsDirty = true;
            return true;
        }

        public bool CanOk()
        {
            int time;
            // Only parsing is checked here. Range and duplicates are checked in Validate, so the
            // user gets a message instead of a disabled button. Example: "1.5" keeps OK disabled.
            return int.TryParse(this.TimeString, out time);
        }

        /// <summary>
        /// Null when the timing can be taken; else the message telling why not.
        /// </summary>
        public string Validate()
        {
            int time;
            if (!int.TryParse(this.TimeString, out time))
                return Resources.S_InvalidRemindTimingTime;
            try
            {
                RemindTiming.ValidateTime(this.TimeType, time);
            }
            catch (ArgumentException)
            {
                // Any ArgumentException from the range check becomes the same invalid-time message
                // as a parse failure.
                return Resources.S_InvalidRemindTimingTime;
            }
            var timeInMinute = RemindTiming.GetTimeInMinute(this.TimeType, time);
            // Timings are compared by their minute totals, so two timings of different units
            // collide when their totals are equal.
            if (this.targetCollection.Any(p => RemindTiming.GetTimeInMinute(p.TimeType, p.Time) == timeInMinute))
                return Resources.S_TheRemindTimingAlreadyExists;
            return null;
        }

        /// <summary>
        /// Closes the dialog accepted, or tells what is wrong and stays open.
        /// </summary>
        public void Ok()
        {
            var message = this.Validate();
            if (message != null)
            {
                UIHelper.ShowError(message);
                return;
            }
            this.OnDialogCloseRequested(true);
        }
    }
}
