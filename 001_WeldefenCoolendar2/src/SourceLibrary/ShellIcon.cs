using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Weldefen.Coolendar2.SourceLibrary
{
    /// <summary>
    /// Provides the shell icons of files and folders in the requested size.
    /// </summary>
    public static class ShellIcon
    {
        /// <summary>
        /// The max character length of path expected by the operating systems.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// With SHGFI_USEFILEATTRIBUTES, this makes the shell treat the key as an ordinary file.
        /// Without that flag the value is ignored.
        /// </summary>
        private const int FILE_ATTRIBUTE_NORMAL = 0x00000080;  // File that does not have other attributes set. This attribute is valid only if used alone.


        /// <summary>
        /// Represents the attribute flags of the SHGetFileInfo method from the shell32.
        /// </summary>
        [Flags]
        private enum SHGetFileInfoConstants : int
        {
            /// <summary>
            /// SHGFI_ICON: Retrieve the handle to the icon that represents the file
            /// and the index of the icon within the system image list.
            /// The handle is copied to the hIcon member of the structure specified
            /// by psfi, and the index is copied to the iIcon member.
            /// </summary>
            SHGFI_ICON = 0x000000100,

            /// <summary>
            /// SHGFI_DISPLAYNAME: Retrieve the display name for the file.
            /// </summary>
            SHGFI_DISPLAYNAME = 0x000000200,

            /// <summary>
            /// SHGFI_TYPENAME: Retrieve the string describing the file's type.
            /// </summary>
            SHGFI_TYPENAME = 0x000000400,

            /// <summary>
            /// SHGFI_ATTRIBUTES: Retrieve the item attributes.
            /// </summary>
            SHGFI_ATTRIBUTES = 0x000000800,

            /// <summary>
            /// SHGFI_ICONLOCATION: Retrieve the name of the file that contains the icon.
            /// </summary>
            SHGFI_ICONLOCATION = 0x000001000,

            /// <summary>
            /// SHGFI_EXETYPE: Retrieve the type of the executable.
            /// </summary>
            SHGFI_EXETYPE = 0x000002000,

            /// <summary>
            /// SHGFI_SYSICONINDEX: Retrieve the index of a system image.
            /// </summary>
            SHGFI_SYSICONINDEX = 0x000004000,

            /// <summary>
            /// SHGFI_LINKOVERLAY: Modify SHGFI_ICON, causing the shell to add the link overlay to the file's icon.
            /// </summary>
            SHGFI_LINKOVERLAY = 0x000008000,

            /// <summary>
            /// SHGFI_SELECTED: Modify SHGFI_ICON, causing the icon to be selected.
            /// </summary>
            SHGFI_SELECTED = 0x000010000,

            /// <summary>
            /// SHGFI_ATTR_SPECIFIED: Modify SHGFI_ATTRIBUTES to indicate that the dwAttributesmember of the structure specified by the psfi parameter is retrieved.
            /// </summary>
            SHGFI_ATTR_SPECIFIED = 0x000020000,


            /// <summary>
            /// SHGFI_LARGEICON: Modify SHGFI_ICON, causing the function to retrieve the file's large icon.
            /// </summary>
            SHGFI_LARGEICON = 0x000000000,

            /// <summary>
            /// SHGFI_SMALLICON: Modify SHGFI_ICON, causing the function to retrieve the file's small icon.
            /// </summary>
            SHGFI_SMALLICON = 0x000000001,

            /// <summary>
            /// SHGFI_OPENICON: Modify SHGFI_ICON, causing the function to retrieve the file's open icon.
            /// </summary>
            SHGFI_OPENICON = 0x000000002,

            /// <summary>
            /// SHGFI_SHELLICONSIZE: Modify SHGFI_ICON, causing the function to retrieve a Shell-sized icon.
            /// </summary>
            SHGFI_SHELLICONSIZE = 0x000000004,

            /// <summary>
            /// SHGFI_USEFILEATTRIBUTES: Indicates that the function should not attempt to access the file specified by pszPath.
            /// </summary>
            SHGFI_USEFILEATTRIBUTES = 0x000000010,

            /// <summary>
            /// SHGFI_ADDOVERLAYS: Apply the appropriate overlays to the retrieved icon.
            /// The SHGFI_ICON value must also be specified.
            /// </summary>
            SHGFI_ADDOVERLAYS = 0x000000020,

            /// <summary>
            /// SHGFI_OVERLAYINDEX: Returns the index of the overlay icon.
            /// The value of the overlay index is returned in the upper eight bits of the iIcon member of the structure specified by psfi.
            /// This flag requires that the SHGFI_ICON be set as well.
            /// </summary>
            SHGFI_OVERLAYINDEX = 0x000000040,

        }

        private const int S_OK = 0;
        private const int SHIL_EXTRALARGE = 0x2;
        private const int ILD_TRANSPARENT = 0x00000001;  // Display transparent background regardless of the system color setting.

        /// <summary>
        /// The size in the memory of SHFILEINFO structure.
        /// </summary>
        private static readonly uint SizeOfSHFILEINFO = (uint)Marshal.SizeOf(typeof(SHFILEINFO));

        /// <summary>
        /// Contains information about a file object.
        /// </summary>
        private struct SHFILEINFO
        {
            /// <summary>
            /// Handle to the icon that represents the file.
            /// </summary>
            public IntPtr hIcon;

            /// <summary>
            /// Index of the icon image within the system image list
            /// </summary>
            public int iIcon;

            /// <summary>
            /// Array of values that indicates the attributes of the file object.
            /// </summary>
            public int dwAttributes;

            /// <summary>
            /// String that contains the display name of the file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;

            /// <summary>
            /// String that describes the type of file.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        /// <summary>
        /// Retrieves information about an object in the file system, such as a file, folder, directory, or drive root.
        /// </summary>
        [DllImport("shell32", EntryPoint = "SHGetFileInfo")]
        private static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Destroys an icon and frees any memory the icon occupied.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        private static extern int DestroyIcon(IntPtr hIcon);

        [DllImport("comctl32", EntryPoint = "ImageList_GetIcon")]
        private static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        /// <summary>
        /// Bound by ordinal rather than by exported name.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#727")]
        static extern int SHGetImageListHandle(int iImageList, ref Guid riid, ref IntPtr handle);

        /// <summary>
        /// These are read once, when ShellIcon is first used, so Application.Current and its
        /// resources must exist by then. They are returned only when the shell lookup throws. There
        /// is no extra-large folder default because that size is rejected.
        /// </summary>
        private static readonly BitmapImage DefaultSmallFileIcon = (BitmapImage)Application.Current.Resources["Shell_Icon_DefaultSmallFile"];

        private static readonly BitmapImage DefaultLargeFileIcon = (BitmapImage)Application.Current.Resources["Shell_Icon_DefaultLargeFile"];

        private static readonly BitmapImage DefaultExtraLargeFileIcon = (BitmapImage)Application.Current.Resources["Shell_Icon_DefaultExtraLargeFile"];

        private static readonly BitmapImage DefaultSmallFolderIcon = (BitmapImage)Application.Current.Resources["Shell_Icon_DefaultSmallFolder"];

        private static readonly BitmapImage DefaultLargeFolderIcon = (BitmapImage)Application.Current.Resources["Shell_Icon_DefaultLargeFolder"];

        /// <summary>
        /// These rectangles crop the converted icon to the requested pixel size: 16, 32 or 48
        /// square.
        /// </summary>
        private static readonly Int32Rect SmallSourceRect = new Int32Rect(0, 0, 16, 16);

        private static readonly Int32Rect LargeSourceRect = new Int32Rect(0, 0, 32, 32);

        private static readonly Int32Rect ExtraLargeSourceRect = new Int32Rect(0, 0, 48, 48);

        /// <summary>
        /// Empty options keep the icon's own pixel size, with no scaling.
        /// </summary>
        private static readonly BitmapSizeOptions CreateBitmapSourceFromHIconSizeOptions = BitmapSizeOptions.FromEmptyOptions();

        private static IntPtr HExtraLargeIconImageList = IntPtr.Zero;

        private static object HExtraLargeIconImageListLock = new object();

        private static bool IsSHGetImageListHandleFailed = false;

        /// <summary>
        /// There is one cache per size, and each dictionary is also its own lock. Keys are the
        /// lowercased extension or, for folders, the Windows directory path. Entries are never
        /// removed, so each key keeps its icon for the life of the process.
        /// </summary>
        private static Dictionary<string, BitmapSource> CachedSmallIcons = new Dictionary<string, BitmapSource>();

        private static Dictionary<string, BitmapSource> CachedLargeIcons = new Dictionary<string, BitmapSource>();

        private static Dictionary<string, BitmapSource> CachedExtraLargeIcons = new Dictionary<string, BitmapSource>();



        /// <summary>
        /// Loads the extra-large system image list handle once and keeps it for the rest of the
        /// process. A failure is remembered, so every later call throws at once without asking the
        /// shell again, and GetFileIcon then returns the default extra-large image.
        /// </summary>
        private static void InitializeExtraLargeImageListHandle()
        {
            if (IsSHGetImageListHandleFailed)
                throw new InvalidOperationException("SHGetImageListHandle method has failed.");

            // This check runs without the lock as a fast path. It is repeated inside the lock so
            // that racing threads make only one shell call.
            if (HExtraLargeIconImageList != IntPtr.Zero)
                return;

            lock (HExtraLargeIconImageListLock)
            {
                if (HExtraLargeIconImageList == IntPtr.Zero)
                {
                    var imageListIid = new System.Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
                    // Any non-zero result marks the image list as unavailable for the rest of the
                    // process.
                    if (SHGetImageListHandle(SHIL_EXTRALARGE, ref imageListIid, ref HExtraLargeIconImageList) != 0)
                    {
                        IsSHGetImageListHandleFailed = true;
                        throw new InvalidOperationException("SHGetImageListHandle method has failed.");
                    }
                }
            }
        }

    

        /// <summary>
        /// Gets dictionary instance for caching the icons depending on the given expected icon size.
        /// </summary>
        private static Dictionary<string, BitmapSource> GetCachedIconCollection(ShellIconSize iconSize)
        {
            switch (iconSize)
            {
                case ShellIconSize.Small:
                    return CachedSmallIcons;

                case ShellIconSize.Large:
                    return CachedLargeIcons;

                case ShellIconSize.ExtraLarge:
                    return CachedExtraLargeIcons;

                default:
                    throw new ArgumentException(string.Format("The ShellIconSize '{0}' is not known.", iconSize));
            }
        }

        /// <summary>
        /// Gets the icons of the specified folder or the icons associated with the specified file’s extension.
        /// </summary>
        /// <param name="isFolder">
        /// Indicates whether the icon of the specified file or the icon of the folder(directory) is required.
        /// </param>
        /// <param name="fileNameOrExtension">
        /// The name of the file which will be represented by the icon.
        /// If the extension is required (not file name), then pass in the extension name instead.
        /// Note that you should pass in the extension name of which first character is '.'.
        /// (example: ".txt")
        /// It is ignored when (isFolder == true).
        /// </param>
        /// <param name="iconSize">Size of the expected icon.</param>
        private static BitmapSource GetIcon(bool isFolder, string fileNameOrExtension, ShellIconSize iconSize)
        {
            string key = null; // Represents local cache key (for storing icon to the dictionary, and get icon from the dictionary)

            if (isFolder)
            {
                // All folders share one key per size: the Windows directory path. That path is
                // also what the shell is asked about, so every folder gets that directory's icon.
                key = Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower();
            }
            else
            {
                if (fileNameOrExtension == null)
                    throw new ArgumentNullException("fileNameOrExtension");

                // Path.GetExtension keeps the dot. Under .NET Framework it throws on invalid path
                // characters, and GetFileIcon turns that into the default icon. Example:
                // "Report.PDF" and ".pdf" both give ".pdf", and "README" gives an empty string.
                key = Path.GetExtension(fileNameOrExtension).ToLower();
                // Files without an extension share the key "NoExtension", which is also the name
                // passed to the shell.
                key = string.IsNullOrWhiteSpace(key) ? "NoExtension" : key;
            }

            var icons = GetCachedIconCollection(iconSize);

            // If the expected icon exists in the dictionary, return it instead Shell interop method.
            BitmapSource cachedIcon = null;
            // The lock is released between this lookup and the insert below, so two threads may
            // both build the same icon. The insert assigns through the indexer rather than Add, so
            // the later result simply replaces the earlier one without throwing.
            lock (icons)
            {
                if (icons.TryGetValue(key, out cachedIcon))
                    return cachedIcon;
            }

            // The handle to the icon will be created by SHGetFileInfo method.
            var hIcon = IntPtr.Zero;

            try
            {
                var shFileInfo = new SHFILEINFO();
                // The extra-large path keeps 48 by 48; the small and large branches replace it
                // with 16 or 32.
                Int32Rect sourceRect = ExtraLargeSourceRect;

                // Special case for retrieving extra large shell icon:
                // Use ImageList_GetIcon function because SHGetFileInfo method doesn't support getting extra large shell icon.
                if (iconSize == ShellIconSize.ExtraLarge)
                {
                    // Only the icon's index in the system image list is wanted here. SHGFI_ICON is
                    // absent, so this call creates no icon handle that would need DestroyIcon.
                    SHGetFileInfo(key,
                        FILE_ATTRIBUTE_NORMAL,
                        ref shFileInfo,
                        SizeOfSHFILEINFO,
                        (uint)SHGetFileInfoConstants.SHGFI_USEFILEATTRIBUTES | (uint)SHGetFileInfoConstants.SHGFI_SYSICONINDEX);

                    InitializeExtraLargeImageListHandle();

                    // Use of the shared image list handle is serialized with the same lock that
                    // guards its initialization.
                    lock (HExtraLargeIconImageListLock)
                    {
                        hIcon = ImageList_GetIcon(HExtraLargeIconImageList, shFileInfo.iIcon, ILD_TRANSPARENT);
                    }

                    if (hIcon == IntPtr.Zero)
                        throw new InvalidOperationException("ImageList_GetIcon method has failed.");
                }
                else
                {
                    var flags = (uint)SHGetFileInfoConstants.SHGFI_ICON;

                    // Folders omit SHGFI_USEFILEATTRIBUTES, so the shell inspects the real
                    // directory named by the key. Files are resolved from the name alone, without
                    // touching the disk.
                    if (!isFolder)
                        flags = flags | (uint)SHGetFileInfoConstants.SHGFI_USEFILEATTRIBUTES;

                    if (iconSize == ShellIconSize.Small)
                    {
                        sourceRect = SmallSourceRect;
                        flags = flags | (uint)SHGetFileInfoConstants.SHGFI_SMALLICON;
                    }

                    if (iconSize == ShellIconSize.Large)
                    {
                        sourceRect = LargeSourceRect;
                        // SHGFI_LARGEICON is zero, so this OR changes nothing. The large icon is
                        // what the shell returns when SHGFI_SMALLICON is absent.
                        flags = flags | (uint)SHGetFileInfoConstants.SHGFI_LARGEICON;
                    }

                    SHGetFileInfo(key,
                        FILE_ATTRIBUTE_NORMAL,
                        ref shFileInfo,
                        SizeOfSHFILEINFO,
                        flags);

                    // With SHGFI_ICON the shell creates this handle, so it is owned here and
                    // destroyed in the finally block.
                    hIcon = shFileInfo.hIcon;
                }

                // Create a new instance of the bitmap source.
                var bitmapSource = Imaging.CreateBitmapSourceFromHIcon(hIcon, sourceRect, CreateBitmapSourceFromHIconSizeOptions);

                // Freezes for immutability and high performance.
                bitmapSource.Freeze();

                // Try to store the new instance of bitmapSource in dictionary.
                lock (icons)
                {
                    icons[key] = bitmapSource;
                }

                return bitmapSource;
            }
            finally
            {
                //  (memory leaks: The handle must be destroyed after the icon usage in order to free (free means do not use anymore) of system resource.)
                if (hIcon != IntPtr.Zero)
                    DestroyIcon(hIcon);
            }
        }


        /// <summary>
        /// Gets the folder (directory) icon.
        /// </summary>
        /// <param name="iconSize">Size of the expected icon.</param>
        public static BitmapSource GetFolderIcon(ShellIconSize iconSize)
        {
            // Checked outside the try so that this argument error reaches the caller instead of
            // being turned into a default icon by the catch below.
            if (iconSize == ShellIconSize.ExtraLarge)
                throw new ArgumentException("ExtraLarge sized folder icon is not supported.");

            // Any exception from the lookup yields the bundled default for the size, so callers
            // get an image rather than an error.
            try
            {
                return GetIcon(true, null, iconSize);
            }
            catch
            {
                switch (iconSize)
                {
                    case ShellIconSize.Small:
                        return DefaultSmallFolderIcon;

                    case ShellIconSize.Large:
                        return DefaultLargeFolderIcon;

                    default:
                        // Reached only for sizes GetCachedIconCollection already rejected, since
                        // there is no default to return.
                        throw new ArgumentException(string.Format("The ShellIconSize '{0}' is not known.", iconSize));
                }
            }
        }

        /// <summary>
        /// Gets the icon associated with the specified file’s extension.
        /// </summary>
        /// <param name="fileNameOrExtension">
        /// The name of the file which will be represented by the icon.
        /// If the extension is required (not file name), then pass in the extension name instead.
        /// Note that you should pass in the extension name of which first character is '.'.
        /// (example: ".txt")
        /// </param>
        /// <param name="iconSize">Size of the expected icon.</param>
        public static BitmapSource GetFileIcon(string fileNameOrExtension, ShellIconSize iconSize)
        {
            // Checked outside the try so that a null argument reaches the caller as an exception
            // rather than as the default icon.
            if (fileNameOrExtension == null)
                throw new ArgumentNullException("fileNameOrExtension");

            // Same fallback as GetFolderIcon, plus an extra-large default.
            try
            {
                return GetIcon(false, fileNameOrExtension, iconSize);
            }
            catch
            {
                switch (iconSize)
                {
                    case ShellIconSize.Small:
                        return DefaultSmallFileIcon;

                    case ShellIconSize.Large:
                        return DefaultLargeFileIcon;

                    case ShellIconSize.ExtraLarge:
                        return DefaultExtraLargeFileIcon;

                    default:
                        throw new ArgumentException(string.Format("The ShellIconSize '{0}' is not known.", iconSize));
                }
            }
        }
    }
}
