/*
 * Turns a Schedule data contract, one concrete occurrence period of it, the current user's setting
 * for it and its owner into bindable properties. The constructor applies them in a fixed order:
 * period and schedule first, because the setting and owner steps read Schedule, then the setting,
 * the owner and finally the default color. An explicit color from the user setting wins. Otherwise
 * DefaultColor is used, taken from the first calendar in the sorted calendar view, else from a
 * configured schedule color, else from a predefined constant. Calendar collection and color
 * changes recompute that default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using Coolendar2Resources = global::Weldefen.Coolendar2.Properties.Resources;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    public class ScheduleViewModel
        : SchedulableItemViewModel
        , IFileLinkContainer 
    {
        /// <summary>
        /// Order matters here. Apply(actualPeriod, schedule) must run first, because
        /// Apply(ScheduleUserSetting) reads Schedule.DefaultIsImportant and Apply(User) falls back
        /// to Schedule.OwnerKey. AdjustDefaultColor runs last, and by reading
        /// CalendarCollectionView it creates the calendar collection and its sorted view during
        /// construction.
        /// </summary>
        public ScheduleViewModel(
            Dispatcher dispatcher
            , ISyncStateChecker containerSyncStateChecker
            , Period actualPeriod
            , Schedule schedule
            , ScheduleUserSetting scheduleUserSetting = null
            , User owner = null
            )
            : base(dispatcher)
        {
            ContainerSyncStateChecker = containerSyncStateChecker;

            Apply(actualPeriod, schedule);
            Apply(scheduleUserSetting);
            Apply(owner);
            
            AdjustDefaultColor();
        }

        public ScheduleViewModel(
            Dispatcher dispatcher
            , Period actualPeriod
            , Schedule schedule
            , ScheduleUserSetting scheduleUserSetting = null
            , User owner = null
            )
            : this(
                  dispatcher
                  , null
                  , actualPeriod
                  , schedule
                  , scheduleUserSetting
                  , owner
                  )
        {
        }
        
        /// <summary>
        /// Returns the ActualColor of the first element the enumerable yields, each element being
        /// cast to CalendarViewModel by the foreach. With the sorted CalendarCollectionView as
        /// input, the sort order decides which calendar's color wins. With no calendars it uses the
        /// config's ScheduleColor when one is set, and otherwise
        /// PredefinedColors.DefaultScheduleColor. For example, an empty view and a config whose
        /// ScheduleColor is null give the predefined color.
        /// </summary>
        public static Color GetActualDefaultColor(
            IEnumerable scheduleCalendars
            , DefaultColorConfig defaultColorConfig
            ) 
        {
            if (scheduleCalendars != null)
            {
                foreach (CalendarViewModel calendarViewModel in scheduleCalendars)
                {
                    return calendarViewModel.ActualColor;
                }
            }

            if (defaultColorConfig != null)
            {
                if (defaultColorConfig.ScheduleColor != null) 
                {
                    return defaultColorConfig.ScheduleColor.Value;
                }
            }

            return PredefinedColors.DefaultScheduleColor;
        }
        
        /// <summary>
        /// The four source objects have private setters, so they change only through the Apply
        /// overloads.
        /// </summary>
        public Period ActualPeriod
        {
            get;
            private set;
        }
        public Schedule Schedule
        {
            get;
            private set;
        }
        public ScheduleUserSetting ScheduleUserSetting
        {
            get;
            private set;
        }
        public User Owner
        {
            get;
            private set;
        }

        /// <summary>
        /// Replaces the schedule and period and recopies every derived field. All four null checks
        /// run before any assignment, so an ArgumentNullException leaves the previous state
        /// untouched.
        /// </summary>
        public virtual void Apply(
            Period actualPeriod
            , Schedule schedule
            )
        {
            if (actualPeriod == null)
            {
                throw new ArgumentNullException("actualPeriod");
            }
            if (actualPeriod.StartDate == null)
            {
                throw new ArgumentNullException("actualPeriod.StartDate");
            }
            if (actualPeriod.EndDate == null)
            {
                throw new ArgumentNullException("actualPeriod.EndDate");
            }
            if (schedule == null)
            {
                throw new ArgumentNullException("schedule");
            }

            ActualPeriod = actualPeriod;
            Schedule = schedule;

            ActualStartDate = actualPeriod.StartDate.Value;
            ActualEndDate = actualPeriod.EndDate.Value;
            // Reads Schedule.IsAllDay, which is why Schedule is assigned before this step.
            ActualUserFriendlyEndDate = Period.GetUserFriendlyEndDate(
                Schedule.IsAllDay
                , actualPeriod.EndDate
                ).Value;
            Key = Schedule.Key;
            Name = Schedule.Name;
            Description = Schedule.Description;
            {
                // Ownership compares the signed-in identity's key with the schedule's OwnerKey.
                // With no identity, the user is treated as not the owner.
                Identity identity = App.Engine.GetIdentity();
                if (identity == null)
                {
                    IsOwner = false;
                }
                else 
                {
                    IsOwner = identity.Key == Schedule.OwnerKey;
                }
            }
            // Re-applies the stored owner and setting against the new schedule. With Owner null,
            // the owner view model falls back to the new OwnerKey, and with no setting IsImportant
            // takes the new DefaultIsImportant. During construction both are still null at this
            // point, so these calls apply the schedule's defaults before the constructor applies
            // the real values.
            Apply(Owner);
            IsAllDay = Schedule.IsAllDay;
            IsAnniversary = Schedule.IsAnniversary;
            IsHoliday = Schedule.IsHoliday;
            Apply(ScheduleUserSetting);
            // A schedule counts as repeated whenever it has a Repeat object.
            IsRepeated = Schedule.Repeat != null;
            RepeatString = schedule.ToRepeatString();
            SharedGroupKeys = schedule.SharedGroupKeys;
            SharedUserKeys = schedule.SharedUserKeys;

            CreateDate = schedule.LocalCreateDate;
        }

        /// <summary>
        /// IsImportant uses the setting's value only when the setting exists and carries one;
        /// otherwise it uses the schedule default. Color stays null without a setting, which lets
        /// ActualColor fall back to DefaultColor. Schedule must already be set.
        /// </summary>
        public virtual void Apply(ScheduleUserSetting scheduleUserSetting) 
        {
            ScheduleUserSetting = scheduleUserSetting;
            IsImportant = scheduleUserSetting != null && scheduleUserSetting.IsImportant.HasValue
                        ? scheduleUserSetting.IsImportant.Value
                        : Schedule.DefaultIsImportant;
            Color = scheduleUserSetting != null ? scheduleUserSetting.Color : (Color?)null;
        }

        /// <summary>
        /// Owner is stored before OwnerViewModel is read. If the getter creates the view model at
        /// this point, it already applies this owner, and the explicit Apply that follows repeats
        /// it.
        /// </summary>
        public virtual void Apply(User owner) 
        {
            Owner = owner;
            if (owner != null)
            {
                OwnerViewModel.Apply(owner);
            }
            else
            {
                OwnerViewModel.Apply(Schedule.OwnerKey);
            }
        }

        /// <summary>
        /// Passes the sorted CalendarCollectionView rather than CalendarViewModels, so the first
        /// calendar in sort order supplies the default.
        /// </summary>
        public virtual void Apply(DefaultColorConfig defaultColorConfig)
        {
            DefaultColor = GetActualDefaultColor(
                CalendarCollectionView
                , defaultColorConfig
                );
        }
        
        /// <summary>
        /// Uses the engine's cached config. It is called on construction, after calendar collection
        /// changes and when a calendar's ActualColor changes.
        /// </summary>
        private void AdjustDefaultColor()
        {
            Apply(App.Engine.GetCachedDefaultColorConfig());
        }

        public override SchedulableItemType SchedulableItemType
        {
            get
            {
                return SchedulableItemType.Schedule;
            }
        }
        /// <summary>
        /// Null when the instance is built through the constructor that takes no checker.
        /// </summary>
        private ISyncStateChecker containerSyncStateChecker;
        public ISyncStateChecker ContainerSyncStateChecker
        {
            get
            {
                return containerSyncStateChecker;
            }
            private set
            {
                SetProperty(ref containerSyncStateChecker, value, "ContainerSyncStateChecker");
            }
        }

        private DateTime actualStartDate;
        public DateTime ActualStartDate
        {
            get
            {
                return actualStartDate;
            }
            set
            {
                // Also announces DisplayedStartDate, because that override just returns this
                // value.
                SetProperty(ref actualStartDate, value, "ActualStartDate", "DisplayedStartDate");
            }
        }
        public override DateTime DisplayedStartDate
        {
            get
            {
                return ActualStartDate;
            }
        }

        private DateTime actualEndDate;
        public DateTime ActualEndDate
        {
            get
            {
                return actualEndDate;
            }
            set
            {
                SetProperty(ref actualEndDate, value, "DisplayedEndDate");
            }
        }
        public override DateTime DisplayedEndDate
        {
            get
            {
                return ActualEndDate;
            }
        }

        private DateTime actualUserFriendlyEndDate;
        public DateTime ActualUserFriendlyEndDate
        {
            get
            {
                return this.actualUserFriendlyEndDate;
            }
            set
            {
                SetProperty(ref actualUserFriendlyEndDate, value, "ActualUserFriendlyEndDate", "DisplayedUserFriendlyEndDate");
            }
        }
        public override DateTime DisplayedUserFriendlyEndDate
        {
            get
            {
                return ActualUserFriendlyEndDate;
            }
        }

        private int key;
        public int Key
        {
            get
            {
                return key;
            }
            set
            {
                SetProperty(ref key, value, "Key");
            }
        }

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetProperty(ref name, value, "Name");
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                SetProperty(ref description, value, "Description");
            }
        }

        private bool isOwner;
        public bool IsOwner
        {
            get
            {
                return isOwner;
            }
            set
            {
                SetProperty(ref isOwner, value, "IsOwner");
            }
        }

        /// <summary>
        /// Created lazily. It initialises from Owner, or else from Schedule.OwnerKey, and its own
        /// changes are re-raised as a change of OwnerViewModel so that bindings on nested owner
        /// fields refresh.
        /// </summary>
        private UserViewModel ownerViewModel;
        public UserViewModel OwnerViewModel
        {
            get
            {
                if (ownerViewModel == null)
                {
                    ownerViewModel = new UserViewModel(Dispatcher);
                    if (Owner != null)
                    {
                        ownerViewModel.Apply(Owner);
                    }
                    else if (Schedule != null)
                    {
                        ownerViewModel.Apply(Schedule.OwnerKey);
                    }
                    ownerViewModel.PropertyChanged += OwnerViewModel_PropertyChanged;
                }
                return ownerViewModel;
            }
        }
        private void OwnerViewModel_PropertyChanged(
            object sender
            , PropertyChangedEventArgs e
            )
        {
            OnPropertyChanged("OwnerViewModel");
        }

        private bool isAllDay;
        public bool IsAllDay
        {
            get
            {
                return isAllDay;
            }
            set
            {
                // Also announces DisplayedIsAllDay. The list-row subclass overrides that property
                // and additionally clears its own cache when IsAllDay changes.
                SetProperty(ref isAllDay, value, "IsAllDay", "DisplayedIsAllDay");
            }
        }
        public override bool DisplayedIsAllDay
        {
            get
            {
                return IsAllDay;
            }
        }

        private bool isAnniversary;
        public bool IsAnniversary
        {
            get
            {
                return isAnniversary;
            }
            set
            {
                SetProperty(ref isAnniversary, value, "IsAnniversary", "DisplayedIsAnniversary");
            }
        }
        public override bool DisplayedIsAnniversary 
        {
            get 
            {
                return IsAnniversary;
            }
        }

        private bool isHoliday;
        public bool IsHoliday
        {
            get
            {
                return isHoliday;
            }
            set
            {
                SetProperty(ref isHoliday, value, "IsHoliday", "DisplayedIsHoliday");
            }
        }
        public override bool DisplayedIsHoliday
        {
            get
            {
                return IsHoliday;
            }
        }

        private bool isImportant;
        public bool IsImportant
        {
            get
            {
                return isImportant;
            }
            set
            {
                SetProperty(ref isImportant, value, "IsImportant");
            }
        }

        private Color defaultColor;
        public Color DefaultColor
        {
            get
            {
                return defaultColor;
            }
            set
            {
                // Also announces ActualColor and DisplayedColor, which are both computed from this
                // value. Color does the same below.
                SetProperty(ref defaultColor, value, "DefaultColor", "ActualColor", "DisplayedColor");
            }
        }
        private Color? color;
        public Color? Color
        {
            get
            {
                return color;
            }
            set
            {
                SetProperty(ref color, value, "Color", "ActualColor", "DisplayedColor");
            }
        }
        /// <summary>
        /// An explicit Color wins. With Color null, DefaultColor is used: a missing setting color
        /// and a blue first calendar give blue.
        /// </summary>
        public Color ActualColor
        {
            get
            {
                return Color == null ? DefaultColor : Color.Value;
            }
        }
        public override Color DisplayedColor
        {
            get
            {
                return ActualColor;
            }
        }

        private bool isRepeated;
        public bool IsRepeated
        {
            get
            {
                return isRepeated;
            }
            set
            {
                SetProperty(ref isRepeated, value, "IsRepeated");
            }
        }

        private string repeatString;
        public string RepeatString
        {
            get
            {
                return repeatString;
            }
            set
            {
                SetProperty(ref repeatString, value, "RepeatString");
            }
        }
        
        /// <summary>
        /// Starts as a shared empty array, so code reading it before Apply sees an empty list
        /// rather than null.
        /// </summary>
        private IList<int> sharedGroupKeys = Weldefen.CoolendarCommonApi.Collections.EmptyArray<int>.Value;
        public IList<int> SharedGroupKeys
        {
            get
            {
                return sharedGroupKeys;
            }
            set
            {
                SetProperty(ref sharedGroupKeys, value, "SharedGroupKeys");
            }
        }

        private IList<int> sharedUserKeys = Weldefen.CoolendarCommonApi.Collections.EmptyArray<int>.Value;
        public IList<int> SharedUserKeys
        {
            get
            {
                return sharedUserKeys;
            }
            set
            {
                SetProperty(ref sharedUserKeys, value, "SharedUserKeys");
            }
        }

        /// <summary>
        /// Copied from the schedule's LocalCreateDate. Changes to it are excluded in
        /// IsPropertyAffectingUpdateDate below.
        /// </summary>
        private DateTime createDate;
        public DateTime CreateDate
        {
            get
            {
                return createDate;
            }
            set
            {
                SetProperty(ref createDate, value, "CreateDate", "DisplayedCreateDate");
            }
        }
        public override DateTime? DisplayedCreateDate
        {
            get
            {
                return CreateDate;
            }
        }

        private ObservableCollection<CalendarViewModel> calendarViewModels;
        public ObservableCollection<CalendarViewModel> CalendarViewModels
        {
            get
            {
                if (this.calendarViewModels == null)
                {
                    this.calendarViewModels = new ObservableCollection<CalendarViewModel>();
                    this.calendarViewModels.CollectionChanged += (
                        _
                        , e
                        ) =>
                    {
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                            case NotifyCollectionChangedAction.Remove:
                            case NotifyCollectionChangedAction.Replace:
                                // Add, Remove and Replace list their items, so old calendars are
                                // unhooked and new ones hooked. Removing the handler before adding
                                // it prevents double subscriptions.
                                if (e.OldItems != null)
                                {
                                    foreach (CalendarViewModel calendarViewModel in e.OldItems)
                                    {
                                        calendarViewModel.PropertyChanged -= CalendarViewModel_PropertyChanged;
                                    }
                                }
                                if (e.NewItems != null)
                                {
                                    foreach (CalendarViewModel calendarViewModel in e.NewItems)
                                    {
                                        calendarViewModel.PropertyChanged -= CalendarViewModel_PropertyChanged;
                                        calendarViewModel.PropertyChanged += CalendarViewModel_PropertyChanged;
                                    }
                                }
                                break;
                            // Reset carries no old items, so the calendars now present are
                            // rehooked with the same guard.
                            case NotifyCollectionChangedAction.Reset:
                                foreach (CalendarViewModel calendarViewModel in this.calendarViewModels)
                                {
                                    calendarViewModel.PropertyChanged -= CalendarViewModel_PropertyChanged;
                                    calendarViewModel.PropertyChanged += CalendarViewModel_PropertyChanged;
                                }
                                break;
                        }

                        // The default-color recomputation is queued on the dispatcher at Loaded
                        // priority instead of running inside this notification, so it runs only
                        // after the current change has been handled.
                        Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                AdjustDefaultColor();
                            })
                            , System.Windows.Threading.DispatcherPriority.Loaded
                            );

                        OnPropertyChanged("CalendarViewModels");
                    };
                }
                return this.calendarViewModels;
            }
        }
        private void CalendarViewModel_PropertyChanged(
            object sender
            , PropertyChangedEventArgs e
            )
        {
            // A calendar's ActualColor change can alter the default color, so the default is
            // recomputed directly. Any other calendar change is bubbled up as a change of
            // CalendarViewModels.
            if (e.PropertyName == "ActualColor")
            {
                AdjustDefaultColor();
            }
            else
            {
                OnPropertyChanged("CalendarViewModels");
            }
        }
        /// <summary>
        /// Its sort descriptions decide which calendar comes first, and therefore which color
        /// GetActualDefaultColor picks.
        /// </summary>
        private ListCollectionView calendarCollectionView;
        public ListCollectionView CalendarCollectionView
        {
            get
            {
                if (calendarCollectionView == null)
                {
                    calendarCollectionView = new ListCollectionView(
                        CalendarViewModels
                        );

                    foreach (SortDescription sortDescription in CalendarListViewModel.DefaultCalendarSortDescriptions)
                    {
                        this.calendarCollectionView.SortDescriptions.Add(sortDescription);
                    }
                }
                return this.calendarCollectionView;
            }
        }
        protected override bool IsPropertyAffectingUpdateDate(
            string propertyName
            )
        {
            // Case-insensitive exclusion list: creation date changes return false, and all other
            // names defer to the base check. The list-row subclass chains its own exclusions onto
            // this override.
            foreach (string excludedPropertyName in new string[] 
                    {
                        "CreateDate"
                        , "DisplayedCreateDate"
                    })
            {
                if (String.Compare(excludedPropertyName, propertyName, true) == 0)
                {
                    return false;
                }
            }
            return base.IsPropertyAffectingUpdateDate(propertyName);
        }

        /// <summary>
        /// Created lazily, and any change to it raises AttachedFileLinks. The same instance backs
        /// the explicit IFileLinkContainer.FileLinks below, so edits made through the interface
        /// reach bound views.
        /// </summary>
        private ObservableCollection<FileLink> attachedFileLinks;
        public ObservableCollection<FileLink> AttachedFileLinks
        {
            get
            {
                if (this.attachedFileLinks == null)
                {
                    this.attachedFileLinks = new ObservableCollection<FileLink>();
                    this.attachedFileLinks.CollectionChanged += (
                        _
                        , e
                        ) =>
                    {
                        OnPropertyChanged("AttachedFileLinks");
                    };
                }

                return this.attachedFileLinks;
            }
        }
        IList<FileLink> IFileLinkContainer.FileLinks
        {
            get
            {
                return this.AttachedFileLinks;
            }
        }
    }
}
