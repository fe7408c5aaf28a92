/*
 * Wraps one address string as a serializable data contract that can be reset, copied, normalized,
 * compared and validated. Normalize trims the string and turns blank input into null. Validate
 * runs the base checks, then a shared null and length constraint, then parses the string as a Uri
 * and accepts only the HTTP and HTTPS schemes. Import copies the base state and then Value, and
 * the copy constructor uses it, so a null source throws ArgumentNullException. Equals needs equal
 * base state and Value, and the hash follows Value alone.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Weldefen.CoolendarPublicApi.DataContracts.Data;
    using Weldefen.CoolendarPublicApi.DataContracts.Properties;

    [DataContract]
    public class Address : DataContractBase, IEquatable<Address>
    {
        #region Constructors and Destructor

        public Address()
            : base()
        {
        }

        public Address(bool createDefault)
            : base(createDefault)
        {
        }

        public Address(Address objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Value = "Invalid Address";
        }

        #endregion

        #region Properties

        [DataMember]
        public string Value { get { return value; } set { SetProperty(ref this.value, value); } }
        private string value;

        #endregion

        #region Normalization

        public static string NormalizeValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            return value.Trim();
        }

        public override void Normalize()
        {
            base.Normalize();

            Value = NormalizeValue(Value);
        }

        #endregion

        #region Import

        public void Import(Address objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            Value = objectToImport.Value;
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            // A null Value hashes to -1. The base state is not mixed in, which still gives equal
            // objects equal hashes because Equals also requires equal Value.
            if (Value == null)
                return -1;

            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Address);
        }

        public bool Equals(Address other)
        {
            if (other == null)
                return false;

            return
                base.Equals(other) &&
                (Value == other.Value);
        }

        #endregion

        #region Validation

        private static DataConstraint ValueConstraint { get; set; }

        static Address()
        {
            // The static constructor runs once before the type is first used, so every instance
            // shares these limits: not null and at most 2048 characters.
            ValueConstraint = new DataConstraint();
            ValueConstraint.Nullable = false;
            ValueConstraint.MaximumLength = 2048;
        }

        public static void ValidateValue(Uri address)
        {
            if (address == null)
                throw new ArgumentException(string.Format(Resources.S_TheNameCanNotBeNull, "Address"));

            // Uppercasing makes the check ignore case, so "https" passes, while "ftp" throws with
            // "FTP" in the message.
            var scheme = address.Scheme.ToUpper();

            if ((scheme != "HTTP") && (scheme != "HTTPS"))
                throw new ArgumentException(string.Format(Resources.S_UnsupportedAddressScheme, scheme));
        }

        public static void ValidateValue(string value)
        {
            // The constraint check runs before the Uri is built, and new Uri throws
            // UriFormatException for text that is not an absolute URI.
            ValueConstraint.Validate(Resources.N_AddressValue, value);
            ValidateValue(new Uri(value));
        }

        public void ValidateValue()
        {
            ValidateValue(Value);
        }

        public override void Validate()
        {
            base.Validate();

            ValidateValue();
        }

        #endregion
    }
}
