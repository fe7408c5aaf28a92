/*
 * Builds WPF view models for calendar items shown in a list grouped by day. A group description
 * creates one group header per day of a period and assigns each item to the header whose Date
 * equals the item's Date. Each header watches its items' property changes and collection edits,
 * and recomputes holiday and filter aggregates through a shared delayed action on the dispatcher.
 * The abstract item base stamps UpdateDate whenever a content property changes, and ApplyDateTime
 * derives the current, new and updated flags from a time the caller passes in. Public schedules
 * take their colour from their sorted calendars.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Turns list view modes into display text taken from the resource strings.
    /// </summary>
    public static class ScheduleWindowListViewModeExtensions
    {
        public static string ToLocalizedString(this ScheduleWindowListViewMode listViewMode)
        {
            switch (listViewMode)
            {
                case ScheduleWindowListViewMode.List:
                    return Coolendar2.Properties.Resources.ScheduleWindowListViewMode_N_List;
                case ScheduleWindowListViewMode.Tile:
                    return Coolendar2.Properties.Resources.ScheduleWindowListViewMode_N_Tile;
                default:
                    // Modes without a resource entry fall back to the enum member name, so a newly
                    // added mode still shows some text.
                    return listViewMode.ToString();
            }

        }
    }

    /// <summary>
    /// Groups list items by day, using GroupName objects created by SetPeriod as the group names
    /// instead of plain strings.
    /// </summary>
    public class ListScheduleGroupDescription : GroupDescription
    {
        public ListScheduleGroupDescription()
        {
        }


        /// <summary>
        /// Replaces all groups with one per day in the half-open range [startDate, endDate).
        /// Example: Monday 00:00 to Thursday 00:00 gives Monday, Tuesday and Wednesday, with Monday
        /// first, Wednesday last, and only Tuesday having isEven set because its index is 1.
        /// </summary>
        public void SetPeriod(System.Windows.Threading.Dispatcher dispatcher, DateTime startDate, DateTime endDate)
        {
            // The groups are cleared before the range is checked, so an invalid period leaves the
            // description with no groups at all.
            GroupNames.Clear();

            if (startDate >= endDate)
                throw new ArgumentException("endDate can not be less than or equal to startDate.");

            int index = 0;

            // This matches the final generated day only when the span is a whole number of days;
            // with start 00:00 and end 12:00 the next day, lastDate is start plus 12 hours, no
            // generated date equals it, and no group is marked last.
            DateTime lastDate = endDate.AddDays(-1);

            // Steps in whole days from startDate and keeps its time of day, which every group Date
            // then carries into the exact comparison in GroupNameFromItem.
            for (DateTime date = startDate; date < endDate; date = date.AddDays(1))
            {
                // isEven is passed true for odd indexes, so the second, fourth and later groups
                // get it.
                GroupNames.Add(new GroupName(dispatcher, date == startDate, date == lastDate, (index % 2) == 1, date));
                index++;
            }
        }

        /// <summary>
        /// Returns the group whose Date equals the item's Date exactly, time of day included, or
        /// null if none does; level and culture are not used. An item that does not implement
        /// IListScheduleItemViewModel makes the cast throw.
        /// </summary>
        public override object GroupNameFromItem(object item, int level, System.Globalization.CultureInfo culture)
        {
            return GroupNames.FirstOrDefault(p => ((GroupName)p).Date == ((IListScheduleItemViewModel)item).Date);
        }

        /// <summary>
        /// Header for one day of the list; it exposes flags for templates and keeps counts taken
        /// from the items of its group.
        /// </summary>
        public class GroupName : DispatcherViewModel
        {
            public GroupName(System.Windows.Threading.Dispatcher dispatcher, bool isFirst, bool isLast, bool isEven, DateTime date)
                : base(dispatcher)
            {
                IsFirst = isFirst;
                IsLast = isLast;
                IsEven = isEven;
                Date = date;
                // IsToday is worked out once from the local clock; it has a public setter, so a
                // change of day has to be pushed in from outside.
                IsToday = (date.Date == DateTime.Now.Date);
            }

            bool isFirst = false;
            public bool IsFirst
            {
                get { return isFirst; }
                private set { SetProperty(ref isFirst, value, "IsFirst"); }
            }

            bool isLast = false;
            public bool IsLast
            {
                get { return isLast; }
                private set { SetProperty(ref isLast, value, "IsLast"); }
            }

            bool isEven = false;
            public bool IsEven
            {
                get { return isEven; }
                private set { SetProperty(ref isEven, value, "IsEven"); }
            }

            DateTime date = DateTime.Now;
            public DateTime Date
            {
                get { return date; }
                // Setting Date also raises the weekday and holiday notifications, since those
                // getters read Date.
                private set { SetProperty(ref date, value, "Date", "IsSaturday", "IsSunday", "IsHoliday"); }
            }
            public bool IsSaturday
            {
                get { return Date.DayOfWeek == DayOfWeek.Saturday; }
            }
            public bool IsSunday
            {
                get { return Date.DayOfWeek == DayOfWeek.Sunday; }
            }
            bool isToday = false;
            public bool IsToday
            {
                get { return isToday; }
                set { SetProperty(ref isToday, value, "IsToday"); }
            }

            int holidayItemCount = 0;
            /// <summary>
            /// Private count; its setter raises only IsHoliday because that is the only public
            /// property reading it.
            /// </summary>
            int HolidayItemCount
            {
                get { return holidayItemCount; }
                set { SetProperty(ref holidayItemCount, value, "IsHoliday"); }
            }
            public bool IsHoliday
            {
                // A Sunday counts as a holiday even with no items; a Saturday only does so when an
                // item in the group reports DisplayedIsHoliday.
                get { return IsSunday || HolidayItemCount > 0; }
            }

            int filterSatisfiedItemCount = 0;
            int FilterSatisfiedItemCount
            {
                get { return filterSatisfiedItemCount; }
                set { SetProperty(ref filterSatisfiedItemCount, value, "HasFilterSatisfiedItem"); }
            }
            public bool HasFilterSatisfiedItem
            {
                get { return FilterSatisfiedItemCount > 0; }
            }

            bool isSelected = false;
            public bool IsSelected
            {
                get { return isSelected; }
                set { SetProperty(ref isSelected, value, "IsSelected"); }
            }

            /// <summary>
            /// The enumerable is expected to contain only SchedulableItemViewModel instances, since
            /// every foreach below casts each element to that type.
            /// </summary>
            System.Collections.IEnumerable items = null;
            public System.Collections.IEnumerable Items
            {
                get { return items; }
                set
                {
                    // Handlers are detached from the old sequence first, so its items stop
                    // triggering refreshes of this header after it is replaced.
                    if (items != null)
                    {
                        foreach (SchedulableItemViewModel schedulableItemViewModel in items)
                            schedulableItemViewModel.PropertyChanged -= SchedulableItemViewModel_PropertyChanged;

                        if (items is System.Collections.Specialized.INotifyCollectionChanged)
                            ((System.Collections.Specialized.INotifyCollectionChanged)items).CollectionChanged -= Items_CollectionChanged;
                    }

                    items = value;

                    if (items != null)
                    {
                        foreach (SchedulableItemViewModel schedulableItemViewModel in items)
                        {
                            // Removing before adding leaves exactly one handler per item, even
                            // when the same collection is assigned again or an item appears twice.
                            schedulableItemViewModel.PropertyChanged -= SchedulableItemViewModel_PropertyChanged;
                            schedulableItemViewModel.PropertyChanged += SchedulableItemViewModel_PropertyChanged;
                        }

                        if (items is System.Collections.Specialized.INotifyCollectionChanged)
                        {
                            ((System.Collections.Specialized.INotifyCollectionChanged)items).CollectionChanged -= Items_CollectionChanged;
                            ((System.Collections.Specialized.INotifyCollectionChanged)items).CollectionChanged += Items_CollectionChanged;
                        }
                    }

                    // The counts are not recomputed right away; the refresh is queued through the
                    // delayed action.
                    RefreshSchedulableItemViewModelRelatedPropertyDelayedAction.OverrideNRun();
                }
            }

            /// <summary>
            /// Makes two passes over Items: the first counts holiday and filter-satisfied items and
            /// remembers the index of the last satisfied one; the second marks only that item.
            /// Example: A satisfied, B not, C satisfied gives a count of 2 and last index 2, so
            /// only C is marked. With no satisfied item the index stays null and every item is
            /// unmarked; with Items null both counts go back to 0.
            /// </summary>
            public void RefreshSchedulableItemViewModelRelatedProperty()
            {
                var holidayItemCount = 0;
                var filterSatisfiedItemCount = 0;

                if (Items != null)
                {
                    int i = 0;
                    int? lastFilterSatisfiedItemIndex = null;

                    foreach (SchedulableItemViewModel item in Items)
                    {
                        if (item.DisplayedIsHoliday)
                            holidayItemCount++;

                        if (item.IsFilterSatisfied)
                        {
                            filterSatisfiedItemCount++;
                            lastFilterSatisfiedItemIndex = i;
                        }

                        i++;
                    }

                    // The second pass is needed because the last satisfied index is only known
                    // once the first pass has finished.
                    i = 0;

                    foreach (SchedulableItemViewModel item in Items)
                    {
                        if (item is IListScheduleItemViewModel)
                        {
                            var listScheduleItemViewModel = (IListScheduleItemViewModel)item;
                            // Setting this flag raises a notification on the item; the list item
                            // view model leaves it out of UpdateDate stamping, so this refresh
                            // does not mark items as updated.
                            listScheduleItemViewModel.IsLastFilterSatisfiedItemInGroup = lastFilterSatisfiedItemIndex == i;
                        }

                        i++;
                    }
                }

                // Assigning through the private properties raises IsHoliday and
                // HasFilterSatisfiedItem for the bindings.
                HolidayItemCount = holidayItemCount;
                FilterSatisfiedItemCount = filterSatisfiedItemCount;
            }

            Weldefen.Coolendar2.SourceLibrary.DelayedAction refreshSchedulableItemViewModelRelatedPropertyDelayedAction = null;
            /// <summary>
            /// Created lazily on first use with Loaded priority on this header's Dispatcher; all
            /// refresh requests in this class go through this one instance.
            /// </summary>
            Weldefen.Coolendar2.SourceLibrary.DelayedAction RefreshSchedulableItemViewModelRelatedPropertyDelayedAction
            {
                get
                {
                    if (refreshSchedulableItemViewModelRelatedPropertyDelayedAction == null)
                        refreshSchedulableItemViewModelRelatedPropertyDelayedAction = new Weldefen.Coolendar2.SourceLibrary.DelayedAction(RefreshSchedulableItemViewModelRelatedProperty, System.Windows.Threading.DispatcherPriority.Loaded, Dispatcher, 100);

                    return refreshSchedulableItemViewModelRelatedPropertyDelayedAction;
                }
            }

            /// <summary>
            /// Only the two properties that feed the counts trigger a refresh; other item changes
            /// are ignored here.
            /// </summary>
            void SchedulableItemViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "DisplayedIsHoliday" || e.PropertyName == "IsFilterSatisfied")
                {
                    RefreshSchedulableItemViewModelRelatedPropertyDelayedAction.OverrideNRun();
                }
            }

            /// <summary>
            /// Keeps subscriptions in step with edits to the collection, then refreshes, because
            /// adding or removing items changes the counts even when no item property changes.
            /// </summary>
            void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (e.OldItems != null)
                {
                    foreach (SchedulableItemViewModel schedulableItemViewModel in e.OldItems)
                        schedulableItemViewModel.PropertyChanged -= SchedulableItemViewModel_PropertyChanged;
                }

                if (e.NewItems != null)
                {
                    foreach (SchedulableItemViewModel schedulableItemViewModel in e.NewItems)
                    {
                        schedulableItemViewModel.PropertyChanged -= SchedulableItemViewModel_PropertyChanged;
                        schedulableItemViewModel.PropertyChanged += SchedulableItemViewModel_PropertyChanged;
                    }
                }

                RefreshSchedulableItemViewModelRelatedPropertyDelayedAction.OverrideNRun();
            }
        }
    }

    /// <summary>
    /// An abstract class representing a schedulable item view model.
    /// </summary>
    public abstract class SchedulableItemViewModel : DispatcherViewModel, ISelectableViewModel
    {
        bool isFilterSatisfied = false;
        bool isSelected = false;

        bool isCurrentItem = false;
        bool isNewItem = false;
        DateTime? updateDate = null;
        bool isUpdatedItem = false;

        public SchedulableItemViewModel(System.Windows.Threading.Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Each subclass reports its kind, and the four Is flags below are derived from it for
        /// bindings.
        /// </summary>
        public abstract SchedulableItemType SchedulableItemType { get; }
        public bool IsTopic { get { return SchedulableItemType == Weldefen.Coolendar2.ViewModels.SchedulableItemType.Topic; } }
        public bool IsSchedule { get { return SchedulableItemType == Weldefen.Coolendar2.ViewModels.SchedulableItemType.Schedule; } }
        public bool IsPublicSchedule { get { return SchedulableItemType == Weldefen.Coolendar2.ViewModels.SchedulableItemType.PublicSchedule; } }
        public bool IsTask { get { return SchedulableItemType == Weldefen.Coolendar2.ViewModels.SchedulableItemType.Task; } }

        public bool IsFilterSatisfied
        {
            get { return isFilterSatisfied; }
            // IsSelected reads this flag, so both names are raised together.
            protected set { SetProperty(ref isFilterSatisfied, value, "IsFilterSatisfied", "IsSelected"); }
        }

        public bool IsSelected
        {
            // An item that fails the filter reads as unselected while its stored selection is
            // kept, and that selection shows again once the filter is satisfied.
            get { return IsFilterSatisfied && isSelected; }
            set { SetProperty(ref isSelected, value, "IsSelected"); }
        }

        public abstract System.DateTime DisplayedStartDate { get; }
        public abstract System.DateTime DisplayedEndDate { get; }
        public abstract System.DateTime DisplayedUserFriendlyEndDate { get; }
        public abstract bool DisplayedIsAllDay { get; }
        public abstract bool DisplayedIsAnniversary { get; }
        public abstract bool DisplayedIsHoliday { get; }
        public abstract Color DisplayedColor { get; }
        public abstract DateTime? DisplayedCreateDate { get; }

        public virtual bool IsCurrentItem
        {
            get { return isCurrentItem; }
            protected set { SetProperty(ref isCurrentItem, value, "IsCurrentItem"); }
        }

        public bool IsNewItem
        {
            get { return isNewItem; }
            private set { SetProperty(ref isNewItem, value, "IsNewItem"); }
        }

        public DateTime? UpdateDate
        {
            get { return updateDate; }
            private set { SetProperty(ref updateDate, value, "UpdateDate"); }
        }

        /// <summary>
        /// UpdateDate is on the ignorable list, so setting it does not lead OnPropertyChanged to
        /// stamp it again.
        /// </summary>
        public void UpdateUpdateDate(DateTime? dateTime)
        {
            UpdateDate = dateTime;
        }

        public void UpdateUpdateDate()
        {
            UpdateUpdateDate(DateTime.Now);
        }

        public bool IsUpdatedItem
        {
            get { return isUpdatedItem; }
            private set { SetProperty(ref isUpdatedItem, value, "IsUpdatedItem"); }
        }

        /// <summary>
        /// Returns false for the bookkeeping properties listed, compared case-insensitively, so
        /// their changes do not count as content updates; every other name returns true. Subclasses
        /// add names and then defer to this list.
        /// </summary>
        protected virtual bool IsPropertyAffectingUpdateDate(string propertyName)
        {
            string[] ignorablePropertyNames = new[] { "IsFilterSatisfied", "IsSelected", "IsCurrentItem", "IsNewItem", "UpdateDate", "IsUpdatedItem" };
            foreach (var ignorablePropertyName in ignorablePropertyNames)
                if (string.Compare(ignorablePropertyName, propertyName, true) == 0) return false;
            return true;
        }

        /// <summary>
        /// After the notifications have been raised, UpdateDate is stamped with the current time if
        /// any of the changed names counts as content. Every content setter in this file and every
        /// cache reset goes through here.
        /// </summary>
        protected override void OnPropertyChanged(params string[] propertyNames)
        {
            base.OnPropertyChanged(propertyNames);
            if (propertyNames.FirstOrDefault(p => IsPropertyAffectingUpdateDate(p)) != null)
                UpdateUpdateDate();
        }

        public void ApplyFilter(SchedulableItemFilterViewModel filterViewModel)
        {
            // A null filter means no filtering, so the item counts as satisfied.
            IsFilterSatisfied = filterViewModel != null ? filterViewModel.IsFilterSatisfied(this) : true;
        }

        /// <summary>
        /// Recomputes the time-based flags against the given time; the flags only move when a
        /// caller invokes this again.
        /// </summary>
        public virtual void ApplyDateTime(DateTime now)
        {
            // The interval is half-open: an item from 10:00 to 11:00 is current at 10:00 but not
            // at 11:00.
            IsCurrentItem = DisplayedStartDate <= now && DisplayedEndDate > now;

            // New means created at most 43,200,000 ms (12 hours) before now; a creation date later
            // than now gives a negative difference and also counts as new.
            if (DisplayedCreateDate != null)
                IsNewItem = ((now - DisplayedCreateDate.Value).TotalMilliseconds <= 43200000);
            else
                IsNewItem = false;

            // Updated means stamped at most 3000 ms before now: a stamp at 12:00:00 reads as
            // updated at 12:00:02 but not at 12:00:04.
            if (UpdateDate != null)
                IsUpdatedItem = (now - UpdateDate.Value).TotalMilliseconds <= 3000;
            else
                IsUpdatedItem = false;
        }
    }

    /// <summary>
    /// Public schedule view model
    /// </summary>
    public class PublicScheduleViewModel : SchedulableItemViewModel
    {
        /// <summary>
        /// The constructor fills every property through Apply, so it performs the same checks and
        /// throws the same exceptions.
        /// </summary>
        public PublicScheduleViewModel(System.Windows.Threading.Dispatcher dispatcher, Weldefen.CoolendarCommonApi.DataContracts.Period actualPeriod, Weldefen.CoolendarPublicApi.DataContracts.PublicSchedule publicSchedule)
            : base(dispatcher)
        {
            Apply(actualPeriod, publicSchedule);
        }

        /// <summary>
        /// Checks the arguments, then copies the period and schedule into the bindable properties;
        /// calling it again on an existing instance updates it in place. Each setter that raises a
        /// notification also stamps UpdateDate through OnPropertyChanged.
        /// </summary>
        public void Apply(Weldefen.CoolendarCommonApi.DataContracts.Period actualPeriod, Weldefen.CoolendarPublicApi.DataContracts.PublicSchedule publicSchedule)
        {
            if (actualPeriod == null) throw new ArgumentNullException("actualPeriod");
            if (actualPeriod.StartDate == null) throw new ArgumentNullException("actualPeriod.StartDate");
            if (actualPeriod.EndDate == null) throw new ArgumentNullException("actualPeriod.EndDate");
            if (publicSchedule == null) throw new ArgumentNullException("publicSchedule");

            ActualPeriod = actualPeriod;
            PublicSchedule = publicSchedule;

            ActualStartDate = actualPeriod.StartDate.Value;
            ActualEndDate = actualPeriod.EndDate.Value;
            // The end date shown to users comes from Period.GetUserFriendlyEndDate using the
            // all-day flag; .Value throws if that call returns null.
            ActualUserFriendlyEndDate = Weldefen.CoolendarCommonApi.DataContracts.Period.GetUserFriendlyEndDate(PublicSchedule.IsAllDay, actualPeriod.EndDate).Value;

            Key = PublicSchedule.Key;
            Name = publicSchedule.Name;
            Description = publicSchedule.Description;
            IsAllDay = publicSchedule.IsAllDay;
            IsAnniversary = publicSchedule.IsAnniversary;
            IsHoliday = publicSchedule.IsHoliday;
            // Any non-null Repeat marks the schedule as repeated, whatever its content.
            IsRepeated = (publicSchedule.Repeat != null);
            RepeatString = publicSchedule.ToRepeatString();
            CreateDate = publicSchedule.LocalCreateDate;
        }




        /// <summary>
        /// Takes the colour of the first calendar in the view sorted by Name, so the calendar whose
        /// name sorts first decides. With no calendars Color becomes null and ActualColor falls
        /// back to DefaultColor.
        /// </summary>
        void AdjustColor()
        {
            if (!PublicCalendarCollectionView.IsEmpty)
                Color = ((PublicCalendarViewModel)PublicCalendarCollectionView.GetItemAt(0)).ActualColor;
            else
                Color = null;
        }

        /// <summary>
        /// Gets the actual period passed by Apply method.
        /// </summary>
        public Weldefen.CoolendarCommonApi.DataContracts.Period ActualPeriod { get; private set; }

        /// <summary>
        /// Get the actual public schedule passed by Apply method.
        /// </summary>
        public Weldefen.CoolendarPublicApi.DataContracts.PublicSchedule PublicSchedule { get; private set; }

        public override SchedulableItemType SchedulableItemType { get { return SchedulableItemType.PublicSchedule; } }

        private DateTime actualStartDate = DateTime.MinValue;
        public DateTime ActualStartDate
        {
            get { return actualStartDate; }
            // DisplayedStartDate is derived from this value, so it is raised as well.
            set { SetProperty(ref actualStartDate, value, "ActualStartDate", "DisplayedStartDate"); }
        }

        public override DateTime DisplayedStartDate { get { return ActualStartDate; } }

        private DateTime actualEndDate = DateTime.MinValue;
        public DateTime ActualEndDate
        {
            get { return actualEndDate; }
            set { SetProperty(ref actualEndDate, value, "DisplayedEndDate"); }
        }

        public override DateTime DisplayedEndDate { get { return ActualEndDate; } }

        private DateTime actualUserFriendlyEndDate = DateTime.MinValue;
        public DateTime ActualUserFriendlyEndDate
        {
            get { return actualUserFriendlyEndDate; }
            set { SetProperty(ref actualUserFriendlyEndDate, value, "ActualUserFriendlyEndDate", "DisplayedUserFriendlyEndDate"); }
        }

        public override DateTime DisplayedUserFriendlyEndDate { get { return ActualUserFriendlyEndDate; } }

        /// <summary>
        /// Public schedules never report themselves as current, whatever ApplyDateTime computes;
        /// the setter still stores the value in the base field.
        /// </summary>
        public override bool IsCurrentItem
        {
            get { return false; }
            protected set { base.IsCurrentItem = value; }
        }

        int key = 0;
        public int Key
        {
            get { return key; }
            set { SetProperty(ref key, value, "Key"); }
        }

        string name;
        /// <summary>
        /// Gets or sets the public schedule name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value, "Name"); }
        }

        string description;
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value, "Description"); }
        }

        private bool isAllDay = false;
        /// <summary>
        /// Gets or sets a value indicating whether the schedule is all-day or not.
        /// </summary>
        public bool IsAllDay
        {
            get { return isAllDay; }
            set { SetProperty(ref isAllDay, value, "IsAllDay", "DisplayedIsAllDay"); }
        }

        public override bool DisplayedIsAllDay { get { return IsAllDay; } }

        private bool isAnniversary = false;
        /// <summary>
        /// Gets or sets a value indicating whether the schedule is anniversary or not.
        /// </summary>
        public bool IsAnniversary
        {
            get { return isAnniversary; }
            set { SetProperty(ref isAnniversary, value, "IsAnniversary", "DisplayedIsAnniversary"); }
        }

        public override bool DisplayedIsAnniversary { get { return IsAnniversary; } }

        private bool isHoliday = false;
        /// <summary>
        /// Gets or sets a value indicating whether the schedule is holiday or not.
        /// </summary>
        public bool IsHoliday
        {
            get { return isHoliday; }
            set { SetProperty(ref isHoliday, value, "IsHoliday", "DisplayedIsHoliday"); }
        }

        public override bool DisplayedIsHoliday { get { return IsHoliday; } }

        /// <summary>
        /// Gets the default color of the public schedule.
        /// </summary>
        public Color DefaultColor { get { return PredefinedColors.DefaultPublicScheduleColor; } }

        Color? color;
        public Color? Color
        {
            get { return color; }
            set { SetProperty(ref color, value, "Color", "ActualColor", "DisplayedColor"); }
        }

        /// <summary>
        /// The predefined default applies only while no calendar colour has been assigned.
        /// </summary>
        public Color ActualColor { get { return Color ?? DefaultColor; } }
        public override Color DisplayedColor { get { return ActualColor; } }

        private bool isRepeated = false;
        /// <summary>
        /// Gets or sets a value indicating whether the schedule is repeated.
        /// </summary>
        public bool IsRepeated
        {
            get { return isRepeated; }
            set { SetProperty(ref isRepeated, value, "IsRepeated"); }
        }

        private string repeatString;
        /// <summary>
        /// Gets or sets the repeat string.
        /// </summary>
        public string RepeatString
        {
            get { return repeatString; }
            set { SetProperty(ref repeatString, value, "RepeatString"); }
        }

        private DateTime createDate = DateTime.MinValue;
        public DateTime CreateDate
        {
            get { return createDate; }
            set { SetProperty(ref createDate, value, "CreateDate", "DisplayedCreateDate"); }
        }

        /// <summary>
        /// CreateDate is not nullable, so this is never null here; with the default MinValue the
        /// creation date is far in the past and IsNewItem stays false.
        /// </summary>
        public override DateTime? DisplayedCreateDate { get { return CreateDate; } }

        System.Collections.ObjectModel.ObservableCollection<PublicCalendarViewModel> publicCalendarViewModels = null;
        /// <summary>
        /// Created lazily, and its change handler attaches each calendar's PropertyChanged so that
        /// a later colour change on a calendar reaches AdjustColor.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PublicCalendarViewModel> PublicCalendarViewModels
        {
            get
            {
                if (publicCalendarViewModels == null)
                {
                    publicCalendarViewModels = new System.Collections.ObjectModel.ObservableCollection<PublicCalendarViewModel>();

                    publicCalendarViewModels.CollectionChanged += (_, e) =>
                    {
                        switch (e.Action)
                        {
                            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                                // Add, Remove and Replace carry their item lists, so only the
                                // calendars that changed are detached or attached.
                                if (e.OldItems != null)
                                    foreach (PublicCalendarViewModel item in e.OldItems)
                                        item.PropertyChanged -= PublicCalendarViewModel_PropertyChanged;

                                if (e.NewItems != null)
                                {
                                    foreach (PublicCalendarViewModel item in e.NewItems)
                                    {
                                        item.PropertyChanged -= PublicCalendarViewModel_PropertyChanged;
                                        item.PropertyChanged += PublicCalendarViewModel_PropertyChanged;
                                    }
                                }

                                break;

                            // Reset carries no item lists, so every calendar now present is
                            // detached and attached again, which leaves exactly one handler on
                            // each.
                            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                                foreach (PublicCalendarViewModel item in publicCalendarViewModels)
                                {
                                    item.PropertyChanged -= PublicCalendarViewModel_PropertyChanged;
                                    item.PropertyChanged += PublicCalendarViewModel_PropertyChanged;
                                }
                                break;

                            default:
                                break;
                        }

                        // AdjustColor runs later at Loaded priority, after this change has been
                        // handled everywhere, including by PublicCalendarCollectionView, which
                        // subscribes after this handler.
                        Dispatcher.BeginInvoke(() => { AdjustColor(); }, System.Windows.Threading.DispatcherPriority.Loaded);
                    };
                }

                return publicCalendarViewModels;
            }
        }

        /// <summary>
        /// Only ActualColor changes affect this item, and the colour is adjusted right away instead
        /// of being queued.
        /// </summary>
        void PublicCalendarViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActualColor") AdjustColor();
        }

        System.Windows.Data.ListCollectionView publicCalendarCollectionView = null;
        /// <summary>
        /// The view sorts calendars by Name ascending; AdjustColor depends on this order when it
        /// reads item 0.
        /// </summary>
        public System.Windows.Data.ListCollectionView PublicCalendarCollectionView
        {
            get
            {
                if (publicCalendarCollectionView == null)
                {
                    publicCalendarCollectionView = new System.Windows.Data.ListCollectionView(PublicCalendarViewModels);
                    publicCalendarCollectionView.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
                }

                return publicCalendarCollectionView;
            }
        }
    }

    /// <summary>
    /// List schedule public schedule view model.
    /// </summary>
    public class ListSchedulePublicScheduleViewModel : PublicScheduleViewModel, IListScheduleItemViewModel
    {
        /// <summary>
        /// The handler is attached before Date is set, so the initial Date assignment already
        /// clears the cached texts.
        /// </summary>
        public ListSchedulePublicScheduleViewModel(System.Windows.Threading.Dispatcher dispatcher, DateTime date, Weldefen.CoolendarCommonApi.DataContracts.Period actualPeriod, Weldefen.CoolendarPublicApi.DataContracts.PublicSchedule publicSchedule)
            : base(dispatcher, actualPeriod, publicSchedule)
        {
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ListSchedulePublicScheduleViewModel_PropertyChanged);

            Date = date;
        }

        DateTime date;
        public DateTime Date
        {
            get { return date; }
            set { SetProperty(ref date, value, "Date"); }
        }

        bool isLastFilterSatisfiedItemInGroup;
        public bool IsLastFilterSatisfiedItemInGroup
        {
            get { return isLastFilterSatisfiedItemInGroup; }
            set { SetProperty(ref isLastFilterSatisfiedItemInGroup, value, "IsLastFilterSatisfiedItemInGroup"); }
        }

        /// <summary>
        /// Cached until one of its inputs changes, when the PropertyChanged handler clears it to
        /// null.
        /// </summary>
        bool? displayedIsAllDay = null;
        public override bool DisplayedIsAllDay
        {
            get
            {
                if (displayedIsAllDay == null)
                    displayedIsAllDay = ListScheduleViewModel.IsDisplayedAllDay(IsAllDay, DisplayedStartDate, DisplayedEndDate, Date);

                return displayedIsAllDay.Value;
            }
        }

        string displayedPeriodText = null;
        /// <summary>
        /// Cached text; null means it has not been computed yet, so the next read builds it again.
        /// </summary>
        public string DisplayedPeriodText
        {
            get
            {
                if (displayedPeriodText == null)
                    displayedPeriodText = ListScheduleScheduleViewModel.ToDisplayedPeriodText(IsAllDay, DisplayedStartDate, DisplayedEndDate, Date);

                return displayedPeriodText;
            }
        }

        string displayedTimeText = null;
        public string DisplayedTimeText
        {
            get
            {
                if (displayedTimeText == null)
                    displayedTimeText = ListScheduleScheduleViewModel.ToDisplayedTimeText(IsAllDay, IsAnniversary, IsHoliday, DisplayedStartDate, Date);

                return displayedTimeText;
            }
        }

        string displayedRepeatString = null;
        public string DisplayedRepeatString
        {
            get
            {
                if (displayedRepeatString == null)
                    displayedRepeatString = ListScheduleScheduleViewModel.ToDisplayedRepeatString(RepeatString);

                return displayedRepeatString;
            }
        }

        /// <summary>
        /// Clears cached values and raises their names so bindings read them again. The base
        /// setters raise DisplayedStartDate and DisplayedEndDate, not the Actual names, which is
        /// why the Displayed names are listed here. The second switch exists because the time text
        /// depends on the start date but not on the end date.
        /// </summary>
        void ListSchedulePublicScheduleViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Date":
                case "DisplayedStartDate":
                case "DisplayedEndDate":
                case "IsAllDay":
                    displayedIsAllDay = null;
                    // These notifications go through the overridden OnPropertyChanged, so clearing
                    // a cache also stamps UpdateDate.
                    OnPropertyChanged("DisplayedIsAllDay");
                    displayedPeriodText = null;
                    OnPropertyChanged("DisplayedPeriodText");
                    break;
                case "RepeatString":
                    displayedRepeatString = null;
                    OnPropertyChanged("DisplayedRepeatString");
                    break;
                default:
                    break;
            }

            switch (e.PropertyName)
            {
                case "Date":
                case "DisplayedStartDate":
                case "IsAllDay":
                    displayedTimeText = null;
                    OnPropertyChanged("DisplayedTimeText");
                    break;
            }
        }

        System.Windows.Input.ICommand editColorCommand;
        /// <summary>
        /// Created once on first read, so bindings always get the same command instance.
        /// </summary>
        public System.Windows.Input.ICommand EditColorCommand
        {
            get
            {
                if (editColorCommand == null)
                    editColorCommand = new Weldefen.Coolendar2.SourceLibrary.DelegateCommand(EditColor, CanEditColor);

                return editColorCommand;
            }
        }

        /// <summary>
        /// Wraps this single item in an array for the shared ListScheduleViewModel helper, passing
        /// null as the last argument; EditColor calls it in the same way.
        /// </summary>
        public bool CanEditColor()
        {
            return ListScheduleViewModel.CanEditItemColor(Dispatcher, new SchedulableItemViewModel[] { this }, null);
        }

        public void EditColor()
        {
            ListScheduleViewModel.EditItemColor(Dispatcher, new SchedulableItemViewModel[] { this }, null);
        }

        /// <summary>
        /// Adds IsLastFilterSatisfiedItemInGroup to the ignorable names, so the group header
        /// setting it during a refresh does not mark the item as updated; every other name falls
        /// back to the base list.
        /// </summary>
        protected override bool IsPropertyAffectingUpdateDate(string propertyName)
        {
            string[] ignorablePropertyNames = new[] { "IsLastFilterSatisfiedItemInGroup" };
            foreach (var ignorablePropertyName in ignorablePropertyNames)
                if (string.Compare(ignorablePropertyName, propertyName, true) == 0) return false;

            return base.IsPropertyAffectingUpdateDate(propertyName);
        }
    }
}
