using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts.Properties;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
    #region PublicSchedule
    /// <summary>
    /// 공유일정 객체입니다.
    /// </summary>
    [KnownType(typeof(RealPublicSchedule))]
    [DataContract]
    public class PublicSchedule : RawPublicSchedule, IEquatable<PublicSchedule>
    {
        /// <summary>
        /// KnownType on this class lets DataContractSerializer accept a RealPublicSchedule wherever
        /// a PublicSchedule is declared.
        /// </summary>
        private Repeat repeat;
        private IList<int> publicCalendarKeys;

        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicSchedule()
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicSchedule(bool createDefault) : base(createDefault)
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicSchedule(PublicSchedule objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// 클래스의 내용을 재설정합니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Repeat = null;
            // After a reset the schedule has no calendar keys, which ValidatePublicCalendarKeys
            // rejects. At least one key must be added before Validate passes.
            PublicCalendarKeys = Data.EmptyArray<int>.Value;
        }

        /// <summary>
        /// 반복 정보를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public Repeat Repeat
        {
            get { return repeat; }
            set { SetProperty(ref repeat, value); }
        }
        /// <summary>
        /// 로컬 반복 종료 일시를 가져옵니다.
        /// </summary>
        public DateTime? LocalRepeatEndDate
        {
            get
            {
                if (Repeat == null)
                {
                    return null;
                }

                return PeriodOffset.GetLocalDateTime(IsAllDay, Repeat.EndDate);
            }
        }
        /// <summary>
        /// 공유 일정 달력들의 Key들을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public IList<int> PublicCalendarKeys
        {
            get { return publicCalendarKeys; }
            set { SetProperty(ref publicCalendarKeys, value); }
        }

        /// <summary>
        /// 반복정보를 전개하여 반복 일시들을 가져옵니다.
        /// </summary>
        /// <param name="startDate">조회할 시작일시</param>
        /// <param name="endDate">조회할 종료일시</param>
        public IList<Period> ExpandRepeat(DateTime startDate, DateTime endDate)
        {
            // The window is compared with LocalStartDate and LocalEndDate, so startDate and
            // endDate must be in the same local time as those values.
            if (Repeat != null)
            {
                return Repeat.Expand(LocalStartDate, LocalEndDate, LocalRepeatEndDate, startDate, endDate);
            }
            else if ((LocalStartDate >= startDate && LocalStartDate < endDate)
                || (LocalEndDate > startDate && LocalEndDate <= endDate)
                || (LocalStartDate < startDate && LocalEndDate > endDate))
            {
                // Without a repeat, the schedule gives one period only if it overlaps the window.
                // That means it starts in [startDate, endDate), ends in (startDate, endDate], or
                // covers the whole window. Touching edges do not count: for a 10:00–12:00 window,
                // 09:00–10:00 and 12:00–13:00 both give nothing, while 09:00–13:00 gives one
                // period.
                return new Period[]
                {
                    new Period()
                    {
                        StartDate = LocalStartDate,
                        EndDate = LocalEndDate
                    }
                };
            }

            // When nothing overlaps, an empty array is returned rather than null, so callers can
            // enumerate the result directly.
            return Data.EmptyArray<Period>.Value;
        }
        /// <summary>
        /// 반복정보를 전개하여 주기예외 번호 별 반복예외 기간들을 가져옵니다.
        /// </summary>
        public IList<KeyValuePair<int, Period>> ExpandRepeatExceptions()
        {
            if (Repeat == null)
            {
                return Data.EmptyArray<KeyValuePair<int, Period>>.Value;
            }

            return Repeat.ExpandExceptions(LocalStartDate, LocalEndDate);
        }
        /// <summary>
        /// 펼쳐진 반복들 중 특정 기간에 해당하는 기간의 번호를 가져옵니다.
        /// </summary>
        /// <param name="period">기간</param>
        public int IndexOfExpandedRepeat(Period period)
        {
            // Repeat must not be null when this is called, since it is used directly.
            return Repeat.IndexOf(LocalStartDate, LocalEndDate, LocalRepeatEndDate, period);
        }
        /// <summary>
        /// 반복 정보를 문자열로 변환합니다.
        /// </summary>
        public string ToRepeatString()
        {
            if (Repeat == null)
            {
                return null;
            }

            return Repeat.ToString(IsAllDay, LocalStartDate);
        }
        /// <summary>
        /// 클래스를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            if (Repeat != null)
            {
                Repeat.Normalize();

                // For all-day schedules the repeat end is cut to midnight in its own offset. For
                // example, 18:30 at +09:00 becomes 00:00 at +09:00 on the same day, which is the
                // form ValidateRepeatEndDate requires. This runs after Repeat.Normalize, so the
                // time is dropped from whatever that call leaves in EndDate.
                if (IsAllDay && Repeat.EndDate.HasValue)
                {
                    var repeatEndDateOffset = Repeat.EndDate.Value;

                    Repeat.EndDate
                        = new DateTimeOffset(repeatEndDateOffset.Date, repeatEndDateOffset.Offset);
                }
            }

            // Duplicate keys are removed and null becomes an empty array. An empty list still
            // fails ValidatePublicCalendarKeys, so normalizing alone does not make a schedule
            // without calendars valid.
            if (PublicCalendarKeys != null)
            {
                PublicCalendarKeys = PublicCalendarKeys.Distinct().ToArray();
            }
            else
            {
                PublicCalendarKeys = Data.EmptyArray<int>.Value;
            }
        }
        /// <summary>
        /// 다른 객체의 속성값들을 현재 객체로 가져옵니다.
        /// </summary>
        /// <param name="objectToImport">가져올 객체</param>
        public void Import(PublicSchedule objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            // A new Repeat and a new key array are made, so later changes to the source's list do
            // not reach this instance. Null stays null here, unlike ResetToDefaults and Normalize,
            // which use an empty array.
            if (objectToImport.Repeat != null)
            {
                Repeat = new Repeat(objectToImport.Repeat);
            }
            else
            {
                Repeat = null;
            }

            if (objectToImport.PublicCalendarKeys != null)
            {
                PublicCalendarKeys = objectToImport.PublicCalendarKeys.ToArray();
            }
            else
            {
                PublicCalendarKeys = null;
            }
        }
        /// <summary>
        /// 클래스의 해시 코드를 가져옵니다.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses only Key, so Key must not change while the instance is held in a
            // hash-based set or dictionary.
            return Key;
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="obj">비교할 객체</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as PublicSchedule);
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="other">비교할 객체</param>
        public bool Equals(PublicSchedule other)
        {
            if (other == null)
            {
                return false;
            }

            return base.Equals(other)
                && DataContractBase.Equals(Repeat, other.Repeat)
                && DataContractBase.Equals(PublicCalendarKeys, other.PublicCalendarKeys);
        }

        /// <summary>
        /// 반복 종료 일시의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="isAllDay">하루종일 여부</param>
        /// <param name="startDate">공유일정 시작일시</param>
        /// <param name="endDate">공유일정 종료일시</param>
        /// <param name="repeatEndDate">반복 종료 일시</param>
        public static void ValidateRepeatEndDate(bool isAllDay, DateTimeOffset startDate, DateTimeOffset endDate,
            DateTimeOffset? repeatEndDate)
        {
            // The period check runs first, so an invalid start and end throws before the repeat
            // end date is looked at.
            PeriodOffset.ValidatePeriod(startDate, endDate);

            // A null repeat end skips this check. A repeat end equal to the schedule end is
            // accepted, and one earlier than it throws.
            if (repeatEndDate != null && endDate > repeatEndDate.Value)
            {
                throw new ArgumentException(Resources.S_RepeatEndDateMustBeGreaterThanOrEqualToScheduleEndDate);
            }

            if (isAllDay && repeatEndDate != null)
            {
                var repeatEndDateOffset = repeatEndDate.Value;

                // DateTimeOffset values compare by instant. Rebuilding the value at midnight in
                // its own offset matches only when the time of day is zero. For example, 00:00 at
                // +09:00 passes, while 00:00:01 or 18:30 at +09:00 throws.
                if (repeatEndDateOffset != new DateTimeOffset(repeatEndDateOffset.Date, repeatEndDateOffset.Offset))
                {
                    throw new ArgumentException(
                        string.Format(Resources.S_TheNameCanNotHaveTimeValue,
                            Resources.N_AllDayScheduleRepeatEndDate));
                }
            }
        }
        /// <summary>
        /// 반복 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="isAllDay">하루종일 여부</param>
        /// <param name="startDate">공유일정 시작일시</param>
        /// <param name="endDate">공유일정 종료일시</param>
        /// <param name="repeat">반복 정보</param>
        public static void ValidateRepeat(bool isAllDay, DateTimeOffset startDate, DateTimeOffset endDate,
            Repeat repeat)
        {
            // A null repeat means a single, non-repeating schedule and passes without further
            // checks.
            if (repeat == null)
            {
                return;
            }

            // The repeat's own checks run before its end date is compared with the schedule
            // period.
            repeat.Validate();

            ValidateRepeatEndDate(isAllDay, startDate, endDate, repeat.EndDate);
        }
        /// <summary>
        /// 반복 정보의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidateRepeat()
        {
            // This validates against the offset-based StartDate and EndDate, not the local values
            // used for expansion.
            ValidateRepeat(IsAllDay, StartDate, EndDate, Repeat);
        }

        /// <summary>
        /// 일정이 속한 공유일정캘린더들 Key 목록이 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="publicCalendarKeys">일정이 속한 공유일정캘린더들 Key 목록</param>
        public static void ValidatePublicCalendarKeys(IList<int> publicCalendarKeys)
        {
            // Null and empty lists are both rejected here. Duplicates are not checked; Normalize
            // removes them.
            if (publicCalendarKeys == null)
            {
                throw new ArgumentException(
                    string.Format(Resources.S_TheNameCanNotBeNull,
                        "PublicCalendarKeys"));
            }
            if (!publicCalendarKeys.Any())
            {
                throw new ArgumentException(
                    Resources.S_PublicCalendarMustBelongToAtLeastOnePublicCalendar);
            }
        }
        /// <summary>
        /// 일정이 속한 공유일정캘린더들 Key 목록이 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidatePublicCalendarKeys()
        {
            ValidatePublicCalendarKeys(PublicCalendarKeys);
        }
        /// <summary>
        /// 클래스의 문제점에 대해 검증합니다.
        /// </summary>
        public override void Validate()
        {
            // The checks run in this order and stop at the first exception, so a base failure
            // hides any repeat or calendar key problem.
            base.Validate();
            ValidateRepeat();
            ValidatePublicCalendarKeys();
        }
    }
    #endregion

    #region RawPublicSchedulePublicCalendar
    /// <summary>
    /// 공유일정의 공유달력 매핑의 원본 객체입니다.
    /// </summary>
    [DataContract]
    public class RawPublicSchedulePublicCalendar : DataContractBase, IEquatable<RawPublicSchedulePublicCalendar>
    {
        private int publicScheduleKey;
        private int publicCalendarKey;

        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RawPublicSchedulePublicCalendar()
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RawPublicSchedulePublicCalendar(bool createDefault) : base(createDefault)
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RawPublicSchedulePublicCalendar(RawPublicSchedulePublicCalendar objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// 클래스의 내용을 재설정합니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            PublicScheduleKey = -1;
            PublicCalendarKey = -1;
        }

        /// <summary>
        /// 공유일정 Key를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public int PublicScheduleKey
        {
            get { return publicScheduleKey; }
            set { SetProperty(ref publicScheduleKey, value); }
        }
        /// <summary>
        /// 공유달력 Key를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public int PublicCalendarKey
        {
            get { return publicCalendarKey; }
            set { SetProperty(ref publicCalendarKey, value); }
        }
        /// <summary>
        /// 다른 객체의 속성값들을 현재 객체로 가져옵니다.
        /// </summary>
        /// <param name="objectToImport">가져올 객체</param>
        public void Import(RawPublicSchedulePublicCalendar objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            PublicScheduleKey = objectToImport.PublicScheduleKey;
            PublicCalendarKey = objectToImport.PublicCalendarKey;
        }
        /// <summary>
        /// 클래스의 해시 코드를 가져옵니다.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is the XOR of the two keys, so mirrored pairs collide and equal keys give
            // zero. For example, (3, 5) and (5, 3) both hash to 6, while (7, 7) and the reset pair
            // (-1, -1) both hash to 0.
            return PublicScheduleKey ^ PublicCalendarKey;
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="obj">비교할 객체</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as RawPublicSchedulePublicCalendar);
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="other">비교할 객체</param>
        public bool Equals(RawPublicSchedulePublicCalendar other)
        {
            if (other == null)
            {
                return false;
            }

            return base.Equals(other)
                && PublicScheduleKey == other.PublicScheduleKey
                && PublicCalendarKey == other.PublicCalendarKey;
        }
    }
    #endregion

    #region RealPublicSchedule
    /// <summary>
    /// 공유일정의 실제 객체입니다.
    /// </summary>
    [DataContract]
    public class RealPublicSchedule : PublicSchedule, IEquatable<RealPublicSchedule>
    {
        private IList<PeriodOffset> expandedPeriods;

        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RealPublicSchedule()
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RealPublicSchedule(bool createDefault) : base(createDefault)
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RealPublicSchedule(RealPublicSchedule objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// 클래스의 내용을 재설정합니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            ExpandedPeriods = Data.EmptyArray<PeriodOffset>.Value;
        }

        /// <summary>
        /// (확장)펼쳐진 반복들을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public IList<PeriodOffset> ExpandedPeriods
        {
            get { return expandedPeriods; }
            set { SetProperty(ref expandedPeriods, value); }
        }

        /// <summary>
        /// 클래스를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            if (ExpandedPeriods != null)
            {
                // Duplicate periods are removed using PeriodOffset's own equality. Null becomes an
                // empty array, which ValidateExpandedPeriods accepts.
                ExpandedPeriods = ExpandedPeriods.Distinct().ToArray();
            }
            else
            {
                ExpandedPeriods = Data.EmptyArray<PeriodOffset>.Value;
            }
        }
        /// <summary>
        /// 다른 객체의 속성값들을 현재 객체로 가져옵니다.
        /// </summary>
        /// <param name="objectToImport">가져올 객체</param>
        public void Import(RealPublicSchedule objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            if (objectToImport.ExpandedPeriods != null)
            {
                // Each period goes through the PeriodOffset copy constructor into a new array of
                // the same length, so neither the source list nor its elements are shared.
                var expandedPeriodsToImport = new PeriodOffset[objectToImport.ExpandedPeriods.Count];

                for (int i = 0; i < expandedPeriodsToImport.Length; i++)
                {
                    expandedPeriodsToImport[i] = new PeriodOffset(objectToImport.ExpandedPeriods[i]);
                }

                ExpandedPeriods = expandedPeriodsToImport;
            }
            else
            {
                ExpandedPeriods = null;
            }
        }
        /// <summary>
        /// 클래스의 해시 코드를 가져옵니다.
        /// </summary>
        public override int GetHashCode()
        {
            // As in the base class, the hash uses only Key, so Key must stay fixed while the
            // instance is in a hashed collection.
            return Key;
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="obj">비교할 객체</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as RealPublicSchedule);
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="other">비교할 객체</param>
        public bool Equals(RealPublicSchedule other)
        {
            if (other == null)
            {
                return false;
            }

            return base.Equals(other)
                && DataContractBase.Equals(ExpandedPeriods, other.ExpandedPeriods);
        }

        /// <summary>
        /// 펼쳐진 반복들의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="expandedPeriods">펼쳐진 반복들</param>
        public static void ValidateExpandedPeriods(IList<PeriodOffset> expandedPeriods)
        {
            // Only null is rejected here; an empty list is accepted.
            if (expandedPeriods == null)
            {
                throw new ArgumentException(
                    string.Format(Resources.S_TheNameCanNotBeNull,
                        "ExpandedPeriods"));
            }
        }
        /// <summary>
        /// 펼쳐진 반복들의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidateExpandedPeriods()
        {
            ValidateExpandedPeriods(ExpandedPeriods);
        }
        /// <summary>
        /// 클래스의 문제점에 대해 검증합니다.
        /// </summary>
        public override void Validate()
        {
            // The base checks, including the repeat and the calendar keys, run before the expanded
            // periods are checked.
            base.Validate();
            ValidateExpandedPeriods();
        }
    }
    #endregion

    #region PublicScheduleFilter
    /// <summary>
    /// 공유일정의 필터 객체입니다.
    /// </summary>
    [DataContract]
    public class PublicScheduleFilter : Filter, IEquatable<PublicScheduleFilter>
    {
        /// <summary>
        /// 검색 대상의 기본 값입니다.
        /// </summary>
        public const PublicScheduleSearchTargets DefaultSearchTargets = PublicScheduleSearchTargets.All;

        private IList<int> publicCalendarKeys;
        private DateTimeOffset? startDate;
        private DateTimeOffset? endDate;
        private bool? isAllDay;
        private bool? isAnniversary;
        private bool? isHoliday;
        private PublicScheduleSearchTargets searchTargets;
        private string searchWords;

        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicScheduleFilter()
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicScheduleFilter(bool createDefault) : base(createDefault)
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicScheduleFilter(PublicScheduleFilter objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// 클래스의 내용을 재설정합니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            PublicCalenarKeys = null;
            StartDate = null;
            EndDate = null;
            IsAllDay = null;
            IsAnniversary = null;
            IsHoliday = null;
            // SearchTargets is reset to All rather than zero, so a reset filter passes
            // ValidateSearchTargets.
            SearchTargets = DefaultSearchTargets;
            SearchWords = null;
        }

        /// <summary>
        /// 공유일정 달력 Key 목록을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public IList<int> PublicCalenarKeys
        {
            get { return publicCalendarKeys; }
            set { SetProperty(ref publicCalendarKeys, value); }
        }
        /// <summary>
        /// 공유일정 시작일시를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset? StartDate
        {
            get { return startDate; }
            set { SetProperty(ref startDate, value); }
        }
        /// <summary>
        /// 공유일정 종료일시를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset? EndDate
        {
            get { return endDate; }
            set { SetProperty(ref endDate, value); }
        }
        /// <summary>
        /// 하루종일 여부를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool? IsAllDay
        {
            get { return isAllDay; }
            set { SetProperty(ref isAllDay, value); }
        }
        /// <summary>
        /// 기념일 여부를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool? IsAnniversary
        {
            get { return isAnniversary; }
            set { SetProperty(ref isAnniversary, value); }
        }
        /// <summary>
        /// 공휴일 여부를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool? IsHoliday
        {
            get { return isHoliday; }
            set { SetProperty(ref isHoliday, value); }
        }
        /// <summary>
        /// 검색 대상을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public PublicScheduleSearchTargets SearchTargets
        {
            get { return searchTargets; }
            set { SetProperty(ref searchTargets, value); }
        }
        /// <summary>
        /// 검색어를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public string SearchWords
        {
            get { return searchWords; }
            set { SetProperty(ref searchWords, value); }
        }
        /// <summary>
        /// 클래스를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            // Null keys are left as null here rather than made empty, so a filter with no key list
            // stays distinct from one with an empty list.
            if (PublicCalenarKeys != null)
            {
                PublicCalenarKeys = PublicCalenarKeys.Distinct().ToArray();
            }

            SearchWords = NormalizeSearchWords(SearchWords);
        }
        /// <summary>
        /// 다른 객체의 속성값들을 현재 객체로 가져옵니다.
        /// </summary>
        /// <param name="objectToImport">가져올 객체</param>
        public void Import(PublicScheduleFilter objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            if (objectToImport.PublicCalenarKeys != null)
            {
                PublicCalenarKeys = objectToImport.PublicCalenarKeys.ToArray();
            }
            else
            {
                PublicCalenarKeys = null;
            }

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
            IsAllDay = objectToImport.IsAllDay;
            IsAnniversary = objectToImport.IsAnniversary;
            IsHoliday = objectToImport.IsHoliday;
            SearchTargets = objectToImport.SearchTargets;
            SearchWords = objectToImport.SearchWords;
        }
        /// <summary>
        /// 클래스의 해시 코드를 가져옵니다.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses only the key count, with -1 for null. Null and empty lists therefore
            // hash to -1 and 0, and filters with the same number of keys collide.
            if (PublicCalenarKeys != null)
            {
                return PublicCalenarKeys.Count;
            }

            return -1;
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="obj">비교할 객체</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as PublicScheduleFilter);
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="other">비교할 객체</param>
        public bool Equals(PublicScheduleFilter other)
        {
            if (other == null)
            {
                return false;
            }

            // DateTimeOffset == compares instants, not offsets: 09:00 at +09:00 equals 00:00 at
            // +00:00. The same applies to the date comparisons in the other filters.
            return base.Equals(other)
                && DataContractBase.Equals(PublicCalenarKeys, other.PublicCalenarKeys)
                && StartDate == other.StartDate
                && EndDate == other.EndDate
                && IsAllDay == other.IsAllDay
                && IsAnniversary == other.IsAnniversary
                && IsHoliday == other.IsHoliday
                && SearchTargets == other.SearchTargets
                && SearchWords == other.SearchWords;
        }

        /// <summary>
        /// 검색기간의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="startDate">시작일시</param>
        /// <param name="endDate">종료일시</param>
        public static void ValidatePeriod(DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            PeriodOffset.ValidatePeriod(startDate, endDate);
        }
        /// <summary>
        /// 검색기간의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidatePeriod()
        {
            ValidatePeriod(StartDate, EndDate);
        }

        /// <summary>
        /// 검색대상의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public static void ValidateSearchTargets(PublicScheduleSearchTargets searchTargets)
        {
            // Zero is an empty flag set and is rejected. Any non-zero combination passes,
            // including the default All.
            if (searchTargets == 0)
            {
                throw new ArgumentException(Resources.S_SearchTargetsCanNotBeZero);
            }
        }
        /// <summary>
        /// 검색대상의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidateSearchTargets()
        {
            ValidateSearchTargets(SearchTargets);
        }

        /// <summary>
        /// 검색어의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidateSearchWords()
        {
            ValidateSearchWords(SearchWords);
        }
        /// <summary>
        /// 클래스의 문제점에 대해 검증합니다.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            // Period, search targets and search words are checked in that order after the base
            // checks, and the first failure stops the rest.
            ValidatePeriod();
            ValidateSearchTargets();
            ValidateSearchWords();
        }
    }
    #endregion

    #region RealPublicScheduleFilter
    /// <summary>
    /// 공유일정의 실제적인 필터 객체입니다.
    /// </summary>
    [DataContract]
    public class RealPublicScheduleFilter : Filter, IEquatable<RealPublicScheduleFilter>
    {
        private IList<int> publicCalendarKeys;
        private DateTimeOffset startDate;
        private DateTimeOffset endDate;

        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RealPublicScheduleFilter()
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RealPublicScheduleFilter(bool createDefault) : base(createDefault)
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public RealPublicScheduleFilter(RealPublicScheduleFilter objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// 클래스의 내용을 재설정합니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            PublicCalenarKeys = null;
            // Each call reads the clock separately, so the two values may differ by a few ticks.
            // Both fields are non-nullable, so a reset filter always holds a concrete period.
            StartDate = DateTimeOffset.Now;
            EndDate = DateTimeOffset.Now;
        }

        /// <summary>
        /// 공유일정 달력 Key 목록을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public IList<int> PublicCalenarKeys
        {
            get { return publicCalendarKeys; }
            set { SetProperty(ref publicCalendarKeys, value); }
        }
        /// <summary>
        /// 공유일정 시작일시를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset StartDate
        {
            get { return startDate; }
            set { SetProperty(ref startDate, value); }
        }
        /// <summary>
        /// 공유일정 종료일시를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset EndDate
        {
            get { return endDate; }
            set { SetProperty(ref endDate, value); }
        }
        /// <summary>
        /// 클래스를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            if (PublicCalenarKeys != null)
            {
                PublicCalenarKeys = PublicCalenarKeys.Distinct().ToArray();
            }
        }
        /// <summary>
        /// 다른 객체의 속성값들을 현재 객체로 가져옵니다.
        /// </summary>
        /// <param name="objectToImport">가져올 객체</param>
        public void Import(RealPublicScheduleFilter objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            if (objectToImport.PublicCalenarKeys != null)
            {
                PublicCalenarKeys = objectToImport.PublicCalenarKeys.ToArray();
            }
            else
            {
                PublicCalenarKeys = null;
            }

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
        }
        /// <summary>
        /// 클래스의 해시 코드를 가져옵니다.
        /// </summary>
        public override int GetHashCode()
        {
            // Null keys count as 0, the same as an empty list. When StartDate equals EndDate their
            // hashes cancel under XOR (x ^ x = 0), leaving just the key count.
            return (PublicCalenarKeys == null ? 0 : PublicCalenarKeys.Count)
                ^ StartDate.GetHashCode()
                ^ EndDate.GetHashCode();
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="obj">비교할 객체</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as RealPublicScheduleFilter);
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="other">비교할 객체</param>
        public bool Equals(RealPublicScheduleFilter other)
        {
            if (other == null)
            {
                return false;
            }

            return base.Equals(other)
                && DataContractBase.Equals(PublicCalenarKeys, other.PublicCalenarKeys)
                && StartDate == other.StartDate
                && EndDate == other.EndDate;
        }

        /// <summary>
        /// 검색기간의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="startDate">시작일시</param>
        /// <param name="endDate">종료일시</param>
        public static void ValidatePeriod(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            PeriodOffset.ValidatePeriod(startDate, endDate);
        }
        /// <summary>
        /// 검색기간의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidatePeriod()
        {
            ValidatePeriod(StartDate, EndDate);
        }
        /// <summary>
        /// 클래스의 문제점에 대해 검증합니다.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidatePeriod();
        }
    }
    #endregion

    #region PublicScheduleRepeatFilter
    /// <summary>
    /// 공유일정의 반복 패턴 필터 객체입니다.
    /// </summary>
    [DataContract]
    public class PublicScheduleRepeatFilter : Filter, IEquatable<PublicScheduleRepeatFilter>
    {
        private IList<int> publicCalendarKeys;
        private DateTimeOffset? startDate;
        private DateTimeOffset? endDate;
        private bool? isInfinite;

        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicScheduleRepeatFilter()
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicScheduleRepeatFilter(bool createDefault) : base(createDefault)
        {
        }
        /// <summary>
        /// 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public PublicScheduleRepeatFilter(PublicScheduleRepeatFilter objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// 클래스의 내용을 재설정합니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            PublicCalenarKeys = null;
            StartDate = null;
            EndDate = null;
            IsInfinite = null;
        }

        /// <summary>
        /// 공유일정 달력 Key 목록을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public IList<int> PublicCalenarKeys
        {
            get { return publicCalendarKeys; }
            set { SetProperty(ref publicCalendarKeys, value); }
        }
        /// <summary>
        /// 공유일정 시작일시를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset? StartDate
        {
            get { return startDate; }
            set { SetProperty(ref startDate, value); }
        }
        /// <summary>
        /// 공유일정 종료일시를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset? EndDate
        {
            get { return endDate; }
            set { SetProperty(ref endDate, value); }
        }
        /// <summary>
        /// 무한 여부를 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool? IsInfinite
        {
            get { return isInfinite; }
            set { SetProperty(ref isInfinite, value); }
        }
        /// <summary>
        /// 클래스를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            if (PublicCalenarKeys != null)
            {
                // As in the other filters, null keys stay null and only duplicates are removed.
                PublicCalenarKeys = PublicCalenarKeys.Distinct().ToArray();
            }
        }
        /// <summary>
        /// 다른 객체의 속성값들을 현재 객체로 가져옵니다.
        /// </summary>
        /// <param name="objectToImport">가져올 객체</param>
        public void Import(PublicScheduleRepeatFilter objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            if (objectToImport.PublicCalenarKeys != null)
            {
                PublicCalenarKeys = objectToImport.PublicCalenarKeys.ToArray();
            }
            else
            {
                PublicCalenarKeys = null;
            }

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
            IsInfinite = objectToImport.IsInfinite;
        }
        /// <summary>
        /// 클래스의 해시 코드를 가져옵니다.
        /// </summary>
        public override int GetHashCode()
        {
            // Null keys and a null IsInfinite both contribute -1, and -1 ^ -1 = 0, so a filter
            // with every field null hashes to 0. IsInfinite maps true to 1 and false to 0.
            return (PublicCalenarKeys == null ? -1 : PublicCalenarKeys.Count)
                ^ (StartDate == null ? 0 : StartDate.GetHashCode())
                ^ (EndDate == null ? 0 : EndDate.GetHashCode())
                ^ (IsInfinite == null ? -1 : (IsInfinite.Value ? 1 : 0));
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="obj">비교할 객체</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as PublicScheduleRepeatFilter);
        }
        /// <summary>
        /// 클래스의 속성값들이 객체와 같은지 여부를 확인합니다.
        /// </summary>
        /// <param name="other">비교할 객체</param>
        public bool Equals(PublicScheduleRepeatFilter other)
        {
            if (other == null)
            {
                return false;
            }

            return base.Equals(other)
                && DataContractBase.Equals(PublicCalenarKeys, other.PublicCalenarKeys)
                && StartDate == other.StartDate
                && EndDate == other.EndDate
                && IsInfinite == other.IsInfinite;
        }

        /// <summary>
        /// 검색기간의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        /// <param name="startDate">시작일시</param>
        /// <param name="endDate">종료일시</param>
        public static void ValidatePeriod(DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            PeriodOffset.ValidatePeriod(startDate, endDate);
        }
        /// <summary>
        /// 검색기간의 정보가 항상 유효한 값을 가지고 있는지 확인합니다.
        /// </summary>
        public void ValidatePeriod()
        {
            ValidatePeriod(StartDate, EndDate);
        }
        /// <summary>
        /// 클래스의 문제점에 대해 검증합니다.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidatePeriod();
        }
    }
    #endregion
}
