using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// Shared period with an optional start and end. Either date may be null, and equality also
    /// depends on the base contract's fields.
    /// </summary>
    [DataContract]
    public class Period : DataContractBase, IEquatable<Period>
    {
        DateTime? startDate;
        DateTime? endDate;

        public Period()
        {
        }

        /// <summary>
        /// Passes the flag straight to the base constructor and sets no dates of its own.
        /// </summary>
        public Period(bool createDefault) : base(createDefault)
        {
        }

        public Period(Period objectToImport)
        {
            Import(objectToImport);
        }

        public Period(PeriodOffset objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// The base reset runs first, and then both dates are cleared, so a reset period has no
        /// range at all.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            StartDate = null;
            EndDate = null;
        }

        [DataMember]
        public DateTime? StartDate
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
        public DateTime? EndDate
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

        /// <summary>
        ///     Imports properties from another period object into current one.
        /// </summary>
        /// <param name="objectToImport">Period object with properties to import.</param>
        public void Import(Period objectToImport)
        {
            if(objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            // The base fields are copied first, and then the dates are copied as they are, nulls
            // included.
            base.Import(objectToImport);

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
        }

        /// <summary>
        ///     Imports properties from PeriodOffset into current object.
        /// </summary>
        /// <param name="objectToImport">Data model with properties to import.</param>
        public void Import(PeriodOffset objectToImport)
        {
            if(objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            base.Import(objectToImport);

            // The offset is dropped. Each value becomes the local time of the machine running this
            // code, so the same instant can give different dates on different machines.
            if(objectToImport.StartDate != null)
            {
                StartDate = objectToImport.StartDate.Value.LocalDateTime;
            }
            else
            {
                StartDate = null;
            }

            if(objectToImport.EndDate != null)
            {
                EndDate = objectToImport.EndDate.Value.LocalDateTime;
            }
            else
            {
                EndDate = null;
            }
        }

        #region Validation

        /// <summary>
        /// A missing date hashes as -1. XOR makes swapped start and end dates hash alike, which
        /// still agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return
                (StartDate.HasValue == false ? -1 : StartDate.GetHashCode()) ^
                    (EndDate.HasValue == false ? -1 : EndDate.GetHashCode())
                    ;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Period);
        }

        public bool Equals(Period other)
        {
            if(other == null)
            {
                return false;
            }

            return base.Equals(other) &&
                StartDate == other.StartDate &&
                EndDate == other.EndDate;
        }

        public static void ValidatePeriod(DateTime? startDate, DateTime? endDate)
        {
            // A half-open or empty period always passes.
            if(startDate == null || endDate == null)
            {
                // Not time period to validate.
                return;
            }

            // The end must be strictly later than the start, so equal dates are rejected too.
            if(endDate <= startDate)
            {
                throw new ArgumentException(string.Format(Resources.S_EndDateMustBeGreaterThanStartDate));
            }
        }

        public void ValidatePeriod()
        {
            ValidatePeriod(StartDate, EndDate);
        }

        public override void Validate()
        {
            // Base checks run before the date range check.
            base.Validate();
            this.ValidatePeriod();
        }
        #endregion

        #region Helpers

        /// <summary>
        ///     External client does not see the end date of the event that is exactly midnight
        ///     as actual end date. External client sees endDate = endDate - 1 day.
        /// </summary>
        /// <param name="isAllDay">
        ///     Determines if <paramref name="endDate"/> represents end of the all day event.
        /// </param>
        /// <param name="endDate">End date of the event. May be null.</param>
        /// <returns>User friendly end date.</returns>
        public static DateTime? GetUserFriendlyEndDate(bool isAllDay, DateTime? endDate)
        {
            if(endDate == null)
            {
                return null;
            }

            // Only all-day events are shifted. Their time of day is not checked.
            if(isAllDay == false)
            {
                return endDate.Value;
            }

            // An all-day event that ends at midnight after its last day is shown as ending on that
            // last day.
            return endDate.Value.AddDays(-1);
        }

        /// <summary>
        ///     Converts user friendly end date into real end date, compliant with calendar
        ///     timeframes.
        /// </summary>
        /// <param name="isAllDay">
        ///     Determines if <paramref name="userFriendlyEndDate"/> represents end of the all day event.
        /// </param>
        /// <param name="userFriendlyEndDate">User friendly end date of the event. May be null.</param>
        /// <returns>
        ///     The actual end date.
        /// </returns>
        public static DateTime? GetEndDate(bool isAllDay, DateTime? userFriendlyEndDate)
        {
            if(userFriendlyEndDate == null)
            {
                return null;
            }

            // This is the inverse of GetUserFriendlyEndDate. A round trip with the same isAllDay
            // flag gives back the original value.
            if(isAllDay == false)
            {
                return userFriendlyEndDate.Value;
            }

            return userFriendlyEndDate.Value.AddDays(1);
        }

        #endregion
    }
}
