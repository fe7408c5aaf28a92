/*
 * Describes one public calendar: its culture code, integer key, name, description, recommended and
 * available flags and creation time. ResetToDefaults gives it key -1, a placeholder name, both
 * flags false and the current time. Normalize cleans the culture code through Culture and turns a
 * blank name or description into null. Validate checks the culture code, then the name against a
 * required 100-character limit, then the description against a 1000-character limit. Import copies
 * every serialized field, Equals compares all of them, and the hash is just the key.
 */
namespace Weldefen.CoolendarPublicApi.DataContracts
{
    using System;
    using System.Runtime.Serialization;
    using Weldefen.CoolendarCommonApi.DataContracts;
    using Weldefen.CoolendarPublicApi.DataContracts.Data;
    using Weldefen.CoolendarPublicApi.DataContracts.Properties;

    [DataContract]
    public class PublicCalendar : DataContractBase, IEquatable<PublicCalendar>
    {
        #region Constructors and Destructor

        public PublicCalendar()
        {
        }

        public PublicCalendar(bool createDefault)
            : base(createDefault)
        {
        }

        public PublicCalendar(PublicCalendar objectToImport)
        {
            Import(objectToImport);
        }

        #endregion

        #region Methods

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            CultureCode = null;
            // Key -1 is the reset value. Because the hash is the key, every reset calendar hashes
            // to -1 until a key is set.
            Key = -1;
            Name = "Unnamed public calendar";
            Description = null;
            IsRecommended = false;
            IsAvailable = false;
            // DateTimeOffset.Now records the local time with the machine's offset. Two resets made
            // a moment apart therefore give calendars that are not Equal.
            CreateDate = DateTimeOffset.Now;
        }

        #endregion

        #region Properties

        [DataMember]
        public string CultureCode  { get { return cultureCode; } set { SetProperty(ref cultureCode, value); } }
        private string cultureCode;

        [DataMember]
        public int Key  { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        private string name;

        [DataMember]
        public string Description  { get { return description; } set { SetProperty(ref description, value); } }
        private string description;

        [DataMember]
        public bool IsRecommended { get { return isRecommended; } set { SetProperty(ref isRecommended, value); } }
        private bool isRecommended;

        [DataMember]
        public bool IsAvailable { get { return isAvailable; } set { SetProperty(ref isAvailable, value); } }
        private bool isAvailable;

        [DataMember]
        public DateTimeOffset CreateDate { get { return createDate; } set { SetProperty(ref createDate, value); } }
        private DateTimeOffset createDate;

        /// <summary>
        /// This property has no DataMember attribute, so it is not part of the data contract. It
        /// converts the stored instant to the local zone, so 12:00 +00:00 read on a +02:00 machine
        /// gives 14:00.
        /// </summary>
        public DateTime LocalCreateDate { get { return CreateDate.LocalDateTime; } }

        #endregion

        #region Normalization

        public override void Normalize()
        {
            base.Normalize();

            CultureCode = Culture.NormalizeCode(CultureCode);

            // The blank test does not trim non-blank text, so " Team " stays as it is, while "   "
            // becomes null and then fails the non-nullable name constraint.
            if (string.IsNullOrWhiteSpace(Name))
                Name = null;

            if (string.IsNullOrWhiteSpace(Description))
                Description = null;
        }

        #endregion

        #region Import

        public void Import(PublicCalendar objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException(nameof(objectToImport));

            base.Import(objectToImport);

            CultureCode = objectToImport.CultureCode;
            Key = objectToImport.Key;
            Name = objectToImport.Name;
            Description = objectToImport.Description;
            IsRecommended = objectToImport.IsRecommended;
            IsAvailable = objectToImport.IsAvailable;
            CreateDate = objectToImport.CreateDate;
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            // The hash is the key alone, which stays consistent with Equals because Equals also
            // requires equal keys.
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PublicCalendar);
        }

        public bool Equals(PublicCalendar other)
        {
            if (other == null)
                return false;

            // DateTimeOffset == compares instants, so 10:00 +01:00 and 09:00 +00:00 count as equal
            // creation dates.
            return
                base.Equals(other) &&
                (CultureCode == other.CultureCode) &&
                (Key == other.Key) &&
                (Name == other.Name) &&
                (Description == other.Description) &&
                (IsRecommended == other.IsRecommended) &&
                (IsAvailable == other.IsAvailable) &&
                (CreateDate == other.CreateDate);
        }

        #endregion

        #region Validation

        private static DataConstraint NameConstraint { get; set; }
        private static DataConstraint DescriptionConstraint { get; set; }

        static PublicCalendar()
        {
            NameConstraint = new DataConstraint();
            NameConstraint.Nullable = false;
            // The name must be present and at most 100 characters. The description constraint sets
            // only a 1000-character limit and leaves Nullable at its DataConstraint default.
            NameConstraint.MaximumLength = 100;

            DescriptionConstraint = new DataConstraint();
            DescriptionConstraint.MaximumLength = 1000;
        }

        public static void ValidateCultureCode(string code)
        {
            Culture.ValidateCode(code);
        }

        public void ValidateCultureCode()
        {
            ValidateCultureCode(CultureCode);
        }

        public static void ValidateName(string name)
        {
            NameConstraint.Validate(Resources.N_PublicCalendarName, name);
        }

        public void ValidateName()
        {
            ValidateName(Name);
        }

        public static void ValidateDescription(string description)
        {
            DescriptionConstraint.Validate(Resources.N_PublicCalendarDescription, description);
        }

        public void ValidateDescription()
        {
            ValidateDescription(Description);
        }

        public override void Validate()
        {
            base.Validate();

            // Culture code, then name, then description are checked in that order. The first one
            // to throw stops the rest, so it decides which error the caller sees.
            ValidateCultureCode();
            ValidateName();
            ValidateDescription();
        }

        #endregion
    }
}
