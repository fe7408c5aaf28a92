/*
 * Holds the repeat rule of one public schedule, linked to that schedule by PublicScheduleKey. The
 * rule has a start, an optional end, an interval type with an optional subtype, a day-of-week
 * string and an interval count. There is no Normalize override, so Validate is the only check.
 * Validate passes each group of fields to PeriodOffset or Repeat in turn: period first, then
 * interval type, then interval. Import copies all seven stored fields after the base import, and
 * equality compares them together with the base state.
 */
using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts; // Required
using Weldefen.CoolendarPublicApi.DataContracts.Data;
using Weldefen.CoolendarPublicApi.DataContracts.Properties;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
	[DataContract]
	public class RawPublicScheduleRepeat : DataContractBase, IEquatable<RawPublicScheduleRepeat>
	{
		// Column names
		private int publicScheduleKey;
		private DateTimeOffset startDate;
		private DateTimeOffset? endDate;
		private RepeatIntervalType intervalType;
		private RepeatIntervalSubtype? intervalSubtype;
		private string intervalDayOfWeeks;
		private int interval;

		public RawPublicScheduleRepeat() {}

		public RawPublicScheduleRepeat(bool createDefault) : base(createDefault) {}

		public RawPublicScheduleRepeat(RawPublicScheduleRepeat objectToImport)
		{
			Import(objectToImport);
		}

		/// <summary>
		/// The default is a daily repeat with interval 10, starting now and ending a day later. The
		/// schedule key is left at -1 until one is assigned.
		/// </summary>
		public override void ResetToDefaults()
		{
			base.ResetToDefaults();
			
			PublicScheduleKey = -1;
			StartDate = DateTimeOffset.Now;
			EndDate = StartDate.AddDays(1);
			IntervalType = RepeatIntervalType.Day;
			IntervalSubtype = null;
			IntervalDayOfWeeks = null;
			Interval = 10;
		}

		[DataMember]
		public int PublicScheduleKey
		{
			get { return publicScheduleKey; }
			set { SetProperty(ref publicScheduleKey, value); }
		}

		[DataMember]
		public DateTimeOffset StartDate
		{
			get { return startDate; }
			set { SetProperty(ref startDate, value); }
		}

		/// <summary>
		/// Nullable, so a repeat can have no end; ValidatePeriod receives the null as it is.
		/// </summary>
		[DataMember]
		public DateTimeOffset? EndDate
		{
			get { return endDate; }
			set { SetProperty(ref endDate, value); }
		}

		[DataMember]
		public RepeatIntervalType IntervalType
		{
			get { return intervalType; }
			set { SetProperty(ref intervalType, value); }
		}

		[DataMember]
		public RepeatIntervalSubtype? IntervalSubtype
		{
			get { return intervalSubtype; }
			set { SetProperty(ref intervalSubtype, value); }
		}

		/// <summary>
		/// The day-of-week data is held as a string, and its format is checked only inside
		/// Repeat.ValidateIntervalType.
		/// </summary>
		[DataMember]
		public string IntervalDayOfWeeks
		{
			get { return intervalDayOfWeeks; }
			set { SetProperty(ref intervalDayOfWeeks, value); }
		}

		[DataMember]
		public int Interval
		{
			get { return interval; }
			set { SetProperty(ref interval, value); }
		}

		public void Import(RawPublicScheduleRepeat objectToImport)
		{
			if (objectToImport == null)
				throw new ArgumentNullException("objectToImport");

			base.Import(objectToImport);

			PublicScheduleKey = objectToImport.PublicScheduleKey;
			StartDate = objectToImport.StartDate;
			EndDate = objectToImport.EndDate;
			IntervalType = objectToImport.IntervalType;
			IntervalSubtype = objectToImport.IntervalSubtype;
			IntervalDayOfWeeks = objectToImport.IntervalDayOfWeeks;
			Interval = objectToImport.Interval;
		}

		/// <summary>
		/// Hashes only on the owning schedule key, so all repeat rules of one schedule share a
		/// hash. Equals still compares every field.
		/// </summary>
		public override int GetHashCode()
		{
			return PublicScheduleKey;
		}

		public override bool Equals(Object obj)
		{
			return Equals(obj as RawPublicScheduleRepeat);
		}

		public bool Equals(RawPublicScheduleRepeat other)
		{
			if (other == null)
				return false;

			// The nullable EndDate and IntervalSubtype compare equal when both are null, using
			// lifted equality.
			return base.Equals((DataContractBase)other) &&
				PublicScheduleKey == other.PublicScheduleKey &&
				StartDate == other.StartDate &&
				EndDate == other.EndDate &&
				IntervalType == other.IntervalType &&
				IntervalSubtype == other.IntervalSubtype &&
				IntervalDayOfWeeks == other.IntervalDayOfWeeks &&
				Interval == other.Interval;
		}

		public static void ValidatePeriod(DateTimeOffset startDate, DateTimeOffset? endDate)
		{
			PeriodOffset.ValidatePeriod(startDate, endDate);
		}

		public void ValidatePeriod()
		{
			ValidatePeriod(StartDate, EndDate);
		}

		/// <summary>
		/// The type, subtype and day-of-week string are checked together in one call, because
		/// whether a subtype or days are allowed depends on the type.
		/// </summary>
		public static void ValidateIntervalType(RepeatIntervalType intervalType, RepeatIntervalSubtype? intervalSubtype, string intervalDayOfWeek)
		{
			Repeat.ValidateIntervalType(intervalType, intervalSubtype, intervalDayOfWeek);
		}

		public void ValidateIntervalType()
		{
			ValidateIntervalType(IntervalType, IntervalSubtype, IntervalDayOfWeeks);
		}

		public static void ValidateInterval(int interval)
		{
			Repeat.ValidateInterval(interval);
		}

		public void ValidateInterval()
		{
			ValidateInterval(Interval);
		}

		/// <summary>
		/// The values in the properties of this object must meet database value requirements.
		/// </summary>
		public override void Validate()
		{
			// The first failing check stops the rest, so an invalid period is reported before any
			// interval problem.
			base.Validate();

			ValidatePeriod();
			ValidateIntervalType();
			ValidateInterval();
		}
	}
}
