using System.Windows;
using Microsoft.Win32;

namespace Weldefen.Coolendar2
{
    public static partial class UIHelper
    {
        /// <summary>
        /// Asks before remind timings leave the list; defaults to Cancel.
        /// </summary>
        public static MessageBoxResult AskDeleteRemindTimings(int count)
        {
            return AskOkCancel(string.Format(Properties.Resources.UIHelper_S_DoYouWantToDeleteTheNRemindTiming, count), MessageBoxResult.Cancel);
        }

        /// <summary>
        /// Asks for a folder, starting in <paramref name="folderPath"/>; null when the user cancels.
        /// </summary>
        public static string AskFolderPath(string folderPath)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = folderPath ?? "" })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Asks for the sound file a reminder plays, starting at <paramref name="filePath"/>; null when
        /// the user cancels.
        /// </summary>
        public static string AskSoundFilePath(string filePath)
        {
            var dialog = new OpenFileDialog
            {
                Filter = string.Format(Properties.Resources.UIHelper_FileDialog_TheExtensionFile, "wav, mp3, wma") + "|*.wav;*.mp3;*.wma|"
                    + Properties.Resources.UIHelper_FileDialog_AllFiles + "|*.*",
                FileName = filePath ?? "",
                CheckFileExists = true,
            };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
