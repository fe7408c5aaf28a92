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
    public class NoticeFilterEx : NoticeFilter, IEquatable<NoticeFilterEx>
    {
        /// <summary>
        /// Three states: null after reset, or true or false when set.
        /// </summary>
        private bool? isInUse;

        /// <summary>
        /// <see cref="NoticeFilterEx"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        public NoticeFilterEx()
        {
        }

        /// <summary>
        /// <see cref="NoticeFilterEx"/> 클래스를 초기화합니다.
        /// </summary>
        /// <param name="createDefault">새로 만드는 개체 인스턴스가 기본 인스턴스여야 하는지 여부를 나타내는 값입니다.</param>
        public NoticeFilterEx(bool createDefault)
            : base(createDefault)
        {
        }

        /// <summary>
        /// <see cref="NoticeFilterEx"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public NoticeFilterEx(NoticeFilterEx objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// <see cref="NoticeFilterEx"/> 개체에서 호출할 수 있는 메서드입니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();
            // Base reset runs first and clears every NoticeFilter field. Only IsInUse is added
            // here.
            IsInUse = null;
        }

        /// <summary>
        /// IsInUse 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool? IsInUse
        {
            get { return isInUse; }
            set { SetProperty(ref isInUse, value); }
        }

        /// <summary>
        /// 다른 <see cref="NoticeFilterEx"/> 개체의 속성을 이 속성에 복사합니다. 
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public void Import(NoticeFilterEx objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            // base.Import copies every NoticeFilter field. It runs after the null check, so a
            // failed copy changes nothing.
            base.Import(objectToImport);

            IsInUse = objectToImport.IsInUse;
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilterEx"/> 개체의 데이터를 기반으로, 주어진 개체의 해시 코드를 가져옵니다.
        /// </summary>
        /// <returns>주어진 개체의 해시 코드입니다.</returns>
        public override int GetHashCode()
        {
            // Mixes IsInUse into the base hash with distinct codes for true, false and null. For
            // example, a base hash of 6 gives 7 for true, 6 for false and 6 ^ -1 = -7 for null.
            return base.GetHashCode() ^ (IsInUse.HasValue ? (IsInUse.Value ? 1 : 0) : -1);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilterEx"/> 개체의 데이터와 주어진 <see cref="NoticeFilterEx"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="obj">현재 개체와 비교하려는 <see cref="NoticeFilterEx"/> 개체입니다.</param>
        /// <returns>현재 <see cref="NoticeFilterEx"/> 개체의 데이터와 주어진 <see cref="NoticeFilterEx"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public override bool Equals(object obj)
        {
            // Only another NoticeFilterEx can be equal. A plain NoticeFilter yields null from the
            // as cast and compares unequal.
            return Equals(obj as NoticeFilterEx);
        }

        /// <summary>
        /// 현재 <see cref="NoticeFilterEx"/> 개체의 데이터와 주어진 <see cref="NoticeFilterEx"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="other">현재 개체와 비교하려는 <see cref="NoticeFilterEx"/> 개체입니다.</param>
        /// <returns>현재 <see cref="NoticeFilterEx"/> 개체의 데이터와 주어진 <see cref="NoticeFilterEx"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public bool Equals(NoticeFilterEx other)
        {
            if (other == null)
            {
                return false;
            }

            // The base comparison covers every NoticeFilter field. IsInUse nulls match only each
            // other.
            return base.Equals(other) &&
                   IsInUse == other.IsInUse;
        }
    }
}
