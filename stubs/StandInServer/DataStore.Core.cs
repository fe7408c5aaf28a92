// Stands in for the Coolendar2 server's database: users, groups, calendars, schedules, topics,
// tasks, user settings, configs, files, sessions and the change feed, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.Coolendar2Api.ServiceContracts;

namespace Weldefen.Coolendar2.StandIn
{
    public partial class DataStore
    {
        public CoreMetadata Metadata { get; private set; }

        public readonly List<User> Users = new List<User>();
        public readonly Dictionary<int, string> Passwords = new Dictionary<int, string>();
        public readonly List<Standing> Standings = new List<Standing>();
        public readonly List<Group> Groups = new List<Group>();
        public readonly List<Rank> Ranks = new List<Rank>();
        public readonly Dictionary<int, int> RankParentKeys = new Dictionary<int, int>();

        public readonly List<Calendar> Calendars = new List<Calendar>();
        public readonly List<Schedule> Schedules = new List<Schedule>();
        public readonly List<Topic> Topics = new List<Topic>();
        public readonly List<Task> Tasks = new List<Task>();

        /// <summary>
        /// Keyed by (user key, calendar key) and (user key, schedule key).
        /// </summary>
        public readonly Dictionary<Tuple<int, int>, CalendarUserSetting> CalendarUserSettings = new Dictionary<Tuple<int, int>, CalendarUserSetting>();
        public readonly Dictionary<Tuple<int, int>, ScheduleUserSetting> ScheduleUserSettings = new Dictionary<Tuple<int, int>, ScheduleUserSetting>();

        /// <summary>
        /// Per user key.
        /// </summary>
        public readonly Dictionary<int, DefaultColorConfig> DefaultColorConfigs = new Dictionary<int, DefaultColorConfig>();
        public readonly Dictionary<int, DataDisplayConfig> DataDisplayConfigs = new Dictionary<int, DataDisplayConfig>();
        public readonly Dictionary<int, PublicScheduleConfig> PublicScheduleConfigs = new Dictionary<int, PublicScheduleConfig>();

        public readonly List<FileInfo> FileInfos = new List<FileInfo>();
        public readonly Dictionary<int, byte[]> FileContents = new Dictionary<int, byte[]>();
        public readonly List<Folder> Folders = new List<Folder>();
        public readonly List<FileLink> FileLinks = new List<FileLink>();

        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, int> Tickets = new Dictionary<string, int>();

        public long Revision { get; private set; }
        public readonly List<Change> Changes = new List<Change>();

        int lastKey = 1000;

        /// <summary>
        /// A key no item has: one sequence for every kind, above the data file's keys.
        /// </summary>
        public int NewKey()
        {
            return ++this.lastKey;
        }

        /// <summary>
        /// Logs a write in the change feed. <paramref name="userKey" /> names the only user the
        /// change concerns (user settings and configs); null concerns everyone.
        /// </summary>
        public void AddChange(Session session, ChangeTargetType targetType, int key, FileLinkKey fileLinkKey, bool isDeleted, int? userKey = null)
        {
            this.Revision++;
            var entry = new ChangeEntry()
            {
                Revision = this.Revision,
                TargetType = targetType,
                Key = key,
                FileLinkKey = fileLinkKey,
                IsDeleted = isDeleted,
            };
            this.Changes.Add(new Change() { Entry = entry, SessionKey = session.Key, UserKey = userKey });
        }

        /// <summary>
        /// The groups the user stands in and all their ancestors.
        /// </summary>
        public ISet<int> GroupKeysOf(int userKey)
        {
            var keys = new HashSet<int>();
            foreach (var standing in this.Standings.Where(p => p.UserKey == userKey))
                foreach (var group in this.GroupPathOf(standing.GroupKey))
                    keys.Add(group.Key);
            return keys;
        }

        /// <summary>
        /// The group and its ancestors, root first.
        /// </summary>
        public IList<Group> GroupPathOf(int groupKey)
        {
            var path = new List<Group>();
            var group = this.Groups.FirstOrDefault(p => p.Key == groupKey);
            while (group != null && !path.Contains(group))
            {
                path.Insert(0, group);
                group = group.ParentKey.HasValue ? this.Groups.FirstOrDefault(p => p.Key == group.ParentKey.Value) : null;
            }
            return path;
        }

        public IList<Rank> RankPathOf(int rankKey)
        {
            var path = new List<Rank>();
            var rank = this.Ranks.FirstOrDefault(p => p.Key == rankKey);
            while (rank != null && !path.Contains(rank))
            {
                path.Insert(0, rank);
                int parentKey;
                rank = this.RankParentKeys.TryGetValue(rank.Key, out parentKey) ? this.Ranks.FirstOrDefault(p => p.Key == parentKey) : null;
            }
            return path;
        }

        void LoadCore(XElement root)
        {
            var metadata = root.Element("CoreMetadata");
            this.Metadata = new CoreMetadata(true);
            if (metadata != null)
            {
                this.Metadata.Version = (string)metadata.Attribute("Version") ?? this.Metadata.Version;
                this.Metadata.MaxReceivedFileSize = (long?)metadata.Attribute("MaxReceivedFileSize") ?? this.Metadata.MaxReceivedFileSize;
                this.Metadata.MaxItemAttachedFileCount = (int?)metadata.Attribute("MaxItemAttachedFileCount") ?? this.Metadata.MaxItemAttachedFileCount;
                this.Metadata.IsCalendarAttachedFileSupported = (bool?)metadata.Attribute("IsCalendarAttachedFileSupported") ?? false;
                this.Metadata.IsScheduleAttachedFileSupported = (bool?)metadata.Attribute("IsScheduleAttachedFileSupported") ?? false;
                this.Metadata.IsTaskAttachedFileSupported = (bool?)metadata.Attribute("IsTaskAttachedFileSupported") ?? false;
            }

            foreach (var e in Items(root, "Ranks"))
            {
                this.Ranks.Add(Checked(new Rank(true) { Key = (int)e.Attribute("Key"), Name = (string)e.Attribute("Name") }));
                if (e.Attribute("ParentKey") != null)
                    this.RankParentKeys[(int)e.Attribute("Key")] = (int)e.Attribute("ParentKey");
            }

            foreach (var e in Items(root, "Groups"))
            {
                this.Groups.Add(Checked(new Group(true)
                {
                    Key = (int)e.Attribute("Key"),
                    Name = (string)e.Attribute("Name"),
                    Description = (string)e.Attribute("Description"),
                    ParentKey = (int?)e.Attribute("ParentKey"),
                    Priority = (int?)e.Attribute("Priority") ?? 0,
                }));
            }

            foreach (var e in Items(root, "Users"))
            {
                var user = Checked(new User(true)
                {
                    Key = (int)e.Attribute("Key"),
                    Id = (string)e.Attribute("Id"),
                    Name = (string)e.Attribute("Name"),
                    Description = (string)e.Attribute("Description"),
                    IsAdmin = (bool?)e.Attribute("IsAdmin") ?? false,
                    IsAvailable = (bool?)e.Attribute("IsAvailable") ?? true,
                    IsMan = (bool?)e.Attribute("IsMan"),
                });
                this.Users.Add(user);
                this.Passwords[user.Key] = (string)e.Attribute("Password") ?? "";
                foreach (var s in e.Elements("Standing"))
                {
                    this.Standings.Add(new Standing()
                    {
                        UserKey = user.Key,
                        GroupKey = (int)s.Attribute("GroupKey"),
                        RankKey = (int?)s.Attribute("RankKey"),
                        Priority = (int?)s.Attribute("Priority") ?? 0,
                    });
                }
            }

            foreach (var e in Items(root, "Calendars"))
            {
                this.Calendars.Add(Checked(new Calendar(true)
                {
                    Key = (int)e.Attribute("Key"),
                    Name = (string)e.Attribute("Name"),
                    Description = (string)e.Attribute("Description"),
                    OwnerKey = (int)e.Attribute("OwnerKey"),
                    DefaultColorValue = ParseColor(e, "DefaultColor") ?? Calendar.DefaultDefaultColorValue,
                    SharedUsers = e.Elements("SharedUser").Select(s => new CalendarSharedUser(true)
                    {
                        UserKey = (int)s.Attribute("UserKey"),
                        Authority = ParseEnum<Authority>(s, "Authority") ?? Authority.Read,
                    }).ToArray(),
                    SharedGroups = e.Elements("SharedGroup").Select(s => new CalendarSharedGroup(true)
                    {
                        GroupKey = (int)s.Attribute("GroupKey"),
                        Authority = ParseEnum<Authority>(s, "Authority") ?? Authority.Read,
                    }).ToArray(),
                }));
            }

            foreach (var e in Items(root, "Schedules"))
            {
                var schedule = new Schedule(true)
                {
                    OwnerKey = (int)e.Attribute("OwnerKey"),
                    CalendarKeys = ParseKeys(e, "CalendarKeys"),
                    SharedUserKeys = ParseKeys(e, "SharedUserKeys"),
                    SharedGroupKeys = ParseKeys(e, "SharedGroupKeys"),
                };
                this.Schedules.Add(Checked(ReadRepeatableItem(e, schedule)));
            }

            foreach (var e in Items(root, "Topics"))
            {
                var topic = new Topic(true)
                {
                    Type = ParseEnum<TopicType>(e, "Type") ?? TopicType.NonSpecified,
                    UserKeys = ParseKeys(e, "UserKeys"),
                };
                this.Topics.Add(Checked(ReadRepeatableItem(e, topic)));
            }

            foreach (var e in Items(root, "Tasks"))
            {
                this.Tasks.Add(Checked(new Task(true)
                {
                    Key = (int)e.Attribute("Key"),
                    OwnerKey = (int)e.Attribute("OwnerKey"),
                    Content = (string)e.Attribute("Content"),
                    DueDate = ParseDate(e, "DueDate"),
                    IsImportant = (bool?)e.Attribute("IsImportant") ?? false,
                    IsCompleted = (bool?)e.Attribute("IsCompleted") ?? false,
                    ColorValue = ParseColor(e, "Color"),
                }));
            }
        }

        static T ReadRepeatableItem<T>(XElement e, T item) where T : RepeatableItem
        {
            item.Key = (int)e.Attribute("Key");
            item.Name = (string)e.Attribute("Name");
            item.Description = (string)e.Attribute("Description");
            item.StartDate = ParseDate(e, "StartDate").Value;
            item.EndDate = ParseDate(e, "EndDate").Value;
            item.IsAllDay = (bool?)e.Attribute("IsAllDay") ?? false;
            item.IsAnniversary = (bool?)e.Attribute("IsAnniversary") ?? false;
            item.IsHoliday = (bool?)e.Attribute("IsHoliday") ?? false;
            item.Repeat = ParseRepeat(e);
            return item;
        }

        static int[] ParseKeys(XElement e, string name)
        {
            var value = (string)e.Attribute(name);
            if (string.IsNullOrWhiteSpace(value))
                return new int[0];
            return value.Split(',').Select(p => int.Parse(p.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// ARGB in hex, e.g. FF4F81BD.
        /// </summary>
        static uint? ParseColor(XElement e, string name)
        {
            var value = (string)e.Attribute(name);
            if (value == null)
                return null;
            return uint.Parse(value.TrimStart('#'), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A user's place in a group, with the rank held there.
    /// </summary>
    public class Standing
    {
        public int UserKey { get; set; }

        public int GroupKey { get; set; }

        public int? RankKey { get; set; }

        public int Priority { get; set; }
    }

    public class Session
    {
        public string Key { get; set; }

        public int UserKey { get; set; }
    }

    public class Change
    {
        public ChangeEntry Entry { get; set; }

        /// <summary>
        /// The session the change was made through.
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// The only user the change concerns; null for everyone.
        /// </summary>
        public int? UserKey { get; set; }
    }
}
