/*
 * Models one task as a row in a date-grouped schedule list, adding the row's grouping date, a
 * cached due-date label and the row's commands on top of the task view model. The constructor
 * subscribes to the object's own PropertyChanged so that a UserFriendlyDueDate change clears the
 * cached label and announces DisplayedUserFriendlyDueDateText. Each command is built lazily on
 * first read. Each command wraps this item in a one-element SchedulableItemViewModel array and
 * hands it to a static ListScheduleViewModel helper, except Edit, which checks the engine
 * connection itself and opens the editor by Key.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class ListScheduleTaskViewModel : TaskViewModel, IListScheduleItemViewModel
    {
        /// <summary>
        /// Any UserFriendlyDueDate change made by the base constructor's Apply happens before this
        /// subscription, but the cache field is still null then, so the first read of
        /// DisplayedUserFriendlyDueDateText computes the label anyway.
        /// </summary>
        public ListScheduleTaskViewModel(Dispatcher dispatcher, ISyncStateChecker containerSyncStateChecker, DateTime date, Task task) : base(dispatcher, containerSyncStateChecker, task)
        {
            PropertyChanged += ListScheduleTaskViewModel_PropertyChanged;

            Date = date;
        }

        /// <summary>
        /// Chains to the main constructor with a null container sync state checker.
        /// </summary>
        public ListScheduleTaskViewModel(Dispatcher dispatcher, DateTime date, Task task)
            : this(dispatcher, null, date, task)
        {
        }

        #region Static Methods

        /// <summary>
        /// A null date yields String.Empty; otherwise the date is the single argument to the
        /// resource format string. It is static so the formatting does not need an instance.
        /// </summary>
        public static string ToDisplayedUserFriendlyDueDateText(DateTime? userFriendlyDueDate)
        {
            return userFriendlyDueDate == null ? String.Empty
                : String.Format(Resources.ListScheduleTaskViewModel_Format_DueDate, userFriendlyDueDate.Value);
        }

        #endregion


        #region Properties

        /// <summary>
        /// The date under which this row is listed, supplied by the constructor; it is a separate
        /// value from the task's UserFriendlyDueDate.
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            set { SetProperty(ref date, value, "Date"); }
        }
        private DateTime date;

        /// <summary>
        /// This name is excluded in IsPropertyAffectingUpdateDate below, so setting it is not
        /// treated as a change that affects the update date.
        /// </summary>
        public bool IsLastFilterSatisfiedItemInGroup
        {
            get { return isLastFilterSatisfiedItemInGroup; }
            set { SetProperty(ref isLastFilterSatisfiedItemInGroup, value, "IsLastFilterSatisfiedItemInGroup"); }
        }
        private bool isLastFilterSatisfiedItemInGroup;

        public string DisplayedUserFriendlyDueDateText
        {
            get
            {
                // Null marks the cache as stale. A missing due date caches String.Empty, which is
                // not null, so it is not recomputed on every read.
                if (displayedUserFriendlyDueDateText == null)
                {
                    displayedUserFriendlyDueDateText = ToDisplayedUserFriendlyDueDateText(UserFriendlyDueDate);
                }

                return displayedUserFriendlyDueDateText;
            }
        }
        private string displayedUserFriendlyDueDateText;

        public string DisplayedTimeText
        {
            // Returns a fixed resource string that does not depend on the task.
            get { return Resources.N_DueDate; }
        }

        #region Event Handlers

        private void ListScheduleTaskViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "UserFriendlyDueDate":
                    // Clear the cache before raising the notification, so a binding that re-reads
                    // in response gets the recomputed text.
                    displayedUserFriendlyDueDateText = null;
                    OnPropertyChanged("DisplayedUserFriendlyDueDateText");
                    break;
            }
        }

        #endregion

        #region ICommand Members

        public ICommand ToggleIsImportantCommand
        {
            // Created on the first read and reused afterwards; the same pattern applies to the
            // other command properties below.
            get { return toggleIsImportantCommand ?? (toggleIsImportantCommand = new DelegateCommand(ToggleIsImportant, CanToggleIsImportant)); }
        }
        private DelegateCommand toggleIsImportantCommand;

        public ICommand ToggleIsCompletedCommand
        {
            get { return toggleIsCompletedCommand ?? (toggleIsCompletedCommand = new DelegateCommand(ToggleIsCompleted, CanToggleIsCompleted)); }
        }
        private DelegateCommand toggleIsCompletedCommand;

        public ICommand EditCommand
        {
            get { return editCommand ?? (editCommand = new DelegateCommand(Edit, CanEdit)); }
        }
        private DelegateCommand editCommand;

        public ICommand DeleteCommand
        {
            get { return deleteCommand ?? (deleteCommand = new DelegateCommand(Delete, CanDelete)); }
        }
        private DelegateCommand deleteCommand;

        public ICommand EditColorCommand
        {
            get { return editColorCommand ?? (editColorCommand = new DelegateCommand<Color>(EditColor, CanEditColor)); }
        }
        private DelegateCommand<Color> editColorCommand;

        public bool CanToggleIsImportant()
        {
            // Asks about the value after the toggle: with IsImportant true this checks whether
            // setting it to false is allowed.
            return ListScheduleViewModel.CanEditIsImportantItem(Dispatcher, new SchedulableItemViewModel[] { this }, !IsImportant);
        }

        public void ToggleIsImportant()
        {
            // The guard is repeated because this public method can be called directly, not only
            // through the command.
            if (!CanToggleIsImportant()) { return; }

            ListScheduleViewModel.EditIsImportantItem(Dispatcher, new SchedulableItemViewModel[] { this }, !IsImportant);
        }

        public bool CanToggleIsCompleted()
        {
            // Passes the negated IsCompleted, so the check is made for the state the toggle would
            // produce.
            return ListScheduleViewModel.CanEditIsCompletedTask(Dispatcher, new SchedulableItemViewModel[] { this }, !IsCompleted);
        }

        public void ToggleIsCompleted()
        {
            if (!CanToggleIsCompleted()) { return; }

            ListScheduleViewModel.EditIsCompletedTask(Dispatcher, new SchedulableItemViewModel[] { this }, !IsCompleted);
        }

        public bool CanEdit()
        {
            // Editing needs both a signed-in identity and a live connection; this check does not
            // go through ListScheduleViewModel.
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        public void Edit()
        {
            if (!CanEdit()) { return; }

            // The editor window is opened by the task's Key.
            App.OpenTaskEditorWindowAsync(Key);
        }

        public bool CanDelete()
        {
            return ListScheduleViewModel.CanDeleteItem(Dispatcher, new SchedulableItemViewModel[] { this });
        }

        /// <summary>
        /// askDelete is passed to DeleteItem unchanged.
        /// </summary>
        public void Delete(bool askDelete)
        {
            if (!CanDelete()) { return; }

            ListScheduleViewModel.DeleteItem(Dispatcher, new SchedulableItemViewModel[] { this }, askDelete);
        }

        /// <summary>
        /// The overload bound to DeleteCommand; it always passes true for askDelete.
        /// </summary>
        public void Delete()
        {
            Delete(true);
        }

        public bool CanEditColor(Color color)
        {
            return ListScheduleViewModel.CanEditItemColor(Dispatcher, new SchedulableItemViewModel[] { this }, color);
        }

        /// <summary>
        /// The color arrives as the command parameter through DelegateCommand&lt;Color&gt;.
        /// </summary>
        public void EditColor(Color color)
        {
            ListScheduleViewModel.EditItemColor(Dispatcher, new SchedulableItemViewModel[] { this }, color);
        }

        #endregion

        #endregion


        /// <summary>
        /// Adds IsLastFilterSatisfiedItemInGroup to the names excluded from the update date, using
        /// a case-insensitive match. Any other name is passed to the base, which also excludes
        /// CreateDate and DisplayedCreateDate.
        /// </summary>
        protected override bool IsPropertyAffectingUpdateDate(string propertyName)
        {
            var ignoredPropertyNames = new[]
                                           {
                                               "IsLastFilterSatisfiedItemInGroup",
                                           };

            foreach (var ignoredPropertyName in ignoredPropertyNames)
            {
                if (String.Compare(ignoredPropertyName, propertyName, true) == 0)
                {
                    return false;
                }
            }

            return base.IsPropertyAffectingUpdateDate(propertyName);
        }
    }
}
