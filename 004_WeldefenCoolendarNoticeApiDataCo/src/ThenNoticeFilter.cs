using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts.Properties;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// 다음 공지를 조회할 때 사용할 조건을 포함하는 데이터 컨트랙트 클래스입니다.
    /// </summary>
    [DataContract]
    public class ThenNoticeFilter : Filter, IEquatable<ThenNoticeFilter>
    {
        private string cultureCode;
        /// <summary>
        /// A single non-nullable day, unlike the StartDate and EndDate range in NoticeFilter.
        /// </summary>
        private DateTimeOffset date;
        private NoticeTarget? target;
        private Version targetVersion;
        private bool? isUrgent;

        /// <summary>
        /// <see cref="ThenNoticeFilter"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        public ThenNoticeFilter()
        {
        }

        /// <summary>
        /// <see cref="ThenNoticeFilter"/> 클래스를 초기화합니다.
        /// </summary>
        /// <param name="createDefault">새로 만드는 개체 인스턴스가 기본 인스턴스여야 하는지 여부를 나타내는 값입니다.</param>
        public ThenNoticeFilter(bool createDefault)
            : base(createDefault)
        {
        }

        /// <summary>
        /// <see cref="ThenNoticeFilter"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public ThenNoticeFilter(ThenNoticeFilter objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// <see cref="ThenNoticeFilter"/> 개체에서 호출할 수 있는 메서드입니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            CultureCode = null;
            // DateTime.Now.Date is local midnight. Converting it to DateTimeOffset attaches the
            // machine's current offset, so on a +09:00 machine this becomes today 00:00 +09:00.
            Date = DateTime.Now.Date;
            Target = null;
            TargetVersion = null;
            IsUrgent = null;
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
        /// Date 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public DateTimeOffset Date
        {
            get { return date; }
            set { SetProperty(ref date, value); }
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
        /// TargetVersion 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public Version TargetVersion
        {
            get { return targetVersion; }
            set { SetProperty(ref targetVersion, value); }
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
        /// 현재 <see cref="ThenNoticeFilter"/> 개체의 필터를 정규화합니다.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            CultureCode = Notice.NormalizeCultureCode(CultureCode);
            // Drops the time of day but keeps the offset, so 14:30 +09:00 becomes 00:00 +09:00 on
            // the same day. The day is taken in the value's own offset, not in UTC.
            Date = new DateTimeOffset(Date.Date, Date.Offset);
        }

        /// <summary>
        /// 다른 <see cref="ThenNoticeFilter"/> 개체의 속성을 이 속성에 복사합니다. 
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public void Import(ThenNoticeFilter objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            // Null is rejected before base.Import, so a failed copy changes nothing.
            base.Import(objectToImport);

            CultureCode = objectToImport.CultureCode;
            Date = objectToImport.Date;
            Target = objectToImport.Target;
            TargetVersion = objectToImport.TargetVersion;
            IsUrgent = objectToImport.IsUrgent;
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeFilter"/> 개체의 데이터를 기반으로, 주어진 개체의 해시 코드를 가져옵니다.
        /// </summary>
        /// <returns>주어진 개체의 해시 코드입니다.</returns>
        public override int GetHashCode()
        {
            // Both fields take part in Equals, so equal filters share a hash. DateTimeOffset
            // hashes by instant, matching its == operator. A null culture code contributes -1.
            return Date.GetHashCode() ^ (CultureCode != null ? CultureCode.GetHashCode() : -1);
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeFilter"/> 개체의 데이터와 주어진 <see cref="ThenNoticeFilter"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="obj">현재 개체와 비교하려는 <see cref="ThenNoticeFilter"/> 개체입니다.</param>
        /// <returns>현재 <see cref="ThenNoticeFilter"/> 개체의 데이터와 주어진 <see cref="ThenNoticeFilter"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as ThenNoticeFilter);
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeFilter"/> 개체의 데이터와 주어진 <see cref="ThenNoticeFilter"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="other">현재 개체와 비교하려는 <see cref="ThenNoticeFilter"/> 개체입니다.</param>
        /// <returns>현재 <see cref="ThenNoticeFilter"/> 개체의 데이터와 주어진 <see cref="ThenNoticeFilter"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public bool Equals(ThenNoticeFilter other)
        {
            if (other == null)
            {
                return false;
            }

            // DateTimeOffset == compares instants, so midnight +09:00 and midnight +00:00 on the
            // same day are unequal. Version == compares component values. String == is ordinal and
            // case-sensitive.
            return base.Equals(other) &&
                   CultureCode == other.CultureCode &&
                   Date == other.Date &&
                   Target == other.Target &&
                   TargetVersion == other.TargetVersion &&
                   IsUrgent == other.IsUrgent;
        }

        /// <summary>
        /// 문화권 코드 값 주어진 값에 대한 유효성을 검증합니다.
        /// </summary>
        /// <param name="cultureCode">유효성을 검증하려는 문화권 코드 값입니다.</param>
        public static void ValidateCultureCode(string cultureCode)
        {
            // A null culture code is accepted without further checks. Only a non-null value goes
            // to Notice.ValidateCultureCode, which decides what passes.
            if (cultureCode == null)
            {
                return;
            }

            Notice.ValidateCultureCode(cultureCode);
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeFilter"/> 개체의 문화권 코드 속성 값에 대한 유효성을 검증합니다.
        /// </summary>
        public void ValidateCultureCode()
        {
            ValidateCultureCode(CultureCode);
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeFilter"/> 개체의 속성 값에 대한 유효성을 검증합니다.
        /// </summary>
        public override void Validate()
        {
            // Base validation runs first, so its failures surface before culture code errors.
            base.Validate();
            this.ValidateCultureCode();
        }
    }
}
