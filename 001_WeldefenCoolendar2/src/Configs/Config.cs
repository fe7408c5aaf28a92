using System;
using System.IO;
using System.Runtime.Serialization;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// A settings file of the user, kept as XML (DataContractSerializer, every public property) in the per-user application-data folder
    /// (%APPDATA%\Weldefen\Coolendar2, which the uninstaller removes on request).
    /// </summary>
    public abstract class Config
    {
        private static string folderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Weldefen", "Coolendar2");

        /// <summary>
        /// The folder of every config file.
        /// </summary>
        public static string FolderPath
        {
            get { return folderPath; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                folderPath = value;
            }
        }

        /// <summary>
        /// The file name of this config inside <see cref="FolderPath"/>.
        /// </summary>
        protected abstract string FileName { get; }

        /// <summary>
        /// Reads the file; a missing or unreadable file gives the defaults (a new <typeparamref name="T"/>).
        /// </summary>
        protected static T Load<T>(string fileName) where T : Config, new()
        {
            var filePath = Path.Combine(FolderPath, fileName);
            if (!File.Exists(filePath))
                return new T();

            try
            {
                using (var stream = File.OpenRead(filePath))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(stream) ?? new T();
                }
            }
            catch (SerializationException)
            {
                // A damaged file is replaced by the next Save.
                return new T();
            }
        }

        /// <summary>
        /// Writes to a temporary file first, so a failed write leaves the old file whole.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(FolderPath);
            var filePath = Path.Combine(FolderPath, this.FileName);
            var tempFilePath = filePath + ".tmp";
            using (var stream = File.Create(tempFilePath))
            {
                new DataContractSerializer(this.GetType()).WriteObject(stream, this);
            }
            if (File.Exists(filePath))
                File.Delete(filePath);
            File.Move(tempFilePath, filePath);
        }
    }
}
