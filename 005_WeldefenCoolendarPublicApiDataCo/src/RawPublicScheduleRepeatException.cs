/*
 * Marks one position of a public schedule's repeat rule as an exception, identified by the
 * schedule key and the position. Validate checks only the position, against a static
 * DataConstraint; the key is not checked. Import, equality and the hash all use exactly these two
 * fields together with the base state.
 */
using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts; // Required
using Weldefen.CoolendarPublicApi.DataContracts.Data;
using Weldefen.CoolendarPublicApi.DataContracts.Properties;

namespace Weldefen.CoolendarPublicApi.DataContracts
{
	[DataContract]
	public class RawPublicScheduleRepeatException : DataContractBase, IEquatable<RawPublicScheduleRepeatException>
	{
		// Column names
		private int publicScheduleKey;
		private int position;

		public RawPublicScheduleRepeatException() {}

		public RawPublicScheduleRepeatException(bool createDefault) : base(createDefault) {}

		public RawPublicScheduleRepeatException(RawPublicScheduleRepeatException objectToImport)
		{
			Import(objectToImport);
		}

		public override void ResetToDefaults()
		{
			base.ResetToDefaults();
			
			// Key -1 and position 0 are the defaults given before real values are assigned.
			PublicScheduleKey = -1;
			Position = 0;
		}

		[DataMember]
		public int PublicScheduleKey
		{
			get { return publicScheduleKey; }
			set { SetProperty(ref publicScheduleKey, value); }
		}

		[DataMember]
		public int Position
		{
			get { return position; }
			set { SetProperty(ref position, value); }
		}

		public void Import(RawPublicScheduleRepeatException objectToImport)
		{
			if (objectToImport == null)
				throw new ArgumentNullException("objectToImport");

			base.Import(objectToImport);
			
			PublicScheduleKey = objectToImport.PublicScheduleKey;
			Position = objectToImport.Position;
		}

		public override int GetHashCode()
		{
			// XOR of the two ints, so swapped pairs collide: key 5 with position 3 and key 3 with
			// position 5 both hash to 6. Equals still tells such objects apart.
			return PublicScheduleKey ^ Position;
		}

		public override bool Equals(Object obj)
		{
			return Equals(obj as RawPublicScheduleRepeatException);
		}

		public bool Equals(RawPublicScheduleRepeatException other)
		{
			if (other == null)
				return false;

			return base.Equals((DataContractBase)other) &&
				PublicScheduleKey == other.PublicScheduleKey &&
				Position == other.Position;
		}

		private static DataConstraint PositionConstraint { get; set; }

		static RawPublicScheduleRepeatException()
		{
			// Position is bounded to 0 through 32767 inclusive, and the constraint is built once
			// for all instances.
			PositionConstraint = new DataConstraint
			{
				Nullable = false,
				MinimumNumber = 0,
				MaximumNumber = 32767
			};
		}

		public static void ValidatePosition(int position)
		{
			PositionConstraint.Validate(Resources.N_PublicScheduleExceptionPosition, position);
		}

		public void ValidatePosition()
		{
			ValidatePosition(Position);
		}

		/// <summary>
		/// The values in the properties of this object must meet database value requirements.
		/// </summary>
		public override void Validate()
		{
			// The base checks run first, then the position.
			base.Validate();

			ValidatePosition();
		}
	}
}
