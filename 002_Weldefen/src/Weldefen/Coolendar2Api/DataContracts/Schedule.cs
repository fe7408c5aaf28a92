/*
 * Defines three data contracts: a schedule, a calendar filter and a date-range filter. The
 * schedule adds an owner, a default importance and calendar, user and group key lists to the
 * shared repeatable item. The calendar filter decides from a schedule's calendar keys whether it
 * passes. The date-range filter carries an optional calendar filter. Each type follows its base's
 * pattern: ResetToDefaults sets fresh values, Normalize deduplicates key lists into new arrays,
 * Import copies from another instance, Equals compares every field after the base's, and Validate
 * runs the base checks before its own. RealScheduleFilter normalizes, imports and validates its
 * nested calendar filter along with itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region Schedule
    /// <summary>
    /// A schedule: its owner, the calendars it is in, the users and groups it is shared with,
    /// and the importance its owner gave it.
    /// </summary>
    [DataContract]
    public class Schedule : RepeatableItem, IEquatable<Schedule>
    {
        public Schedule() {}

        public Schedule(bool createDefault) : base(createDefault) {}

        public Schedule(Schedule objectToImport)
        {
            // Chains to the parameterless constructor, so the values come from the source through
            // the Import chain, and a null source throws ArgumentNullException.
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            OwnerKey = -1;
            DefaultIsImportant = false;
            // Empty arrays rather than null, so a fresh schedule passes ValidateKeys.
            CalendarKeys = EmptyArray<int>.Value;
            SharedUserKeys = EmptyArray<int>.Value;
            SharedGroupKeys = EmptyArray<int>.Value;
        }

        [DataMember]
        public int OwnerKey { get { return ownerKey; } set { SetProperty(ref ownerKey, value); } }
        private int ownerKey;

        [DataMember]
        public bool DefaultIsImportant { get { return defaultIsImportant; } set { SetProperty(ref defaultIsImportant, value); } }
        private bool defaultIsImportant;

        /// <summary>
        /// An empty list is allowed and means the schedule is in no calendar.
        /// ScheduleCalendarFilter.IsMatch handles that case separately.
        /// </summary>
        [DataMember]
        public IList<int> CalendarKeys { get { return calendarKeys; } set { SetProperty(ref calendarKeys, value); } }
        private IList<int> calendarKeys;

        [DataMember]
        public IList<int> SharedUserKeys { get { return sharedUserKeys; } set { SetProperty(ref sharedUserKeys, value); } }
        private IList<int> sharedUserKeys;

        [DataMember]
        public IList<int> SharedGroupKeys { get { return sharedGroupKeys; } set { SetProperty(ref sharedGroupKeys, value); } }
        private IList<int> sharedGroupKeys;

        /// <summary>
        /// The user's own importance when the setting has one, else the schedule's default.
        /// </summary>
        public bool GetActualIsImportant(ScheduleUserSetting userSetting)
        {
            // A setting whose IsImportant has no value falls back just like a missing setting. For
            // example, a setting with IsImportant false overrides a DefaultIsImportant of true.
            if (userSetting != null && userSetting.IsImportant.HasValue)
                return userSetting.IsImportant.Value;

            return DefaultIsImportant;
        }

        public override void Normalize()
        {
            base.Normalize();

            // Null lists become empty ones. Duplicates are dropped, keeping the first-seen order,
            // so {3, 1, 3} becomes {3, 1}. ToArray gives the schedule arrays of its own.
            CalendarKeys = CalendarKeys == null ? EmptyArray<int>.Value : CalendarKeys.Distinct().ToArray();
            SharedUserKeys = SharedUserKeys == null ? EmptyArray<int>.Value : SharedUserKeys.Distinct().ToArray();
            SharedGroupKeys = SharedGroupKeys == null ? EmptyArray<int>.Value : SharedGroupKeys.Distinct().ToArray();
        }

        public void Import(Schedule objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            OwnerKey = objectToImport.OwnerKey;
            DefaultIsImportant = objectToImport.DefaultIsImportant;
            // Lists are copied into new arrays instead of being shared. Null stays null here,
            // whereas Normalize would turn it into an empty list.
            CalendarKeys = objectToImport.CalendarKeys == null ? null : objectToImport.CalendarKeys.ToArray();
            SharedUserKeys = objectToImport.SharedUserKeys == null ? null : objectToImport.SharedUserKeys.ToArray();
            SharedGroupKeys = objectToImport.SharedGroupKeys == null ? null : objectToImport.SharedGroupKeys.ToArray();
        }

        public override int GetHashCode()
        {
            // The hash uses Key alone. Equals requires equal keys, so equal schedules always hash
            // alike.
            return Key;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a Schedule, null included, reaches the typed overload as null
            // and compares unequal.
            return Equals(obj as Schedule);
        }

        public bool Equals(Schedule other)
        {
            if (other == null)
                return false;

            return base.Equals((RepeatableItem)other) &&
                OwnerKey == other.OwnerKey &&
                DefaultIsImportant == other.DefaultIsImportant &&
                DataContractBase.Equals(CalendarKeys, other.CalendarKeys) &&
                DataContractBase.Equals(SharedUserKeys, other.SharedUserKeys) &&
                DataContractBase.Equals(SharedGroupKeys, other.SharedGroupKeys);
        }

        /// <summary>
        /// The key lists must be there; a schedule may be in no calendar.
        /// </summary>
        public static void ValidateKeys(IList<int> calendarKeys, IList<int> sharedUserKeys, IList<int> sharedGroupKeys)
        {
            // Only null lists are rejected here. Empty lists and duplicate keys pass; duplicates
            // are removed only by Normalize.
            if (calendarKeys == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "CalendarKeys"));
            if (sharedUserKeys == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "SharedUserKeys"));
            if (sharedGroupKeys == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "SharedGroupKeys"));
        }

        public void ValidateKeys()
        {
            ValidateKeys(CalendarKeys, SharedUserKeys, SharedGroupKeys);
        }

        public override void Validate()
        {
            base.Validate();

            // The item checks all run before the key lists are checked.
            ValidateKeys();
        }
    }
    #endregion

    #region ScheduleCalendarFilter
    /// <summary>
    /// Which calendars' schedules to take: only the included ones (null: all), none of the
    /// excluded ones (null: none left out).
    /// </summary>
    [DataContract]
    public class ScheduleCalendarFilter : Filter, IEquatable<ScheduleCalendarFilter>
    {
        public ScheduleCalendarFilter() {}

        public ScheduleCalendarFilter(bool createDefault) : base(createDefault) {}

        public ScheduleCalendarFilter(ScheduleCalendarFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // Both lists null means every calendar passes.
            IncludedKeys = null;
            ExcludedKeys = null;
        }

        [DataMember]
        public IList<int> IncludedKeys { get { return includedKeys; } set { SetProperty(ref includedKeys, value); } }
        private IList<int> includedKeys;

        [DataMember]
        public IList<int> ExcludedKeys { get { return excludedKeys; } set { SetProperty(ref excludedKeys, value); } }
        private IList<int> excludedKeys;

        /// <summary>
        /// Whether a schedule in these calendars passes: one of them is included (or there is no
        /// inclusion list) and not excluded. A schedule in no calendar passes only without an
        /// inclusion list.
        /// </summary>
        public bool IsMatch(IList<int> calendarKeys)
        {
            // calendarKeys must not be null, since Any is called on it. With no calendars, only
            // the inclusion list matters; exclusions are irrelevant here.
            if (!calendarKeys.Any())
                return IncludedKeys == null;

            // One qualifying calendar is enough. For example, with included {1, 2} and excluded
            // {2}, a schedule in {2, 5} fails because 2 is excluded and 5 is not included, while
            // one in {1, 2} passes through 1.
            return calendarKeys.Any(p => (IncludedKeys == null || IncludedKeys.Contains(p)) && (ExcludedKeys == null || !ExcludedKeys.Contains(p)));
        }

        public override void Normalize()
        {
            base.Normalize();

            // Null lists stay null because null means no restriction. An empty IncludedKeys, by
            // contrast, lets no schedule through at all.
            if (IncludedKeys != null)
                IncludedKeys = IncludedKeys.Distinct().ToArray();
            if (ExcludedKeys != null)
                ExcludedKeys = ExcludedKeys.Distinct().ToArray();
        }

        public void Import(ScheduleCalendarFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            IncludedKeys = objectToImport.IncludedKeys == null ? null : objectToImport.IncludedKeys.ToArray();
            ExcludedKeys = objectToImport.ExcludedKeys == null ? null : objectToImport.ExcludedKeys.ToArray();
        }

        public override int GetHashCode()
        {
            // Only the list sizes feed the hash, with -1 standing for null. Filters with equal
            // counts collide, and Equals makes the full comparison.
            return (IncludedKeys == null ? -1 : IncludedKeys.Count) ^ (ExcludedKeys == null ? -1 : ExcludedKeys.Count);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleCalendarFilter);
        }

        public bool Equals(ScheduleCalendarFilter other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                DataContractBase.Equals(IncludedKeys, other.IncludedKeys) &&
                DataContractBase.Equals(ExcludedKeys, other.ExcludedKeys);
        }

        /// <summary>
        /// A calendar can not be both included and excluded.
        /// </summary>
        public static void ValidateKeys(IList<int> includedKeys, IList<int> excludedKeys)
        {
            // Overlap is checked only when both lists are present. For example, included {1, 2}
            // with excluded {2, 3} fails on 2.
            if (includedKeys != null && excludedKeys != null && includedKeys.Intersect(excludedKeys).Any())
                throw new ArgumentException(Resources.S_CalendarCanNotBeIncludedNExcluded);
        }

        public void ValidateKeys()
        {
            ValidateKeys(IncludedKeys, ExcludedKeys);
        }

        public override void Validate()
        {
            base.Validate();

            // The base checks run before the overlap check.
            ValidateKeys();
        }
    }
    #endregion

    #region RealScheduleFilter
    /// <summary>
    /// The schedules with an occurrence within [StartDate, EndDate), of the calendars the
    /// calendar filter lets through (null: all).
    /// </summary>
    [DataContract]
    public class RealScheduleFilter : Filter, IEquatable<RealScheduleFilter>
    {
        public RealScheduleFilter() {}

        public RealScheduleFilter(bool createDefault) : base(createDefault) {}

        public RealScheduleFilter(RealScheduleFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // A null calendar filter means schedules of all calendars. The window defaults to
            // today's local day, and the end keeps the start's offset through AddDays.
            CalendarFilter = null;
            StartDate = DateTime.Today;
            EndDate = StartDate.AddDays(1);
        }

        [DataMember]
        public ScheduleCalendarFilter CalendarFilter { get { return calendarFilter; } set { SetProperty(ref calendarFilter, value); } }
        private ScheduleCalendarFilter calendarFilter;

        [DataMember]
        public DateTimeOffset StartDate { get { return startDate; } set { SetProperty(ref startDate, value); } }
        private DateTimeOffset startDate;

        [DataMember]
        public DateTimeOffset EndDate { get { return endDate; } set { SetProperty(ref endDate, value); } }
        private DateTimeOffset endDate;

        public override void Normalize()
        {
            base.Normalize();

            // The nested filter is normalized together with the outer one, so its key lists are
            // deduplicated as well.
            if (CalendarFilter != null)
                CalendarFilter.Normalize();
        }

        public void Import(RealScheduleFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            // A new filter built through ScheduleCalendarFilter's import constructor, whose Import
            // copies both key lists into new arrays, so nothing is shared with the source.
            CalendarFilter = objectToImport.CalendarFilter == null ? null : new ScheduleCalendarFilter(objectToImport.CalendarFilter);
            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
        }

        public override int GetHashCode()
        {
            // The hash uses only the window. DateTimeOffset hashes by instant, which matches the
            // == used in Equals.
            return StartDate.GetHashCode() ^ EndDate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RealScheduleFilter);
        }

        public bool Equals(RealScheduleFilter other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                DataContractBase.Equals(CalendarFilter, other.CalendarFilter) &&
                StartDate == other.StartDate &&
                EndDate == other.EndDate;
        }

        public void ValidatePeriod()
        {
            // Only the window is checked here, by the same PeriodOffset rule used for items. The
            // all-day checks do not apply to a filter.
            PeriodOffset.ValidatePeriod(StartDate, EndDate);
        }

        public override void Validate()
        {
            base.Validate();

            ValidatePeriod();
            // The nested filter is checked after this filter's own window, and only when there is
            // one.
            if (CalendarFilter != null)
                CalendarFilter.Validate();
        }
    }
    #endregion
}
