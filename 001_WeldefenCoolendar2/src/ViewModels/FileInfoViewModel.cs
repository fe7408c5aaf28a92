using System;
using System.Windows.Threading;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Represents a view-model wrapping a file info.
    /// </summary>
    public class FileInfoViewModel : DispatcherViewModel
    {
        private int key;
        private int ownerKey;
        private String name;
        private long size;
        private bool isUploaded;
        private String description;
        private DateTime createDate;

        /// <summary>
        /// Gets the contained file info.
        /// </summary>
        public FileInfo FileInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the key of the contained file info.
        /// </summary>
        public int Key
        {
            get { return key; }
            private set { SetProperty(ref key, value, "Key"); }
        }

        /// <summary>
        /// Gets the owner key of the contained file info.
        /// </summary>
        public int OwnerKey
        {
            get { return ownerKey; }
            private set { SetProperty(ref ownerKey, value, "OwnerKey"); }
        }

        /// <summary>
        /// Gets the name of the contained file info.
        /// </summary>
        public String Name
        {
            get { return name; }
            private set { SetProperty(ref name, value, "Name"); }
        }

        /// <summary>
        /// Gets the file size of the contained file info.
        /// </summary>
        public long Size
        {
            get { return size; }
            private set { SetProperty(ref size, value, "Size"); }
        }

        /// <summary>
        /// Gets whether it's uploaded or not of the contained file info.
        /// </summary>
        public bool IsUploaded
        {
            get { return isUploaded; }
            private set { SetProperty(ref isUploaded, value, "IsUploaded"); }
        }

        /// <summary>
        /// Gets the description of this view-model.
        /// </summary>
        public String Description
        {
            get { return description; }
            private set { SetProperty(ref description, value, "Description"); }
        }

        /// <summary>
        /// Gets the create date of the contained file info.
        /// </summary>
        public DateTime CreateDate
        {
            get { return createDate; }
            private set { SetProperty(ref createDate, value, "CreateDate"); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfoViewModel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher object.</param>
        /// <param name="fileInfo">The file info.</param>
        public FileInfoViewModel(Dispatcher dispatcher, FileInfo fileInfo) : base(dispatcher)
        {
            // Apply is virtual, so a derived override runs here before the derived constructor
            // body, when derived fields are still unset.
            Apply(fileInfo);
        }

        /// <summary>
        /// Applies the specified file info.
        /// </summary>
        /// <param name="fileInfo">The file info.</param>
        public virtual void Apply(FileInfo fileInfo)
        {
            // A null file info is rejected before any property changes, so a failed call leaves
            // the view-model as it was.
            if (fileInfo == null) { throw new ArgumentNullException("fileInfo"); }

            // Update property values.
            FileInfo = fileInfo;
            // Every property is copied on each call, so a later Apply with newer data raises
            // change notifications only for values that actually differ.
            Key = fileInfo.Key;
            OwnerKey = fileInfo.OwnerKey;
            Name = fileInfo.Name;
            Size = fileInfo.Size;
            IsUploaded = fileInfo.IsUploaded;
            CreateDate = fileInfo.LocalCreateDate;
            // Description depends on IsUploaded and Size, so it must be set after both have been
            // assigned from the new file info.
            if (IsUploaded)
            {
                // Uploaded files show only their size, formatted with at most one decimal place.
                Description = Extensions.ToReadableFileSize(Size, "#.#");
            }
            else
            {
                // Files not yet uploaded get the size followed by the not-uploaded label in
                // parentheses.
                Description = string.Format("{0} ({1})", Extensions.ToReadableFileSize(Size, "#.#"), Properties.Resources.N_NotUploaded);
            }
        }
    }
}
