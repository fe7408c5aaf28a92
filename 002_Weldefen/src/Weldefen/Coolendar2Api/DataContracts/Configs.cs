using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.Collections;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region WindowStateEx
    /// <summary>
    /// The state a window is saved and restored in.
    /// </summary>
    public enum WindowStateEx
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2
    }
    #endregion

    #region RemindSoundType
    /// <summary>
    /// The sound a reminder plays: the built-in one or a file the user chose.
    /// </summary>
    public enum RemindSoundType
    {
        Default = 0,
        Custom = 1
    }
    #endregion

    #region RemindTimingTimeType
    /// <summary>
    /// The unit of a reminder time.
    /// </summary>
    public enum RemindTimingTimeType
    {
        Minute = 0,
        Hour = 1,
        Day = 2,
        Week = 3
    }
    #endregion

    #region RemindTiming
    /// <summary>
    /// How long before an item starts (a task: before its due day) its reminder comes, as a
    /// number of minutes, hours, days or weeks.
    /// </summary>
    [DataContract]
    public class RemindTiming : DataContractBase, IEquatable<RemindTiming>
    {
        public RemindTiming() {}

        public RemindTiming(bool createDefault) : base(createDefault) {}

        public RemindTiming(RemindTiming objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            IsInUse = true;
            Time = 10;
            TimeType = RemindTimingTimeType.Minute;
        }

        [DataMember]
        public bool IsInUse { get { return isInUse; } set { SetProperty(ref isInUse, value); } }
        private bool isInUse;

        [DataMember]
        public int Time { get { return time; } set { SetProperty(ref time, value); } }
        private int time;

        [DataMember]
        public RemindTimingTimeType TimeType { get { return timeType; } set { SetProperty(ref timeType, value); } }
        private RemindTimingTimeType timeType;

        public static int GetTimeInMinute(RemindTimingTimeType timeType, int time)
        {
            switch (timeType)
            {
                case RemindTimingTimeType.Minute:
                    return time;
                case RemindTimingTimeType.Hour:
                    return time * 60;
                case RemindTimingTimeType.Day:
                    return time * 60 * 24;
                case RemindTimingTimeType.Week:
                    return time * 60 * 24 * 7;
                default:
                    throw new ArgumentException(String.Format(Resources.S_TheRemindTimingTimeTypeIsUnknown, timeType));
            }
        }

        /// <summary>
        /// The timing as a user reads it, e.g. "10 minutes before".
        /// </summary>
        public static string ToString(RemindTimingTimeType timeType, int time)
        {
            switch (timeType)
            {
                case RemindTimingTimeType.Minute:
                    return String.Format(Resources.RemindTiming_Format_MinutesBefore, time);
                case RemindTimingTimeType.Hour:
                    return String.Format(Resources.RemindTiming_Format_HoursBefore, time);
                case RemindTimingTimeType.Day:
                    return String.Format(Resources.RemindTiming_Format_DaysBefore, time);
                case RemindTimingTimeType.Week:
                    return String.Format(Resources.RemindTiming_Format_WeeksBefore, time);
                default:
                    throw new ArgumentException(String.Format(Resources.S_TheRemindTimingTimeTypeIsUnknown, timeType));
            }
        }

        public void Import(RemindTiming objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            IsInUse = objectToImport.IsInUse;
            Time = objectToImport.Time;
            TimeType = objectToImport.TimeType;
        }

        public override int GetHashCode()
        {
            return Time ^ ((int)TimeType << 16);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RemindTiming);
        }

        public bool Equals(RemindTiming other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && IsInUse == other.IsInUse && Time == other.Time && TimeType == other.TimeType;
        }

        /// <summary>
        /// A known unit and a time from 0 up to four weeks.
        /// </summary>
        public static void ValidateTime(RemindTimingTimeType timeType, int time)
        {
            if (time < 0 || GetTimeInMinute(timeType, time) > MaximumTimeInMinute)
                throw new ArgumentException(Resources.S_TheRemindTimeIsOutOfRange);
        }

        public void ValidateTime()
        {
            ValidateTime(TimeType, Time);
        }

        public const int MaximumTimeInMinute = 4 * 7 * 24 * 60;

        public override void Validate()
        {
            base.Validate();

            ValidateTime();
        }
    }
    #endregion

    #region PublicScheduleConfig
    /// <summary>
    /// Whether the signed-in user sees public schedules, and the user's choice per public
    /// calendar.
    /// </summary>
    [DataContract]
    public class PublicScheduleConfig : DataContractBase, IEquatable<PublicScheduleConfig>
    {
        public PublicScheduleConfig() {}

        public PublicScheduleConfig(bool createDefault) : base(createDefault) {}

        public PublicScheduleConfig(PublicScheduleConfig objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            IsInUse = true;
            PublicCalendarUserSettings = EmptyArray<PublicCalendarUserSetting>.Value;
        }

        [DataMember]
        public bool IsInUse { get { return isInUse; } set { SetProperty(ref isInUse, value); } }
        private bool isInUse;

        [DataMember]
        public IList<PublicCalendarUserSetting> PublicCalendarUserSettings { get { return publicCalendarUserSettings; } set { SetProperty(ref publicCalendarUserSettings, value); } }
        private IList<PublicCalendarUserSetting> publicCalendarUserSettings;

        /// <summary>
        /// One setting per public calendar (the first stays); null becomes an empty list.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            PublicCalendarUserSettings = PublicCalendarUserSettings == null
                ? EmptyArray<PublicCalendarUserSetting>.Value
                : PublicCalendarUserSettings.Where(p => p != null).GroupBy(p => p.PublicCalendarKey).Select(p => p.First()).ToArray();
        }

        public void Import(PublicScheduleConfig objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            IsInUse = objectToImport.IsInUse;
            PublicCalendarUserSettings = objectToImport.PublicCalendarUserSettings == null ? null
                : objectToImport.PublicCalendarUserSettings.Select(p => new PublicCalendarUserSetting(p)).ToArray();
        }

        public override int GetHashCode()
        {
            return IsInUse ? 1 : 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PublicScheduleConfig);
        }

        public bool Equals(PublicScheduleConfig other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                IsInUse == other.IsInUse &&
                DataContractBase.Equals(PublicCalendarUserSettings, other.PublicCalendarUserSettings);
        }

        public override void Validate()
        {
            base.Validate();

            if (PublicCalendarUserSettings == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "PublicCalendarUserSettings"));
        }
    }
    #endregion

    #region DefaultColorConfig
    /// <summary>
    /// The signed-in user's default colors of schedules, tasks, topics and each kind of topic
    /// that has its own row in the color settings, as ARGB (0xAARRGGBB); null keeps the built-in
    /// color.
    /// </summary>
    [DataContract]
    public class DefaultColorConfig : DataContractBase, IEquatable<DefaultColorConfig>
    {
        public DefaultColorConfig() {}

        public DefaultColorConfig(bool createDefault) : base(createDefault) {}

        public DefaultColorConfig(DefaultColorConfig objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            ScheduleColorValue = null;
            TaskColorValue = null;
            TopicColorValue = null;
            BirthdayColorValue = null;
            BusinessTripColorValue = null;
            LeaveColorValue = null;
            LongServiceColorValue = null;
            ResourceColorValue = null;
            CustomTopicColorValue = null;
        }

        [DataMember]
        public uint? ScheduleColorValue { get { return scheduleColorValue; } set { SetProperty(ref scheduleColorValue, value); } }
        private uint? scheduleColorValue;

        [DataMember]
        public uint? TaskColorValue { get { return taskColorValue; } set { SetProperty(ref taskColorValue, value); } }
        private uint? taskColorValue;

        [DataMember]
        public uint? TopicColorValue { get { return topicColorValue; } set { SetProperty(ref topicColorValue, value); } }
        private uint? topicColorValue;

        [DataMember]
        public uint? BirthdayColorValue { get { return birthdayColorValue; } set { SetProperty(ref birthdayColorValue, value); } }
        private uint? birthdayColorValue;

        [DataMember]
        public uint? BusinessTripColorValue { get { return businessTripColorValue; } set { SetProperty(ref businessTripColorValue, value); } }
        private uint? businessTripColorValue;

        [DataMember]
        public uint? LeaveColorValue { get { return leaveColorValue; } set { SetProperty(ref leaveColorValue, value); } }
        private uint? leaveColorValue;

        [DataMember]
        public uint? LongServiceColorValue { get { return longServiceColorValue; } set { SetProperty(ref longServiceColorValue, value); } }
        private uint? longServiceColorValue;

        [DataMember]
        public uint? ResourceColorValue { get { return resourceColorValue; } set { SetProperty(ref resourceColorValue, value); } }
        private uint? resourceColorValue;

        [DataMember]
        public uint? CustomTopicColorValue { get { return customTopicColorValue; } set { SetProperty(ref customTopicColorValue, value); } }
        private uint? customTopicColorValue;

#if !NO_WPF
        public System.Windows.Media.Color? ScheduleColor
        {
            get { return ColorValue.ToColor(ScheduleColorValue); }
            set { ScheduleColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? TaskColor
        {
            get { return ColorValue.ToColor(TaskColorValue); }
            set { TaskColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? TopicColor
        {
            get { return ColorValue.ToColor(TopicColorValue); }
            set { TopicColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? BirthdayColor
        {
            get { return ColorValue.ToColor(BirthdayColorValue); }
            set { BirthdayColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? BusinessTripColor
        {
            get { return ColorValue.ToColor(BusinessTripColorValue); }
            set { BusinessTripColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? LeaveColor
        {
            get { return ColorValue.ToColor(LeaveColorValue); }
            set { LeaveColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? LongServiceColor
        {
            get { return ColorValue.ToColor(LongServiceColorValue); }
            set { LongServiceColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? ResourceColor
        {
            get { return ColorValue.ToColor(ResourceColorValue); }
            set { ResourceColorValue = ColorValue.FromColor(value); }
        }

        public System.Windows.Media.Color? CustomTopicColor
        {
            get { return ColorValue.ToColor(CustomTopicColorValue); }
            set { CustomTopicColorValue = ColorValue.FromColor(value); }
        }
#endif

        public void Import(DefaultColorConfig objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            ScheduleColorValue = objectToImport.ScheduleColorValue;
            TaskColorValue = objectToImport.TaskColorValue;
            TopicColorValue = objectToImport.TopicColorValue;
            BirthdayColorValue = objectToImport.BirthdayColorValue;
            BusinessTripColorValue = objectToImport.BusinessTripColorValue;
            LeaveColorValue = objectToImport.LeaveColorValue;
            LongServiceColorValue = objectToImport.LongServiceColorValue;
            ResourceColorValue = objectToImport.ResourceColorValue;
            CustomTopicColorValue = objectToImport.CustomTopicColorValue;
        }

        public override int GetHashCode()
        {
            return (ScheduleColorValue ?? 0).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DefaultColorConfig);
        }

        public bool Equals(DefaultColorConfig other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                ScheduleColorValue == other.ScheduleColorValue &&
                TaskColorValue == other.TaskColorValue &&
                TopicColorValue == other.TopicColorValue &&
                BirthdayColorValue == other.BirthdayColorValue &&
                BusinessTripColorValue == other.BusinessTripColorValue &&
                LeaveColorValue == other.LeaveColorValue &&
                LongServiceColorValue == other.LongServiceColorValue &&
                ResourceColorValue == other.ResourceColorValue &&
                CustomTopicColorValue == other.CustomTopicColorValue;
        }
    }
    #endregion

    #region DataDisplayConfig
    /// <summary>
    /// How much the schedule views show around the base date: the days before and after it in
    /// the list, how the weeks of the week view split before and after it, and how far the
    /// previous and next buttons move (null: by the shown days or weeks).
    /// </summary>
    [DataContract]
    public class DataDisplayConfig : DataContractBase, IEquatable<DataDisplayConfig>
    {
        public DataDisplayConfig() {}

        public DataDisplayConfig(bool createDefault) : base(createDefault) {}

        public DataDisplayConfig(DataDisplayConfig objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            DayCountBeforeBaseDate = 0;
            DayCountAfterBaseDate = 6;
            RatioBeforeBase = 0;
            RatioAfterBase = 1;
            DayCountForMove = null;
            WeekCountForMove = null;
        }

        [DataMember]
        public int DayCountBeforeBaseDate { get { return dayCountBeforeBaseDate; } set { SetProperty(ref dayCountBeforeBaseDate, value); } }
        private int dayCountBeforeBaseDate;

        [DataMember]
        public int DayCountAfterBaseDate { get { return dayCountAfterBaseDate; } set { SetProperty(ref dayCountAfterBaseDate, value); } }
        private int dayCountAfterBaseDate;

        [DataMember]
        public int RatioBeforeBase { get { return ratioBeforeBase; } set { SetProperty(ref ratioBeforeBase, value); } }
        private int ratioBeforeBase;

        [DataMember]
        public int RatioAfterBase { get { return ratioAfterBase; } set { SetProperty(ref ratioAfterBase, value); } }
        private int ratioAfterBase;

        [DataMember]
        public int? DayCountForMove { get { return dayCountForMove; } set { SetProperty(ref dayCountForMove, value); } }
        private int? dayCountForMove;

        [DataMember]
        public int? WeekCountForMove { get { return weekCountForMove; } set { SetProperty(ref weekCountForMove, value); } }
        private int? weekCountForMove;

        public void Import(DataDisplayConfig objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            DayCountBeforeBaseDate = objectToImport.DayCountBeforeBaseDate;
            DayCountAfterBaseDate = objectToImport.DayCountAfterBaseDate;
            RatioBeforeBase = objectToImport.RatioBeforeBase;
            RatioAfterBase = objectToImport.RatioAfterBase;
            DayCountForMove = objectToImport.DayCountForMove;
            WeekCountForMove = objectToImport.WeekCountForMove;
        }

        public override int GetHashCode()
        {
            return DayCountBeforeBaseDate ^ (DayCountAfterBaseDate << 8) ^ (RatioBeforeBase << 16) ^ (RatioAfterBase << 24);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DataDisplayConfig);
        }

        public bool Equals(DataDisplayConfig other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                DayCountBeforeBaseDate == other.DayCountBeforeBaseDate &&
                DayCountAfterBaseDate == other.DayCountAfterBaseDate &&
                RatioBeforeBase == other.RatioBeforeBase &&
                RatioAfterBase == other.RatioAfterBase &&
                DayCountForMove == other.DayCountForMove &&
                WeekCountForMove == other.WeekCountForMove;
        }

        /// <summary>
        /// Day counts are not negative; the ratios are not negative and not both zero (the week
        /// view divides by their sum); a move is at least one day or week.
        /// </summary>
        public static void ValidateCounts(int dayCountBeforeBaseDate, int dayCountAfterBaseDate, int ratioBeforeBase, int ratioAfterBase, int? dayCountForMove, int? weekCountForMove)
        {
            if (dayCountBeforeBaseDate < 0 || dayCountAfterBaseDate < 0)
                throw new ArgumentException(Resources.S_TheDayCountCanNotBeNegative);
            if (ratioBeforeBase < 0 || ratioAfterBase < 0 || ratioBeforeBase + ratioAfterBase == 0)
                throw new ArgumentException(Resources.S_TheRatiosMustBePositive);
            if (dayCountForMove < 1 || weekCountForMove < 1)
                throw new ArgumentException(Resources.S_TheMoveCountMustBePositive);
        }

        public void ValidateCounts()
        {
            ValidateCounts(DayCountBeforeBaseDate, DayCountAfterBaseDate, RatioBeforeBase, RatioAfterBase, DayCountForMove, WeekCountForMove);
        }

        public override void Validate()
        {
            base.Validate();

            ValidateCounts();
        }
    }
    #endregion

    #region CoreMetadata
    /// <summary>
    /// What the server tells about itself: its version, which items take attached files, how
    /// many per item, and the largest file it accepts in bytes.
    /// </summary>
    [DataContract]
    public class CoreMetadata : DataContractBase, IEquatable<CoreMetadata>
    {
        public CoreMetadata() {}

        public CoreMetadata(bool createDefault) : base(createDefault) {}

        public CoreMetadata(CoreMetadata objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Version = null;
            IsCalendarAttachedFileSupported = false;
            IsScheduleAttachedFileSupported = false;
            IsTaskAttachedFileSupported = false;
            MaxItemAttachedFileCount = 0;
            MaxReceivedFileSize = 0;
        }

        [DataMember]
        public string Version { get { return version; } set { SetProperty(ref version, value); } }
        private string version;

        [DataMember]
        public bool IsCalendarAttachedFileSupported { get { return isCalendarAttachedFileSupported; } set { SetProperty(ref isCalendarAttachedFileSupported, value); } }
        private bool isCalendarAttachedFileSupported;

        [DataMember]
        public bool IsScheduleAttachedFileSupported { get { return isScheduleAttachedFileSupported; } set { SetProperty(ref isScheduleAttachedFileSupported, value); } }
        private bool isScheduleAttachedFileSupported;

        [DataMember]
        public bool IsTaskAttachedFileSupported { get { return isTaskAttachedFileSupported; } set { SetProperty(ref isTaskAttachedFileSupported, value); } }
        private bool isTaskAttachedFileSupported;

        [DataMember]
        public int MaxItemAttachedFileCount { get { return maxItemAttachedFileCount; } set { SetProperty(ref maxItemAttachedFileCount, value); } }
        private int maxItemAttachedFileCount;

        [DataMember]
        public long MaxReceivedFileSize { get { return maxReceivedFileSize; } set { SetProperty(ref maxReceivedFileSize, value); } }
        private long maxReceivedFileSize;

        public void Import(CoreMetadata objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Version = objectToImport.Version;
            IsCalendarAttachedFileSupported = objectToImport.IsCalendarAttachedFileSupported;
            IsScheduleAttachedFileSupported = objectToImport.IsScheduleAttachedFileSupported;
            IsTaskAttachedFileSupported = objectToImport.IsTaskAttachedFileSupported;
            MaxItemAttachedFileCount = objectToImport.MaxItemAttachedFileCount;
            MaxReceivedFileSize = objectToImport.MaxReceivedFileSize;
        }

        public override int GetHashCode()
        {
            return Version == null ? -1 : Version.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CoreMetadata);
        }

        public bool Equals(CoreMetadata other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                Version == other.Version &&
                IsCalendarAttachedFileSupported == other.IsCalendarAttachedFileSupported &&
                IsScheduleAttachedFileSupported == other.IsScheduleAttachedFileSupported &&
                IsTaskAttachedFileSupported == other.IsTaskAttachedFileSupported &&
                MaxItemAttachedFileCount == other.MaxItemAttachedFileCount &&
                MaxReceivedFileSize == other.MaxReceivedFileSize;
        }
    }
    #endregion
}
