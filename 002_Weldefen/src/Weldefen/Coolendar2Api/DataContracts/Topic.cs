/*
 * Defines topics, which are repeatable dated items with a kind, an importance flag and the keys of
 * the users they concern, plus a filter that selects topics by period. Both classes share one
 * lifecycle from their bases: ResetToDefaults fills starting values, Import copies another
 * instance, and Validate throws on the first bad value. Topic also has Normalize, which tidies its
 * user keys. Every property setter goes through SetProperty. Equals compares all fields, while
 * GetHashCode uses fewer of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region TopicType
    /// <summary>
    /// The kind of a topic: dates about the users (birthdays, service anniversaries, leave,
    /// trips ...) that the server publishes beside the schedules.
    /// </summary>
    public enum TopicType
    {
        /// <summary>
        /// ResetToDefaults assigns NonSpecified, and ValidateType accepts it because it is a
        /// declared value.
        /// </summary>
        NonSpecified = 0,
        Birthday = 1,
        LongService = 2,
        JoinDate = 3,
        Leave = 4,
        BusinessTrip = 5,
        Resource = 6,
        Meeting = 7,
        HandlingDocuments = 8,
        Report = 9,
        Event = 10,
        Task = 11,
        Recurring = 12,
        Custom = 13
    }
    #endregion

    #region Topic
    /// <summary>
    /// A topic: a dated item of a type about some users, shown with the schedules.
    /// </summary>
    [DataContract]
    public class Topic : RepeatableItem, IEquatable<Topic>
    {
        public Topic() {}

        public Topic(bool createDefault) : base(createDefault) {}

        public Topic(Topic objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Type = TopicType.NonSpecified;
            IsImportant = false;
            // Starting from an empty array rather than null lets freshly reset topics pass
            // ValidateUserKeys.
            UserKeys = EmptyArray<int>.Value;
        }

        [DataMember]
        public TopicType Type { get { return type; } set { SetProperty(ref type, value); } }
        private TopicType type;

        [DataMember]
        public bool IsImportant { get { return isImportant; } set { SetProperty(ref isImportant, value); } }
        private bool isImportant;

        /// <summary>
        /// The users the topic is about.
        /// </summary>
        [DataMember]
        public IList<int> UserKeys { get { return userKeys; } set { SetProperty(ref userKeys, value); } }
        private IList<int> userKeys;

        public override void Normalize()
        {
            base.Normalize();

            // A null list becomes an empty array and duplicates are dropped, keeping first
            // occurrences in order, so {3, 5, 3} becomes {3, 5}.
            UserKeys = UserKeys == null ? EmptyArray<int>.Value : UserKeys.Distinct().ToArray();
        }

        public void Import(Topic objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Type = objectToImport.Type;
            IsImportant = objectToImport.IsImportant;
            // Copying into a new array keeps the two topics from sharing one list. Unlike
            // Normalize, a null here stays null, and Validate then rejects it.
            UserKeys = objectToImport.UserKeys == null ? null : objectToImport.UserKeys.ToArray();
        }

        public override int GetHashCode()
        {
            // The hash uses Key alone, while Equals also compares the fields below. It stays
            // consistent only as long as equal topics carry equal keys.
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Topic);
        }

        public bool Equals(Topic other)
        {
            if (other == null)
                return false;

            // The cast makes this call the base class overload rather than Equals(object).
            return base.Equals((RepeatableItem)other) &&
                Type == other.Type &&
                IsImportant == other.IsImportant &&
                DataContractBase.Equals(UserKeys, other.UserKeys);
        }

        public static void ValidateType(TopicType type)
        {
            // A cast integer outside the declared values, such as (TopicType)14, is rejected here.
            if (!Enum.IsDefined(typeof(TopicType), type))
                throw new ArgumentException(String.Format(Resources.S_TheTopicTypeIsUnknown, type));
        }

        public void ValidateType()
        {
            ValidateType(Type);
        }

        public static void ValidateUserKeys(IList<int> userKeys)
        {
            if (userKeys == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "UserKeys"));
        }

        public void ValidateUserKeys()
        {
            ValidateUserKeys(UserKeys);
        }

        public override void Validate()
        {
            base.Validate();

            // The base checks run first, and the first failure throws, so later checks are
            // skipped.
            ValidateType();
            ValidateUserKeys();
        }
    }
    #endregion

    #region RealTopicFilter
    /// <summary>
    /// The topics with an occurrence within [StartDate, EndDate).
    /// </summary>
    [DataContract]
    public class RealTopicFilter : Filter, IEquatable<RealTopicFilter>
    {
        public RealTopicFilter() {}

        public RealTopicFilter(bool createDefault) : base(createDefault) {}

        public RealTopicFilter(RealTopicFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // DateTime.Today converts to a DateTimeOffset at local midnight, so the default period
            // is today only. EndDate adds 24 hours to that offset value.
            StartDate = DateTime.Today;
            EndDate = StartDate.AddDays(1);
        }

        [DataMember]
        public DateTimeOffset StartDate { get { return startDate; } set { SetProperty(ref startDate, value); } }
        private DateTimeOffset startDate;

        [DataMember]
        public DateTimeOffset EndDate { get { return endDate; } set { SetProperty(ref endDate, value); } }
        private DateTimeOffset endDate;

        public void Import(RealTopicFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            StartDate = objectToImport.StartDate;
            EndDate = objectToImport.EndDate;
        }

        public override int GetHashCode()
        {
            // Two filters with the same dates get the same hash, which matches the date comparison
            // in Equals.
            return StartDate.GetHashCode() ^ EndDate.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RealTopicFilter);
        }

        public bool Equals(RealTopicFilter other)
        {
            if (other == null)
                return false;

            // The cast makes this call the DataContractBase overload of Equals.
            return base.Equals((DataContractBase)other) && StartDate == other.StartDate && EndDate == other.EndDate;
        }

        public void ValidatePeriod()
        {
            // The rules for the period are those of PeriodOffset.ValidatePeriod; this method only
            // passes both dates to it.
            PeriodOffset.ValidatePeriod(StartDate, EndDate);
        }

        public override void Validate()
        {
            base.Validate();

            ValidatePeriod();
        }
    }
    #endregion
}
