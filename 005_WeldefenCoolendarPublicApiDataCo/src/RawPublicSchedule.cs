/*
 * Holds one public schedule entry with a start and end, a name, an optional description, and three
 * flags. The flags have a dependency chain: anniversary requires all-day, and holiday requires
 * both. Normalize removes the time of day from all-day dates and clears flags that break this
 * chain. Validate then rejects any object that still breaks it, along with bad periods and text
 * that exceeds its constraint. Key is copied, compared and used as the hash, but it is never
 * validated. The Local properties are computed views and are not serialized.
 */
using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts; // Required
using Weldefen.CoolendarPublicApi.DataContracts.Data;
using Weldefen.CoolendarPublicApi.DataContracts.Properties;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
	/// <summary>
	/// KnownType lets the data contract serializer accept a PublicSchedule wherever a
	/// RawPublicSchedule is declared.
	/// </summary>
	[DataContract]
	[KnownType(typeof(PublicSchedule))]
	public class RawPublicSchedule : DataContractBase, IEquatable<RawPublicSchedule>
	{
		// Column names
		private DateTimeOffset startDate;
		private DateTimeOffset endDate;
		private int key;
		private String name;
		private String description;
		private bool isAllDay;
		private bool isAnniversary;
		private bool isHoliday;
		private DateTimeOffset createDate;

		public RawPublicSchedule() {}

		public RawPublicSchedule(bool createDefault) : base(createDefault) {}

		public RawPublicSchedule(RawPublicSchedule objectToImport)
		{
			Import(objectToImport);
		}

		/// <summary>
		/// DateTime.Today converts to a DateTimeOffset at local midnight, so the default is a
		/// one-day span starting today. Key -1 is the default given before a real key is assigned.
		/// </summary>
		public override void ResetToDefaults()
		{
			base.ResetToDefaults();
			
			StartDate = DateTime.Today;
			EndDate = StartDate.AddDays(1);
			Key = -1;
			Name = "No named public schedule";
			Description = null;
			IsAllDay = false;
			IsAnniversary = false;
			IsHoliday = false;
			CreateDate = DateTimeOffset.Now;
		}

		[DataMember]
		public DateTimeOffset StartDate
		{
			get { return startDate; }
			set { SetProperty(ref startDate, value); }
		}

		// Artificial column names
		public DateTime LocalStartDate
		{
			// Converts through PeriodOffset using IsAllDay, so changing the flag can change what
			// this returns for the same stored value.
			get { return PeriodOffset.GetLocalDateTime(IsAllDay, StartDate).Value; }
		}
		
		[DataMember]
		public DateTimeOffset EndDate
		{
			get { return endDate; }
			set { SetProperty(ref endDate, value); }
		}

		// Artificial column names
		public DateTime LocalEndDate
		{
			get { return PeriodOffset.GetLocalDateTime(IsAllDay, EndDate).Value; }
		}
		
		[DataMember]
		public int Key
		{
			get { return key; }
			set { SetProperty(ref key, value); }
		}

		[DataMember]
		public String Name
		{
			get { return name; }
			set { SetProperty(ref name, value); }
		}

		[DataMember]
		public String Description
		{
			get { return description; }
			set { SetProperty(ref description, value); }
		}

		[DataMember]
		public bool IsAllDay
		{
			get { return isAllDay; }
			set { SetProperty(ref isAllDay, value); }
		}

		[DataMember]
		public bool IsAnniversary
		{
			get { return isAnniversary; }
			set { SetProperty(ref isAnniversary, value); }
		}

		[DataMember]
		public bool IsHoliday
		{
			get { return isHoliday; }
			set { SetProperty(ref isHoliday, value); }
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
			get { return CreateDate.LocalDateTime; }
		}

		/// <summary>
		/// The values in the properties of this object must be converted to  database format before saving.
		/// </summary>
		public override void Normalize()
		{
			base.Normalize();
			
			// Only all-day entries are truncated. For example, 14:30 at +09:00 becomes 00:00 at
			// +09:00 on the same calendar day, keeping the original offset so ValidatePeriod's
			// midnight check passes.
			if (IsAllDay)
			{
				StartDate = new DateTimeOffset(StartDate.Date, StartDate.Offset);
				EndDate = new DateTimeOffset(EndDate.Date, EndDate.Offset);
			}

			if (String.IsNullOrWhiteSpace(Name))
				Name = null;

			if (String.IsNullOrWhiteSpace(Description))
				Description = null;

			// Anniversary is cleared first so that the holiday line below sees its updated value.
			// An all-day holiday that is not an anniversary loses its holiday flag here.
			IsAnniversary &= IsAllDay;
			// After this line, IsHoliday can be true only when IsAllDay and IsAnniversary are both
			// true, which matches ValidateIsHoliday.
			IsHoliday &= IsAllDay && IsAnniversary;
		}

		public void Import(RawPublicSchedule objectToImport)
		{
			if (objectToImport == null)
				throw new ArgumentNullException("objectToImport");

			// Base state is imported before the fields, and all nine stored fields are copied as
			// they stand, with no normalization.
			base.Import(objectToImport);
			
			StartDate = objectToImport.StartDate;
			EndDate = objectToImport.EndDate;
			Key = objectToImport.Key;
			Name = objectToImport.Name;
			Description = objectToImport.Description;
			IsAllDay = objectToImport.IsAllDay;
			IsAnniversary = objectToImport.IsAnniversary;
			IsHoliday = objectToImport.IsHoliday;
			CreateDate = objectToImport.CreateDate;
		}

		/// <summary>
		/// Equal objects always have equal keys, so returning Key keeps the hash consistent with
		/// Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return Key;
		}

		public override bool Equals(Object obj)
		{
			return Equals(obj as RawPublicSchedule);
		}

		public bool Equals(RawPublicSchedule other)
		{
			if (other == null)
				return false;

			// Every stored field must match, so two objects with the same Key but different names
			// are not equal.
			return base.Equals((DataContractBase)other) &&
				StartDate == other.StartDate &&
				EndDate == other.EndDate &&
				Key == other.Key &&
				Name == other.Name &&
				Description == other.Description &&
				IsAllDay == other.IsAllDay &&
				IsAnniversary == other.IsAnniversary &&
				IsHoliday == other.IsHoliday &&
				CreateDate == other.CreateDate;
		}

		private static DataConstraint NameConstraint { get; set; }
		private static DataConstraint DescriptionConstraint { get; set; }

		static RawPublicSchedule()
		{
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

		/// <summary>
		/// The general period rules come from PeriodOffset. All-day entries must also start and end
		/// exactly at midnight in their own offset.
		/// </summary>
		public static void ValidatePeriod(bool isAllDay, DateTimeOffset startDate, DateTimeOffset endDate)
		{
			PeriodOffset.ValidatePeriod(startDate, endDate);

			if (isAllDay)
			{
				// A value equals its own date-only copy only when its time of day is zero.
				if (startDate != new DateTimeOffset(startDate.Date, startDate.Offset))
					throw new ArgumentException(String.Format(Resources.S_TheNameCanNotHaveTimeValue, Resources.N_AllDayScheduleStartDate));
				if (endDate != new DateTimeOffset(endDate.Date, endDate.Offset))
					throw new ArgumentException(String.Format(Resources.S_TheNameCanNotHaveTimeValue, Resources.N_AllDayScheduleEndDate));
			}
		}

		public void ValidatePeriod()
		{
			ValidatePeriod(IsAllDay, StartDate, EndDate);
		}

		public static void ValidateName(string name)
		{
			NameConstraint.Validate(Resources.N_PublicScheduleName, name);
		}

		public void ValidateName()
		{
			ValidateName(Name);
		}

		public static void ValidateDescription(string description)
		{
			DescriptionConstraint.Validate(Resources.N_PublicScheduleDescription, description);
		}

		public void ValidateDescription()
		{
			ValidateDescription(Description);
		}

		/// <summary>
		/// Rejects an anniversary that is not all-day; the all-day case passes whatever the
		/// anniversary value is.
		/// </summary>
		public static void ValidateIsAnniversary(bool isAllDay, bool isAnniversary)
		{
			if (isAnniversary && !isAllDay)
				throw new ArgumentException(Resources.S_AnniversaryMustBeAllDaySchedule);
		}

		public void ValidateIsAnniversary()
		{
			ValidateIsAnniversary(IsAllDay, IsAnniversary);
		}

		/// <summary>
		/// A holiday must be both all-day and an anniversary; a false isHoliday always passes.
		/// </summary>
		public static void ValidateIsHoliday(bool isAllDay, bool isAnniversary, bool isHoliday)
		{
			if (isHoliday)
				if (!isAllDay || !isAnniversary)
					throw new ArgumentException(Resources.S_HolidayMustBeAllDayScheduleNAnniversarySchedule);
		}

		public void ValidateIsHoliday()
		{
			ValidateIsHoliday(IsAllDay, IsAnniversary, IsHoliday);
		}

		/// <summary>
		/// The values in the properties of this object must meet database value requirements.
		/// </summary>
		public override void Validate()
		{
			// The checks run in order and the first failure stops the rest. The flag checks come
			// last because they depend on IsAllDay and IsAnniversary together.
			base.Validate();

			ValidatePeriod();
			ValidateName();
			ValidateDescription();
			// Key can not be validated.
			ValidateIsAnniversary();
			ValidateIsHoliday();
		}
	}
}
