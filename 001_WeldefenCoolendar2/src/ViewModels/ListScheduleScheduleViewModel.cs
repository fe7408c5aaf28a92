/*
 * Presents one schedule occurrence as a row of a day-grouped list. It adds to the base schedule
 * view model the list date, display texts that depend on that date, shared-community entries and
 * per-row commands. The texts are computed lazily into cache fields that start null, and a handler
 * on the object's own PropertyChanged clears those caches and re-announces them whenever one of
 * their inputs changes. Each command is created on first access and forwards to a static
 * ListScheduleViewModel helper with a one-element array holding this row, so single-row actions
 * run through the same helpers as multi-row ones.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class ListScheduleScheduleViewModel
        : ScheduleViewModel
        , IListScheduleItemViewModel
    {
        /// <summary>
        /// Main constructor. The base constructor runs first and applies the schedule, the user
        /// setting and the owner. The cache-clearing handler is attached only afterwards, which
        /// does no harm because every display cache still starts null and is filled from the final
        /// values on first read. Date is assigned after subscribing, so its change notification
        /// already reaches the handler.
        /// </summary>
        public ListScheduleScheduleViewModel(
            Dispatcher dispatcher
            , ISyncStateChecker containerSyncStateChecker
            , DateTime date
            , Period actualPeriod
            , Schedule schedule
            , bool isDeleteAvailable
            , ScheduleUserSetting scheduleUserSetting = null
            , User owner = null
            )
            : base(
                  dispatcher
                  , containerSyncStateChecker
                  , actualPeriod
                  , schedule
                  , scheduleUserSetting
                  , owner
                  )
        {
            PropertyChanged += ListScheduleScheduleViewModel_PropertyChanged;

            Date = date;
            IsDeleteAvailable = isDeleteAvailable;
        }

        public ListScheduleScheduleViewModel(
            Dispatcher dispatcher
            , DateTime date
            , Period actualPeriod
            , Schedule schedule
            , bool isDeleteAvailable
            , ScheduleUserSetting scheduleUserSetting = null
            , User owner = null
            )
            : this(
                dispatcher
                , null /* no need to manage property changed due to the vm not global resource */
                , date
                , actualPeriod
                , schedule
                , isDeleteAvailable
                , scheduleUserSetting
                , owner
                )
        {
        }

        /// <summary>
        /// Builds the period label by calling the ToPeriodText extension on the start date with the
        /// end date and the all-day flag.
        /// </summary>
        public static string ToDisplayedPeriodText(
            bool isAllDay
            , DateTime startDate
            , DateTime endDate
            , DateTime date
            )
        {
            return startDate.ToPeriodText(endDate, isAllDay);
        }

        /// <summary>
        /// Picks one label in priority order: a clock time, then holiday, then anniversary, then
        /// the generic all-day text. A timed schedule starting at 09:30 on the row's date gives the
        /// current culture's short time pattern, for example 9:30 AM under en-US. The same timed
        /// schedule shown on a later day of a multi-day span fails the date test and falls through
        /// to a label.
        /// </summary>
        public static string ToDisplayedTimeText(
            bool isAllDay
            , bool isAnniversary
            , bool isHoliday
            , DateTime startDate
            , DateTime date
            )
        {
            // The comparison is with the midnight of startDate, so date must be a bare date with
            // no time part for a timed entry ever to show its clock time.
            if (!isAllDay && startDate.Date == date)
            {
                return startDate.ToString("t");
            }
            else if (isHoliday)
            {
                // Holiday is tested before anniversary, so a schedule flagged as both shows the
                // holiday label.
                return Coolendar2.Properties.Resources.N_Holiday;
            }
            else if (isAnniversary) 
            {
                return Coolendar2.Properties.Resources.N_Anniversary;
            }
            return Coolendar2.Properties.Resources.N_AllDay;
        }

        /// <summary>
        /// Null, empty or whitespace-only repeat text yields the no-repeat resource string. Any
        /// other text is passed as argument {0} into the repeat format resource through
        /// String.Format.
        /// </summary>
        public static string ToDisplayedRepeatString(string repeatString)
        {
            if (!String.IsNullOrWhiteSpace(repeatString))
            {
                return String.Format(
                    Coolendar2.Properties.Resources.ListScheduleScheduleViewModel_N_RepeatStringFormat
                    , repeatString
                    );
            }
            return Coolendar2.Properties.Resources.ListScheduleScheduleViewModel_N_NoRepeat;
        }

        /// <summary>
        /// The list day this row belongs to. The displayed all-day flag and the time text are
        /// computed against it.
        /// </summary>
        private DateTime date;
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                SetProperty(ref date, value, "Date");
            }
        }

        /// <summary>
        /// Layout flag marking the last row that passes the filter in its group.
        /// IsPropertyAffectingUpdateDate below excludes it, so toggling it is not counted by that
        /// check.
        /// </summary>
        private bool isLastFilterSatisfiedItemInGroup;
        public bool IsLastFilterSatisfiedItemInGroup
        {
            get
            {
                return isLastFilterSatisfiedItemInGroup;
            }
            set
            {
                SetProperty(ref isLastFilterSatisfiedItemInGroup, value, "IsLastFilterSatisfiedItemInGroup");
            }
        }

        /// <summary>
        /// Overrides the base flag, which simply returns IsAllDay, with a value that also depends
        /// on the row's Date and the displayed span. A null field means the value is not computed
        /// yet or was cleared by the handler below.
        /// </summary>
        private bool? displayedIsAllDay;
        public override bool DisplayedIsAllDay
        {
            get
            {
                if (displayedIsAllDay == null)
                {
                    displayedIsAllDay = ListScheduleViewModel.IsDisplayedAllDay(
                        IsAllDay
                        , DisplayedStartDate
                        , DisplayedEndDate
                        , Date
                        );
                }
                return displayedIsAllDay.Value;
            }
        }
        /// <summary>
        /// Same lazy pattern as displayedIsAllDay: the getter computes once from the current
        /// inputs, and the handler sets the field back to null when an input changes.
        /// </summary>
        private string displayedPeriodText;
        public string DisplayedPeriodText
        {
            get
            {
                if (displayedPeriodText == null)
                {
                    displayedPeriodText = ToDisplayedPeriodText(
                        IsAllDay
                        , DisplayedStartDate
                        , DisplayedEndDate
                        , Date
                        );
                }
                return displayedPeriodText;
            }
        }
        private string displayedTimeText;
        public string DisplayedTimeText
        {
            get
            {
                if (displayedTimeText == null)
                {
                    displayedTimeText = ToDisplayedTimeText(
                        IsAllDay
                        , IsAnniversary
                        , IsHoliday
                        , DisplayedStartDate
                        , Date
                        );
                }
                return displayedTimeText;
            }
        }
        /// <summary>
        /// Cached repeat label. Only a RepeatString change invalidates it.
        /// </summary>
        private string displayedRepeatString;
        public string DisplayedRepeatString
        {
            get
            {
                if (displayedRepeatString == null)
                {
                    displayedRepeatString = ToDisplayedRepeatString(
                        RepeatString
                        );
                }
                return displayedRepeatString;
            }
        }

        /// <summary>
        /// Invalidates cached display values whose inputs changed, then notifies their bindings.
        /// Each switch lists exactly the inputs of the values it clears. For example, the time text
        /// does not read the end date, so DisplayedEndDate is absent from the second switch.
        /// </summary>
        private void ListScheduleScheduleViewModel_PropertyChanged(
            object sender
            , PropertyChangedEventArgs e
            )
        {
            switch (e.PropertyName)
            {
                case "Date":
                case "DisplayedStartDate":
                case "DisplayedEndDate":
                case "IsAllDay":
                    displayedIsAllDay = null;
                    displayedPeriodText = null;
                    // The notification is raised after the caches are cleared, so a binding that
                    // re-reads on it recomputes from the new inputs instead of receiving the stale
                    // string.
                    OnPropertyChanged("DisplayedIsAllDay", "DisplayedPeriodText");
                    break;
                case "RepeatString":
                    displayedRepeatString = null;
                    OnPropertyChanged("DisplayedRepeatString");
                    break;
            }

            // A second switch is needed because one switch cannot repeat a case label, and Date,
            // DisplayedStartDate and IsAllDay feed both groups of cached values.
            switch (e.PropertyName)
            {
                case "Date":
                case "IsAnniversary":
                case "IsHoliday":
                case "DisplayedStartDate":
                case "IsAllDay":
                    displayedTimeText = null;
                    OnPropertyChanged("DisplayedTimeText");
                    break;
            }
        }

        /// <summary>
        /// Created on first access. Every change to its membership, or to a member's properties, is
        /// re-raised as a change of this property.
        /// </summary>
        private ObservableCollection<CommunityItemViewModel> sharedCommunityItemViewModels;
        public ObservableCollection<CommunityItemViewModel> SharedCommunityItemViewModels
        {
            get
            {
                if (this.sharedCommunityItemViewModels == null)
                {
                    this.sharedCommunityItemViewModels = new ObservableCollection<CommunityItemViewModel>();
                    this.sharedCommunityItemViewModels.CollectionChanged += (
                        _
                        , e
                        ) =>
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                            case NotifyCollectionChangedAction.Remove:
                            case NotifyCollectionChangedAction.Replace:
                                // Add, Remove and Replace carry the affected items, so old items
                                // are unhooked and new ones hooked. Removing the handler before
                                // adding it keeps a single subscription even if an item that was
                                // already hooked is added.
                                if (e.OldItems != null)
                                {
                                    foreach (CommunityItemViewModel communityItemViewModel in e.OldItems)
                                    {
                                        communityItemViewModel.PropertyChanged -= CommunityItemViewModel_PropertyChanged;
                                    }
                                }
                                if (e.NewItems != null)
                                {
                                    foreach (CommunityItemViewModel communityItemViewModel in e.NewItems)
                                    {
                                        communityItemViewModel.PropertyChanged -= CommunityItemViewModel_PropertyChanged;
                                        communityItemViewModel.PropertyChanged += CommunityItemViewModel_PropertyChanged;
                                    }
                                }
                                break;
                            // Reset does not list the removed items, so only the items now present
                            // are rehooked, with the same remove-then-add guard. After a Clear
                            // this loop does nothing.
                            case NotifyCollectionChangedAction.Reset:
                                foreach (CommunityItemViewModel communityItemViewModel in this.sharedCommunityItemViewModels)
                                {
                                    communityItemViewModel.PropertyChanged -= CommunityItemViewModel_PropertyChanged;
                                    communityItemViewModel.PropertyChanged += CommunityItemViewModel_PropertyChanged;
                                }
                                break;
                        }

                        // Raised for every action, Move included, so bindings on the property
                        // re-evaluate whenever membership changes.
                        OnPropertyChanged("SharedCommunityItemViewModels");
                    };
                }
                return this.sharedCommunityItemViewModels;
            }
        }
        /// <summary>
        /// Bubbles any change inside a member item up as a change of the whole collection property,
        /// so bindings on this row refresh.
        /// </summary>
        private void CommunityItemViewModel_PropertyChanged(
            object sender
            , PropertyChangedEventArgs e
            )
        {
            OnPropertyChanged("SharedCommunityItemViewModels");
        }

        /// <summary>
        /// Sorted view over SharedCommunityItemViewModels. Reading it creates that collection if
        /// needed, and the default sort descriptions are added only once, when the view is created.
        /// </summary>
        private ListCollectionView sharedCommunityItemCollectionView;
        public ListCollectionView SharedCommunityItemCollectionView
        {
            get
            {
                if (sharedCommunityItemCollectionView == null)
                {
                    sharedCommunityItemCollectionView = new ListCollectionView(
                        SharedCommunityItemViewModels
                        );

                    foreach (SortDescription sortDescription in CommunityItemViewModel.DefaultSortDescriptions)
                    {
                        this.sharedCommunityItemCollectionView.SortDescriptions.Add(sortDescription);
                    }
                }
                return this.sharedCommunityItemCollectionView;
            }
        }

        private bool isDeleteAvailable;
        public bool IsDeleteAvailable
        {
            get
            {
                return isDeleteAvailable;
            }
            set
            {
                SetProperty(ref isDeleteAvailable, value, "IsDeleteAvailable");
            }
        }

        /// <summary>
        /// Built on first access and then kept, so every binding shares one command instance and
        /// its can-execute check.
        /// </summary>
        private DelegateCommand toggleIsImportantCommand;
        public ICommand ToggleIsImportantCommand
        {
            get
            {
                if (toggleIsImportantCommand ==  null)
                {
                    toggleIsImportantCommand = new DelegateCommand(
                        ToggleIsImportant
                        , CanToggleIsImportant
                        );
                }
                return toggleIsImportantCommand;
            }
        }
        /// <summary>
        /// Asks the shared list helper whether this row may be switched to the opposite of its
        /// current importance.
        /// </summary>
        public bool CanToggleIsImportant()
        {
            return ListScheduleViewModel.CanEditIsImportantItem(
                Dispatcher
                , new SchedulableItemViewModel[] { this }
                , !IsImportant
                );
        }
        public void ToggleIsImportant()
        {
            // The check is repeated because the method is public and can be called without going
            // through the command's can-execute gate.
            if (!CanToggleIsImportant())
            {
                return;
            }
            ListScheduleViewModel.EditIsImportantItem(
                Dispatcher
                , new SchedulableItemViewModel[] { this }
                , !IsImportant
                );
        }

        private DelegateCommand editCommand;
        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    editCommand = new DelegateCommand(
                        Edit
                        , CanEdit
                        );
                }
                return editCommand;
            }
        }
        public bool CanEdit()
        {
            // Editing needs both a signed-in identity and a live connection. If either is missing,
            // the command is disabled.
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }
        public void Edit()
        {
            if (!CanEdit())
            {
                return;
            }
            // The editor is opened by Key, which the base Apply copies from the schedule.
            App.OpenScheduleEditorWindowAsync(Key);
        }

        private DelegateCommand deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new DelegateCommand(
                        Delete
                        , CanDelete
                        );
                }
                return deleteCommand;
            }
        }

        public bool CanDelete()
        {
            return ListScheduleViewModel.CanDeleteItem(
                Dispatcher
                , new SchedulableItemViewModel[] { this }
                );
        }
        
        /// <summary>
        /// askDelete is passed unchanged to the shared delete helper. The parameterless overload,
        /// which DeleteCommand uses, passes true.
        /// </summary>
        public void Delete(bool askDelete)
        {
            if (!CanDelete())
            {
                return;
            }

            ListScheduleViewModel.DeleteItem(
                Dispatcher
                , new SchedulableItemViewModel[] { this }
                , askDelete
                );
        }
        public void Delete()
        {
            Delete(true);
        }

        private DelegateCommand<Color> editColorCommand;
        public ICommand EditColorCommand
        {
            get
            {
                if (editColorCommand == null)
                {
                    editColorCommand = new DelegateCommand<Color>(
                        EditColor
                        , CanEditColor
                        );
                }
                return editColorCommand;
            }
        }
        /// <summary>
        /// The proposed color is part of the check, so the helper can decide per color whether this
        /// row may take it.
        /// </summary>
        public bool CanEditColor(Color color)
        {
            return ListScheduleViewModel.CanEditItemColor(
                Dispatcher
                , new SchedulableItemViewModel[] { this }
                , color
                );
        }
        public void EditColor(Color color)
        {
            ListScheduleViewModel.EditItemColor(
                Dispatcher
                , new SchedulableItemViewModel[] { this }
                , color
                );
        }
        /// <summary>
        /// Names are matched case-insensitively, since the third argument to String.Compare is
        /// true. A match returns false, and every other name, including CreateDate handled in the
        /// base override, goes on to the base check.
        /// </summary>
        protected override bool IsPropertyAffectingUpdateDate(
            string propertyName
            ) 
        {
            foreach (string excludedPropertyName in new string[] 
                    {
                        "IsLastFilterSatisfiedItemInGroup"
                    })
            {
                if (String.Compare(excludedPropertyName, propertyName, true) == 0)
                {
                    return false;
                }
            }
            return base.IsPropertyAffectingUpdateDate(propertyName);
        }
    }
}
