namespace Weldefen.Coolendar2Api.DataContracts.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Weldefen.Coolendar2Api.DataContracts.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar.
        /// </summary>
        internal static string FileLinkTargetType_Calendar {
            get {
                return ResourceManager.GetString("FileLinkTargetType_Calendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Folder.
        /// </summary>
        internal static string FileLinkTargetType_Folder {
            get {
                return ResourceManager.GetString("FileLinkTargetType_Folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Schedule.
        /// </summary>
        internal static string FileLinkTargetType_Schedule {
            get {
                return ResourceManager.GetString("FileLinkTargetType_Schedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task.
        /// </summary>
        internal static string FileLinkTargetType_Task {
            get {
                return ResourceManager.GetString("FileLinkTargetType_Task", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string FileLinkTargetType_Unknown {
            get {
                return ResourceManager.GetString("FileLinkTargetType_Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End date of an all-day item.
        /// </summary>
        internal static string N_AllDayEndDate {
            get {
                return ResourceManager.GetString("N_AllDayEndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Repeat end date of an all-day item.
        /// </summary>
        internal static string N_AllDayRepeatEndDate {
            get {
                return ResourceManager.GetString("N_AllDayRepeatEndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start date of an all-day item.
        /// </summary>
        internal static string N_AllDayStartDate {
            get {
                return ResourceManager.GetString("N_AllDayStartDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar description.
        /// </summary>
        internal static string N_CalendarDescription {
            get {
                return ResourceManager.GetString("N_CalendarDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar name.
        /// </summary>
        internal static string N_CalendarName {
            get {
                return ResourceManager.GetString("N_CalendarName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description.
        /// </summary>
        internal static string N_Description {
            get {
                return ResourceManager.GetString("N_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File name.
        /// </summary>
        internal static string N_FileName {
            get {
                return ResourceManager.GetString("N_FileName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        internal static string N_Name {
            get {
                return ResourceManager.GetString("N_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task content.
        /// </summary>
        internal static string N_TaskContent {
            get {
                return ResourceManager.GetString("N_TaskContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task due date.
        /// </summary>
        internal static string N_TaskDueDate {
            get {
                return ResourceManager.GetString("N_TaskDueDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} day(s) before.
        /// </summary>
        internal static string RemindTiming_Format_DaysBefore {
            get {
                return ResourceManager.GetString("RemindTiming_Format_DaysBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} hour(s) before.
        /// </summary>
        internal static string RemindTiming_Format_HoursBefore {
            get {
                return ResourceManager.GetString("RemindTiming_Format_HoursBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} minute(s) before.
        /// </summary>
        internal static string RemindTiming_Format_MinutesBefore {
            get {
                return ResourceManager.GetString("RemindTiming_Format_MinutesBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} week(s) before.
        /// </summary>
        internal static string RemindTiming_Format_WeeksBefore {
            get {
                return ResourceManager.GetString("RemindTiming_Format_WeeksBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An anniversary must be an all-day item..
        /// </summary>
        internal static string S_AnniversaryMustBeAllDay {
            get {
                return ResourceManager.GetString("S_AnniversaryMustBeAllDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A calendar can not be both included and excluded..
        /// </summary>
        internal static string S_CalendarCanNotBeIncludedNExcluded {
            get {
                return ResourceManager.GetString("S_CalendarCanNotBeIncludedNExcluded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file size can not be negative..
        /// </summary>
        internal static string S_FileSizeCanNotBeNegative {
            get {
                return ResourceManager.GetString("S_FileSizeCanNotBeNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A holiday must be an all-day anniversary..
        /// </summary>
        internal static string S_HolidayMustBeAllDayAnniversary {
            get {
                return ResourceManager.GetString("S_HolidayMustBeAllDayAnniversary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The repeat end date can not be before the end date..
        /// </summary>
        internal static string S_RepeatEndDateMustNotBeBeforeEndDate {
            get {
                return ResourceManager.GetString("S_RepeatEndDateMustNotBeBeforeEndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to At least one search target must be chosen..
        /// </summary>
        internal static string S_SearchTargetsCanNotBeZero {
            get {
                return ResourceManager.GetString("S_SearchTargetsCanNotBeZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The authority &#x27;{0}&#x27; is not valid; a share must at least allow reading..
        /// </summary>
        internal static string S_TheAuthorityIsNotValid {
            get {
                return ResourceManager.GetString("S_TheAuthorityIsNotValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The day counts can not be negative..
        /// </summary>
        internal static string S_TheDayCountCanNotBeNegative {
            get {
                return ResourceManager.GetString("S_TheDayCountCanNotBeNegative", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file link target type &#x27;{0}&#x27; is not known..
        /// </summary>
        internal static string S_TheFileLinkTargetTypeIsUnknown {
            get {
                return ResourceManager.GetString("S_TheFileLinkTargetTypeIsUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The day or week count to move by must be at least 1..
        /// </summary>
        internal static string S_TheMoveCountMustBePositive {
            get {
                return ResourceManager.GetString("S_TheMoveCountMustBePositive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} can not be null..
        /// </summary>
        internal static string S_TheNameCanNotBeNull {
            get {
                return ResourceManager.GetString("S_TheNameCanNotBeNull", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} can not have a time of day..
        /// </summary>
        internal static string S_TheNameCanNotHaveTimeValue {
            get {
                return ResourceManager.GetString("S_TheNameCanNotHaveTimeValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The ratios can not be negative and can not both be zero..
        /// </summary>
        internal static string S_TheRatiosMustBePositive {
            get {
                return ResourceManager.GetString("S_TheRatiosMustBePositive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reminder time must be from 0 up to 4 weeks..
        /// </summary>
        internal static string S_TheRemindTimeIsOutOfRange {
            get {
                return ResourceManager.GetString("S_TheRemindTimeIsOutOfRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The reminder time unit &#x27;{0}&#x27; is not known..
        /// </summary>
        internal static string S_TheRemindTimingTimeTypeIsUnknown {
            get {
                return ResourceManager.GetString("S_TheRemindTimingTimeTypeIsUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The topic type &#x27;{0}&#x27; is not known..
        /// </summary>
        internal static string S_TheTopicTypeIsUnknown {
            get {
                return ResourceManager.GetString("S_TheTopicTypeIsUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The {0} &#x27;{1}&#x27; is not known..
        /// </summary>
        internal static string S_TheValueOfTheTypeIsUnknown {
            get {
                return ResourceManager.GetString("S_TheValueOfTheTypeIsUnknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Birthday.
        /// </summary>
        internal static string TopicType_Birthday {
            get {
                return ResourceManager.GetString("TopicType_Birthday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Business trip.
        /// </summary>
        internal static string TopicType_BusinessTrip {
            get {
                return ResourceManager.GetString("TopicType_BusinessTrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Custom.
        /// </summary>
        internal static string TopicType_Custom {
            get {
                return ResourceManager.GetString("TopicType_Custom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event.
        /// </summary>
        internal static string TopicType_Event {
            get {
                return ResourceManager.GetString("TopicType_Event", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Handling documents.
        /// </summary>
        internal static string TopicType_HandlingDocuments {
            get {
                return ResourceManager.GetString("TopicType_HandlingDocuments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Join date.
        /// </summary>
        internal static string TopicType_JoinDate {
            get {
                return ResourceManager.GetString("TopicType_JoinDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Leave.
        /// </summary>
        internal static string TopicType_Leave {
            get {
                return ResourceManager.GetString("TopicType_Leave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Long service.
        /// </summary>
        internal static string TopicType_LongService {
            get {
                return ResourceManager.GetString("TopicType_LongService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Meeting.
        /// </summary>
        internal static string TopicType_Meeting {
            get {
                return ResourceManager.GetString("TopicType_Meeting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not specified.
        /// </summary>
        internal static string TopicType_NonSpecified {
            get {
                return ResourceManager.GetString("TopicType_NonSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recurring.
        /// </summary>
        internal static string TopicType_Recurring {
            get {
                return ResourceManager.GetString("TopicType_Recurring", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Report.
        /// </summary>
        internal static string TopicType_Report {
            get {
                return ResourceManager.GetString("TopicType_Report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resource.
        /// </summary>
        internal static string TopicType_Resource {
            get {
                return ResourceManager.GetString("TopicType_Resource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task.
        /// </summary>
        internal static string TopicType_Task {
            get {
                return ResourceManager.GetString("TopicType_Task", resourceCulture);
            }
        }
    }
}
