using System.Collections.Generic;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.ServiceContracts
{
    [DataContract(Namespace = ServiceNamespaces.Coolendar2)]
    public class ChangeSet
    {
        /// <summary>
        /// The latest revision; the next poll asks for changes after it.
        /// </summary>
        [DataMember]
        public long Revision { get; set; }

        [DataMember]
        public IList<ChangeEntry> Changes { get; set; }
    }

    [DataContract(Namespace = ServiceNamespaces.Coolendar2)]
    public class ChangeEntry
    {
        [DataMember]
        public long Revision { get; set; }

        [DataMember]
        public ChangeTargetType TargetType { get; set; }

        /// <summary>
        /// Key of the item; for a user setting the key of its calendar or schedule; unused for
        /// file links and configs.
        /// </summary>
        [DataMember]
        public int Key { get; set; }

        [DataMember]
        public FileLinkKey FileLinkKey { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// True when the change was made through the calling session.
        /// </summary>
        [DataMember]
        public bool IsByCaller { get; set; }
    }

    [DataContract(Namespace = ServiceNamespaces.Coolendar2)]
    public enum ChangeTargetType
    {
        [EnumMember] Calendar,
        [EnumMember] CalendarUserSetting,
        [EnumMember] Schedule,
        [EnumMember] ScheduleUserSetting,
        [EnumMember] Topic,
        [EnumMember] Task,
        [EnumMember] FileLink,
        [EnumMember] FileInfo,
        [EnumMember] Folder,
        [EnumMember] User,
        [EnumMember] Group,
        [EnumMember] DefaultColorConfig,
        [EnumMember] DataDisplayConfig,
        [EnumMember] PublicScheduleConfig,
    }
}
