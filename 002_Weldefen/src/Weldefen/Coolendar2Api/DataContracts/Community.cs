/*
 * Holds the contracts that describe the community: users and groups with their shared key, name
 * and description base, group paths, ranks, a user's standings, and the filters used to search
 * users and groups. Every type follows one pattern: ResetToDefaults sets starting values, each
 * property stores through SetProperty, Import copies another instance member by member, and Equals
 * compares every data member while GetHashCode uses one key-like value. Import builds new arrays
 * of new contract objects for nested lists, so a copy shares no list or nested contract with its
 * source. The filters add Normalize and Validate on top of the base Filter.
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
    #region CommunityItem
    /// <summary>
    /// A member of the community: a <see cref="User" /> or a <see cref="Group" />.
    /// </summary>
    [DataContract]
    [KnownType(typeof(User))]
    [KnownType(typeof(Group))]
    public abstract class CommunityItem : DataContractBase
    {
        /// <summary>
        /// Protected because the class is abstract; a User or Group is built through its own
        /// constructors, which pass the flag on to these.
        /// </summary>
        protected CommunityItem() {}

        protected CommunityItem(bool createDefault) : base(createDefault) {}

        /// <summary>
        /// Key starts at -1, like the key fields of every other contract in this file. Each
        /// subclass calls this first and only then resets its own members.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = -1;
            Name = null;
            Description = null;
        }

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        private string name;

        [DataMember]
        public string Description { get { return description; } set { SetProperty(ref description, value); } }
        private string description;

        /// <summary>
        /// Copies only the three shared members and whatever the base copies. User.Import and
        /// Group.Import reach this through base.Import before copying their own members.
        /// </summary>
        public void Import(CommunityItem objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            Name = objectToImport.Name;
            Description = objectToImport.Description;
        }

        /// <summary>
        /// This overload does not override Equals(object), and the class does not implement
        /// IEquatable; the subclasses reach it by casting to CommunityItem. The strings are
        /// compared by value with ==, so two null names count as equal.
        /// </summary>
        public bool Equals(CommunityItem other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && Key == other.Key && Name == other.Name && Description == other.Description;
        }

        /// <summary>
        /// Items that are equal share a Key, so hashing on Key alone stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Key;
        }
    }
    #endregion

    #region User
    /// <summary>
    /// A user: the sign-in id, the display name, and whether the user administers the server,
    /// can still sign in, and is a man (null: not told).
    /// </summary>
    [DataContract]
    public class User : CommunityItem, IEquatable<User>
    {
        public User() {}

        public User(bool createDefault) : base(createDefault) {}

        /// <summary>
        /// Import throws ArgumentNullException, so passing null to this copy constructor fails
        /// instead of yielding an empty user.
        /// </summary>
        public User(User objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// IsAvailable starts true, so a reset user can still sign in; IsMan starts null, meaning
        /// not told.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Id = null;
            IsAdmin = false;
            IsAvailable = true;
            IsMan = null;
        }

        [DataMember]
        public string Id { get { return id; } set { SetProperty(ref id, value); } }
        private string id;

        [DataMember]
        public bool IsAdmin { get { return isAdmin; } set { SetProperty(ref isAdmin, value); } }
        private bool isAdmin;

        [DataMember]
        public bool IsAvailable { get { return isAvailable; } set { SetProperty(ref isAvailable, value); } }
        private bool isAvailable;

        /// <summary>
        /// Three states: true, false, or null when the user has not said.
        /// </summary>
        [DataMember]
        public bool? IsMan { get { return isMan; } set { SetProperty(ref isMan, value); } }
        private bool? isMan;

        /// <summary>
        /// The base call first copies Key, Name and Description; then the user's own four members
        /// follow.
        /// </summary>
        public void Import(User objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Id = objectToImport.Id;
            IsAdmin = objectToImport.IsAdmin;
            IsAvailable = objectToImport.IsAvailable;
            IsMan = objectToImport.IsMan;
        }

        /// <summary>
        /// The as cast gives null for anything that is not a User, including a Group with the same
        /// key, and Equals(User) then returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as User);
        }

        public bool Equals(User other)
        {
            if (other == null)
                return false;

            // The cast selects the CommunityItem overload, which compares the base members, Key,
            // Name and Description, before the user's own members are checked.
            return base.Equals((CommunityItem)other) &&
                Id == other.Id &&
                IsAdmin == other.IsAdmin &&
                IsAvailable == other.IsAvailable &&
                IsMan == other.IsMan;
        }

        /// <summary>
        /// Repeats the base hash so it stays paired with the Equals override in this class.
        /// </summary>
        public override int GetHashCode()
        {
            return Key;
        }
    }
    #endregion

    #region Group
    /// <summary>
    /// A group of users under its parent (null: a top group); a higher priority is listed first.
    /// The key -1 stands for all users.
    /// </summary>
    [DataContract]
    public class Group : CommunityItem, IEquatable<Group>
    {
        public Group() {}

        public Group(bool createDefault) : base(createDefault) {}

        public Group(Group objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// A reset group has a null ParentKey, which makes it a top group, and priority 0.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            ParentKey = null;
            Priority = 0;
        }

        [DataMember]
        public int? ParentKey { get { return parentKey; } set { SetProperty(ref parentKey, value); } }
        private int? parentKey;

        /// <summary>
        /// Groups with a higher value are listed before those with a lower one.
        /// </summary>
        [DataMember]
        public int Priority { get { return priority; } set { SetProperty(ref priority, value); } }
        private int priority;

        public void Import(Group objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            ParentKey = objectToImport.ParentKey;
            Priority = objectToImport.Priority;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Group);
        }

        public bool Equals(Group other)
        {
            if (other == null)
                return false;

            // ParentKey is compared as a nullable: null equals null, while null against any key,
            // such as 5, is unequal.
            return base.Equals((CommunityItem)other) && ParentKey == other.ParentKey && Priority == other.Priority;
        }

        public override int GetHashCode()
        {
            return Key;
        }
    }
    #endregion

    #region GroupPath
    /// <summary>
    /// A group and the groups above it, from the top group down to the group itself.
    /// </summary>
    [DataContract]
    public class GroupPath : DataContractBase, IEquatable<GroupPath>
    {
        public GroupPath() {}

        public GroupPath(bool createDefault) : base(createDefault) {}

        public GroupPath(GroupPath objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // Groups starts as an empty array, not null, so a reset path can be enumerated without
            // a null check.
            GroupKey = -1;
            Groups = EmptyArray<Group>.Value;
        }

        [DataMember]
        public int GroupKey { get { return groupKey; } set { SetProperty(ref groupKey, value); } }
        private int groupKey;

        /// <summary>
        /// Ordered from the top group down to the group named by GroupKey itself.
        /// </summary>
        [DataMember]
        public IList<Group> Groups { get { return groups; } set { SetProperty(ref groups, value); } }
        private IList<Group> groups;

        public void Import(GroupPath objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            GroupKey = objectToImport.GroupKey;
            // Each group is copied through the Group copy constructor, so changing the copy's
            // groups leaves the source untouched; a null list stays null instead of becoming
            // empty.
            Groups = objectToImport.Groups == null ? null : objectToImport.Groups.Select(p => new Group(p)).ToArray();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GroupPath);
        }

        public bool Equals(GroupPath other)
        {
            if (other == null)
                return false;

            // The two group lists are compared through the base's static Equals helper rather than
            // by reference.
            return base.Equals((DataContractBase)other) && GroupKey == other.GroupKey && DataContractBase.Equals(Groups, other.Groups);
        }

        public override int GetHashCode()
        {
            return GroupKey;
        }
    }
    #endregion

    #region Rank
    /// <summary>
    /// A rank (position) a user holds in a group.
    /// </summary>
    [DataContract]
    public class Rank : DataContractBase, IEquatable<Rank>
    {
        public Rank() {}

        public Rank(bool createDefault) : base(createDefault) {}

        public Rank(Rank objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// A reset rank has key -1 and no name.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = -1;
            Name = null;
        }

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        private string name;

        public void Import(Rank objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            Name = objectToImport.Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Rank);
        }

        public bool Equals(Rank other)
        {
            if (other == null)
                return false;

            // Key and Name must both match; two ranks with one key and different names are unequal
            // though they hash alike.
            return base.Equals((DataContractBase)other) && Key == other.Key && Name == other.Name;
        }

        public override int GetHashCode()
        {
            return Key;
        }
    }
    #endregion

    #region ExpandedStanding
    /// <summary>
    /// One standing of a user: the path of the group the user is in (top group first), the path
    /// of the rank held there (null: none) and the standing's priority.
    /// </summary>
    [DataContract]
    public class ExpandedStanding : DataContractBase, IEquatable<ExpandedStanding>
    {
        public ExpandedStanding() {}

        public ExpandedStanding(bool createDefault) : base(createDefault) {}

        public ExpandedStanding(ExpandedStanding objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // GroupPath starts empty, but RankPath starts null, because null is what marks a
            // standing with no rank.
            GroupPath = EmptyArray<Group>.Value;
            RankPath = null;
            Priority = 0;
        }

        [DataMember]
        public IList<Group> GroupPath { get { return groupPath; } set { SetProperty(ref groupPath, value); } }
        private IList<Group> groupPath;

        [DataMember]
        public IList<Rank> RankPath { get { return rankPath; } set { SetProperty(ref rankPath, value); } }
        private IList<Rank> rankPath;

        [DataMember]
        public int Priority { get { return priority; } set { SetProperty(ref priority, value); } }
        private int priority;

        public void Import(ExpandedStanding objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            // A null RankPath stays null rather than turning into an empty array, which keeps the
            // no-rank meaning; the groups and ranks are copied into new objects.
            GroupPath = objectToImport.GroupPath == null ? null : objectToImport.GroupPath.Select(p => new Group(p)).ToArray();
            RankPath = objectToImport.RankPath == null ? null : objectToImport.RankPath.Select(p => new Rank(p)).ToArray();
            Priority = objectToImport.Priority;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ExpandedStanding);
        }

        public bool Equals(ExpandedStanding other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                DataContractBase.Equals(GroupPath, other.GroupPath) &&
                DataContractBase.Equals(RankPath, other.RankPath) &&
                Priority == other.Priority;
        }

        /// <summary>
        /// Equal standings always have equal priorities, so hashing on Priority stays consistent
        /// with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return Priority;
        }
    }
    #endregion

    #region UserExpandedStanding
    /// <summary>
    /// All standings of a user.
    /// </summary>
    [DataContract]
    public class UserExpandedStanding : DataContractBase, IEquatable<UserExpandedStanding>
    {
        public UserExpandedStanding() {}

        public UserExpandedStanding(bool createDefault) : base(createDefault) {}

        public UserExpandedStanding(UserExpandedStanding objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // A reset holds key -1 and an empty, non-null list of standings.
            UserKey = -1;
            Standings = EmptyArray<ExpandedStanding>.Value;
        }

        [DataMember]
        public int UserKey { get { return userKey; } set { SetProperty(ref userKey, value); } }
        private int userKey;

        [DataMember]
        public IList<ExpandedStanding> Standings { get { return standings; } set { SetProperty(ref standings, value); } }
        private IList<ExpandedStanding> standings;

        public void Import(UserExpandedStanding objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            UserKey = objectToImport.UserKey;
            // Each standing is copied through the ExpandedStanding copy constructor, which copies
            // its groups and ranks in turn, so the whole tree is new.
            Standings = objectToImport.Standings == null ? null : objectToImport.Standings.Select(p => new ExpandedStanding(p)).ToArray();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserExpandedStanding);
        }

        public bool Equals(UserExpandedStanding other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && UserKey == other.UserKey && DataContractBase.Equals(Standings, other.Standings);
        }

        public override int GetHashCode()
        {
            return UserKey;
        }
    }
    #endregion

    #region UserSearchTargets
    /// <summary>
    /// Which texts of a user the search words are looked for in: the name, the sign-in id (login name)
    /// and the description.
    /// </summary>
    [Flags]
    public enum UserSearchTargets : uint
    {
        /// <summary>
        /// The targets are single bits, so they combine: Name | Description gives 5, and only None
        /// (0) names no text at all.
        /// </summary>
        None = 0,
        Name = 1,
        LoginName = 2,
        Description = 4,
        /// <summary>
        /// All sets every bit of the 32, not just the three defined ones.
        /// </summary>
        All = 0xFFFFFFFF
    }
    #endregion

    #region UserSortTarget
    public enum UserSortTarget
    {
        Key = 0,
        Name = 1,
        Id = 2
    }
    #endregion

    #region UserFilter
    /// <summary>
    /// Search for users by words in the chosen texts; null words find every user.
    /// </summary>
    [DataContract]
    public class UserFilter : Filter, IEquatable<UserFilter>
    {
        /// <summary>
        /// By default the words are looked for in every text.
        /// </summary>
        public const UserSearchTargets DefaultSearchTargets = UserSearchTargets.All;

        public UserFilter() {}

        public UserFilter(bool createDefault) : base(createDefault) {}

        public UserFilter(UserFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // A reset filter searches all texts and has no words, so it restricts nothing.
            SearchTargets = DefaultSearchTargets;
            SearchWords = null;
        }

        [DataMember]
        public UserSearchTargets SearchTargets { get { return searchTargets; } set { SetProperty(ref searchTargets, value); } }
        private UserSearchTargets searchTargets;

        [DataMember]
        public string SearchWords { get { return searchWords; } set { SetProperty(ref searchWords, value); } }
        private string searchWords;

        public override void Normalize()
        {
            base.Normalize();

            // The words are cleaned up through the base Filter's helper before they are compared
            // or validated.
            SearchWords = NormalizeSearchWords(SearchWords);
        }

        public void Import(UserFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            SearchTargets = objectToImport.SearchTargets;
            SearchWords = objectToImport.SearchWords;
        }

        /// <summary>
        /// The targets are cast to int and XORed with the words' hash, with -1 standing in for null
        /// words. For All with null words: 0xFFFFFFFF becomes -1, and -1 ^ -1 gives 0; for Name
        /// with null words, 1 ^ -1 gives -2. Equal filters always agree on both values, so the hash
        /// matches Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)SearchTargets ^ (SearchWords == null ? -1 : SearchWords.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UserFilter);
        }

        public bool Equals(UserFilter other)
        {
            if (other == null)
                return false;

            // The words are compared by value, so a filter compares equal to its normalized form
            // only when normalizing changed nothing.
            return base.Equals((DataContractBase)other) && SearchTargets == other.SearchTargets && SearchWords == other.SearchWords;
        }

        /// <summary>
        /// Only None is rejected; any nonzero value passes, including bits outside the defined
        /// flags such as 8.
        /// </summary>
        public static void ValidateSearchTargets(UserSearchTargets searchTargets)
        {
            if (searchTargets == UserSearchTargets.None)
                throw new ArgumentException(Resources.S_SearchTargetsCanNotBeZero);
        }

        public void ValidateSearchTargets()
        {
            ValidateSearchTargets(SearchTargets);
        }

        /// <summary>
        /// Defers to the static check of the same name on the base Filter.
        /// </summary>
        public void ValidateSearchWords()
        {
            ValidateSearchWords(SearchWords);
        }

        /// <summary>
        /// The base checks run first, then the targets, then the words; the first failure throws,
        /// so the later checks do not run.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidateSearchTargets();
            ValidateSearchWords();
        }
    }
    #endregion

    #region GroupSortTarget
    public enum GroupSortTarget
    {
        Key = 0,
        Name = 1,
        Priority = 2
    }
    #endregion

    #region GroupFilter
    /// <summary>
    /// Search for the groups directly under a parent group; the top groups are those under the
    /// all-users group -1 (or null).
    /// </summary>
    [DataContract]
    public class GroupFilter : Filter, IEquatable<GroupFilter>
    {
        public GroupFilter() {}

        public GroupFilter(bool createDefault) : base(createDefault) {}

        public GroupFilter(GroupFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // A reset filter has a null parent and so asks for the top groups.
            ParentKey = null;
        }

        /// <summary>
        /// Names the group whose direct children are searched; null or -1 selects the top groups.
        /// </summary>
        [DataMember]
        public int? ParentKey { get { return parentKey; } set { SetProperty(ref parentKey, value); } }
        private int? parentKey;

        public void Import(GroupFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            ParentKey = objectToImport.ParentKey;
        }

        public override int GetHashCode()
        {
            // Null hashes as -1, the same as key -1, yet Equals still tells null and -1 apart.
            return ParentKey ?? -1;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GroupFilter);
        }

        public bool Equals(GroupFilter other)
        {
            if (other == null)
                return false;

            // ParentKey is compared as a nullable, so a filter with null and one with -1 are
            // unequal even though both select the top groups.
            return base.Equals((DataContractBase)other) && ParentKey == other.ParentKey;
        }
    }
    #endregion
}
