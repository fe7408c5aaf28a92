/*
 * Data contracts for stored files, their folders and the links that attach a file to a calendar,
 * schedule, task or folder, plus a filter for searching files. Each class uses the same pattern on
 * top of DataContractBase: properties set through SetProperty, ResetToDefaults sets start values,
 * Import copies another instance member by member, and Validate checks values. Contracts nest: a
 * FileLink holds a FileLinkKey, which holds a FileLinkTarget. Import builds fresh copies of those
 * nested objects, and Validate walks down into them. Equality compares every data member plus the
 * base, while each hash code uses only some of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Weldefen.Coolendar2Api.DataContracts.Properties;
using Weldefen.CoolendarCommonApi.DataContracts;
using DataConstraint = Weldefen.CoolendarCommonApi.DataContracts.Data.DataConstraint;

namespace Weldefen.Coolendar2Api.DataContracts
{
    #region FileInfo
    /// <summary>
    /// A file stored on the server; IsUploaded turns true once all of its bytes have arrived.
    /// </summary>
    [DataContract]
    public class FileInfo : DataContractBase, IEquatable<FileInfo>
    {
        public FileInfo() {}

        public FileInfo(bool createDefault) : base(createDefault) {}

        /// <summary>
        /// Copies every data member of objectToImport through Import, so a null argument throws
        /// ArgumentNullException.
        /// </summary>
        public FileInfo(FileInfo objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// Keys start at -1, the name at null and the size at 0. CreateDate takes the current local
        /// time and offset at the moment of the reset, so objects reset at different moments
        /// compare unequal.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = -1;
            OwnerKey = -1;
            Name = null;
            Size = 0;
            IsUploaded = false;
            CreateDate = DateTimeOffset.Now;
        }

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
        public long Size { get { return size; } set { SetProperty(ref size, value); } }
        private long size;

        [DataMember]
        public bool IsUploaded { get { return isUploaded; } set { SetProperty(ref isUploaded, value); } }
        private bool isUploaded;

        [DataMember]
        public DateTimeOffset CreateDate { get { return createDate; } set { SetProperty(ref createDate, value); } }
        private DateTimeOffset createDate;

        /// <summary>
        /// This property has no DataMember attribute, so the data contract serializer skips it. It
        /// converts CreateDate to this machine's clock: 09:00 +00:00 read on a machine at +09:00
        /// gives 18:00 with DateTimeKind.Local.
        /// </summary>
        public DateTime LocalCreateDate
        {
            get { return CreateDate.LocalDateTime; }
        }

        /// <summary>
        /// A whitespace-only name becomes null, and any other name loses its outer whitespace: "
        /// plan.txt " becomes "plan.txt", and "   " becomes null. Validate then checks that null
        /// against a constraint declared with Nullable = false.
        /// </summary>
        public override void Normalize()
        {
            base.Normalize();

            if (String.IsNullOrWhiteSpace(Name))
                Name = null;
            else
                Name = Name.Trim();
        }

        public void Import(FileInfo objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            OwnerKey = objectToImport.OwnerKey;
            Name = objectToImport.Name;
            Size = objectToImport.Size;
            IsUploaded = objectToImport.IsUploaded;
            CreateDate = objectToImport.CreateDate;
        }

        /// <summary>
        /// The hash is just Key, which Equals also compares, so equal files hash alike. Changing
        /// Key while the object is in a HashSet or is a dictionary key makes it unfindable there.
        /// </summary>
        public override int GetHashCode()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileInfo);
        }

        public bool Equals(FileInfo other)
        {
            if (other == null)
                return false;

            // Names compare ordinally and case-sensitively. DateTimeOffset equality compares
            // instants, so the same moment written with different offsets counts as equal.
            return base.Equals((DataContractBase)other) &&
                Key == other.Key &&
                OwnerKey == other.OwnerKey &&
                Name == other.Name &&
                Size == other.Size &&
                IsUploaded == other.IsUploaded &&
                CreateDate == other.CreateDate;
        }

        /// <summary>
        /// This constraint is built once and shared by every call. Path.GetInvalidFileNameChars
        /// includes the directory separator, which is how a value such as "a/b.txt" gets denied.
        /// </summary>
        private static readonly DataConstraint NameConstraint = new DataConstraint { Nullable = false, MaximumLength = 255, DeniedCharacters = Path.GetInvalidFileNameChars() };

        /// <summary>
        /// A file name without folders and without characters a file name can not hold.
        /// </summary>
        public static void ValidateName(string name)
        {
            // Resources.N_FileName is the localized field label passed along with the value.
            NameConstraint.Validate(Resources.N_FileName, name);
        }

        public void ValidateName()
        {
            ValidateName(Name);
        }

        /// <summary>
        /// Only a negative size throws; zero passes, so an empty file is valid.
        /// </summary>
        public static void ValidateSize(long size)
        {
            if (size < 0)
                throw new ArgumentException(Resources.S_FileSizeCanNotBeNegative);
        }

        public void ValidateSize()
        {
            ValidateSize(Size);
        }

        /// <summary>
        /// The base is checked first, then the name and the size. The name is checked as it stands,
        /// so call Normalize beforehand if padded names should be trimmed rather than judged.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidateName();
            ValidateSize();
        }
    }
    #endregion

    #region Folder
    /// <summary>
    /// A folder of its owner that files can be linked to.
    /// </summary>
    [DataContract]
    public class Folder : DataContractBase, IEquatable<Folder>
    {
        public Folder() {}

        public Folder(bool createDefault) : base(createDefault) {}

        public Folder(Folder objectToImport)
        {
            Import(objectToImport);
        }

        /// <summary>
        /// These are the same start values as a file's key, owner and name. Folder overrides
        /// neither Normalize nor Validate, so its name is not trimmed or checked in this class.
        /// </summary>
        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = -1;
            OwnerKey = -1;
            Name = null;
        }

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        [DataMember]
        public int OwnerKey { get { return ownerKey; } set { SetProperty(ref ownerKey, value); } }
        private int ownerKey;

        [DataMember]
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        private string name;

        public void Import(Folder objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Key = objectToImport.Key;
            OwnerKey = objectToImport.OwnerKey;
            Name = objectToImport.Name;
        }

        /// <summary>
        /// As with FileInfo, the hash is Key alone, which Equals also compares.
        /// </summary>
        public override int GetHashCode()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Folder);
        }

        public bool Equals(Folder other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && Key == other.Key && OwnerKey == other.OwnerKey && Name == other.Name;
        }
    }
    #endregion

    #region FileLinkTargetType
    /// <summary>
    /// The kind of item a file is attached to.
    /// </summary>
    public enum FileLinkTargetType
    {
        /// <summary>
        /// Unknown is 0, the value an enum field holds before anything is assigned, and
        /// ValidateType refuses it. Every member is numbered explicitly, so reordering them would
        /// not change their values.
        /// </summary>
        Unknown = 0,
        Calendar = 1,
        Schedule = 2,
        Task = 3,
        Folder = 4
    }
    #endregion

    #region FileLinkTarget
    /// <summary>
    /// The item a file is attached to: its kind and key.
    /// </summary>
    [DataContract]
    public class FileLinkTarget : DataContractBase, IEquatable<FileLinkTarget>
    {
        public FileLinkTarget() {}

        public FileLinkTarget(bool createDefault) : base(createDefault) {}

        public FileLinkTarget(FileLinkTarget objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            // Resetting to Unknown means a fresh target fails ValidateType until a real kind is
            // set.
            Type = FileLinkTargetType.Unknown;
            Key = -1;
        }

        [DataMember]
        public FileLinkTargetType Type { get { return type; } set { SetProperty(ref type, value); } }
        private FileLinkTargetType type;

        [DataMember]
        public int Key { get { return key; } set { SetProperty(ref key, value); } }
        private int key;

        public void Import(FileLinkTarget objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            Type = objectToImport.Type;
            Key = objectToImport.Key;
        }

        public override int GetHashCode()
        {
            // The type is shifted into the high bits and the key is XORed into the rest. For
            // example, Task (3) with key 5 gives 3 << 24 = 50331648, and XOR 5 gives 50331653.
            // Keys at or above 2^24 reach the type bits, so different pairs can share a hash;
            // Equals still tells them apart.
            return ((int)Type << 24) ^ Key;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileLinkTarget);
        }

        public bool Equals(FileLinkTarget other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && Type == other.Type && Key == other.Key;
        }

        /// <summary>
        /// A link needs a known kind of target.
        /// </summary>
        public static void ValidateType(FileLinkTargetType type)
        {
            // There are two checks here. Unknown is a defined member but is still refused, and a
            // cast value outside the members, such as (FileLinkTargetType)9, fails Enum.IsDefined.
            if (type == FileLinkTargetType.Unknown || !Enum.IsDefined(typeof(FileLinkTargetType), type))
                throw new ArgumentException(String.Format(Resources.S_TheFileLinkTargetTypeIsUnknown, type));
        }

        public void ValidateType()
        {
            ValidateType(Type);
        }

        /// <summary>
        /// Only the kind is checked here, after the base.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidateType();
        }
    }
    #endregion

    #region FileLinkKey
    /// <summary>
    /// The key of a file link: the file and the item it is attached to.
    /// </summary>
    [DataContract]
    public class FileLinkKey : DataContractBase, IEquatable<FileLinkKey>
    {
        public FileLinkKey() {}

        public FileLinkKey(bool createDefault) : base(createDefault) {}

        public FileLinkKey(FileLinkKey objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            FileInfoKey = -1;
            // A reset key starts with a new target rather than null. Its Type field is 0, which is
            // Unknown, so the key passes the null check in Validate but fails on the type.
            Target = new FileLinkTarget(true);
        }

        [DataMember]
        public int FileInfoKey { get { return fileInfoKey; } set { SetProperty(ref fileInfoKey, value); } }
        private int fileInfoKey;

        [DataMember]
        public FileLinkTarget Target { get { return target; } set { SetProperty(ref target, value); } }
        private FileLinkTarget target;

        public void Import(FileLinkKey objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            FileInfoKey = objectToImport.FileInfoKey;
            // The nested target is copied through its copy constructor so the two keys never share
            // one FileLinkTarget; a null target stays null.
            Target = objectToImport.Target == null ? null : new FileLinkTarget(objectToImport.Target);
        }

        public override int GetHashCode()
        {
            // The file key is XORed with the target's hash, using -1 when there is no target. For
            // file 7 with Calendar (1) key 2: 16777216 XOR 2 = 16777218, and XOR 7 gives 16777221.
            return FileInfoKey ^ (Target == null ? -1 : Target.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileLinkKey);
        }

        public bool Equals(FileLinkKey other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && FileInfoKey == other.FileInfoKey && DataContractBase.Equals(Target, other.Target);
        }

        public override void Validate()
        {
            base.Validate();

            // Without this check the next line would throw NullReferenceException. Instead, an
            // ArgumentException names the member through the "{0} can not be null." resource.
            if (Target == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "Target"));
            Target.Validate();
        }
    }
    #endregion

    #region FileLink
    /// <summary>
    /// A file attached to an item, by the user who attached it.
    /// </summary>
    [DataContract]
    public class FileLink : DataContractBase, IEquatable<FileLink>
    {
        public FileLink() {}

        public FileLink(bool createDefault) : base(createDefault) {}

        public FileLink(FileLink objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            Key = new FileLinkKey(true);
            OwnerKey = -1;
            CreateDate = DateTimeOffset.Now;
        }

        [DataMember]
        public FileLinkKey Key { get { return key; } set { SetProperty(ref key, value); } }
        private FileLinkKey key;

        [DataMember]
        public int OwnerKey { get { return ownerKey; } set { SetProperty(ref ownerKey, value); } }
        private int ownerKey;

        [DataMember]
        public DateTimeOffset CreateDate { get { return createDate; } set { SetProperty(ref createDate, value); } }
        private DateTimeOffset createDate;

        public DateTime LocalCreateDate
        {
            get { return CreateDate.LocalDateTime; }
        }

        public void Import(FileLink objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            // The key is copied through its copy constructor, which in turn copies its target, so
            // the whole nested chain is independent of the source; a null key stays null.
            Key = objectToImport.Key == null ? null : new FileLinkKey(objectToImport.Key);
            OwnerKey = objectToImport.OwnerKey;
            CreateDate = objectToImport.CreateDate;
        }

        public override int GetHashCode()
        {
            // The hash uses only the key, so links with equal keys hash alike whatever their owner
            // or date; a null key gives -1.
            return Key == null ? -1 : Key.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileLink);
        }

        public bool Equals(FileLink other)
        {
            // EqualsExceptCreateDate returns false for null, so the && stops before
            // other.CreateDate is read.
            return EqualsExceptCreateDate(other) && CreateDate == other.CreateDate;
        }

        /// <summary>
        /// The same link by the same owner, whenever it was made.
        /// </summary>
        public bool EqualsExceptCreateDate(FileLink other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) && DataContractBase.Equals(Key, other.Key) && OwnerKey == other.OwnerKey;
        }

        public override void Validate()
        {
            base.Validate();

            // Key.Validate checks its Target, which checks the kind, so this one call validates
            // the whole chain of a link.
            if (Key == null)
                throw new ArgumentException(String.Format(Resources.S_TheNameCanNotBeNull, "Key"));
            Key.Validate();
        }
    }
    #endregion

    #region FileInfoSortTarget
    public enum FileInfoSortTarget
    {
        Key = 0,
        Name = 1,
        Size = 2,
        /// <summary>
        /// When the file was written to the server (its CreateDate).
        /// </summary>
        LastWriteDateTime = 3
    }
    #endregion

    #region FileInfoFilter
    /// <summary>
    /// Search for files: by owners, upload state, whether any item links them, and words in the
    /// name; null does not restrict.
    /// </summary>
    [DataContract]
    public class FileInfoFilter : Filter, IEquatable<FileInfoFilter>
    {
        public FileInfoFilter() {}

        public FileInfoFilter(bool createDefault) : base(createDefault) {}

        public FileInfoFilter(FileInfoFilter objectToImport)
        {
            Import(objectToImport);
        }

        public override void ResetToDefaults()
        {
            base.ResetToDefaults();

            OwnerKeys = null;
            IsUploaded = null;
            IsLinked = null;
            SearchWords = null;
        }

        [DataMember]
        public IList<int> OwnerKeys { get { return ownerKeys; } set { SetProperty(ref ownerKeys, value); } }
        private IList<int> ownerKeys;

        [DataMember]
        public bool? IsUploaded { get { return isUploaded; } set { SetProperty(ref isUploaded, value); } }
        private bool? isUploaded;

        [DataMember]
        public bool? IsLinked { get { return isLinked; } set { SetProperty(ref isLinked, value); } }
        private bool? isLinked;

        [DataMember]
        public string SearchWords { get { return searchWords; } set { SetProperty(ref searchWords, value); } }
        private string searchWords;

        public override void Normalize()
        {
            base.Normalize();

            // Duplicate owner keys are dropped, so [3, 1, 3] becomes an array of two keys, 3 and
            // 1. A null list stays null.
            if (OwnerKeys != null)
                OwnerKeys = OwnerKeys.Distinct().ToArray();
            SearchWords = NormalizeSearchWords(SearchWords);
        }

        public void Import(FileInfoFilter objectToImport)
        {
            if (objectToImport == null)
                throw new ArgumentNullException("objectToImport");

            base.Import(objectToImport);

            // ToArray gives the copy its own storage. As an array it has a fixed size, so Add or
            // Remove on the list throws NotSupportedException; the same holds after Normalize.
            OwnerKeys = objectToImport.OwnerKeys == null ? null : objectToImport.OwnerKeys.ToArray();
            IsUploaded = objectToImport.IsUploaded;
            IsLinked = objectToImport.IsLinked;
            SearchWords = objectToImport.SearchWords;
        }

        public override int GetHashCode()
        {
            // Only SearchWords feeds the hash, with -1 for null. Filters that differ only in
            // owners or flags share a hash, and Equals still separates them.
            return SearchWords == null ? -1 : SearchWords.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FileInfoFilter);
        }

        public bool Equals(FileInfoFilter other)
        {
            if (other == null)
                return false;

            return base.Equals((DataContractBase)other) &&
                DataContractBase.Equals(OwnerKeys, other.OwnerKeys) &&
                IsUploaded == other.IsUploaded &&
                IsLinked == other.IsLinked &&
                SearchWords == other.SearchWords;
        }

        public void ValidateSearchWords()
        {
            ValidateSearchWords(SearchWords);
        }

        /// <summary>
        /// The search words are checked as stored. Normalize runs NormalizeSearchWords on them, so
        /// call Normalize first if the check should see that form.
        /// </summary>
        public override void Validate()
        {
            base.Validate();

            ValidateSearchWords();
        }
    }
    #endregion
}
