/*
 * Turns a file link into a selectable list item that also records whether the attachment is new
 * and, for a local file, the path still waiting to be uploaded. A local path is checked on disk,
 * reduced to its name and length, and passed to the base class, which builds placeholder
 * contracts; the overrides here then set IsNew. Items built from existing server contracts take
 * IsNew from the caller instead.
 */
using System;
using System.Linq.Expressions;
using ApiObjects = Weldefen.Coolendar2Api.DataContracts;
using System.IO;

namespace Weldefen.Coolendar2.ViewModels
{
    public class AttachmentListItemViewModel : FileLinkViewModel, ISelectableViewModel
    {
        #region Constructors

        protected AttachmentListItemViewModel() : base() { }

        /// <summary>
        /// 새로운 첨부 파일을 만드는 ViewModel을 생성합니다. 아직 서버에 파일이 업로드되지 못한 상태이며, 업로드 준비가 된 상태로 표시됩니다.
        /// </summary>
        /// <param name="fileInfo">첨부 파일 정보</param>
        /// <param name="targetType">첨부 파일의 대상 종류</param>
        /// <param name="targetKey">첨부 파일의 대상 키</param>
        /// <param name="ownerKey">첨부 파일의 소유자</param>
        public AttachmentListItemViewModel(ApiObjects.FileInfo fileInfo, ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey) 
            : base(fileInfo, targetType, targetKey, ownerKey) { }

        /// <summary>
        /// Runs the path-based setup after the parameterless base constructor; if the file is
        /// missing, the exception comes from this constructor.
        /// </summary>
        public AttachmentListItemViewModel(ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey, String filePathToUpload)
            : this()
        {
            InitializeForNew(targetType, targetKey, ownerKey, filePathToUpload);
        }

        public AttachmentListItemViewModel(Boolean isNew, ApiObjects.FileInfo fileInfo, ApiObjects.FileLink fileLink)
            : base(fileInfo, fileLink) 
        {
            // Existing links skip InitializeForNew, so IsNew comes only from this argument.
            this.IsNew = isNew;
        }
        #endregion


        #region Initializing methods

        /// <summary>
        /// Both new-item overrides let the base build and apply the placeholder contracts first,
        /// then flag the item as new.
        /// </summary>
        protected override void InitializeForNew(ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey, String name, Int64 size)
        {
            base.InitializeForNew(targetType, targetKey, ownerKey, name, size);
            this.IsNew = true;
        }

        protected override void InitializeForNew(ApiObjects.FileInfo fileInfo, ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey)
        {
            base.InitializeForNew(fileInfo, targetType, targetKey, ownerKey);
            this.IsNew = true;
        }

        /// <summary>
        /// FilePathToUpload is set last, so it stays null if validation or initialisation throws.
        /// </summary>
        protected virtual void InitializeForNew(ApiObjects.FileLinkTargetType targetType, Int32? targetKey, Int32 ownerKey, String filePathToUpload)
        {
            // Validate 
            if (filePathToUpload == null) { throw new ArgumentNullException("filePathToUpload"); }


            // This resolves to System.IO.FileInfo because the API type is reachable only through
            // the ApiObjects alias; its Name has no directory part, and Length is the byte count
            // used as Size.
            FileInfo fileToUpload = new FileInfo(filePathToUpload);
            if (!fileToUpload.Exists) { throw new InvalidOperationException(Properties.Resources.AttachmentListItemViewModel_S_FileNotExists); }

            InitializeForNew(targetType, targetKey, ownerKey, fileToUpload.Name, fileToUpload.Length);

            this.FilePathToUpload = filePathToUpload;
        }
        #endregion


        #region Comparing
        /// <summary>
        /// Unsaved items all have a null FileInfoKey, and null keys compare equal, so the path
        /// decides for them. For example, C:\Docs\a.txt and c:\docs\A.TXT on the same target count
        /// as equal.
        /// </summary>
        public Boolean IsActuallyEqualLink(AttachmentListItemViewModel viewModel)
        {
            if (viewModel == null) { return false; }

            if (this.TargetType != viewModel.TargetType) { return false; }
            if (this.TargetKey != viewModel.TargetKey) { return false; }
            if (this.FileInfoKey != viewModel.FileInfoKey) { return false; }

            return String.Compare(this.FilePathToUpload, viewModel.FilePathToUpload, true) == 0;
        }
        #endregion


        #region Properties

        private Boolean isNew;
        public Boolean IsNew
        {
            get { return isNew; }
            private set { SetProperty(ref isNew, value, "IsNew"); }
        }

        private String filePathToUpload;
        public String FilePathToUpload
        {
            get { return filePathToUpload; }
            private set { SetProperty(ref filePathToUpload, value, "FilePathToUpload"); }
        }
        #endregion


        #region ISelectableViewModel 멤버

        /// <summary>
        /// Satisfies ISelectableViewModel and, unlike IsNew, has a public setter so a list
        /// selection can change it.
        /// </summary>
        private Boolean isSelected;
        public Boolean IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value, "IsSelected"); }
        }

        #endregion
    }
}
