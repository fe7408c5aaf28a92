/*
 * Edits one schedule for a window by holding each input in its own field, filling them either from
 * a stored schedule or from defaults, and building a Schedule back from them on save. LoadAsync
 * chains engine calls (schedule, the user's setting for it, owner and shared users, shared groups)
 * and ends the load at the first failure. LoadRelatedAsync then loads the calendar selection, and
 * Apply copies everything into the properties. Several setters pull one another along: IsAllDay
 * and ScheduleType, start and end date, and repeat type and subtype. Save runs ToSchedule before
 * BeginSave, then chains the schedule write, the user setting and the attachments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Adds or edits one schedule: name, period, all day, type, repeat, calendars, owner, the users
    /// and groups it is shared with, the user's own importance and color, and attachments. Saving
    /// goes through the engine's AddScheduleAsync or EditScheduleAsync, then the user setting,
    /// then the attachments.
    /// </summary>
    public class ScheduleEditorWindowViewModel : FileAttachableEditorWindowViewModel
    {
        /// <summary>
        /// Times are typed as 24-hour text in this pattern with the invariant culture. Formatting
        /// into the fields and parsing in CombineDateTime both use it, so 9:05 in the afternoon
        /// shows as "21:05".
        /// </summary>
        private const string TimeFormat = "HH:mm";

        /// <summary>
        /// The loaded schedule, or null for a new one. ToSchedule builds the result from it, and
        /// ToRepeat compares its repeat with the edited one.
        /// </summary>
        private Schedule schedule;
        /// <summary>
        /// The user's loaded setting for this schedule, or null when there is none. Save compares
        /// the edited importance and color with it to decide whether a write is needed.
        /// </summary>
        private ScheduleUserSetting scheduleUserSetting;
        private string name;
        private string description;
        private DateTime? startDateDate;
        /// <summary>
        /// Raw time text kept apart from the date. It can hold anything the user typed and is only
        /// checked when CombineDateTime parses it.
        /// </summary>
        private string startDateTime;
        /// <summary>
        /// The end as shown to the user. Apply fills it through Period.GetUserFriendlyEndDate, and
        /// ToSchedule turns it back with Period.GetEndDate.
        /// </summary>
        private DateTime? userFriendlyEndDateDate;
        private string userFriendlyEndDateTime;
        private bool isAllDay;
        private ScheduleEditorWindowScheduleType scheduleType;
        private bool isImportant;
        private Color? color;
        /// <summary>
        /// Recomputed from the selected calendars whenever the calendar selection changes.
        /// </summary>
        private Color defaultColor = PredefinedColors.DefaultScheduleColor;
        private bool isRepeated;
        /// <summary>
        /// These defaults match what ApplyRepeat sets when there is no repeat: weekly, every 1.
        /// </summary>
        private RepeatIntervalType repeatIntervalType = RepeatIntervalType.Week;
        private int repeatInterval = 1;
        private RepeatIntervalSubtype? repeatIntervalSubtype;
        /// <summary>
        /// One character per weekday, indexed by the DayOfWeek value (Sunday 0 to Saturday 6), with
        /// '1' marking a repeated day. "0100010" means Monday and Friday. ApplyRepeat replaces the
        /// array, and ToRepeat turns it back into a string for weekly repeats.
        /// </summary>
        private char[] repeatDayOfWeeks = "0000000".ToCharArray();
        private bool isInfiniteRepeat = true;
        private DateTime? repeatEndDateDate;
        private UserViewModel ownerViewModel;
        private ObservableCollection<CommunityItemViewModel> readAuthorityCommunityItemViewModels;
        private ListCollectionView readAuthorityCommunityItemCollectionView;
        private CalendarSelectorViewModel calendarSelectorViewModel;
        private DelegateCommand<System.Collections.IList> removeAuthorityCommunityItemCommand;

        public ScheduleEditorWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        protected override FileLinkTargetType TargetType
        {
            get { return FileLinkTargetType.Schedule; }
        }

        public override string WindowTitle
        {
            get { return this.IsNew ? Properties.Resources.ScheduleEditorWindow_Title_AddSchedule : Properties.Resources.ScheduleEditorWindow_Title_EditSchedule; }
        }

        public override bool IsAttachmentSupported
        {
            get
            {
                var coreMetadata = App.Engine.GetCachedMetadata();
                return coreMetadata != null && coreMetadata.IsScheduleAttachedFileSupported;
            }
        }

        #region Properties

        public string Name
        {
            get { return this.name; }
            set { this.SetEditedProperty(ref this.name, value, "Name"); }
        }

        public string Description
        {
            get { return this.description; }
            set { this.SetEditedProperty(ref this.description, value, "Description"); }
        }

        /// <summary>
        /// Moving the start date moves the end date by as much, so the length stays; not between
        /// BeginInit and EndInit, where both are set together. A value with a time of day also
        /// sets the time.
        /// </summary>
        public DateTime? StartDateDate
        {
            get { return this.startDateDate; }
            set
            {
                // A value carrying a time of day is split. 14:30 goes to StartDateTime as "14:30",
                // and only the date part is stored here.
                if (value.HasValue && value.Value.TimeOfDay != TimeSpan.Zero)
                {
                    this.StartDateTime = value.Value.ToString(TimeFormat, CultureInfo.InvariantCulture);
                    value = value.Value.Date;
                }
                // The old date is taken before the set so the distance moved can be measured.
                var oldValue = this.startDateDate;
                if (!this.SetEditedProperty(ref this.startDateDate, value, "StartDateDate"))
                    return;
                // Only the whole-day difference is applied, and times are untouched. Moving the
                // start from the 3rd to the 5th moves an end on the 4th to the 6th. Nothing shifts
                // while applying loaded data, or when either start date or the end date is null.
                if (!this.IsInitializing && !this.IsApplying && oldValue.HasValue && value.HasValue && this.userFriendlyEndDateDate.HasValue)
                    this.UserFriendlyEndDateDate = this.userFriendlyEndDateDate.Value + (value.Value.Date - oldValue.Value.Date);
            }
        }

        public string StartDateTime
        {
            get { return this.startDateTime; }
            set { this.SetEditedProperty(ref this.startDateTime, value, "StartDateTime"); }
        }

        public DateTime? UserFriendlyEndDateDate
        {
            get { return this.userFriendlyEndDateDate; }
            set
            {
                // Same split as the start. Changing the end never moves the start.
                if (value.HasValue && value.Value.TimeOfDay != TimeSpan.Zero)
                {
                    this.UserFriendlyEndDateTime = value.Value.ToString(TimeFormat, CultureInfo.InvariantCulture);
                    value = value.Value.Date;
                }
                this.SetEditedProperty(ref this.userFriendlyEndDateDate, value, "UserFriendlyEndDateDate");
            }
        }

        public string UserFriendlyEndDateTime
        {
            get { return this.userFriendlyEndDateTime; }
            set { this.SetEditedProperty(ref this.userFriendlyEndDateTime, value, "UserFriendlyEndDateTime"); }
        }

        /// <summary>
        /// Anniversaries and holidays are all-day (the contract refuses anything else).
        /// </summary>
        public bool IsAllDay
        {
            get { return this.isAllDay; }
            set
            {
                // Turning all-day off forces the type back to Schedule, and the ScheduleType
                // setter turns all-day on for the other types, so the two never disagree. The
                // calls end there: setting Schedule does not touch IsAllDay, and setting all-day
                // on does not touch the type.
                if (this.SetEditedProperty(ref this.isAllDay, value, "IsAllDay", "IsNotAllDay") && !value)
                    this.ScheduleType = ScheduleEditorWindowScheduleType.Schedule;
            }
        }

        public bool IsNotAllDay
        {
            get { return !this.isAllDay; }
        }

        public ScheduleEditorWindowScheduleType ScheduleType
        {
            get { return this.scheduleType; }
            set
            {
                // Also notifies the three boolean type properties, so every radio button bound to
                // them updates.
                if (this.SetEditedProperty(ref this.scheduleType, value, "ScheduleType", "IsScheduleType", "IsAnniversaryType", "IsHolidayType")
                    && value != ScheduleEditorWindowScheduleType.Schedule)
                    this.IsAllDay = true;
            }
        }

        public bool IsScheduleType
        {
            get { return this.scheduleType == ScheduleEditorWindowScheduleType.Schedule; }
            // False is ignored. Only the button being checked picks a type, and the one being
            // unchecked must not undo that.
            set { if (value) this.ScheduleType = ScheduleEditorWindowScheduleType.Schedule; }
        }

        public bool IsAnniversaryType
        {
            get { return this.scheduleType == ScheduleEditorWindowScheduleType.Anniversary; }
            set { if (value) this.ScheduleType = ScheduleEditorWindowScheduleType.Anniversary; }
        }

        public bool IsHolidayType
        {
            get { return this.scheduleType == ScheduleEditorWindowScheduleType.Holiday; }
            set { if (value) this.ScheduleType = ScheduleEditorWindowScheduleType.Holiday; }
        }

        /// <summary>
        /// The user's own importance (ScheduleUserSetting), not the schedule's default.
        /// </summary>
        public bool IsImportant
        {
            get { return this.isImportant; }
            set { this.SetEditedProperty(ref this.isImportant, value, "IsImportant"); }
        }

        /// <summary>
        /// The user's own color; null shows the default color of the first calendar.
        /// </summary>
        public Color? Color
        {
            get { return this.color; }
            set { this.SetEditedProperty(ref this.color, value, "Color"); }
        }

        public Color DefaultColor
        {
            get { return this.defaultColor; }
            // Set with SetProperty rather than SetEditedProperty, since it follows the calendar
            // selection instead of user input.
            private set { this.SetProperty(ref this.defaultColor, value, "DefaultColor"); }
        }

        public bool IsRepeated
        {
            get { return this.isRepeated; }
            set { this.SetEditedProperty(ref this.isRepeated, value, "IsRepeated"); }
        }

        /// <summary>
        /// The repeat type as the index of the combo box items: day, week, month, year.
        /// </summary>
        public int RepeatIntervalTypeIndex
        {
            // The index is the enum's underlying value, so the combo box order has to follow the
            // RepeatIntervalType values.
            get { return (int)this.repeatIntervalType; }
            set
            {
                // Only an actual change continues, and it also refreshes the three type flags.
                if (!this.SetEditedProperty(ref this.repeatIntervalType, (RepeatIntervalType)value, "RepeatIntervalTypeIndex", "IsWeekRepeat", "IsMonthRepeat", "IsYearRepeat"))
                    return;
                // A new type resets the subtype: month gives ExactDayInMonth, year gives
                // ExactDayInYear, and day or week clear it. ApplyRepeat writes the type field
                // directly so that a loaded subtype is not reset here.
                this.RepeatIntervalSubtype = this.IsMonthRepeat ? CoolendarCommonApi.DataContracts.RepeatIntervalSubtype.ExactDayInMonth
                    : this.IsYearRepeat ? CoolendarCommonApi.DataContracts.RepeatIntervalSubtype.ExactDayInYear : (RepeatIntervalSubtype?)null;
            }
        }

        public bool IsWeekRepeat
        {
            get { return this.repeatIntervalType == RepeatIntervalType.Week; }
        }

        public bool IsMonthRepeat
        {
            get { return this.repeatIntervalType == RepeatIntervalType.Month; }
        }

        public bool IsYearRepeat
        {
            get { return this.repeatIntervalType == RepeatIntervalType.Year; }
        }

        public int RepeatInterval
        {
            get { return this.repeatInterval; }
            set { this.SetEditedProperty(ref this.repeatInterval, value, "RepeatInterval"); }
        }

        public RepeatIntervalSubtype? RepeatIntervalSubtype
        {
            get { return this.repeatIntervalSubtype; }
            set { this.SetEditedProperty(ref this.repeatIntervalSubtype, value, "RepeatIntervalSubtype"); }
        }

        private bool GetRepeatDayOfWeek(DayOfWeek dayOfWeek)
        {
            return this.repeatDayOfWeeks[(int)dayOfWeek] == '1';
        }

        private void SetRepeatDayOfWeek(DayOfWeek dayOfWeek, bool value, string propertyName)
        {
            // An unchanged value returns early, with no notification and no dirty mark.
            if (this.GetRepeatDayOfWeek(dayOfWeek) == value)
                return;
            // Edits the array in place, which ToRepeat reads when a weekly repeat is saved.
            this.repeatDayOfWeeks[(int)dayOfWeek] = value ? '1' : '0';
            this.OnPropertyChanged(propertyName);
            this.MarkDirty();
        }

        /// <summary>
        /// One property per weekday so each check box binds on its own, all backed by the shared
        /// character array.
        /// </summary>
        public bool IsSundayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Sunday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Sunday, value, "IsSundayRepeated"); } }

        public bool IsMondayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Monday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Monday, value, "IsMondayRepeated"); } }

        public bool IsTuesdayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Tuesday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Tuesday, value, "IsTuesdayRepeated"); } }

        public bool IsWednesdayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Wednesday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Wednesday, value, "IsWednesdayRepeated"); } }

        public bool IsThursdayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Thursday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Thursday, value, "IsThursdayRepeated"); } }

        public bool IsFridayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Friday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Friday, value, "IsFridayRepeated"); } }

        public bool IsSaturdayRepeated { get { return this.GetRepeatDayOfWeek(DayOfWeek.Saturday); } set { this.SetRepeatDayOfWeek(DayOfWeek.Saturday, value, "IsSaturdayRepeated"); } }

        public bool IsInfiniteRepeat
        {
            get { return this.isInfiniteRepeat; }
            set { this.SetEditedProperty(ref this.isInfiniteRepeat, value, "IsInfiniteRepeat"); }
        }

        /// <summary>
        /// The last day the repeat may fall on.
        /// </summary>
        public DateTime? RepeatEndDateDate
        {
            get { return this.repeatEndDateDate; }
            set { this.SetEditedProperty(ref this.repeatEndDateDate, value, "RepeatEndDateDate"); }
        }

        public UserViewModel OwnerViewModel
        {
            get { return this.ownerViewModel; }
            set { this.SetEditedProperty(ref this.ownerViewModel, value, "OwnerViewModel"); }
        }

        public ObservableCollection<CommunityItemViewModel> ReadAuthorityCommunityItemViewModels
        {
            get
            {
                // Created on first use. Every add, remove or clear marks the editor dirty,
                // including the Clear that Apply does before filling it.
                if (this.readAuthorityCommunityItemViewModels == null)
                {
                    this.readAuthorityCommunityItemViewModels = new ObservableCollection<CommunityItemViewModel>();
                    this.readAuthorityCommunityItemViewModels.CollectionChanged += (_, e) => this.MarkDirty();
                }
                return this.readAuthorityCommunityItemViewModels;
            }
        }

        public ListCollectionView ReadAuthorityCommunityItemCollectionView
        {
            // Built once over the same collection, so later adds and removes show in this sorted
            // view.
            get { return this.readAuthorityCommunityItemCollectionView ?? (this.readAuthorityCommunityItemCollectionView = CommunityItemViewModel.CreateSortedView(this.ReadAuthorityCommunityItemViewModels)); }
        }

        /// <summary>
        /// The schedule's calendars; only those the user may add schedules to are offered.
        /// </summary>
        public CalendarSelectorViewModel CalendarSelectorViewModel
        {
            get
            {
                if (this.calendarSelectorViewModel == null)
                {
                    this.calendarSelectorViewModel = new CalendarSelectorViewModel(this.Dispatcher);
                    this.calendarSelectorViewModel.IsWriteScheduleAvailableOnly = true;
                    // Any change to the selected calendars marks the editor dirty and recomputes
                    // the fallback color.
                    this.calendarSelectorViewModel.SelectedCalendarViewModels.CollectionChanged += (_, e) =>
                    {
                        this.MarkDirty();
                        // The fallback comes from the selected calendars and the engine's cached
                        // color configuration. It is what shows while Color is null.
                        this.DefaultColor = ScheduleViewModel.GetActualDefaultColor(this.calendarSelectorViewModel.SelectedCalendarCollectionView, App.Engine.GetCachedDefaultColorConfig());
                    };
                }
                return this.calendarSelectorViewModel;
            }
        }

        /// <summary>
        /// Takes the list box's SelectedItems.
        /// </summary>
        public ICommand RemoveAuthorityCommunityItemCommand
        {
            get
            {
                if (this.removeAuthorityCommunityItemCommand == null)
                {
                    this.removeAuthorityCommunityItemCommand = new DelegateCommand<System.Collections.IList>(
                        p =>
                        {
                            // The selection is copied before anything is removed, because the list
                            // comes from the list box and removals can change it.
                            var items = p.Cast<CommunityItemViewModel>().ToArray();
                            // Users and groups are counted apart for the question. Any answer but
                            // OK removes nothing.
                            if (UIHelper.AskDeleteCommunityItemsFromShareList(items.Count(q => q.IsGroup), items.Count(q => !q.IsGroup)) != System.Windows.MessageBoxResult.OK)
                                return;
                            foreach (var item in items)
                                this.ReadAuthorityCommunityItemViewModels.Remove(item);
                        },
                        p => p != null && p.Count > 0 && this.CanDropCommunityItem());
                }
                return this.removeAuthorityCommunityItemCommand;
            }
        }

        #endregion

        #region Sharing

        public bool CanDropCommunityItem()
        {
            // Drops are accepted only outside view mode and while the base state reports IsNormal.
            return !this.IsViewMode && this.IsNormal;
        }

        public bool CanMoveAuthorityCommunityItem(IList<CommunityItem> communityItems)
        {
            // True when at least one item is not yet represented in the share list. Null or empty
            // input gives false.
            return communityItems != null && communityItems.Any(p => !this.ReadAuthorityCommunityItemViewModels.Any(q => q.Represents(p)));
        }

        /// <summary>
        /// Adds the users and groups not yet in the share list.
        /// </summary>
        public void MoveAuthorityCommunityItem(IList<CommunityItem> communityItems)
        {
            if (!this.CanDropCommunityItem() || communityItems == null)
                return;

            // The filter is materialised before the adds, so it is checked against the list as it
            // stood when the call began.
            foreach (var communityItem in communityItems.Where(p => !this.ReadAuthorityCommunityItemViewModels.Any(q => q.Represents(p))).ToArray())
                this.ReadAuthorityCommunityItemViewModels.Add(CommunityItemViewModel.Create(this.Dispatcher, communityItem));
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the schedule with that key, or prepares a new one (starting at the next full hour
        /// for an hour, owned by the user) when the key is null.
        /// </summary>
        public void LoadAsync(int? scheduleKey = null, Action<AsyncEndedEventArgs> callback = null, bool refreshIfSameKey = true)
        {
            // CanStartLoad decides from the key, refreshIfSameKey and the callback whether a load
            // starts. When it returns false, nothing is fetched.
            if (!this.CanStartLoad(scheduleKey, refreshIfSameKey, callback))
                return;

            // The identity serves as the owner of a new schedule and, in Apply, to decide view
            // mode.
            var identity = App.Engine.GetIdentity();
            if (scheduleKey == null)
            {
                // For a new schedule only the current user is fetched. Everything else passed on
                // is empty or null.
                App.Engine.GetUserByKeyAsync(new[] { identity.Key }, e =>
                {
                    if (!e.IsSuccess)
                        this.EndLoad(e.Error, null, callback);
                    else
                        this.LoadRelatedAsync(null, null, e.Result, new Group[0], identity, callback);
                });
                return;
            }

            App.Engine.GetScheduleByKeyAsync(new[] { scheduleKey.Value }, e =>
            {
                // An empty result counts as a failure too, and S_InvalidSchedule is reported when
                // the engine gave no error.
                if (!e.IsSuccess || !e.Result.Any())
                {
                    this.EndLoad(e.Error ?? new InvalidOperationException(Properties.Resources.S_InvalidSchedule), null, callback);
                    return;
                }
                var loadedSchedule = e.Result[0];
                App.Engine.GetScheduleUserSettingAsync(new[] { scheduleKey.Value }, e2 =>
                {
                    if (!e2.IsSuccess)
                    {
                        this.EndLoad(e2.Error, null, callback);
                        return;
                    }
                    // Owner first, then shared users, with duplicates removed. Owner 5 with shared
                    // users 5 and 7 fetches 5 and 7 once each. Null shared keys count as none.
                    var userKeys = new[] { loadedSchedule.OwnerKey }.Concat(loadedSchedule.SharedUserKeys ?? new int[0]).Distinct().ToArray();
                    App.Engine.GetUserByKeyAsync(userKeys, e3 =>
                    {
                        if (!e3.IsSuccess)
                        {
                            this.EndLoad(e3.Error, null, callback);
                            return;
                        }
                        // Null group keys count as none.
                        App.Engine.GetGroupByKeyAsync(loadedSchedule.SharedGroupKeys ?? new int[0], e4 =>
                        {
                            if (!e4.IsSuccess)
                            {
                                this.EndLoad(e4.Error, null, callback);
                                return;
                            }
                            // The setting matching this key is picked out, and it is null when the
                            // user has none.
                            this.LoadRelatedAsync(loadedSchedule, e2.Result.FirstOrDefault(p => p.ScheduleKey == scheduleKey.Value), e3.Result, e4.Result, identity, callback);
                        });
                    });
                });
            }, true);
        }

        /// <summary>
        /// Loads the calendar selection, then applies everything on the dispatcher and loads the
        /// attachments.
        /// </summary>
        private void LoadRelatedAsync(Schedule loadedSchedule, ScheduleUserSetting loadedUserSetting, IList<User> users, IList<Group> groups,
            Identity identity, Action<AsyncEndedEventArgs> callback)
        {
            // Runs inside BeginInvoke, so the calendar selector is created and starts loading on
            // the dispatcher.
            this.BeginInvoke(() =>
            {
                // A new schedule starts with no calendars selected.
                var calendarKeys = loadedSchedule != null ? loadedSchedule.CalendarKeys : new int[0];
                this.CalendarSelectorViewModel.LoadAsync(calendarKeys, e =>
                {
                    // Apply is handed to EndLoad together with the load error rather than called
                    // here.
                    this.EndLoad(e.Error, () => this.Apply(loadedSchedule, loadedUserSetting, users, groups, identity), callback);
                }, true);
            });
        }

        private void Apply(Schedule loadedSchedule, ScheduleUserSetting loadedUserSetting, IList<User> users, IList<Group> groups, Identity identity)
        {
            this.schedule = loadedSchedule;
            this.scheduleUserSetting = loadedUserSetting;
            // Cleared first so a reload does not stack entries. The clear also marks the editor
            // dirty through the collection handler.
            this.ReadAuthorityCommunityItemViewModels.Clear();

            if (loadedSchedule == null)
            {
                // The next full hour today: at 14:25 the start is 15:00 and the end 16:00. At
                // 23:40 the hour adds 24, so both start and end fall on the next day, 00:00 to
                // 01:00.
                var start = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
                this.Key = null;
                this.Name = null;
                this.Description = null;
                this.IsAllDay = false;
                this.ScheduleType = ScheduleEditorWindowScheduleType.Schedule;
                // The end is set after the start, so any shift the start setter makes to a
                // previous end is overwritten.
                this.StartDateDate = start.Date;
                this.StartDateTime = start.ToString(TimeFormat, CultureInfo.InvariantCulture);
                this.UserFriendlyEndDateDate = start.AddHours(1).Date;
                this.UserFriendlyEndDateTime = start.AddHours(1).ToString(TimeFormat, CultureInfo.InvariantCulture);
                this.IsImportant = false;
                this.Color = null;
                // With no repeat, the weekly default marks the start's weekday.
                this.ApplyRepeat(null, start);
                this.ApplyOwner(identity.Key, users);
                this.IsViewMode = false;
                return;
            }

            // Converts the stored end into the end shown to the user. The result is read with
            // .Value, so a null conversion throws here.
            var userFriendlyEndDate = Period.GetUserFriendlyEndDate(loadedSchedule.IsAllDay, loadedSchedule.LocalEndDate).Value;
            this.Key = loadedSchedule.Key;
            this.Name = loadedSchedule.Name;
            this.Description = loadedSchedule.Description;
            // All-day comes before the type. A loaded holiday that is not all-day first gets type
            // Schedule from IsAllDay, then Holiday sets all-day back on, so the type wins.
            this.IsAllDay = loadedSchedule.IsAllDay;
            // Holiday is tested before anniversary because ToSchedule marks a holiday with both
            // flags.
            this.ScheduleType = loadedSchedule.IsHoliday ? ScheduleEditorWindowScheduleType.Holiday
                : loadedSchedule.IsAnniversary ? ScheduleEditorWindowScheduleType.Anniversary : ScheduleEditorWindowScheduleType.Schedule;
            this.StartDateDate = loadedSchedule.LocalStartDate.Date;
            this.StartDateTime = loadedSchedule.LocalStartDate.ToString(TimeFormat, CultureInfo.InvariantCulture);
            this.UserFriendlyEndDateDate = userFriendlyEndDate.Date;
            this.UserFriendlyEndDateTime = userFriendlyEndDate.ToString(TimeFormat, CultureInfo.InvariantCulture);
            // Combines the schedule's importance with the user's setting.
            this.IsImportant = loadedSchedule.GetActualIsImportant(loadedUserSetting);
            // A null color leaves DefaultColor showing.
            this.Color = loadedUserSetting != null ? loadedUserSetting.Color : null;
            this.ApplyRepeat(loadedSchedule, loadedSchedule.LocalStartDate);

            this.ApplyOwner(loadedSchedule.OwnerKey, users);
            foreach (var userKey in loadedSchedule.SharedUserKeys ?? new int[0])
            {
                var user = users.FirstOrDefault(p => p.Key == userKey);
                // A user the engine did not return is still listed, built from the key alone.
                // Groups below get the same treatment.
                this.ReadAuthorityCommunityItemViewModels.Add(user != null ? new UserViewModel(this.Dispatcher, user) : new UserViewModel(this.Dispatcher, userKey));
            }
            foreach (var groupKey in loadedSchedule.SharedGroupKeys ?? new int[0])
            {
                var group = groups.FirstOrDefault(p => p.Key == groupKey);
                this.ReadAuthorityCommunityItemViewModels.Add(group != null ? new GroupViewModel(this.Dispatcher, group) : new GroupViewModel(this.Dispatcher, groupKey));
            }

            // Editing is allowed only when Authorizer permits it for this identity.
            this.IsViewMode = !Authorizer.CanEditSchedule(identity, loadedSchedule);
        }

        private void ApplyOwner(int ownerKey, IList<User> users)
        {
            var owner = users.FirstOrDefault(p => p.Key == ownerKey);
            this.OwnerViewModel = owner != null ? new UserViewModel(this.Dispatcher, owner) : new UserViewModel(this.Dispatcher, ownerKey);
        }

        private void ApplyRepeat(Schedule loadedSchedule, DateTime startDate)
        {
            var repeat = loadedSchedule != null ? loadedSchedule.Repeat : null;
            this.IsRepeated = repeat != null;
            // Written to the field, not through RepeatIntervalTypeIndex, so the loaded subtype set
            // next is not replaced by the type's default. The notifications at the end cover this.
            this.repeatIntervalType = repeat != null ? repeat.IntervalType : RepeatIntervalType.Week;
            this.RepeatInterval = repeat != null ? repeat.Interval : 1;
            this.RepeatIntervalSubtype = repeat != null ? repeat.IntervalSubtype : null;
            // The weekday string comes from the stored repeat when present, otherwise from the
            // start's weekday through Repeat.GetIntervalDayOfWeeks.
            this.repeatDayOfWeeks = (repeat != null && repeat.IntervalDayOfWeeks != null ? repeat.IntervalDayOfWeeks : Repeat.GetIntervalDayOfWeeks(startDate.DayOfWeek)).ToCharArray();
            // Infinite when there is no repeat or the repeat has no end date.
            this.IsInfiniteRepeat = repeat == null || repeat.EndDate == null;
            // The stored end is the midnight after the last day.
            this.RepeatEndDateDate = loadedSchedule != null && loadedSchedule.LocalRepeatEndDate.HasValue ? loadedSchedule.LocalRepeatEndDate.Value.AddDays(-1).Date : (DateTime?)null;
            // Notifies the properties whose fields were written directly above.
            this.OnPropertyChanged("RepeatIntervalTypeIndex", "IsWeekRepeat", "IsMonthRepeat", "IsYearRepeat",
                "IsSundayRepeated", "IsMondayRepeated", "IsTuesdayRepeated", "IsWednesdayRepeated", "IsThursdayRepeated", "IsFridayRepeated", "IsSaturdayRepeated");
        }

        #endregion

        #region Saving

        private static DateTime? CombineDateTime(DateTime? date, string time, bool isAllDay)
        {
            // A missing date gives null, which ToSchedule reports as missing or invalid.
            if (date == null)
                return null;
            // All-day ignores the time text entirely, so bad text there does not block the save.
            if (isAllDay)
                return date.Value.Date;

            DateTime parsedTime;
            // Only text matching the pattern exactly is accepted. "25:00" or empty text gives
            // null.
            if (!DateTime.TryParseExact(time, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                return null;
            // The date at midnight plus the parsed time: the 10th with "14:30" gives the 10th at
            // 14:30.
            return date.Value.Date + parsedTime.TimeOfDay;
        }

        /// <summary>
        /// Builds the schedule from the inputs; the message of the first input that can't be used
        /// is returned through error, and the contract's own validation runs last.
        /// </summary>
        public Schedule ToSchedule(int ownerKey, out string error)
        {
            error = null;
            // The checks run in this order, and only the first failure's message is returned.
            if (this.startDateDate == null)
                error = Properties.Resources.S_NoOrInvalidScheduleStartDateDate;
            else if (this.userFriendlyEndDateDate == null)
                error = Properties.Resources.S_NoOrInvalidScheduleEndDateDate;
            else if (CombineDateTime(this.startDateDate, this.startDateTime, this.isAllDay) == null)
                error = Properties.Resources.S_NoOrInvalidScheduleStartDateTime;
            else if (CombineDateTime(this.userFriendlyEndDateDate, this.userFriendlyEndDateTime, this.isAllDay) == null)
                error = Properties.Resources.S_NoOrInvalidScheduleEndDateTime;
            else if (this.isRepeated && !this.isInfiniteRepeat && this.repeatEndDateDate == null)
                error = Properties.Resources.S_NoOrInvalidScheduleRepeatEndDateDate;
            else if (this.isRepeated && this.repeatInterval < 1)
                error = Properties.Resources.S_InvalidScheduleRepeatInterval;
            if (error != null)
                return null;

            // Not null here, because the same calls passed the checks above.
            var startDate = CombineDateTime(this.startDateDate, this.startDateTime, this.isAllDay).Value;
            var endDate = Period.GetEndDate(this.isAllDay, CombineDateTime(this.userFriendlyEndDateDate, this.userFriendlyEndDateTime, this.isAllDay)).Value;

            // An edit starts from the loaded schedule, and a new one from new Schedule(true).
            var result = this.schedule != null ? new Schedule(this.schedule) : new Schedule(true);
            result.Name = this.name;
            result.Description = this.description;
            result.OwnerKey = ownerKey;
            result.IsAllDay = this.isAllDay;
            // Holidays set both flags, and anniversaries set only this one. Apply reads them back
            // holiday first.
            result.IsAnniversary = this.scheduleType != ScheduleEditorWindowScheduleType.Schedule;
            result.IsHoliday = this.scheduleType == ScheduleEditorWindowScheduleType.Holiday;
            // For these local or unspecified times the DateTimeOffset takes the local time zone
            // offset.
            result.StartDate = new DateTimeOffset(startDate);
            result.EndDate = new DateTimeOffset(endDate);
            result.CalendarKeys = this.CalendarSelectorViewModel.SelectedCalendarViewModels.Select(p => p.Key).ToArray();
            // The share list is split by IsGroup into user keys and group keys.
            result.SharedUserKeys = this.ReadAuthorityCommunityItemViewModels.Where(p => !p.IsGroup).Select(p => p.Key).ToArray();
            result.SharedGroupKeys = this.ReadAuthorityCommunityItemViewModels.Where(p => p.IsGroup).Select(p => p.Key).ToArray();
            result.Repeat = this.isRepeated ? this.ToRepeat() : null;

            try
            {
                // Normalize runs before Validate. An exception from either becomes the error text,
                // prefixed with S_InvalidSchedule, and no schedule is returned.
                result.Normalize();
                result.Validate();
            }
            catch (Exception ex)
            {
                error = Properties.Resources.S_InvalidSchedule + System.Environment.NewLine + ex.Message;
                return null;
            }
            return result;
        }

        /// <summary>
        /// Keeps the loaded repeat's exceptions only while the repeat rule and start stay the same,
        /// because they are indexes into the expanded repeat.
        /// </summary>
        private Repeat ToRepeat()
        {
            // The subtype is kept only for month and year repeats, and the weekday string only for
            // weekly ones.
            var repeat = new Repeat(true)
            {
                IntervalType = this.repeatIntervalType,
                Interval = this.repeatInterval,
                IntervalSubtype = this.IsMonthRepeat || this.IsYearRepeat ? this.repeatIntervalSubtype : null,
                IntervalDayOfWeeks = this.IsWeekRepeat ? new string(this.repeatDayOfWeeks) : null,
                EndDate = this.isInfiniteRepeat ? (DateTimeOffset?)null : new DateTimeOffset(this.repeatEndDateDate.Value.Date.AddDays(1)),
            };

            var loadedRepeat = this.schedule != null ? this.schedule.Repeat : null;
            // The weekday strings compare by value. The start is compared by date only, so
            // changing just the start time or the repeat end keeps the exceptions.
            if (loadedRepeat != null && loadedRepeat.IntervalType == repeat.IntervalType && loadedRepeat.Interval == repeat.Interval
                && loadedRepeat.IntervalSubtype == repeat.IntervalSubtype && loadedRepeat.IntervalDayOfWeeks == repeat.IntervalDayOfWeeks
                && this.schedule.LocalStartDate.Date == this.startDateDate.Value.Date)
            {
                // In every other case the new repeat keeps whatever Exceptions new Repeat(true)
                // gives.
                repeat.Exceptions = loadedRepeat.Exceptions;
            }
            return repeat;
        }

        public override bool CanSave()
        {
            // A schedule can't be saved without an owner.
            return base.CanSave() && this.OwnerViewModel != null;
        }

        /// <summary>
        /// Adds or edits the schedule, then writes the user's importance and color when they
        /// differ from what the schedule gives, then saves the attachments and closes.
        /// </summary>
        public override void Save()
        {
            string error;
            // With no owner set, -1 is passed as the key.
            var newSchedule = this.ToSchedule(this.OwnerViewModel != null ? this.OwnerViewModel.Key : -1, out error);
            // Input is checked before BeginSave, so bad input shows an error without starting a
            // save.
            if (newSchedule == null)
            {
                UIHelper.ShowError(error);
                return;
            }
            if (!this.BeginSave())
                return;

            // Taken now so edits made during the save do not change what is written.
            var isImportant = this.isImportant;
            var color = this.color;
            Action<int> saveUserSetting = scheduleKey =>
            {
                // Compared with what the schedule and the loaded setting give. When nothing
                // changed, no setting is written.
                var oldIsImportant = newSchedule.GetActualIsImportant(this.scheduleUserSetting);
                var oldColor = this.scheduleUserSetting != null ? this.scheduleUserSetting.Color : null;
                if (oldIsImportant == isImportant && oldColor == color)
                {
                    this.SaveAttachmentsNEndSave(scheduleKey);
                    return;
                }

                // Builds from the loaded setting when there is one, pointed at the saved
                // schedule's key.
                var userSetting = this.scheduleUserSetting != null ? new ScheduleUserSetting(this.scheduleUserSetting) : new ScheduleUserSetting(true);
                userSetting.ScheduleKey = scheduleKey;
                userSetting.IsImportant = isImportant;
                userSetting.Color = color;
                App.Engine.SetScheduleUserSettingAsync(new[] { userSetting }, e =>
                {
                    // A failed setting write only shows an error, on the dispatcher. The schedule
                    // is already saved, so the attachments are still saved.
                    if (!e.IsSuccess)
                        this.BeginInvoke(() => UIHelper.ShowError(Properties.Resources.S_FailedToSaveScheduleUserSetting + System.Environment.NewLine + e.Error.Message));
                    this.SaveAttachmentsNEndSave(scheduleKey);
                });
            };

            if (this.IsNew)
            {
                // Add returns the new schedule's key as the first result, and the user setting and
                // attachments use that key.
                App.Engine.AddScheduleAsync(new[] { newSchedule }, e =>
                {
                    if (!e.IsSuccess)
                    {
                        // When the schedule write fails, the save ends with the message, and
                        // neither the setting nor the attachments are written.
                        this.EndSave(Properties.Resources.S_FailedToSaveSchedule + System.Environment.NewLine + e.Error.Message);
                        return;
                    }
                    saveUserSetting(e.Result[0]);
                });
            }
            else
            {
                App.Engine.EditScheduleAsync(new[] { newSchedule }, e =>
                {
                    if (!e.IsSuccess)
                    {
                        this.EndSave(Properties.Resources.S_FailedToSaveSchedule + System.Environment.NewLine + e.Error.Message);
                        return;
                    }
                    // An edit keeps the schedule's existing key.
                    saveUserSetting(newSchedule.Key);
                });
            }
        }

        #endregion
    }
}
