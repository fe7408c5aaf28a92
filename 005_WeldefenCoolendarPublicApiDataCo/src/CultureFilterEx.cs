/*
 * Extends the culture filter with a three-state IsAvailable value that defaults to null. Reset,
 * import, equality and hashing each call the base version first and then handle IsAvailable.
 * Normalize and Validate are inherited unchanged, so nothing in this class alters or checks the
 * new field.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class CultureFilterEx : CultureFilter, IEquatable<CultureFilterEx>
    {
        #region Defaults

        public static readonly bool? DefaultIsAvailable = null;

        #endregion

        #region Constructors and Destructor

        public CultureFilterEx()
        {
        }

        public CultureFilterEx(bool createDefault)
            : base(createDefault)
        {
        }

        public CultureFilterEx(CultureFilterEx objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // The base reset has already set the targets and words, so only the added field is set
            // here.
            IsAvailable = DefaultIsAvailable;
        }

        #endregion

        #region Properties

        [DataMember]
        public bool? IsAvailable { get { return isAvailable; } set { SetProperty(ref isAvailable, value); } }
        private bool? isAvailable;

        #endregion

        #region Import

        public void Import(CultureFilterEx objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            IsAvailable = objectToImport.IsAvailable;
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            // Null, true and false map to -1, 1 and 0 and are XORed into the base hash. For
            // example, a base hash of 6 with true gives 6 ^ 1 = 7, and with null it gives 6 ^ -1 =
            // -7.
            return base.GetHashCode() ^ (IsAvailable == null ? -1 : (IsAvailable == true ? 1 : 0));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CultureFilterEx);
        }

        public bool Equals(CultureFilterEx other)
        {
            if (other == null)
                return false;

            // The == operator on bool? treats two nulls as equal and null as unequal to both true
            // and false.
            return
                base.Equals(other) &&
                (IsAvailable == other.IsAvailable);
        }

        #endregion
    }
}
