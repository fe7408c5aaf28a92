using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarCommonApi.Collections;
using DataConstraint = Weldefen.CoolendarCommonApi.DataContracts.Data.DataConstraint;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region Authority
    /// <summary>
    /// What a user or group that a calendar is shared with may do in it. Create includes
    /// reading; a share with Read alone only shows the calendar's schedules.
    /// </summary>
    [Flags]
    public enum Authority
    {
        None = 0,
        Read = 1,
        Create = 2,
        ReadWrite = Read | Create
    }
    #endregion

    #region Calendar
    /// <summary>
    /// A calendar: its owner, default color and importance, and the users and groups it is
    /// shared with.
    /// </summary>
    [DataContract]
    public class Calendar : DataContractBase, IEquatable<Calendar>
    {
        public Calendar() {}

        public Calendar(bool createDefault) : base(createDefault) {}

        public Calendar(Calendar objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = -1;
            OwnerKey = -1;
            Name = null;
            Description = null;
            DefaultColorValue = DefaultDefaultColorValue;
            DefaultIsImportant = false;
            SharedUsers = EmptyArray<CalendarSharedUser>.Value;
            SharedGroups = EmptyArray<CalendarSharedGroup>.Value;
            CreateDate = DateTimeOffset.Now;
        }

        /// <summary>
        /// Opaque blue (0xFF4F81BD), the color of a calendar nobody chose one for.
        /// </summary>
        public const uint DefaultDefaultColorValue = 0xFF4F81BD;

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public int OwnerKey { get { return ownerKey; } set { SetProperty(ref ownerKey, value); } }
        private int ownerKey;

        [DataMember]
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        private string name;

        [DataMember]
        public string Description { get { return description; } set { SetProperty(ref description, value); } }
        private string description;

        /// <summary>
        /// The default color as ARGB (0xAARRGGBB).
        /// </summary>
        [DataMember]
        public uint DefaultColorValue { get { return defaultColorValue; } set { SetProperty(ref defaultColorValue, value); } }
        private uint defaultColorValue;

#if !NO_WPF
        public System.Windows.Media.Color DefaultColor
        {
            get { return ColorValue.ToColor(DefaultColorValue); }
            set { DefaultColorValue = ColorValue.FromColor(value); }
        }
#endif

        [DataMember]
        public bool DefaultIsImportant { get { return defaultIsImportant; } set { SetProperty(ref defaultIsImportant, value); } }
        private bool defaultIsImportant;

        [DataMember]
        public IList<CalendarSharedUser> SharedUsers { get { return sharedUsers; } set { SetProperty(ref sharedUsers, value); } }
        private IList<CalendarSharedUser> sharedUsers;

        [DataMember]
        public IList<CalendarSharedGroup> SharedGroups { get { return sharedGroups; } set { SetProperty(ref sharedGroups, value); } }
        private IList<CalendarSharedGroup> sharedGroups;

        [DataMember]
        public DateTimeOffset CreateDate { get { return createDate; } set { SetProperty(ref createDate, value); } }
        private DateTimeOffset createDate;

        public DateTime LocalCreateDate
        {
            get { return CreateDate.LocalDateTime; }
        }

        /// <summary>
        /// The user's own importance when the setting has one, else the calendar's default.
        /// </summary>
        public bool GetActualIsImportant(CalendarUserSetting userSetting)
        {
            if (userSetting != null && userSetting.IsImportant.HasValue)
                return userSetting.IsImportant.Value;

            return DefaultIsImportant;
        }

        public override void Normalize()
        {
            base.Normalize();

            if (String.IsNullOrWhiteSpace(Name))
                Name = null;

            if (String.IsNullOrWhiteSpace(Description))
                Description = null;

            // A user or group shared twice keeps its first entry.
            SharedUsers = SharedUsers == null
                ? EmptyArray<CalendarSharedUser>.Value
                : SharedUsers.Where(p => p != null).GroupBy(p => p.UserKey).Select(p => p.First()).ToArray();
            SharedGroups = SharedGroups == null
                ? EmptyArray<CalendarSharedGroup>.Value
                : SharedGroups.Where(p => p != null).GroupBy(p => p.GroupKey).Select(p => p.First()).ToArray();
        }

        public void Import(Calendar objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            OwnerKey = objectToImport.OwnerKey;
            Name = objectToImport.Name;
            Description = objectToImport.Description;
            DefaultColorValue = objectToImport.DefaultColorValue;
            DefaultIsImportant = objectToImport.DefaultIsImportant;
            SharedUsers = objectToImport.SharedUsers == null ? null
                : objectToImport.SharedUsers.Select(p => new CalendarSharedUser(p)).ToArray();
            SharedGroups = objectToImport.SharedGroups == null ? null
                : objectToImport.SharedGroups.Select(p => new CalendarSharedGroup(p)).ToArray();
            CreateDate = objectToImport.CreateDate;
        }

        public override int GetHashCode()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Calendar);
        }

        public bool Equals(Calendar other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                Key == other.Key &&
                OwnerKey == other.OwnerKey &&
                Name == other.Name &&
                Description == other.Description &&
                DefaultColorValue == other.DefaultColorValue &&
                DefaultIsImportant == other.DefaultIsImportant &&
                DataContractBase.Equals(SharedUsers, other.SharedUsers) &&
                DataContractBase.Equals(SharedGroups, other.SharedGroups) &&
                CreateDate == other.CreateDate;
        }

        private static readonly DataConstraint NameConstraint = new DataConstraint { Nullable = false, MaximumLength = 100 };
        private static readonly DataConstraint DescriptionConstraint = new DataConstraint { MaximumLength = 1000 };

        public static void ValidateName(string name)
        {
            NameConstraint.Validate(Resources.N_CalendarName, name);
        }

        public void ValidateName()
        {
            ValidateName(Name);
        }

        public static void ValidateDescription(string description)
        {
            DescriptionConstraint.Validate(Resources.N_CalendarDescription, description);
        }

        public void ValidateDescription()
        {
            ValidateDescription(Description);
        }

        /// <summary>
        /// Both lists must be there, and every share must at least allow reading.
        /// </summary>
        public static void ValidateShares(IList<CalendarSharedUser> sharedUsers, IList<CalendarSharedGroup> sharedGroups)
        {
            if (sharedUsers == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "SharedUsers"));
            if (sharedGroups == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "SharedGroups"));

            foreach (var sharedUser in sharedUsers)
                sharedUser.Validate();
            foreach (var sharedGroup in sharedGroups)
                sharedGroup.Validate();
        }

        /// <summary>
        /// A share must at least allow reading and hold no unknown flag.
        /// </summary>
        public static void ValidateAuthority(Authority authority)
        {
            if ((authority & Authority.Read) != Authority.Read || (authority & ~Authority.ReadWrite) != 0)
                throw new ArgumentException(String.Format(Resources.S_TheAuthorityIsNotValid, authority));
        }

        public void ValidateShares()
        {
            ValidateShares(SharedUsers, SharedGroups);
        }

        public override void Validate()
        {
            base.Validate();

            ValidateName();
            ValidateDescription();
            ValidateShares();
        }
    }
    #endregion

    #region CalendarSharedUser
    /// <summary>
    /// A user a calendar is shared with and what the user may do in it.
    /// </summary>
    [DataContract]
    public class CalendarSharedUser : DataContractBase, IEquatable<CalendarSharedUser>
    {
        public CalendarSharedUser() {}

        public CalendarSharedUser(bool createDefault) : base(createDefault) {}

        public CalendarSharedUser(CalendarSharedUser objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            UserKey = -1;
            Authority = Authority.Read;
        }

        [DataMember]
        public int UserKey { get { return userKey; } set { SetProperty(ref userKey, value); } }
        private int userKey;

        [DataMember]
        public Authority Authority { get { return authority; } set { SetProperty(ref authority, value); } }
        private Authority authority;

        public void Import(CalendarSharedUser objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            UserKey = objectToImport.UserKey;
            Authority = objectToImport.Authority;
        }

        public override int GetHashCode()
        {
            return UserKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalendarSharedUser);
        }

        public bool Equals(CalendarSharedUser other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && UserKey == other.UserKey && Authority == other.Authority;
        }

        public override void Validate()
        {
            base.Validate();

            Calendar.ValidateAuthority(Authority);
        }
    }
    #endregion

    #region CalendarSharedGroup
    /// <summary>
    /// A group a calendar is shared with (its members and those of its subgroups) and what they
    /// may do in it.
    /// </summary>
    [DataContract]
    public class CalendarSharedGroup : DataContractBase, IEquatable<CalendarSharedGroup>
    {
        public CalendarSharedGroup() {}

        public CalendarSharedGroup(bool createDefault) : base(createDefault) {}

        public CalendarSharedGroup(CalendarSharedGroup objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            GroupKey = -1;
            Authority = Authority.Read;
        }

        [DataMember]
        public int GroupKey { get { return groupKey; } set { SetProperty(ref groupKey, value); } }
        private int groupKey;

        [DataMember]
        public Authority Authority { get { return authority; } set { SetProperty(ref authority, value); } }
        private Authority authority;

        public void Import(CalendarSharedGroup objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            GroupKey = objectToImport.GroupKey;
            Authority = objectToImport.Authority;
        }

        public override int GetHashCode()
        {
            return GroupKey;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalendarSharedGroup);
        }

        public bool Equals(CalendarSharedGroup other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && GroupKey == other.GroupKey && Authority == other.Authority;
        }

        public override void Validate()
        {
            base.Validate();

            Calendar.ValidateAuthority(Authority);
        }
    }
    #endregion
    #region CalendarSearchTargets
    /// <summary>
    /// Which texts of a calendar the search words are looked for in.
    /// </summary>
    [Flags]
    public enum CalendarSearchTargets : uint
    {
        None = 0,
        Name = 1,
        Description = 2,
        All = 0xFFFFFFFF
    }
    #endregion

    #region CalendarSortTarget
    public enum CalendarSortTarget
    {
        Key = 0,
        Name = 1,
        CreateDate = 2
    }
    #endregion

    #region CalendarFilter
    /// <summary>
    /// Search for calendars: by owners and by words in the chosen texts. A null list or null
    /// words do not restrict the search.
    /// </summary>
    [DataContract]
    public class CalendarFilter : Filter, IEquatable<CalendarFilter>
    {
        public const CalendarSearchTargets DefaultSearchTargets = CalendarSearchTargets.All;

        public CalendarFilter() {}

        public CalendarFilter(bool createDefault) : base(createDefault) {}

        public CalendarFilter(CalendarFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            OwnerKeys = null;
            SearchTargets = DefaultSearchTargets;
            SearchWords = null;
        }

        [DataMember]
        public IList<int> OwnerKeys { get { return ownerKeys; } set { SetProperty(ref ownerKeys, value); } }
        private IList<int> ownerKeys;

        [DataMember]
        public CalendarSearchTargets SearchTargets { get { return searchTargets; } set { SetProperty(ref searchTargets, value); } }
        private CalendarSearchTargets searchTargets;

        [DataMember]
        public string SearchWords { get { return searchWords; } set { SetProperty(ref searchWords, value); } }
        private string searchWords;

        public override void Normalize()
        {
            base.Normalize();

            if (OwnerKeys != null)
                OwnerKeys = OwnerKeys.Distinct().ToArray();
            SearchWords = NormalizeSearchWords(SearchWords);
        }

        public void Import(CalendarFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            OwnerKeys = objectToImport.OwnerKeys == null ? null : objectToImport.OwnerKeys.ToArray();
            SearchTargets = objectToImport.SearchTargets;
            SearchWords = objectToImport.SearchWords;
        }

        public override int GetHashCode()
        {
            return (int)SearchTargets ^ (SearchWords == null ? -1 : SearchWords.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CalendarFilter);
        }

        public bool Equals(CalendarFilter other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                DataContractBase.Equals(OwnerKeys, other.OwnerKeys) &&
                SearchTargets == other.SearchTargets &&
                SearchWords == other.SearchWords;
        }

        public static void ValidateSearchTargets(CalendarSearchTargets searchTargets)
        {
            if (searchTargets == CalendarSearchTargets.None)
                throw new ArgumentException(Resources.S_SearchTargetsCanNotBeZero);
        }

        public void ValidateSearchTargets()
        {
            ValidateSearchTargets(SearchTargets);
        }

        public void ValidateSearchWords()
        {
            ValidateSearchWords(SearchWords);
        }

        public override void Validate()
        {
            base.Validate();

            ValidateSearchTargets();
            ValidateSearchWords();
        }
    }
    #endregion
}
