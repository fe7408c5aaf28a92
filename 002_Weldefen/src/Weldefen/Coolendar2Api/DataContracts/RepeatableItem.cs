/*
 * Holds what schedule-like items share: a period stored as offset-aware dates, read back as local
 * times, plus an optional repeat that turns it into the local periods falling in a query window.
 * Normalize tidies the stored values: all-day dates lose their time within their own offset, blank
 * text becomes null, and the anniversary and holiday flags are cleared when their prerequisites
 * are off. Validate runs the period, name, description, flag and repeat checks in that order. Each
 * check also has a static form taking raw values, so values can be checked without an item. Import
 * copies all ten fields after the base's.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;
using DataConstraint = Weldefen.CoolendarCommonApi.DataContracts.Data.DataConstraint;

namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// What schedules and topics share, as 005's RawPublicSchedule and PublicSchedule hold it:
    /// the period (all-day periods sit on midnight in their own offset), the anniversary and
    /// holiday flags and the repeat, expanded in local time.
    /// </summary>
    [DataContract]
    public abstract class RepeatableItem : DataContractBase
    {
        protected RepeatableItem() {}

        protected RepeatableItem(bool createDefault) : base(createDefault) {}

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // Today's local midnight to the next one: a period without time, so it passes the
            // all-day check too.
            StartDate = DateTime.Today;
            // AddDays keeps StartDate's offset, so even across a daylight-saving change the end is
            // still midnight in its own offset.
            EndDate = StartDate.AddDays(1);
            Key = -1;
            Name = null;
            Description = null;
            IsAllDay = false;
            IsAnniversary = false;
            IsHoliday = false;
            Repeat = null;
            CreateDate = DateTimeOffset.Now;
        }

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        private string name;

        [DataMember]
        public string Description { get { return description; } set { SetProperty(ref description, value); } }
        private string description;

        [DataMember]
        public DateTimeOffset StartDate { get { return startDate; } set { SetProperty(ref startDate, value); } }
        private DateTimeOffset startDate;

        public DateTime LocalStartDate
        {
            // GetLocalDateTime's nullable result is unwrapped with .Value. ExpandRepeat,
            // IndexOfExpandedRepeat and ToRepeatString work from these local values, not from the
            // stored offsets.
            get { return PeriodOffset.GetLocalDateTime(IsAllDay, StartDate).Value; }
        }

        [DataMember]
        public DateTimeOffset EndDate { get { return endDate; } set { SetProperty(ref endDate, value); } }
        private DateTimeOffset endDate;

        public DateTime LocalEndDate
        {
            get { return PeriodOffset.GetLocalDateTime(IsAllDay, EndDate).Value; }
        }

        [DataMember]
        public bool IsAllDay { get { return isAllDay; } set { SetProperty(ref isAllDay, value); } }
        private bool isAllDay;

        [DataMember]
        public bool IsAnniversary { get { return isAnniversary; } set { SetProperty(ref isAnniversary, value); } }
        private bool isAnniversary;

        [DataMember]
        public bool IsHoliday { get { return isHoliday; } set { SetProperty(ref isHoliday, value); } }
        private bool isHoliday;

        [DataMember]
        public Repeat Repeat { get { return repeat; } set { SetProperty(ref repeat, value); } }
        private Repeat repeat;

        public DateTime? LocalRepeatEndDate
        {
            // Null without a repeat. With one, Repeat.EndDate, which may itself be null, goes
            // through the same all-day-aware conversion as the period ends.
            get { return Repeat == null ? null : PeriodOffset.GetLocalDateTime(IsAllDay, Repeat.EndDate); }
        }

        [DataMember]
        public DateTimeOffset CreateDate { get { return createDate; } set { SetProperty(ref createDate, value); } }
        private DateTimeOffset createDate;

        public DateTime LocalCreateDate
        {
            // A plain conversion to this machine's local time that ignores IsAllDay, unlike the
            // period dates.
            get { return CreateDate.LocalDateTime; }
        }

        /// <summary>
        /// The local periods of the item within [startDate, endDate): with a repeat, those the
        /// repeat gives; without, the item itself when it overlaps the window (touching edges do
        /// not count).
        /// </summary>
        public IList<Period> ExpandRepeat(DateTime startDate, DateTime endDate)
        {
            // With a repeat, the whole expansion is left to Repeat.Expand, which gets the local
            // start, end and repeat end and the window.
            if (Repeat != null)
                return Repeat.Expand(LocalStartDate, LocalEndDate, LocalRepeatEndDate, startDate, endDate);

            // Three overlap cases: starting inside, ending inside, or spanning the window. With
            // window [10:00, 12:00), an item 09:00–10:00 is left out because its end is not after
            // 10:00, while 11:00–13:00 is kept and 08:00–13:00 matches the third case.
            if ((LocalStartDate >= startDate && LocalStartDate < endDate)
                || (LocalEndDate > startDate && LocalEndDate <= endDate)
                || (LocalStartDate < startDate && LocalEndDate > endDate))
            {
                return new[] { new Period { StartDate = LocalStartDate, EndDate = LocalEndDate } };
            }

            // Nothing overlapping gives an empty list, never null.
            return EmptyArray<Period>.Value;
        }

        /// <summary>
        /// The number of the given expanded period among the repeat's occurrences; the item must
        /// have a repeat.
        /// </summary>
        public int IndexOfExpandedRepeat(Period period)
        {
            // Repeat is used without a null check, so the item must have one. The same local
            // start, end and repeat end as ExpandRepeat are passed, so a period from that
            // expansion is looked up against the same sequence.
            return Repeat.IndexOf(LocalStartDate, LocalEndDate, LocalRepeatEndDate, period);
        }

        public string ToRepeatString()
        {
            return Repeat == null ? null : Repeat.ToString(IsAllDay, LocalStartDate);
        }

        public override void Normalize()
        {
            base.Normalize();

            // All-day dates keep their offset and lose their time, the form ValidatePeriod asks.
            if (IsAllDay)
            {
                // For example, 15:30 at +09:00 becomes 00:00 at +09:00 of the same calendar day,
                // without any conversion to UTC.
                StartDate = new DateTimeOffset(StartDate.Date, StartDate.Offset);
                EndDate = new DateTimeOffset(EndDate.Date, EndDate.Offset);
            }

            if (String.IsNullOrWhiteSpace(Name))
                Name = null;

            if (String.IsNullOrWhiteSpace(Description))
                Description = null;

            // IsHoliday is cleared after IsAnniversary, so it sees the updated flag. A timed item
            // with both flags set ends with both false, which ValidateFlags accepts.
            IsAnniversary &= IsAllDay;
            IsHoliday &= IsAllDay && IsAnniversary;

            if (Repeat != null)
            {
                // The repeat tidies itself first. Then, for an all-day item, its end loses its
                // time like the item's dates did; a timed item's repeat end keeps its time.
                Repeat.Normalize();

                if (IsAllDay && Repeat.EndDate.HasValue)
                    Repeat.EndDate = new DateTimeOffset(Repeat.EndDate.Value.Date, Repeat.EndDate.Value.Offset);
            }
        }

        public void Import(RepeatableItem objectToImport)
        {
            // Null is rejected before anything is copied, so a failed import leaves this item as
            // it was.
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            Name = objectToImport.Name;
            Description = objectToImport.Description;
            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
            IsAllDay = objectToImport.IsAllDay;
            IsAnniversary = objectToImport.IsAnniversary;
            IsHoliday = objectToImport.IsHoliday;
            // The repeat is rebuilt through Repeat's import constructor instead of sharing the
            // source's reference.
            Repeat = objectToImport.Repeat == null ? null : new Repeat(objectToImport.Repeat);
            CreateDate = objectToImport.CreateDate;
        }

        public bool Equals(RepeatableItem other)
        {
            if (other == null)
                return false;

            // DateTimeOffset == compares instants. So the same moment written in two offsets
            // counts as equal here, even though Normalize and the all-day checks look at each
            // value's own offset.
            return base.Equals((DataContractBase)other) &&
                Key == other.Key &&
                Name == other.Name &&
                Description == other.Description &&
                StartDate == other.StartDate &&
                EndDate == other.EndDate &&
                IsAllDay == other.IsAllDay &&
                IsAnniversary == other.IsAnniversary &&
                IsHoliday == other.IsHoliday &&
                DataContractBase.Equals(Repeat, other.Repeat) &&
                CreateDate == other.CreateDate;
        }

        /// <summary>
        /// The name may not be null and has at most 100 characters; the description constraint only
        /// caps length at 1000.
        /// </summary>
        private static readonly DataConstraint NameConstraint = new DataConstraint { Nullable = false, MaximumLength = 100 };
        private static readonly DataConstraint DescriptionConstraint = new DataConstraint { MaximumLength = 1000 };

        /// <summary>
        /// The shared period check first; an all-day period must also sit on midnight in its own
        /// offset at both ends.
        /// </summary>
        public static void ValidatePeriod(bool isAllDay, DateTimeOffset startDate, DateTimeOffset endDate)
        {
            // PeriodOffset's shared check runs first, so its errors are reported before any
            // all-day one.
            PeriodOffset.ValidatePeriod(startDate, endDate);

            if (isAllDay)
            {
                // A value is midnight in its own offset when rebuilding it from its Date with the
                // same Offset gives the same value. For example, 00:00 at +09:00 passes, but 00:00
                // UTC expressed as 09:00 at +09:00 fails.
                if (startDate != new DateTimeOffset(startDate.Date, startDate.Offset))
                    throw new ArgumentException(String.Format(Resources.S_TheNameCanNotHaveTimeValue, Resources.N_AllDayStartDate));
                if (endDate != new DateTimeOffset(endDate.Date, endDate.Offset))
                    throw new ArgumentException(String.Format(Resources.S_TheNameCanNotHaveTimeValue, Resources.N_AllDayEndDate));
            }
        }

        public void ValidatePeriod()
        {
            ValidatePeriod(IsAllDay, StartDate, EndDate);
        }

        public static void ValidateName(string name)
        {
            NameConstraint.Validate(Resources.N_Name, name);
        }

        public void ValidateName()
        {
            ValidateName(Name);
        }

        public static void ValidateDescription(string description)
        {
            DescriptionConstraint.Validate(Resources.N_Description, description);
        }

        public void ValidateDescription()
        {
            ValidateDescription(Description);
        }

        /// <summary>
        /// An anniversary must be all-day; a holiday must be an all-day anniversary.
        /// </summary>
        public static void ValidateFlags(bool isAllDay, bool isAnniversary, bool isHoliday)
        {
            // For example, isAllDay false with isAnniversary true fails on the first check;
            // all-day with only isHoliday set fails on the second.
            if (isAnniversary && !isAllDay)
                throw new ArgumentException(Resources.S_AnniversaryMustBeAllDay);
            if (isHoliday && (!isAllDay || !isAnniversary))
                throw new ArgumentException(Resources.S_HolidayMustBeAllDayAnniversary);
        }

        public void ValidateFlags()
        {
            ValidateFlags(IsAllDay, IsAnniversary, IsHoliday);
        }

        /// <summary>
        /// The repeat's own checks, then its end: not before the item's end, and without time for
        /// an all-day item.
        /// </summary>
        public static void ValidateRepeat(bool isAllDay, DateTimeOffset startDate, DateTimeOffset endDate, Repeat repeat)
        {
            // Having no repeat is valid.
            if (repeat == null)
                return;

            repeat.Validate();

            // An open-ended repeat passes once its own checks have.
            if (repeat.EndDate == null)
                return;

            var repeatEndDate = repeat.EndDate.Value;
            // Compared as instants, the repeat may end exactly where the item ends; only an
            // earlier repeat end fails.
            if (endDate > repeatEndDate)
                throw new ArgumentException(Resources.S_RepeatEndDateMustNotBeBeforeEndDate);
            if (isAllDay && repeatEndDate != new DateTimeOffset(repeatEndDate.Date, repeatEndDate.Offset))
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotHaveTimeValue, Resources.N_AllDayRepeatEndDate));
        }

        public void ValidateRepeat()
        {
            ValidateRepeat(IsAllDay, StartDate, EndDate, Repeat);
        }

        public override void Validate()
        {
            // The first failing check stops validation with its exception, so the order decides
            // which problem is reported.
            base.Validate();

            ValidatePeriod();
            ValidateName();
            ValidateDescription();
            ValidateFlags();
            ValidateRepeat();
        }
    }
}
