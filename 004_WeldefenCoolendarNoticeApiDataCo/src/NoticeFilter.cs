using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts.Properties;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// 공지를 조회할 때 사용할 조건을 포함하는 데이터 컨트랙트 클래스입니다.
    /// </summary>
    [DataContract]
    public class NoticeFilter : Filter, IEquatable<NoticeFilter>
    {
        private string cultureCode;
        private DateTimeOffset? startDate;
        private DateTimeOffset? endDate;
        private NoticeTarget? target;
        private NoticeContentType? contentType;
        private bool? isUrgent;
        /// <summary>
        /// Reset to Title. A zero value fails ValidateSearchTargets.
        /// </summary>
        private NoticeSearchTargets searchTargets;
        private string searchWords;

        /// <summary>
        /// <see cref="NoticeFilter"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        public NoticeFilter()
        {
        }

        /// <summary>
        /// <see cref="NoticeFilter"/> 클래스를 초기화합니다.
        /// </summary>
        /// <param name="createDefault">새로 만드는 개체 인스턴스가 기본 인스턴스여야 하는지 여부를 나타내는 값입니다.</param>
        public NoticeFilter(bool createDefault)
            : base(createDefault)
        {
        }

        /// <summary>
        /// <see cref="NoticeFilter"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public NoticeFilter(NoticeFilter objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// <see cref="NoticeFilter"/> 개체에서 호출할 수 있는 메서드입니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            CultureCode = null;
            StartDate = null;
            EndDate = null;
            Target = null;
            ContentType = null;
            IsUrgent = null;
            // Title is the reset value, so a reset filter passes ValidateSearchTargets, which
            // rejects zero.
            SearchTargets = NoticeSearchTargets.Title;
            SearchWords = null;
        }

        /// <summary>
        /// CultureCode 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public string CultureCode
        {
            get { return cultureCode; }
            set { SetProperty(ref cultureCode, value); }
        }

        /// <summary>
        /// StartDate 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset? StartDate
        {
            get { return startDate; }
            set { SetProperty(ref startDate, value); }
        }

        /// <summary>
        /// EndDate 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset? EndDate
        {
            get { return endDate; }
            set { SetProperty(ref endDate, value); }
        }

        /// <summary>
        /// Target 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public NoticeTarget? Target
        {
            get
            {
                return target;
            }

            set
            {
                SetProperty(ref target, value);
            }
        }

        /// <summary>
        /// ContentType 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public NoticeContentType? ContentType
        {
            get { return contentType; }
            set { SetProperty(ref contentType, value); }
        }

        /// <summary>
        /// IsUrgent 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool? IsUrgent
        {
            get { return isUrgent; }
            set { SetProperty(ref isUrgent, value); }
        }

        /// <summary>
        /// SearchTargets 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public NoticeSearchTargets SearchTargets
        {
            get
            {
                return searchTargets;
            }

            set
            {
                SetProperty(ref searchTargets, value);
            }
        }

        /// <summary>
        /// SearchWords 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public string SearchWords
        {
            get { return searchWords; }
            set { SetProperty(ref searchWords, value); }
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 필터를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            CultureCode = Notice.NormalizeCultureCode(CultureCode);

            // Only supplied bounds are truncated. A missing bound stays null.
            if (StartDate.HasValue)
            {
                // Each bound keeps its own offset and loses its time of day, so 18:45 -05:00
                // becomes 00:00 -05:00 on that day. The end bound is truncated the same way as the
                // start bound.
                StartDate = new DateTimeOffset(StartDate.Value.Date, StartDate.Value.Offset);
            }

            if (EndDate.HasValue)
            {
                EndDate = new DateTimeOffset(EndDate.Value.Date, EndDate.Value.Offset);
            }

            // Search words are normalized by the shared Filter helper, as the culture code is by
            // Notice.
            SearchWords = Filter.NormalizeSearchWords(SearchWords);
        }

        /// <summary>
        /// 다른 <see cref="NoticeFilter"/> 개체의 속성을 이 속성에 복사합니다. 
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public void Import(NoticeFilter objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            // Null is rejected before base.Import, so a failed copy leaves this object unchanged.
            base.Import(objectToImport);

            CultureCode = objectToImport.CultureCode;
            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
            Target = objectToImport.Target;
            ContentType = objectToImport.ContentType;
            IsUrgent = objectToImport.IsUrgent;
            SearchTargets = objectToImport.SearchTargets;
            SearchWords = objectToImport.SearchWords;
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 데이터를 기반으로, 주어진 개체의 해시 코드를 가져옵니다.
        /// </summary>
        /// <returns>주어진 개체의 해시 코드입니다.</returns>
        public override int GetHashCode()
        {
            // Only SearchTargets and SearchWords feed the hash. Both are compared in Equals, so
            // equal filters always hash alike, and filters that differ only in dates, target,
            // content type, urgency or culture share a hash. For example, an enum value of 2 with
            // null words gives 2 ^ -1 = -3.
            return (int)SearchTargets ^ (SearchWords != null ? SearchWords.GetHashCode() : -1);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 데이터와 주어진 <see cref="NoticeFilter"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="obj">현재 개체와 비교하려는 <see cref="NoticeFilter"/> 개체입니다.</param>
        /// <returns>현재 <see cref="NoticeFilter"/> 개체의 데이터와 주어진 <see cref="NoticeFilter"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as NoticeFilter);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 데이터와 주어진 <see cref="NoticeFilter"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="other">현재 개체와 비교하려는 <see cref="NoticeFilter"/> 개체입니다.</param>
        /// <returns>현재 <see cref="NoticeFilter"/> 개체의 데이터와 주어진 <see cref="NoticeFilter"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public bool Equals(NoticeFilter other)
        {
            if (other == null)
            {
                return false;
            }

            // Nullable comparisons treat two nulls as equal and null against a value as unequal.
            // The DateTimeOffset? bounds compare by instant, so the same day in different offsets
            // is unequal.
            return base.Equals(other) &&
                   CultureCode == other.CultureCode &&
                   StartDate == other.StartDate &&
                   EndDate == other.EndDate &&
                   Target == other.Target &&
                   ContentType == other.ContentType &&
                   IsUrgent == other.IsUrgent &&
                   SearchTargets == other.SearchTargets &&
                   SearchWords == other.SearchWords;
        }

        /// <summary>
        /// 문화권 코드 값 주어진 값에 대한 유효성을 검증합니다.
        /// </summary>
        /// <param name="cultureCode">유효성을 검증하려는 문화권 코드 값입니다.</param>
        public static void ValidateCultureCode(string cultureCode)
        {
            // A null culture code is accepted as is. Only a non-null value is passed on to
            // Notice.ValidateCultureCode.
            if (cultureCode == null)
            {
                return;
            }

            Notice.ValidateCultureCode(cultureCode);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 문화권 코드 속성 값에 대한 유효성을 검증합니다.
        /// </summary>
        public void ValidateCultureCode()
        {
            ValidateCultureCode(CultureCode);
        }

        /// <summary>
        /// 주어진 값이 허용된 조회 대상인지 검증합니다.
        /// </summary>
        /// <param name="searchTargets">유효성을 검증하려는 검색 대상 값입니다.</param>
        public static void ValidateSearchTargets(NoticeSearchTargets searchTargets)
        {
            // Zero is rejected with ArgumentException carrying the resource message. Any non-zero
            // value passes this check unchanged.
            if (searchTargets == 0)
            {
                throw new ArgumentException(Resources.S_SearchTargetsCanNotBeZero);
            }
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 조회 대상 속성에 지정된 값이 허용된 값인지 검증합니다.
        /// </summary>
        public void ValidateSearchTargets()
        {
            ValidateSearchTargets(SearchTargets);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 조회 단어 속성에 지정된 값이 허용된 값인지 검증합니다.
        /// </summary>
        public void ValidateSearchWords()
        {
            Filter.ValidateSearchWords(SearchWords);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilter"/> 개체의 속성 값에 대한 유효성을 검증합니다.
        /// </summary>
        public override void Validate()
        {
            // Checks run in this order: base, culture code, search targets, search words. The
            // first check that throws stops the rest.
            base.Validate();
            this.ValidateCultureCode();
            this.ValidateSearchTargets();
            ValidateSearchWords();
        }
    }
}
