/*
 * Exposes one file attached to a target as bindable properties, built from a FileInfo contract and
 * a FileLink contract. Existing attachments pass both contracts straight to Apply. New ones go
 * through InitializeForNew, which creates a FileInfo from a name and size and a stub FileLink,
 * marking unassigned keys with -1. Apply copies contract fields into notifying properties and
 * turns that marker back into null keys.
 */
using System;
using System.Linq.Expressions;
using ApiObjects = Weldefen.Coolendar2Api.DataContracts;
using System.ComponentModel;

namespace Weldefen.Coolendar2.ViewModels
{
    public class FileLinkViewModel : ViewModel
    {
        #region Constants
        /// <summary>
        /// Stands in for keys the server has not assigned yet; because Apply maps it back to null,
        /// a real key of -1 would also read as null.
        /// </summary>
        private const Int32 NewKeyForFileInfoNFileLink = -1;
        #endregion


        #region Constructors

        protected FileLinkViewModel() : base() { }

        /// <summary>
        /// 새로운 첨부 파일을 만드는 ViewModel을 생성합니다. 아직 서버에 파일이 업로드되지 못한 상태이며, 업로드 준비가 된 상태로 표시됩니다.
        /// </summary>
        /// <param name="fileInfo">첨부 파일 정보</param>
        /// <param name="targetType">첨부 파일의 대상 종류</param>
        /// <param name="targetKey">첨부 파일의 대상 키</param>
        /// <param name="ownerKey">첨부 파일의 소유자</param>
        public FileLinkViewModel(ApiObjects.FileInfo fileInfo, ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey)
            : this()
        {
            // These constructors call virtual methods, so a derived override runs before the
            // derived constructor body.
            InitializeForNew(fileInfo, targetType, targetKey, ownerKey);
        }
        public FileLinkViewModel(ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey, String name, Int64 size) 
            : this()
        {
            InitializeForNew(targetType, targetKey, ownerKey, name, size);
        }
        public FileLinkViewModel(ApiObjects.FileInfo fileInfo, ApiObjects.FileLink fileLink)
            : this()
        {
            Apply(fileInfo);
            // The order matters, because Apply(fileLink) formats Description from Size, which only
            // Apply(fileInfo) sets.
            Apply(fileLink);
        }
        #endregion


        #region Initializing methods

        /// <summary>
        /// The stub link reuses the FileInfo's key and CreateDate, and a null targetKey becomes -1.
        /// For example, fileInfo.Key 57 with targetKey null ends as FileInfoKey 57 and TargetKey
        /// null.
        /// </summary>
        protected virtual void InitializeForNew(ApiObjects.FileInfo fileInfo, ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey)
        {
            /// Validate

            if (fileInfo == null) { throw new ArgumentNullException("fileInfo"); }


            /// Make a new stub link entity

            var newFileLink = new ApiObjects.FileLink(true) // with computed properties
            {
                Key = new ApiObjects.FileLinkKey(true) // with computed properties
                {
                    FileInfoKey = fileInfo.Key,
                    Target = new ApiObjects.FileLinkTarget(true) // with computed properties
                    {
                        Type = targetType,
                        Key = targetKey ?? NewKeyForFileInfoNFileLink
                    },
                },
                OwnerKey = ownerKey,
                CreateDate = fileInfo.CreateDate
            };


            /// Initializes by a fileInfo and a fileLink
            Apply(fileInfo);
            Apply(newFileLink);
        }

        /// <summary>
        /// A size of zero is accepted. The created FileInfo has key -1, IsUploaded false and
        /// CreateDate set to local time now, so after Apply FileInfoKey is null.
        /// </summary>
        protected virtual void InitializeForNew(ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey, String name, Int64 size)
        {
            /// Validate
            if (name == null) { throw new ArgumentNullException("name"); }
            if (size < 0) { throw new ArgumentException("The size can not be less than zero."); }

            /// Make a new FileInfo
            var newFileInfo = new ApiObjects.FileInfo(true) // with computed properties
            {
                Key = NewKeyForFileInfoNFileLink,
                OwnerKey = ownerKey,
                Name = name,
                Size = size, // It may very large!!
                IsUploaded = false,
                CreateDate = DateTime.Now
            };

            // Goes through the virtual overload, so derived overrides of it also run on this path.
            InitializeForNew(newFileInfo, targetType, targetKey, ownerKey);
        }
        #endregion



        /// <summary>
        /// Refreshes Name, Size and IsUploaded from the contract; Description is recomputed only by
        /// Apply(FileLink).
        /// </summary>
        public virtual void Apply(ApiObjects.FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                throw new ArgumentNullException(nameof(fileInfo));
            }
            this.FileInfo = fileInfo;
            this.Name = fileInfo.Name;
            this.Size = fileInfo.Size;
            this.IsUploaded = fileInfo.IsUploaded;
            return;
        }
        /// <summary>
        /// Reads fileLink.Key.Target directly, so a link missing Key or Target fails with
        /// NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public virtual void Apply(ApiObjects.FileLink fileLink)
        {
            if (fileLink == null)
            {
                throw new ArgumentNullException(nameof(fileLink));
            }
            this.FileLink = fileLink;
            this.TargetType = fileLink.Key.Target.Type;
            // A target key of 12 stays 12, while the -1 marker becomes null.
            this.TargetKey = (fileLink.Key.Target.Key == NewKeyForFileInfoNFileLink ? (Int32?)null : fileLink.Key.Target.Key);
            this.FileInfoKey = (fileLink.Key.FileInfoKey == NewKeyForFileInfoNFileLink ? (Int32?)null : fileLink.Key.FileInfoKey);
            this.OwnerKey = fileLink.OwnerKey;
            // Formats the size already stored by Apply(FileInfo) with the "#.#" pattern.
            this.Description = Extensions.ToReadableFileSize(this.Size, "#.#");
            // Takes the date from the link's LocalCreateDate, not from the FileInfo.
            this.CreateDate = fileLink.LocalCreateDate;
            return;
        }

        #region Properties

        /// <summary>
        /// 첨부 파일 정보
        /// </summary>
        public ApiObjects.FileInfo FileInfo { get; private set; }

        /// <summary>
        /// Like FileInfo, this is set only through Apply as a plain auto-property, not through
        /// SetProperty.
        /// </summary>
        public ApiObjects.FileLink FileLink { get; private set; }

        private ApiObjects.FileLinkTargetType targetType;
        public ApiObjects.FileLinkTargetType TargetType
        {
            get { return targetType; }
            private set { SetProperty(ref targetType, value, "TargetType"); }
        }


        private Int32? targetKey;
        public Int32? TargetKey
        {
            get { return targetKey; }
            private set { SetProperty(ref targetKey, value, "TargetKey"); }
        }

        private Int32? fileInfoKey;
        public Int32? FileInfoKey
        {
            get { return fileInfoKey; }
            private set { SetProperty(ref fileInfoKey, value, "FileInfoKey"); }
        }

        private Int32 ownerKey;
        public Int32 OwnerKey
        {
            get { return ownerKey; }
            private set { SetProperty(ref ownerKey, value, "OwnerKey"); }
        }

        private String name;
        public String Name
        {
            get { return name; }
            private set { SetProperty(ref name, value, "Name"); }
        }


        private Int64 size;
        public Int64 Size
        {
            get { return size; }
            private set { SetProperty(ref size, value, "Size"); }
        }

        private Boolean isUploaded;
        public Boolean IsUploaded
        {
            get { return isUploaded; }
            private set { SetProperty(ref isUploaded, value, "IsUploaded"); }
        }

        private String description;
        public String Description
        {
            get { return description; }
            private set { SetProperty(ref description, value, "Description"); }
        }

        private DateTime createDate;
        public DateTime CreateDate
        {
            get { return createDate; }
            private set { SetProperty(ref createDate, value, "CreateDate"); }
        }
        #endregion

        #region Static Properties

        /// <summary>
        /// Sorts by Name ascending, then FileInfoKey descending, TargetType ascending and TargetKey
        /// descending; each string must match a property name exactly.
        /// </summary>
        public static readonly SortDescription[] DefaultSortDescriptions = new SortDescription[] 
        {
             new SortDescription("Name", ListSortDirection.Ascending),
             new SortDescription("FileInfoKey", ListSortDirection.Descending),
             new SortDescription("TargetType", ListSortDirection.Ascending),
             new SortDescription("TargetKey", ListSortDirection.Descending)
        };
        #endregion
    }
}
