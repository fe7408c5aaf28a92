using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts.Properties;

namespace Weldefen.CoolendarNoticeApi.DataContracts
{
    /// <summary>
    /// 전체(모든 공지를 대상으로) 조회할 때 키를 의미하는 데이터 컨트랙트 클래스입니다.
    /// </summary>
    [DataContract]
    public class ThenNoticeKey : DataContractBase, IEquatable<ThenNoticeKey>
    {
        /// <summary>
        /// The key that selects the following announcement. ResetToDefaults sets it to -1.
        /// </summary>
        private int key;
        private bool isUrgent;

        /// <summary>
        /// <see cref="ThenNoticeKey"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        public ThenNoticeKey()
        {

        }

        /// <summary>
        /// <see cref="ThenNoticeKey"/> 클래스를 초기화합니다.
        /// </summary>
        /// <param name="createDefault">새로 만드는 개체 인스턴스가 기본 인스턴스여야 하는지 여부를 나타내는 값입니다.</param>
        public ThenNoticeKey(bool createDefault)
            : base(createDefault)
        {
        }

        /// <summary>
        /// <see cref="ThenNoticeKey"/> 클래스의 새 인스턴스를 만듭니다.
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public ThenNoticeKey(ThenNoticeKey objectToImport)
        {
            // Copies every field through Import, so a null argument makes this constructor throw
            // ArgumentNullException.
            Import(objectToImport);
        }

        /// <summary>
        /// <see cref="ThenNoticeKey"/> 개체에서 호출할 수 있는 메서드입니다.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // -1 is the reset value of Key, so it is also the hash code of a reset key.
            Key = -1;
            IsUrgent = false;
        }

        /// <summary>
        /// Key 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public int Key
        {
            get { return key; }
            set { SetProperty(ref key, value); }
        }

        /// <summary>
        /// IsUrgent 값을 가져오거나 설정합니다.
        /// </summary>
        [DataMember]
        public bool IsUrgent
        {
            get { return isUrgent; }
            set { SetProperty(ref isUrgent, value); }
        }

        /// <summary>
        /// 다른 <see cref="ThenNoticeKey"/> 개체의 속성을 이 속성에 복사합니다. 
        /// </summary>
        /// <param name="objectToImport">복사하려는 개체입니다.</param>
        public void Import(ThenNoticeKey objectToImport)
        {
            // Null is rejected before base.Import, so a failed copy leaves this object unchanged.
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            Key = objectToImport.Key;
            IsUrgent = objectToImport.IsUrgent;
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeKey"/> 개체의 데이터를 기반으로, 주어진 개체의 해시 코드를 가져옵니다.
        /// </summary>
        /// <returns>주어진 개체의 해시 코드입니다.</returns>
        public override int GetHashCode()
        {
            // Key alone is the hash. Equal objects always share a Key, so this stays consistent
            // with Equals, and keys that differ only in IsUrgent collide.
            return Key;
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeKey"/> 개체의 데이터와 주어진 <see cref="ThenNoticeKey"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="obj">현재 개체와 비교하려는 <see cref="ThenNoticeKey"/> 개체입니다.</param>
        /// <returns>현재 <see cref="ThenNoticeKey"/> 개체의 데이터와 주어진 <see cref="ThenNoticeKey"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, so such objects compare unequal.
            return Equals(obj as ThenNoticeKey);
        }

        /// <summary>
        /// 현재 <see cref="ThenNoticeKey"/> 개체의 데이터와 주어진 <see cref="ThenNoticeKey"/> 개체의 데이터가 동일한지 여부를 나타내는 값을 가져옵니다.
        /// </summary>
        /// <param name="other">현재 개체와 비교하려는 <see cref="ThenNoticeKey"/> 개체입니다.</param>
        /// <returns>현재 <see cref="ThenNoticeKey"/> 개체의 데이터와 주어진 <see cref="ThenNoticeKey"/> 개체의 데이터가 동일하면 TRUE이고 그렇지 않으면 FALSE입니다.</returns>
        public bool Equals(ThenNoticeKey other)
        {
            if (other == null)
            {
                return false;
            }

            // Base state, Key and IsUrgent must all match.
            return base.Equals(other) &&
                   Key == other.Key &&
                   IsUrgent == other.IsUrgent;
        }
    }
}
