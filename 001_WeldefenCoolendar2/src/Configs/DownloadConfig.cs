using System;
using System.IO;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// Where downloads are saved without asking, and whether a balloon tells when they end.
    /// </summary>
    public class DownloadConfig : Config
    {
        private string defaultFolderPath;

        public DownloadConfig()
        {
            this.IsCompletedDownloadNotified = true;
        }

        public DownloadConfig(DownloadConfig other)
        {
            this.defaultFolderPath = other.defaultFolderPath;
            this.IsCompletedDownloadNotified = other.IsCompletedDownloadNotified;
        }

        /// <summary>
        /// Unset, it is the Downloads folder of the user's profile.
        /// </summary>
        public string DefaultFolderPath
        {
            get
            {
                return this.defaultFolderPath ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            }
            set { this.defaultFolderPath = value; }
        }

        public bool IsCompletedDownloadNotified { get; set; }

        protected override string FileName
        {
            get { return "DownloadConfig.xml"; }
        }

        public static DownloadConfig Load()
        {
            return Load<DownloadConfig>("DownloadConfig.xml");
        }
    }
}
