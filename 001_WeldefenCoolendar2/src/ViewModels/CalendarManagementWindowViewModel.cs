/*
 * Backs the calendar management window with two CalendarListViewModel instances, one with IsInUse
 * true and one with false. Both are created on first read and loaded together by
 * InitializeLoadAsync and, after CanRefresh, by Refresh. The move commands hand the selection of
 * one list to that list's UseOrDisuseCalendar. The add commands either create a calendar from
 * NewCalendarName directly or open the editor with it, and both are gated by the in-use list's
 * CanAddCalendar.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The calendar management window: the user's calendars in use and not in use, each an
    /// existing CalendarListViewModel (edit, color, delete through its items and commands); moving
    /// the selected calendars between the two; and the quick add of a calendar by its name.
    /// </summary>
    public class CalendarManagementWindowViewModel : RefreshableWindowViewModel, ILoadInitializableViewModel
    {
        /// <summary>
        /// Created on first read with IsInUse fixed for its lifetime.
        /// </summary>
        private CalendarListViewModel isInUseCalendarListViewModel;
        private CalendarListViewModel isNotInUseCalendarListViewModel;
        /// <summary>
        /// Cleared when either add command takes the name.
        /// </summary>
        private string newCalendarName;
        private DelegateCommand moveToIsInUseCalendarCommand;
        private DelegateCommand moveToIsNotInUseCalendarCommand;
        private DelegateCommand addCalendarCommand;
        private DelegateCommand addCalendarDetailCommand;

        public CalendarManagementWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.WindowTitle = Properties.Resources.CalendarManagementWindow_Title;
        }

        public CalendarListViewModel IsInUseCalendarListViewModel
        {
            get
            {
                return this.isInUseCalendarListViewModel
                    ?? (this.isInUseCalendarListViewModel = new CalendarListViewModel(this.Dispatcher) { IsInUse = true });
            }
        }

        public CalendarListViewModel IsNotInUseCalendarListViewModel
        {
            get
            {
                return this.isNotInUseCalendarListViewModel
                    ?? (this.isNotInUseCalendarListViewModel = new CalendarListViewModel(this.Dispatcher) { IsInUse = false });
            }
        }

        /// <summary>
        /// The name of the calendar the quick add creates.
        /// </summary>
        public string NewCalendarName
        {
            get { return this.newCalendarName; }
            set { this.SetProperty(ref this.newCalendarName, value, "NewCalendarName"); }
        }

        public ICommand MoveToIsInUseCalendarCommand
        {
            get
            {
                // Moving into use takes the selection of the not-in-use list and passes true.
                return this.moveToIsInUseCalendarCommand ?? (this.moveToIsInUseCalendarCommand = new DelegateCommand(
                    () => MoveSelectedCalendars(this.IsNotInUseCalendarListViewModel, true),
                    () => CanMoveSelectedCalendars(this.IsNotInUseCalendarListViewModel, true)));
            }
        }

        public ICommand MoveToIsNotInUseCalendarCommand
        {
            get
            {
                // Moving out of use takes the selection of the in-use list and passes false.
                return this.moveToIsNotInUseCalendarCommand ?? (this.moveToIsNotInUseCalendarCommand = new DelegateCommand(
                    () => MoveSelectedCalendars(this.IsInUseCalendarListViewModel, false),
                    () => CanMoveSelectedCalendars(this.IsInUseCalendarListViewModel, false)));
            }
        }

        public ICommand AddCalendarCommand
        {
            get { return this.addCalendarCommand ?? (this.addCalendarCommand = new DelegateCommand(this.AddCalendar, this.CanAddCalendar)); }
        }

        public ICommand AddCalendarDetailCommand
        {
            get
            {
                // The detailed add needs no name; only the in-use list's CanAddCalendar enables
                // it.
                return this.addCalendarDetailCommand ?? (this.addCalendarDetailCommand = new DelegateCommand(
                    this.AddCalendarDetail, this.IsInUseCalendarListViewModel.CanAddCalendar));
            }
        }

        private static bool CanMoveSelectedCalendars(CalendarListViewModel source, bool isInUse)
        {
            // The selection is read again on every can-execute query.
            return source.CanUseOrDisuseCalendar(source.CalendarViewModels.GetSelectedItems().ToArray(), isInUse);
        }

        /// <summary>
        /// Uses or disuses the calendars selected in the source list; both lists follow the
        /// engine's report of the changed user settings.
        /// </summary>
        private static void MoveSelectedCalendars(CalendarListViewModel source, bool isInUse)
        {
            source.UseOrDisuseCalendar(source.CalendarViewModels.GetSelectedItems().ToArray(), isInUse);
        }

        public bool CanAddCalendar()
        {
            // A null, empty or whitespace name disables the quick add.
            return !string.IsNullOrWhiteSpace(this.newCalendarName) && this.IsInUseCalendarListViewModel.CanAddCalendar();
        }

        /// <summary>
        /// Adds a calendar with the typed name, owned by the signed-in user.
        /// </summary>
        public void AddCalendar()
        {
            if (!this.CanAddCalendar())
                return;

            // The calendar is built and validated here, before any request, so a bad name only
            // shows an error.
            var calendar = new Calendar(true) { Name = this.newCalendarName, OwnerKey = App.Engine.GetIdentity().Key };
            try
            {
                calendar.Normalize();
                calendar.Validate();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(Properties.Resources.S_InvalidCalendar + Environment.NewLine + ex.Message);
                return;
            }

            // The name is cleared before the request is sent, and it is not put back if the add
            // fails.
            this.NewCalendarName = null;
            App.Engine.AddCalendarAsync(new[] { calendar }, e =>
            {
                // Success needs no action here.
                if (e.IsSuccess)
                    return;

                // The error is posted through BeginInvoke, so the message box is shown through the
                // view model's dispatcher rather than directly inside the engine's callback.
                this.BeginInvoke(() =>
                {
                    UIHelper.ShowError(Properties.Resources.S_FailedToSaveCalendar + Environment.NewLine + e.Error.Message);
                });
            });
        }

        /// <summary>
        /// Opens the calendar editor with the typed name.
        /// </summary>
        public void AddCalendarDetail()
        {
            if (!this.IsInUseCalendarListViewModel.CanAddCalendar())
                return;

            // The name is copied before clearing; a null or blank name still opens the editor.
            var name = this.newCalendarName;
            this.NewCalendarName = null;
            App.OpenCalendarEditorWindowAsync(name);
        }

        public void InitializeLoadAsync()
        {
            // The first load calls LoadAsync() on both lists, while Refresh passes true.
            this.IsInUseCalendarListViewModel.LoadAsync();
            this.IsNotInUseCalendarListViewModel.LoadAsync();
        }

        public override void Refresh()
        {
            if (!this.CanRefresh())
                return;

            this.IsInUseCalendarListViewModel.LoadAsync(true);
            this.IsNotInUseCalendarListViewModel.LoadAsync(true);
        }
    }
}
