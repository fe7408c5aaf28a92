using System;
using System.Runtime.Serialization;
using Weldefen.CoolendarCommonApi.DataContracts;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region CalendarUserSetting
    /// <summary>
    /// The signed-in user's own view of a calendar: whether it is shown, and the importance and
    /// color that replace the calendar's defaults (null keeps the default).
    /// </summary>
    [DataContract]
    public class CalendarUserSetting : DataContractBase, IEquatable<CalendarUserSetting>
    {
        public CalendarUserSetting() {}

        public CalendarUserSetting(bool createDefault) : base(createDefault) {}

        public CalendarUserSetting(CalendarUserSetting objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            CalendarKey = -1;
            IsInUse = true;
            IsImportant = null;
            ColorValue = null;
        }

        [DataMember]
        public int CalendarKey { get { return calendarKey; } set { SetProperty(ref calendarKey, value); } }
        private int calendarKey;

        [DataMember]
        public bool IsInUse { get { return isInUse; } set { SetProperty(ref isInUse, value); } }
        private bool isInUse;

        [DataMember]
        public bool? IsImportant { get { return isImportant; } set { SetProperty(ref isImportant, value); } }
        private bool? isImportant;

        /// <summary>
        /// The user's color as ARGB (0xAARRGGBB); null keeps the calendar's default color.
        /// </summary>
        [DataMember]
        public uint? ColorValue { get { return colorValue; } set { SetProperty(ref colorValue, value); } }
        private uint? colorValue;

#if !NO_WPF
        public System.Windows.Media.Color? Color
        {
            get { return DataContracts.ColorValue.ToColor(ColorValue); }
            set { ColorValue = DataContracts.ColorValue.FromColor(value); }
        }
#endif

        public void Import(CalendarUserSetting objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            CalendarKey = objectToImport.CalendarKey;
            IsInUse = objectToImport.IsInUse;
            IsImportant = objectToImport.IsImportant;
            ColorValue = objectToImport.ColorValue;
        }

        public override int GetHashCode()
        {
            return CalendarKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalendarUserSetting);
        }

        public bool Equals(CalendarUserSetting other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                CalendarKey == other.CalendarKey &&
                IsInUse == other.IsInUse &&
                IsImportant == other.IsImportant &&
                ColorValue == other.ColorValue;
        }
    }
    #endregion

    #region ScheduleUserSetting
    /// <summary>
    /// The signed-in user's own importance and color of a schedule (null keeps the schedule's
    /// default importance and the calendar's color).
    /// </summary>
    [DataContract]
    public class ScheduleUserSetting : DataContractBase, IEquatable<ScheduleUserSetting>
    {
        public ScheduleUserSetting() {}

        public ScheduleUserSetting(bool createDefault) : base(createDefault) {}

        public ScheduleUserSetting(ScheduleUserSetting objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            ScheduleKey = -1;
            IsImportant = null;
            ColorValue = null;
        }

        [DataMember]
        public int ScheduleKey { get { return scheduleKey; } set { SetProperty(ref scheduleKey, value); } }
        private int scheduleKey;

        [DataMember]
        public bool? IsImportant { get { return isImportant; } set { SetProperty(ref isImportant, value); } }
        private bool? isImportant;

        /// <summary>
        /// The user's color as ARGB (0xAARRGGBB); null for none.
        /// </summary>
        [DataMember]
        public uint? ColorValue { get { return colorValue; } set { SetProperty(ref colorValue, value); } }
        private uint? colorValue;

#if !NO_WPF
        public System.Windows.Media.Color? Color
        {
            get { return DataContracts.ColorValue.ToColor(ColorValue); }
            set { ColorValue = DataContracts.ColorValue.FromColor(value); }
        }
#endif

        public void Import(ScheduleUserSetting objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            ScheduleKey = objectToImport.ScheduleKey;
            IsImportant = objectToImport.IsImportant;
            ColorValue = objectToImport.ColorValue;
        }

        public override int GetHashCode()
        {
            return ScheduleKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleUserSetting);
        }

        public bool Equals(ScheduleUserSetting other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                ScheduleKey == other.ScheduleKey &&
                IsImportant == other.IsImportant &&
                ColorValue == other.ColorValue;
        }
    }
    #endregion

    #region PublicCalendarUserSetting
    /// <summary>
    /// The signed-in user's choice for a public calendar: shown or not (null keeps the public
    /// calendar's recommendation) and its color (null keeps the default).
    /// </summary>
    [DataContract]
    public class PublicCalendarUserSetting : DataContractBase, IEquatable<PublicCalendarUserSetting>
    {
        public PublicCalendarUserSetting() {}

        public PublicCalendarUserSetting(bool createDefault) : base(createDefault) {}

        public PublicCalendarUserSetting(PublicCalendarUserSetting objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            PublicCalendarKey = -1;
            IsInUse = null;
            ColorValue = null;
        }

        [DataMember]
        public int PublicCalendarKey { get { return publicCalendarKey; } set { SetProperty(ref publicCalendarKey, value); } }
        private int publicCalendarKey;

        [DataMember]
        public bool? IsInUse { get { return isInUse; } set { SetProperty(ref isInUse, value); } }
        private bool? isInUse;

        /// <summary>
        /// The user's color as ARGB (0xAARRGGBB); null for none.
        /// </summary>
        [DataMember]
        public uint? ColorValue { get { return colorValue; } set { SetProperty(ref colorValue, value); } }
        private uint? colorValue;

#if !NO_WPF
        public System.Windows.Media.Color? Color
        {
            get { return DataContracts.ColorValue.ToColor(ColorValue); }
            set { ColorValue = DataContracts.ColorValue.FromColor(value); }
        }
#endif

        public void Import(PublicCalendarUserSetting objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            PublicCalendarKey = objectToImport.PublicCalendarKey;
            IsInUse = objectToImport.IsInUse;
            ColorValue = objectToImport.ColorValue;
        }

        public override int GetHashCode()
        {
            return PublicCalendarKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PublicCalendarUserSetting);
        }

        public bool Equals(PublicCalendarUserSetting other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                PublicCalendarKey == other.PublicCalendarKey &&
                IsInUse == other.IsInUse &&
                ColorValue == other.ColorValue;
        }
    }
    #endregion
}
