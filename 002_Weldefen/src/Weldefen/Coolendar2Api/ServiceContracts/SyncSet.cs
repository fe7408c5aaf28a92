/*
 * Holds one reply of GetSyncSet: a list for each kind of synced item, plus the three configs,
 * together with a revision that a client can pass as afterRevision to GetChanges to poll for what
 * changed after this set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.ServiceContracts
{
    /// <summary>
    /// When GetSyncSet gets a list of changes, each list here holds only the items those entries
    /// named that are still in the set.
    /// </summary>
    [DataContract(Namespace = ServiceNamespaces.Coolendar2)]
    public class SyncSet
    {
        /// <summary>
        /// Revision of the change feed this set reflects.
        /// </summary>
        [DataMember]
        public long Revision { get; set; }

        [DataMember]
        public IList<Calendar> Calendars { get; set; }

        [DataMember]
        public IList<CalendarUserSetting> CalendarUserSettings { get; set; }

        [DataMember]
        public IList<Schedule> Schedules { get; set; }

        [DataMember]
        public IList<ScheduleUserSetting> ScheduleUserSettings { get; set; }

        [DataMember]
        public IList<Topic> Topics { get; set; }

        [DataMember]
        public IList<Task> Tasks { get; set; }

        /// <summary>
        /// These are the file links of the calendars, schedules, topics and tasks in this set.
        /// </summary>
        [DataMember]
        public IList<FileLink> FileLinks { get; set; }

        /// <summary>
        /// The configs are null when the changes asked for name none of them.
        /// </summary>
        [DataMember]
        public DefaultColorConfig DefaultColorConfig { get; set; }

        [DataMember]
        public DataDisplayConfig DataDisplayConfig { get; set; }

        [DataMember]
        public PublicScheduleConfig PublicScheduleConfig { get; set; }
    }
}
