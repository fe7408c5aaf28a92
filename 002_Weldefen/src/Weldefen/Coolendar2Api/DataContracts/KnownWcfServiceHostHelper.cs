using System;

namespace Weldefen.Coolendar2Api.DataContracts
{
    /// <summary>
    /// Known WcfService Host helper
    /// </summary>
    public static class KnownWcfServiceHostHelper
    {
        /// <summary>
        /// Known WcfService Entry's all secured/insecured relative paths.
        /// File Name + "/s" if it is secured variation.
        /// </summary>
        public static readonly string[] RelativePaths = new[] { "Core.svc", "Core.svc/s", "FileStorage.svc", "FileStorage.svc/s" };

        /// <summary>
        /// Converts <see cref="KnownWcfServiceHost" /> to FileName.
        /// <para/>FileName + "/s" is secured variation.
        /// </summary>
        /// <param name="value"><see cref="KnownWcfServiceHost" /></param>
        /// <returns>FileName</returns>
        public static string ConvertToFileName(this KnownWcfServiceHost value)
        {
            // Any value other than Core or FileStorage throws ArgumentException, and so do both
            // ConvertToRelativePath overloads.
            switch (value)
            {
                case KnownWcfServiceHost.Core:
                    return "Core.svc";
                case KnownWcfServiceHost.FileStorage:
                    return "FileStorage.svc";
                default:
                    throw new ArgumentException("Unknown KnownWcfServiceHost: " + value);
            }
        }

        /// <summary>
        /// Converts <see cref="KnownWcfServiceHost" /> to FileName.
        /// <para/>FileName + "/s" if secured variation.
        /// </summary>
        /// <param name="value"><see cref="KnownWcfServiceHost" /></param>
        /// <returns>FileName</returns>
        public static string ConvertToFileName(KnownWcfServiceHost? value)
        {
            // Null gives null rather than an exception.
            if (value == null)
            {
                return null;
            }

            return value.Value.ConvertToFileName();
        }

        /// <summary>
        /// Converts <see cref="KnownWcfServiceHost" /> to relative path. (File Name + "/s" if secured or not);
        /// </summary>
        /// <param name="value"><see cref="KnownWcfServiceHost" /></param>
        /// <param name="isSecure">secured or not</param>
        /// <returns>Relative Path</returns>
        public static string ConvertToRelativePath(this KnownWcfServiceHost value, bool isSecure)
        {
            // For FileStorage, true gives "FileStorage.svc/s" and false gives "FileStorage.svc".
            return isSecure ? value.ConvertToFileName() + SecureServiceSuffix : value.ConvertToFileName();
        }

        /// <summary>
        /// Converts <see cref="KnownWcfServiceHost" /> to relative path. (File Name + "/s" if secured or not);
        /// </summary>
        /// <param name="value"><see cref="KnownWcfServiceHost" /></param>
        /// <param name="isSecure">secured or not</param>
        /// <returns>Relative Path</returns>
        public static string ConvertToRelativePath(KnownWcfServiceHost? value, bool isSecure)
        {
            if (value == null)
            {
                return null;
            }

            return value.Value.ConvertToRelativePath(isSecure);
        }

        /// <summary>
        /// Converts file name to <see cref="KnownWcfServiceHost" />.
        /// </summary>
        /// <param name="value">file name</param>
        /// <returns><see cref="KnownWcfServiceHost" /></returns>
        public static KnownWcfServiceHost? ConvertFromFileName(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Matching ignores case, so "CORE.SVC" maps to Core. A secured path such as
            // "Core.svc/s" is not accepted and throws. Only null input returns null.
            switch (value.ToLower())
            {
                case "core.svc":
                    return KnownWcfServiceHost.Core;
                case "filestorage.svc":
                    return KnownWcfServiceHost.FileStorage;
                default:
                    throw new ArgumentException("Unknown WcfService FileName: " + value);
            }
        }

        /// <summary>
        /// This must match the "/s" entries in RelativePaths. Changing one without the other makes
        /// them disagree.
        /// </summary>
        private const string SecureServiceSuffix = "/s";
    }
}
