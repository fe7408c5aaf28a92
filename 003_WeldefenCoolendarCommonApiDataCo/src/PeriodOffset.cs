using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// The <see cref="DateTimeOffset"/> counterpart of <see cref="Period"/>: an optional start and
    /// end, each with its offset.
    /// </summary>
    [DataContract]
    public class PeriodOffset : DataContractBase, IEquatable<PeriodOffset>
    {
        DateTimeOffset? startDate;
        DateTimeOffset? endDate;

        public PeriodOffset()
        {
        }

        public PeriodOffset(bool createDefault) : base(createDefault)
        {
        }

        public PeriodOffset(PeriodOffset objectToImport)
        {
            Import(objectToImport);
        }

        public PeriodOffset(Period objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            StartDate = null;
            EndDate = null;
        }

        [DataMember]
        public DateTimeOffset? StartDate
        {
            get
            {
                return startDate;
            }
            set
            {
                SetProperty(ref startDate, value);
            }
        }

        [DataMember]
        public DateTimeOffset? EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                SetProperty(ref endDate, value);
            }
        }

        public void Import(PeriodOffset objectToImport)
        {
            if(objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
        }

        /// <summary>
        ///     Imports a period; its dates are taken as times of this machine's time zone unless
        ///     their kind says UTC.
        /// </summary>
        public void Import(Period objectToImport)
        {
            if(objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            StartDate = objectToImport.StartDate != null ? new DateTimeOffset(objectToImport.StartDate.Value) : (DateTimeOffset?)null;
            EndDate = objectToImport.EndDate != null ? new DateTimeOffset(objectToImport.EndDate.Value) : (DateTimeOffset?)null;
        }

        public override int GetHashCode()
        {
            return
                (StartDate.HasValue == false ? -1 : StartDate.GetHashCode()) ^
                    (EndDate.HasValue == false ? -1 : EndDate.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PeriodOffset);
        }

        public bool Equals(PeriodOffset other)
        {
            if(other == null)
            {
                return false;
            }

            return base.Equals(other) &&
                StartDate == other.StartDate &&
                EndDate == other.EndDate;
        }

        public static void ValidatePeriod(DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            if(startDate == null || endDate == null)
            {
                return;
            }

            if(endDate <= startDate)
            {
                throw new ArgumentException(Resources.S_EndDateMustBeGreaterThanStartDate);
            }
        }

        public void ValidatePeriod()
        {
            ValidatePeriod(StartDate, EndDate);
        }

        public override void Validate()
        {
            base.Validate();
            this.ValidatePeriod();
        }

        /// <summary>
        ///     Gets the date time to show on this machine. An all-day value keeps the date and
        ///     time it has in its own offset, so the day does not move between time zones; any
        ///     other value is converted to this machine's local time.
        /// </summary>
        public static DateTime? GetLocalDateTime(bool isAllDay, DateTimeOffset? value)
        {
            if(value == null)
            {
                return null;
            }

            if(isAllDay)
            {
                return DateTime.SpecifyKind(value.Value.DateTime, DateTimeKind.Local);
            }

            return value.Value.LocalDateTime;
        }
    }
}
