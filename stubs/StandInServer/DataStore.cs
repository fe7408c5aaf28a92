// Stands in for the servers' databases: the in-memory data of the stand-in server, seeded from
// its data file (StandInData.xml) at start and never written back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Weldefen.Coolendar2.WcfProxies.Coolendar2Update;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts;
using Weldefen.CoolendarPublicApi.DataContracts;

namespace Weldefen.Coolendar2.StandIn
{
    public partial class DataStore
    {
        /// <summary>
        /// Every read and write of the store holds this lock.
        /// </summary>
        public readonly object SyncRoot = new object();

        public readonly List<LogEntry> LogEntries = new List<LogEntry>();
        public readonly List<Notice> Notices = new List<Notice>();
        public readonly List<PublicCalendar> PublicCalendars = new List<PublicCalendar>();
        public readonly List<PublicSchedule> PublicSchedules = new List<PublicSchedule>();

        public string LatestVersion { get; private set; }
        public string UpdateDescription { get; private set; }
        public readonly Dictionary<Platform, string> DownloadUrls = new Dictionary<Platform, string>();

        public static DataStore Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var store = new DataStore();

            var update = root.Element("Update");
            store.LatestVersion = (string)update.Attribute("LatestVersion");
            store.UpdateDescription = ((string)update.Element("Description") ?? "").Trim();
            foreach (var download in update.Elements("Download"))
                store.DownloadUrls[ParseEnum<Platform>(download, "Platform").Value] = (string)download.Attribute("Url");

            foreach (var e in Items(root, "Notices"))
            {
                var notice = new Notice(true)
                {
                    Key = (int)e.Attribute("Key"),
                    CultureCode = (string)e.Attribute("CultureCode"),
                    StartDate = ParseDate(e, "StartDate").Value,
                    EndDate = ParseDate(e, "EndDate").Value,
                    TargetVersionRange = (string)e.Attribute("TargetVersionRange"),
                    Title = (string)e.Attribute("Title"),
                    ContentType = ParseEnum<NoticeContentType>(e, "ContentType").Value,
                    Content = e.Value,
                    IsUrgent = (bool?)e.Attribute("IsUrgent") ?? false,
                    IsInUse = (bool?)e.Attribute("IsInUse") ?? true,
                };
                store.Notices.Add(Checked(notice));
            }

            foreach (var e in Items(root, "PublicCalendars"))
            {
                var calendar = new PublicCalendar(true)
                {
                    Key = (int)e.Attribute("Key"),
                    CultureCode = (string)e.Attribute("CultureCode"),
                    Name = (string)e.Attribute("Name"),
                    Description = (string)e.Attribute("Description"),
                    IsRecommended = (bool?)e.Attribute("IsRecommended") ?? false,
                    IsAvailable = (bool?)e.Attribute("IsAvailable") ?? true,
                };
                store.PublicCalendars.Add(Checked(calendar));

                foreach (var s in e.Elements("PublicSchedule"))
                {
                    var schedule = new PublicSchedule(true)
                    {
                        Key = (int)s.Attribute("Key"),
                        Name = (string)s.Attribute("Name"),
                        Description = (string)s.Attribute("Description"),
                        StartDate = ParseDate(s, "StartDate").Value,
                        EndDate = ParseDate(s, "EndDate").Value,
                        IsAllDay = (bool?)s.Attribute("IsAllDay") ?? false,
                        IsAnniversary = (bool?)s.Attribute("IsAnniversary") ?? false,
                        IsHoliday = (bool?)s.Attribute("IsHoliday") ?? false,
                        Repeat = ParseRepeat(s),
                        PublicCalendarKeys = new[] { calendar.Key },
                    };
                    store.PublicSchedules.Add(Checked(schedule));
                }
            }

            store.LoadCore(root);
            return store;
        }

        static IEnumerable<XElement> Items(XElement root, string listName)
        {
            var list = root.Element(listName);
            return list == null ? Enumerable.Empty<XElement>() : list.Elements();
        }

        static T Checked<T>(T item) where T : DataContractBase
        {
            item.Normalize();
            item.Validate();
            return item;
        }

        static DateTimeOffset? ParseDate(XElement e, string name)
        {
            var value = (string)e.Attribute(name);
            if (value == null)
                return null;
            return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture);
        }

        static T? ParseEnum<T>(XElement e, string name) where T : struct
        {
            var value = (string)e.Attribute(name);
            if (value == null)
                return null;
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// Attributes RepeatIntervalType (Day, Week, Month, Year), RepeatInterval,
        /// RepeatIntervalSubtype, RepeatIntervalDayOfWeeks and RepeatEndDate; none without
        /// RepeatIntervalType.
        /// </summary>
        static Repeat ParseRepeat(XElement e)
        {
            var intervalType = ParseEnum<RepeatIntervalType>(e, "RepeatIntervalType");
            if (!intervalType.HasValue)
                return null;

            return new Repeat(true)
            {
                IntervalType = intervalType.Value,
                Interval = (int?)e.Attribute("RepeatInterval") ?? 1,
                IntervalSubtype = ParseEnum<RepeatIntervalSubtype>(e, "RepeatIntervalSubtype"),
                IntervalDayOfWeeks = (string)e.Attribute("RepeatIntervalDayOfWeeks"),
                EndDate = ParseDate(e, "RepeatEndDate"),
            };
        }
    }

    public enum LogEntryKind
    {
        Start,
        End,
    }

    public class LogEntry
    {
        public LogEntryKind Kind { get; set; }

        public string Identifier { get; set; }

        public DateTimeOffset ReceivedDate { get; set; }
    }
}
