/*
 * Holds one culture record as a serializable data contract and keeps its code in the canonical
 * culture-name form that .NET reports. Normalize cleans the values and Validate checks them;
 * running Normalize first means a code such as "en-us" is stored as "en-US" before the checks run.
 * Validate checks each text field against a static DataConstraint, and these constraints are built
 * once in the static constructor. Import copies every stored field after the base class has
 * imported its own state. Equality compares all stored fields plus the base state, while the hash
 * uses only the code.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts; // Required
using Weldefen.CoolendarPublicApi.DataContracts.Data;
using Weldefen.CoolendarPublicApi.DataContracts.Properties;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
	/// <summary>
	/// Only members marked DataMember are serialized, so the computed LocalCreateDate is never sent
	/// over the wire.
	/// </summary>
	[DataContract]
	public class Culture : DataContractBase, IEquatable<Culture>
	{
		// Column names
		private string code;
		private string name;
		private string description;
		private bool isAvailable;
		private DateTimeOffset createDate;

		public Culture() {}

		public Culture(bool createDefault) : base(createDefault) {}

		/// <summary>
		/// Copy constructor; because it goes through Import, a null argument throws
		/// ArgumentNullException.
		/// </summary>
		public Culture(Culture objectToImport)
		{
			Import(objectToImport);
		}

		/// <summary>
		/// The base defaults are applied first, so these field values win over anything the base
		/// sets. CreateDate takes the current local time at the moment of the reset.
		/// </summary>
		public override void ResetToDefaults()
		{
			base.ResetToDefaults();
			
			Code = null;
			Name = "Unnamed culture";
			Description = null;
			IsAvailable = false;
			CreateDate = DateTimeOffset.Now;
		}

		[DataMember]
		public string Code
		{
			get { return code; }
			set { SetProperty(ref code, value); }
		}

		[DataMember]
		public string Name
		{
			get { return name; }
			set { SetProperty(ref name, value); }
		}

		[DataMember]
		public string Description
		{
			get { return description; }
			set { SetProperty(ref description, value); }
		}

		[DataMember]
		public bool IsAvailable
		{
			get { return isAvailable; }
			set { SetProperty(ref isAvailable, value); }
		}

		[DataMember]
		public DateTimeOffset CreateDate
		{
			get { return createDate; }
			set { SetProperty(ref createDate, value); }
		}

		// Artificial column names
		public DateTime LocalCreateDate
		{
			// Converts the stored offset to the local time zone of the running machine, so the
			// same record can show different values on machines in different zones.
			get { return CreateDate.LocalDateTime; }
		}

		/// <summary>
		/// Turns any input into either a canonical culture name or null. Surrounding spaces are
		/// trimmed, and a blank string becomes null.
		/// </summary>
		public static string NormalizeCode(string code)
		{
			if (code != null)
				code = code.Trim();

			if (String.IsNullOrWhiteSpace(code))
				code = null;

			if (code != null)
			{
				try
				{
					// CultureInfo rewrites the name in canonical casing, so "  en-us " trimmed to
					// "en-us" comes back as "en-US".
					code = new CultureInfo(code).Name;
				}
				catch
				{
					// Any failure from CultureInfo, such as an unknown name, yields null rather
					// than an exception, so Normalize never throws because of a bad code.
					code = null;
				}
			}
			return code;
		}

		/// <summary>
		/// The values in the properties of this object must be converted to  database format before saving.
		/// </summary>
		public override void Normalize()
		{
			base.Normalize();

			// Goes through the property setter so the cleaned value passes through SetProperty
			// like any other assignment.
			Code = NormalizeCode(Code);

			if (String.IsNullOrWhiteSpace(Name))
				Name = null;

			if (String.IsNullOrWhiteSpace(Description))
				Description = null;
		}

		public void Import(Culture objectToImport)
		{
			if (objectToImport == null)
				throw new ArgumentNullException("objectToImport");

			base.Import(objectToImport);
			
			Code = objectToImport.Code;
			Name = objectToImport.Name;
			Description = objectToImport.Description;
			IsAvailable = objectToImport.IsAvailable;
			CreateDate = objectToImport.CreateDate;
		}

		/// <summary>
		/// Two equal objects always share a code, so hashing on the code alone keeps the hash
		/// consistent with Equals. A null code hashes to -1.
		/// </summary>
		public override int GetHashCode()
		{
			if (Code == null)
				return -1;
			return Code.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			return Equals(obj as Culture);
		}

		public bool Equals(Culture other)
		{
			if (other == null)
				return false;

			// All stored fields must match, including CreateDate down to its exact offset value,
			// and so must the base class's state.
			return base.Equals((DataContractBase)other) &&
				Code == other.Code &&
				Name == other.Name &&
				Description == other.Description &&
				IsAvailable == other.IsAvailable &&
				CreateDate == other.CreateDate;
		}

		private static DataConstraint CodeConstraint { get; set; }
		private static DataConstraint NameConstraint { get; set; }
		private static DataConstraint DescriptionConstraint { get; set; }

		/// <summary>
		/// Runs once per type, before any static validator is used, so the constraint objects are
		/// shared by all instances.
		/// </summary>
		static Culture()
		{
			CodeConstraint = new DataConstraint
			{
				Nullable = false,
				MaximumLength = 20
			};
			NameConstraint = new DataConstraint
			{
				Nullable = false,
				MaximumLength = 100
			};
			DescriptionConstraint = new DataConstraint
			{
				MaximumLength = 1000
			};
		}

		public static void ValidateCode(string code)
		{
			CodeConstraint.Validate(Resources.N_CultureCode, code);
			// Constructing a CultureInfo throws for a name the runtime does not recognise, so a
			// code within the length limit still fails here if it is not a known culture.
			new CultureInfo(code); // Extra validation.
		}

		public void ValidateCode()
		{
			ValidateCode(Code);
		}

		public static void ValidateName(string name)
		{
			NameConstraint.Validate(Resources.N_CultureName, name);
		}

		public void ValidateName()
		{
			ValidateName(Name);
		}

		public static void ValidateDescription(string description)
		{
			DescriptionConstraint.Validate(Resources.N_CultureDescription, description);
		}

		public void ValidateDescription()
		{
			ValidateDescription(Description);
		}

		/// <summary>
		/// The values in the properties of this object must meet database value requirements.
		/// </summary>
		public override void Validate()
		{
			// The checks run in order, and the first one that throws stops the rest, so a bad code
			// is reported before a bad name.
			base.Validate();

			ValidateCode();
			ValidateName();
			ValidateDescription();
		}
	}

    #region CultureSearchTargets
    /// <summary>
    /// 문화설정의 검색 대상입니다.
    /// </summary>
    [Flags]
    public enum CultureSearchTargets : uint
    {
        /// <summary>
        /// 없음
        /// </summary>
        None = 0,
        /// <summary>
        /// 코드
        /// </summary>
        Code = 1,
        /// <summary>
        /// 이름
        /// </summary>
        Name = 2,
        /// <summary>
        /// 설명
        /// </summary>
        Description = 4,
        /// <summary>
        /// 전체
        /// </summary>
        All = 0xFFFFFFFF
    }
    #endregion

    #region CultureSortTarget
    /// <summary>
    /// 문화설정의 정렬 대상입니다.
    /// </summary>
    public enum CultureSortTarget
    {
        /// <summary>
        /// 생성 일시
        /// </summary>
        CreateDate = 0,
        /// <summary>
        /// 코드
        /// </summary>
        Code = 1,
        /// <summary>
        /// 이름
        /// </summary>
        Name = 2
    }
    #endregion
}
