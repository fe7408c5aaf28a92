/*
 * Represents one calendar row in a list: it extends the calendar view model with the standings
 * used for permission checks, a selection flag and context-menu commands. Every Apply path routes
 * its update through DoApply, which first applies the change and then recomputes whether schedules
 * can be written and whether the calendar can be deleted, using the engine's current identity.
 * Each command is built lazily and pairs a Can check with an action. Most actions re-run their
 * check and then call static helpers on CalendarListViewModel, passing this item as a one-element
 * array.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using System.Windows.Input;
using System.Windows.Media;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// This class manages an item of calendars list.
    /// </summary>
    public class CalendarListItemViewModel : CalendarViewModel, ISelectableViewModel
    {
        /// <summary>
        /// Assigned only through Apply(IList&lt;ExpandedStanding&gt;), and passed to Authorizer and
        /// to the delete helpers, so it is null until the constructor body runs.
        /// </summary>
        public IList<ExpandedStanding> Standings { get; private set; }

        /// <summary>
        /// Returns SyncStateChecker.AlwaysSynchronized whatever the item's state.
        /// </summary>
        public ISyncStateChecker ContainerSyncStateChecker => SyncStateChecker.AlwaysSynchronized;

        #region can write schedule

        /// <summary>
        /// Recomputed in DoApply after each Apply; stays false while no identity is available,
        /// because DoApply returns before setting it.
        /// </summary>
        private bool isWriteScheduleAvailable;

        /// <summary>
        /// Gets or sets the value determines if you can write schedule into the calendar.
        /// </summary>
        public bool IsWriteScheduleAvailable
        {
            get { return isWriteScheduleAvailable; }
            set { SetProperty(ref isWriteScheduleAvailable, value, nameof(IsWriteScheduleAvailable)); }
        }

        #endregion

        #region is delete available

        /// <summary>
        /// Computed by CalendarListViewModel.GetIsDeleteAvailable in DoApply; like
        /// IsWriteScheduleAvailable it keeps its previous value whenever GetIdentity returns null.
        /// </summary>
        private bool isDeleteAvailable;

        public bool IsDeleteAvailable
        {
            get { return isDeleteAvailable; }
            set { SetProperty(ref isDeleteAvailable, value, nameof(IsDeleteAvailable)); }
        }

        #endregion

        /// <summary>
        /// The base constructor calls the virtual Apply(Calendar), so the override and DoApply run
        /// before Standings is assigned and see it as null; the Apply(standings) call below runs
        /// DoApply again with the real list.
        /// </summary>
        public CalendarListItemViewModel(Dispatcher dispatcher, IList<ExpandedStanding> standings, Calendar calendar, CalendarUserSetting calendarUserSetting)
            : base(dispatcher, calendar, calendarUserSetting)
        {
            if (standings == null)
            {
                throw new ArgumentNullException(nameof(standings));
            }

            Apply(standings);
        }

        /// <summary>
        /// The update runs first so the checks below see the new Standings or Calendar; with no
        /// identity both permission flags are left as they were.
        /// </summary>
        private void DoApply(Action action)
        {
            action();

            var myIdentity = App.Engine.GetIdentity();
            if (myIdentity == null)
            {
                return;
            }

            IsWriteScheduleAvailable = Authorizer.CanBeScheduleCalendar(myIdentity, Standings, Calendar);

            // Receives this item, whose Standings and Calendar already reflect the update just
            // applied.
            IsDeleteAvailable = CalendarListViewModel.GetIsDeleteAvailable(Dispatcher, this);
        }

        public void Apply(IList<ExpandedStanding> standings)
        {
            if (standings == null)
            {
                throw new ArgumentNullException(nameof(standings));
            }

            DoApply(() =>
            {
                Standings = standings;
            });
        }

        /// <summary>
        /// Applies specified calendar.
        /// </summary>
        /// <param name="calendar"></param>
        public override void Apply(Calendar calendar)
        {
            // The base Apply copies the calendar fields and re-applies the user setting inside
            // DoApply, so ownership, colors and permissions are refreshed in one pass.
            DoApply(() =>
            {
                base.Apply(calendar);
            });
        }

        #region selectable

        #region is selected

        private bool isSelected;

        /// <summary>
        /// 선택 여부
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value, nameof(IsSelected)); }
        }

        #endregion

        #endregion

        #region context menu

        /// <summary>
        /// Each command field is created on the first read of its property, and the same instance
        /// is returned on every later read.
        /// </summary>
        private DelegateCommand editCommand;

        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    editCommand = new DelegateCommand(
                        () => Edit(),
                        () => CanEdit());
                }
                return editCommand;
            }
        }

        #region
        /// <summary>
        /// Generic over Color, so both EditColor and CanEditColor receive the color supplied as the
        /// command parameter.
        /// </summary>
        private DelegateCommand<Color> editColorCommand;

        public ICommand EditColorCommand
        {
            get
            {
                if (editColorCommand == null)
                {
                    editColorCommand = new DelegateCommand<Color>(
                        EditColor,
                        CanEditColor);
                }
                return editColorCommand;
            }
        }

        #endregion

        #region

        private DelegateCommand useCommand;

        public ICommand UseCommand
        {
            get
            {
                if (useCommand == null)
                {
                    useCommand = new DelegateCommand(() => Use(), () => CanUse());
                }
                return useCommand;
            }
        }

        #endregion

        #region 

        private DelegateCommand disuseCommand;

        public ICommand DisuseCommand
        {
            get
            {
                if (disuseCommand == null)
                {
                    disuseCommand = new DelegateCommand(() => Disuse(), () => CanDisuse());
                }
                return disuseCommand;
            }
        }

        #endregion

        private DelegateCommand deleteCommand;

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new DelegateCommand(
                        () => Delete(),
                        () => CanDelete());
                }
                return deleteCommand;
            }
        }

        #region can edit

        /// <summary>
        /// Determines if Edit() method is available.
        /// </summary>
        public bool CanEdit()
        {
            // Needs both a signed-in identity and a live connection; if either is missing, the
            // command is disabled.
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// 이 항목의 세부 정보를 수정합니다.
        /// </summary>
        public void Edit()
        {
            // Public actions repeat their Can check because they can be called directly, not only
            // through a command.
            if (!CanEdit())
            {
                return;
            }

            // Opens the editor for this calendar's Key; the returned task is not awaited here.
            App.OpenCalendarEditorWindowAsync(Key);
        }

        #endregion

        #region can use/disuse

        /// <summary>
        /// Determines if Use() method is available.
        /// </summary>
        public bool CanUse()
        {
            // The shared helpers take an array, so this single item is wrapped in one; true
            // selects the use direction, and false the disuse direction.
            return CalendarListViewModel.CanUseOrDisuseCalendar(Dispatcher, new CalendarListItemViewModel[] { this }, true);
        }

        /// <summary>
        /// 캘린더를 사용합니다.
        /// </summary>
        public void Use()
        {
            if (!CanUse())
            {
                return;
            }

            CalendarListViewModel.UseOrDisuseCalendar(Dispatcher, new CalendarListItemViewModel[] { this }, true);
        }

        /// <summary>
        /// Determines if Disuse() method is available.
        /// </summary>
        public bool CanDisuse()
        {
            return CalendarListViewModel.CanUseOrDisuseCalendar(Dispatcher, new CalendarListItemViewModel[] { this }, false);
        }

        /// <summary>
        /// 캘린더를 사용하지 않도록 설정합니다.
        /// </summary>
        public void Disuse()
        {
            if (!CanDisuse())
            {
                return;
            }

            CalendarListViewModel.UseOrDisuseCalendar(Dispatcher, new CalendarListItemViewModel[] { this }, false);
        }

        #endregion

        #region can delete/delete

        public bool CanDelete()
        {
            // Passes this item's Standings along with the item to the shared delete check.
            return CalendarListViewModel.CanDeleteCalendar(Dispatcher, Standings, new CalendarListItemViewModel[] { this });
        }

        /// <summary>
        /// Deletes the calendar, optionally asking for confirmation.
        /// </summary>
        public void Delete(bool askDelete)
        {
            if (!CanDelete())
            {
                return;
            }

            CalendarListViewModel.DeleteCalendar(Dispatcher, Standings, new CalendarListItemViewModel[] { this }, askDelete);
        }

        /// <summary>
        /// Parameterless form bound to DeleteCommand; it passes true, so the helper is asked to
        /// confirm before deleting.
        /// </summary>
        public void Delete()
        {
            Delete(true);
        }

        #endregion

        #region can edit color/edit color

        /// <summary>
        /// Determines if EditColor() is available.
        /// </summary>
        public bool CanEditColor(Color color)
        {
            return CalendarListViewModel.CanEditCalendarColor(Dispatcher, new CalendarListItemViewModel[] { this }, color);
        }

        /// <summary>
        /// Change calendar color.
        /// </summary>
        public void EditColor(Color color)
        {
            // Does not call CanEditColor itself; when invoked through EditColorCommand the check
            // runs as the command's can-execute.
            CalendarListViewModel.EditCalendarColor(Dispatcher, new CalendarListItemViewModel[] { this }, color);
        }

        #endregion

        #endregion
    }
}
