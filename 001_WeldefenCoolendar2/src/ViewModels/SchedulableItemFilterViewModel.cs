/*
 * Holds the filter state of one schedule window and decides which items it shows. Each property
 * set goes through OnPropertyChanged, which also raises FilterChanged so the views can re-filter.
 * Persist copies the state into the nested PersistedData contract, normalises it and serializes
 * it. Recover parses that text, or falls back to the defaults, and assigns each property in turn.
 * LoadAsync reads the user's calendars and removes keys of calendars that no longer exist from
 * UnselectedCalendarKeys. IsFilterSatisfied applies the rules per item type and then the search
 * words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.Client;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The filter one schedule window shares between its week, month, list and tile views and its
    /// print preview: search words, the calendars left out, which task states and topic kinds are
    /// shown. Every change raises FilterChanged; the views then re-apply IsFilterSatisfied.
    /// </summary>
    public class SchedulableItemFilterViewModel : DispatcherViewModel
    {
        /// <summary>
        /// The serialized form of the filter, with one member for each filter property. Equals
        /// compares every member, including the base class state.
        /// </summary>
        [DataContract]
        private class PersistedData : DataContractBase, IEquatable<PersistedData>
        {
            /// <summary>
            /// Passes false to the other constructor, so no defaults are set.
            /// </summary>
            public PersistedData()
                : this(false)
            {
            }

            public PersistedData(bool createDefault)
                : base(createDefault)
            {
                // These defaults match the field initializers of the view model below.
                if (createDefault)
                {
                    SearchWords = null;
                    UnselectedCalendarKeys = new int[0];
                    IsScheduleIncluded = true;
                    IsCalendarlessScheduleIncluded = true;
                    IsImportantOnly = false;
                    IsCompletedTaskIncluded = true;
                    IsInCompletedTaskIncluded = true;
                    IsBirthdayTopicIncluded = true;
                    IsLongServiceTopicIncluded = true;
                    IsLeaveTopicIncluded = true;
                    IsBusinessTripTopicIncluded = true;
                    IsResourceTopicIncluded = true;
                    IsCustomTopicIncluded = true;
                }
            }

            [DataMember]
            public string SearchWords { get; set; }

            [DataMember]
            public int[] UnselectedCalendarKeys { get; set; }

            [DataMember]
            public bool IsScheduleIncluded { get; set; }

            [DataMember]
            public bool IsCalendarlessScheduleIncluded { get; set; }

            [DataMember]
            public bool IsImportantOnly { get; set; }

            [DataMember]
            public bool IsCompletedTaskIncluded { get; set; }

            [DataMember]
            public bool IsInCompletedTaskIncluded { get; set; }

            [DataMember]
            public bool IsBirthdayTopicIncluded { get; set; }

            [DataMember]
            public bool IsLongServiceTopicIncluded { get; set; }

            [DataMember]
            public bool IsLeaveTopicIncluded { get; set; }

            [DataMember]
            public bool IsBusinessTripTopicIncluded { get; set; }

            [DataMember]
            public bool IsResourceTopicIncluded { get; set; }

            [DataMember]
            public bool IsCustomTopicIncluded { get; set; }

            public override void Normalize()
            {
                base.Normalize();

                SearchWords = Filter.NormalizeSearchWords(SearchWords);
                // A null array becomes empty, duplicates are removed and keys are sorted. Example:
                // 7, 3, 7 becomes 3, 7.
                UnselectedCalendarKeys = (UnselectedCalendarKeys ?? new int[0]).Distinct().OrderBy(p => p).ToArray();
            }

            public override int GetHashCode()
            {
                // Only the key count and the search words feed the hash. Objects that Equals finds
                // equal share both, so equal objects always hash alike.
                return (UnselectedCalendarKeys == null ? -4 : UnselectedCalendarKeys.Length) ^ (SearchWords == null ? -8 : SearchWords.GetHashCode());
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as PersistedData);
            }

            public bool Equals(PersistedData other)
            {
                if (other == null)
                    return false;

                return
                    base.Equals(other) &&
                    SearchWords == other.SearchWords &&
                    (UnselectedCalendarKeys ?? new int[0]).SequenceEqual(other.UnselectedCalendarKeys ?? new int[0]) &&
                    IsScheduleIncluded == other.IsScheduleIncluded &&
                    IsCalendarlessScheduleIncluded == other.IsCalendarlessScheduleIncluded &&
                    IsImportantOnly == other.IsImportantOnly &&
                    IsCompletedTaskIncluded == other.IsCompletedTaskIncluded &&
                    IsInCompletedTaskIncluded == other.IsInCompletedTaskIncluded &&
                    IsBirthdayTopicIncluded == other.IsBirthdayTopicIncluded &&
                    IsLongServiceTopicIncluded == other.IsLongServiceTopicIncluded &&
                    IsLeaveTopicIncluded == other.IsLeaveTopicIncluded &&
                    IsBusinessTripTopicIncluded == other.IsBusinessTripTopicIncluded &&
                    IsResourceTopicIncluded == other.IsResourceTopicIncluded &&
                    IsCustomTopicIncluded == other.IsCustomTopicIncluded;
            }
        }

        private string searchWords;
        /// <summary>
        /// This field is never null, because the setter turns null into an empty array.
        /// </summary>
        private IList<int> unselectedCalendarKeys = new int[0];
        private bool isScheduleIncluded = true;
        private bool isCalendarlessScheduleIncluded = true;
        private bool isImportantOnly;
        private bool isCompletedTaskIncluded = true;
        private bool isInCompletedTaskIncluded = true;
        private bool isBirthdayTopicIncluded = true;
        private bool isLongServiceTopicIncluded = true;
        private bool isLeaveTopicIncluded = true;
        private bool isBusinessTripTopicIncluded = true;
        private bool isResourceTopicIncluded = true;
        private bool isCustomTopicIncluded = true;

        public SchedulableItemFilterViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// Raised after any part of the filter changes.
        /// </summary>
        public event EventHandler FilterChanged;

        protected override void OnPropertyChanged(params string[] propertyNames)
        {
            base.OnPropertyChanged(propertyNames);

            // FilterChanged is raised once per call, after the property notifications, for every
            // property including derived names like IsTaskIncluded.
            var handler = FilterChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Words separated by white space, kept as typed; they are normalised when persisted.
        /// </summary>
        public string SearchWords
        {
            get { return searchWords; }
            set { SetProperty(ref searchWords, value, "SearchWords"); }
        }

        /// <summary>
        /// Keys of the calendars whose schedules are hidden. Null is kept as an empty list.
        /// </summary>
        public IList<int> UnselectedCalendarKeys
        {
            get { return unselectedCalendarKeys; }
            set { SetProperty(ref unselectedCalendarKeys, value ?? new int[0], "UnselectedCalendarKeys"); }
        }

        public bool IsScheduleIncluded
        {
            get { return isScheduleIncluded; }
            set { SetProperty(ref isScheduleIncluded, value, "IsScheduleIncluded"); }
        }

        /// <summary>
        /// Whether schedules that belong to no calendar are shown.
        /// </summary>
        public bool IsCalendarlessScheduleIncluded
        {
            get { return isCalendarlessScheduleIncluded; }
            set { SetProperty(ref isCalendarlessScheduleIncluded, value, "IsCalendarlessScheduleIncluded"); }
        }

        /// <summary>
        /// When true only important schedules, tasks and topics are shown, and no public schedules.
        /// </summary>
        public bool IsImportantOnly
        {
            get { return isImportantOnly; }
            set { SetProperty(ref isImportantOnly, value, "IsImportantOnly"); }
        }

        public bool IsCompletedTaskIncluded
        {
            get { return isCompletedTaskIncluded; }
            // IsTaskIncluded is raised too, because it combines both task flags.
            set { SetProperty(ref isCompletedTaskIncluded, value, "IsCompletedTaskIncluded", "IsTaskIncluded"); }
        }

        public bool IsInCompletedTaskIncluded
        {
            get { return isInCompletedTaskIncluded; }
            set { SetProperty(ref isInCompletedTaskIncluded, value, "IsInCompletedTaskIncluded", "IsTaskIncluded"); }
        }

        /// <summary>
        /// True when both task states are shown, false when neither is, null otherwise.
        /// </summary>
        public bool? IsTaskIncluded
        {
            get { return GetCombinedState(IsCompletedTaskIncluded, IsInCompletedTaskIncluded); }
        }

        public bool IsBirthdayTopicIncluded
        {
            get { return isBirthdayTopicIncluded; }
            // Each topic flag also raises IsTopicIncluded, because that property combines all six.
            set { SetProperty(ref isBirthdayTopicIncluded, value, "IsBirthdayTopicIncluded", "IsTopicIncluded"); }
        }

        public bool IsLongServiceTopicIncluded
        {
            get { return isLongServiceTopicIncluded; }
            set { SetProperty(ref isLongServiceTopicIncluded, value, "IsLongServiceTopicIncluded", "IsTopicIncluded"); }
        }

        public bool IsLeaveTopicIncluded
        {
            get { return isLeaveTopicIncluded; }
            set { SetProperty(ref isLeaveTopicIncluded, value, "IsLeaveTopicIncluded", "IsTopicIncluded"); }
        }

        public bool IsBusinessTripTopicIncluded
        {
            get { return isBusinessTripTopicIncluded; }
            set { SetProperty(ref isBusinessTripTopicIncluded, value, "IsBusinessTripTopicIncluded", "IsTopicIncluded"); }
        }

        public bool IsResourceTopicIncluded
        {
            get { return isResourceTopicIncluded; }
            set { SetProperty(ref isResourceTopicIncluded, value, "IsResourceTopicIncluded", "IsTopicIncluded"); }
        }

        public bool IsCustomTopicIncluded
        {
            get { return isCustomTopicIncluded; }
            set { SetProperty(ref isCustomTopicIncluded, value, "IsCustomTopicIncluded", "IsTopicIncluded"); }
        }

        /// <summary>
        /// True when every topic kind is shown, false when none is, null otherwise.
        /// </summary>
        public bool? IsTopicIncluded
        {
            get
            {
                return GetCombinedState(IsBirthdayTopicIncluded, IsLongServiceTopicIncluded, IsLeaveTopicIncluded,
                    IsBusinessTripTopicIncluded, IsResourceTopicIncluded, IsCustomTopicIncluded);
            }
        }

        /// <summary>
        /// Example: true and false gives null, and all true gives true. An empty array would give
        /// true, but every caller passes at least two flags.
        /// </summary>
        private static bool? GetCombinedState(params bool[] states)
        {
            if (states.All(p => p))
                return true;
            if (states.All(p => !p))
                return false;
            return null;
        }

        public bool CanLoadAsync(bool forceRefresh = false)
        {
            // Loading needs an identity and a connection. forceRefresh is not used by this check.
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// Reads the signed-in user's calendars and drops from UnselectedCalendarKeys the keys of
        /// calendars that no longer exist. The callback, when given, is called once: at once with
        /// LoadAsyncNotAvailableException.Empty when loading is refused, otherwise with the
        /// engine's result after the keys are updated.
        /// </summary>
        public void LoadAsync(Action<AsyncEndedEventArgs> callback = null, bool forceRefresh = false)
        {
            if (!CanLoadAsync(forceRefresh))
            {
                if (callback != null)
                    callback(new AsyncEndedEventArgs(LoadAsyncNotAvailableException.Empty));
                return;
            }

            App.Engine.GetSyncCalendarAsync(e =>
            {
                // The result is handled through BeginInvoke on this view model's dispatcher, where
                // the key update and the callback run.
                BeginInvoke(() =>
                {
                    if (e.IsSuccess)
                    {
                        var calendarKeys = e.Result.Select(p => p.Key).ToList();
                        // Keys are replaced only when one of them is missing, so an unchanged
                        // filter raises no FilterChanged. Example: unselected keys 2 and 9 against
                        // calendars 1, 2 and 3 leave 2. A failed read skips this step, but the
                        // callback still gets the result.
                        if (UnselectedCalendarKeys.Any(p => !calendarKeys.Contains(p)))
                            UnselectedCalendarKeys = UnselectedCalendarKeys.Where(p => calendarKeys.Contains(p)).ToArray();
                    }

                    if (callback != null)
                        callback(e);
                });
            }, forceRefresh);
        }

        /// <summary>
        /// Decides whether an item is shown. A schedule needs schedules shown and at least one of
        /// its calendars selected (or, with no calendar, calendarless schedules shown); a task its
        /// state shown, a topic its kind; public schedules pass. With IsImportantOnly an item must
        /// also be important. Every search word must then occur, ignoring case, in the item's
        /// name, description or content.
        /// </summary>
        public bool IsFilterSatisfied(SchedulableItemViewModel item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            switch (item.SchedulableItemType)
            {
                case SchedulableItemType.Schedule:
                    var schedule = (ScheduleViewModel)item;
                    var calendarKeys = schedule.Schedule.CalendarKeys;
                    if (!IsScheduleIncluded || (IsImportantOnly && !schedule.IsImportant))
                        return false;
                    // A schedule without calendars depends only on IsCalendarlessScheduleIncluded.
                    // A schedule with calendars is hidden only when every one of them is
                    // unselected. Example: calendars 1 and 4 with 1 unselected stays visible; with
                    // both unselected it is hidden.
                    if (calendarKeys == null || calendarKeys.Count == 0 ? !IsCalendarlessScheduleIncluded : calendarKeys.All(p => UnselectedCalendarKeys.Contains(p)))
                        return false;
                    return IsSearchSatisfied(schedule.Name, schedule.Description);

                case SchedulableItemType.Task:
                    var task = (TaskViewModel)item;
                    // Whether the task is completed decides which of the two task flags applies.
                    if (!(task.IsCompleted ? IsCompletedTaskIncluded : IsInCompletedTaskIncluded) || (IsImportantOnly && !task.IsImportant))
                        return false;
                    return IsSearchSatisfied(task.Content);

                case SchedulableItemType.Topic:
                    var topic = (TopicViewModel)item;
                    if (!IsTopicKindIncluded(topic) || (IsImportantOnly && !topic.IsImportant))
                        return false;
                    return IsSearchSatisfied(topic.Name, topic.Description);

                case SchedulableItemType.PublicSchedule:
                    var publicSchedule = (PublicScheduleViewModel)item;
                    // Public schedules ignore IsScheduleIncluded and the calendar keys. Only
                    // IsImportantOnly and the search words affect them.
                    if (IsImportantOnly)
                        return false;
                    return IsSearchSatisfied(publicSchedule.Name, publicSchedule.Description);

                default:
                    // An unknown item type throws instead of being shown or hidden.
                    throw new ArgumentException(String.Format("The {0} '{1}' is not known.", "SchedulableItemType", item.SchedulableItemType));
            }
        }

        private bool IsTopicKindIncluded(TopicViewModel topic)
        {
            // The kinds are tested in this order, and the first match decides. A topic of none of
            // these kinds is always shown.
            if (topic.IsBirthdayTopic) return IsBirthdayTopicIncluded;
            if (topic.IsLongServiceTopic) return IsLongServiceTopicIncluded;
            if (topic.IsLeaveTopic) return IsLeaveTopicIncluded;
            if (topic.IsBusinessTripTopic) return IsBusinessTripTopicIncluded;
            if (topic.IsResourceTopic) return IsResourceTopicIncluded;
            if (topic.IsCustomTopic) return IsCustomTopicIncluded;
            return true;
        }

        /// <summary>
        /// True when there are no search words or each word occurs in one of the texts.
        /// </summary>
        public bool IsSearchSatisfied(params string[] texts)
        {
            // Null means no search. Empty or white-space-only text splits into no words, and All
            // over no words is true, so every item passes.
            if (SearchWords == null)
                return true;

            return SearchWords.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .All(word => texts.Any(text => text != null && text.IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0));
        }

        public string Persist()
        {
            var persistedData = new PersistedData(true);

            persistedData.SearchWords = SearchWords;
            persistedData.UnselectedCalendarKeys = UnselectedCalendarKeys.ToArray();
            persistedData.IsScheduleIncluded = IsScheduleIncluded;
            persistedData.IsCalendarlessScheduleIncluded = IsCalendarlessScheduleIncluded;
            persistedData.IsImportantOnly = IsImportantOnly;
            persistedData.IsCompletedTaskIncluded = IsCompletedTaskIncluded;
            persistedData.IsInCompletedTaskIncluded = IsInCompletedTaskIncluded;
            persistedData.IsBirthdayTopicIncluded = IsBirthdayTopicIncluded;
            persistedData.IsLongServiceTopicIncluded = IsLongServiceTopicIncluded;
            persistedData.IsLeaveTopicIncluded = IsLeaveTopicIncluded;
            persistedData.IsBusinessTripTopicIncluded = IsBusinessTripTopicIncluded;
            persistedData.IsResourceTopicIncluded = IsResourceTopicIncluded;
            persistedData.IsCustomTopicIncluded = IsCustomTopicIncluded;
            // Normalised before serializing, so the stored keys are distinct and sorted, whatever
            // order the user left them in.
            persistedData.Normalize();

            return persistedData.Serialize();
        }

        /// <summary>
        /// Data that is null or cannot be parsed restores the defaults: no search words, every
        /// schedule, calendar, task state and topic kind shown.
        /// </summary>
        public void Recover(string persistedData)
        {
            PersistedData persistedDataObject;
            try
            {
                persistedDataObject = DataContractBase.Parse<PersistedData>(persistedData);
            }
            catch
            {
                // Any exception from parsing falls back to the defaults.
                persistedDataObject = new PersistedData(true);
            }

            // Each assignment goes through its property setter, so a restore can raise
            // FilterChanged many times. A null key array becomes empty in the setter.
            SearchWords = persistedDataObject.SearchWords;
            UnselectedCalendarKeys = persistedDataObject.UnselectedCalendarKeys;
            IsScheduleIncluded = persistedDataObject.IsScheduleIncluded;
            IsCalendarlessScheduleIncluded = persistedDataObject.IsCalendarlessScheduleIncluded;
            IsImportantOnly = persistedDataObject.IsImportantOnly;
            IsCompletedTaskIncluded = persistedDataObject.IsCompletedTaskIncluded;
            IsInCompletedTaskIncluded = persistedDataObject.IsInCompletedTaskIncluded;
            IsBirthdayTopicIncluded = persistedDataObject.IsBirthdayTopicIncluded;
            IsLongServiceTopicIncluded = persistedDataObject.IsLongServiceTopicIncluded;
            IsLeaveTopicIncluded = persistedDataObject.IsLeaveTopicIncluded;
            IsBusinessTripTopicIncluded = persistedDataObject.IsBusinessTripTopicIncluded;
            IsResourceTopicIncluded = persistedDataObject.IsResourceTopicIncluded;
            IsCustomTopicIncluded = persistedDataObject.IsCustomTopicIncluded;
        }
    }
}
