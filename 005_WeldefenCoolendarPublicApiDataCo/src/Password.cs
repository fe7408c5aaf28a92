/*
 * Wraps a single password string as a data contract with the same reset, copy, compare and
 * validate shape as the address wrapper. Here NormalizeValue returns its input unchanged and
 * Normalize is not overridden, so leading or trailing spaces stay part of the value. Validation is
 * only a shared constraint: not null and at most 4096 characters. Equals requires equal base state
 * and an identical Value, and the hash follows Value alone.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Weldefen.CoolendarPublicApi.DataContracts.Data;
    using Weldefen.CoolendarPublicApi.DataContracts.Properties;

    [DataContract]
    public class Password : DataContractBase, IEquatable<Password>
    {
        #region Constructors and Destructor

        public Password()
        {
        }

        public Password(bool createDefault)
            : base(createDefault)
        {
        }

        public Password(Password objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Value = "Invalid Password";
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
            // Returns the input as is, so " pw " stays " pw " and null stays null.
            return value;
        }

        #endregion

        #region Import

        public void Import(Password objectToImport)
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
            // Null hashes to -1 and any other value uses the string hash. The base state is not
            // included, which still gives equal objects equal hashes.
            if (Value == null)
                return -1;

            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Password);
        }

        public bool Equals(Password other)
        {
            if (other == null)
                return false;

            return
                base.Equals(other) &&
                (Value == other.Value);
        }

        #endregion

        #region Validation

        private static DataConstraint PasswordConstraint { get; set; }

        static Password()
        {
            // Set once before the type is first used and shared by every instance.
            PasswordConstraint = new DataConstraint();
            PasswordConstraint.Nullable = false;
            PasswordConstraint.MaximumLength = 4096;
        }

        public static void ValidateValue(string value)
        {
            // Failures are reported under the password field name from resources. No rule beyond
            // this constraint is applied to the text.
            PasswordConstraint.Validate(Resources.N_Password, value);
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
