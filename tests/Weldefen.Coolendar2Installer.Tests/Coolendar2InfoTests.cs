/*
 * Checks that the installer's run-at-startup value under the current user's Run key is written as
 * the quoted executable path and removed again. ReadRunAtStartupEntry returns null both when the
 * key is absent and when the value is missing, and the deletion assertion relies on that.
 */
using Microsoft.Win32;
using Weldefen.Coolendar2InstallerApi.Configuration;
using Xunit;

namespace Weldefen.Coolendar2Installer.Tests
{
    public class Coolendar2InfoTests
    {
        private static object ReadRunAtStartupEntry()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                return key == null ? null : key.GetValue("Coolendar2");
        }

        [Fact]
        public void RunAtStartupEntryIsWrittenQuotedAndDeleted()
        {
            string exeFilePath = Coolendar2Info.GetExeFilePath(@"C:\Program Files\Weldefen\Coolendar 2");

            // The quotes keep the spaces in the path from splitting the command line.
            Coolendar2Info.WriteRunAtStartupRegistry(exeFilePath);
            Assert.Equal("\"" + exeFilePath + "\"", ReadRunAtStartupEntry());

            Coolendar2Info.DeleteRunAtStartupRegistry();
            Assert.Null(ReadRunAtStartupEntry());

            // Deleting an absent entry, as the uninstaller does after an install without it, is no error.
            Coolendar2Info.DeleteRunAtStartupRegistry();
        }
    }
}
