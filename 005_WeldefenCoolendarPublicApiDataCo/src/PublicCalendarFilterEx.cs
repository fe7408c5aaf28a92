/*
 * Adds a nullable IsAvailable condition to the public calendar filter, with null as its default.
 * Reset, import, equality and hashing each call the base version and then handle IsAvailable.
 * Normalize and Validate are inherited unchanged, so the flag is never altered or checked by them.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class PublicCalendarFilterEx : PublicCalendarFilter, IEquatable<PublicCalendarFilterEx>
    {
        #region Defaults

        public static readonly bool? DefaultIsAvailable = null;

        #endregion

        #region Constructors and Destructor

        public PublicCalendarFilterEx()
        {
        }

        public PublicCalendarFilterEx(bool createDefault)
            : base(createDefault)
        {
        }

        public PublicCalendarFilterEx(PublicCalendarFilterEx objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // The base reset has already cleared the culture codes and reset the recommended flag,
            // targets and words.
            IsAvailable = DefaultIsAvailable;
        }

        #endregion

        #region Properties

        [DataMember]
        public bool? IsAvailable { get { return isAvailable; } set { SetProperty(ref isAvailable, value); } }
        private bool? isAvailable;

        #endregion

        #region Import

        public void Import(PublicCalendarFilterEx objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            // A nullable bool is a value type, so assigning it copies the value and leaves nothing
            // shared with the source.
            IsAvailable = objectToImport.IsAvailable;
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            // Null, true and false map to -1, 1 and 0 and are XORed into the base hash. For
            // example, a base of 12 with false stays 12, and with true it becomes 13.
            return base.GetHashCode() ^ (IsAvailable == null ? -1 : (IsAvailable == true ? 1 : 0));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PublicCalendarFilterEx);
        }

        public bool Equals(PublicCalendarFilterEx other)
        {
            if (other == null)
                return false;

            // The == operator on bool? treats null as equal only to null.
            return
                base.Equals(other) &&
                (IsAvailable == other.IsAvailable);
        }

        #endregion
    }
}
