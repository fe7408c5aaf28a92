/*
 * Checks that the per-user configuration classes save to and load from a folder that each test
 * instance points Config.FolderPath at and deletes afterwards. xUnit builds a new instance for
 * every test, so the constructor sets the static folder before each test and Dispose removes it
 * after. The tests cover round trips, building a config from a loaded one while changing a single
 * field, defaults when a file is missing or holds broken XML, and window layouts kept apart by
 * server address, user key and login id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Weldefen.Coolendar2;
using Weldefen.Coolendar2Api.DataContracts;
using Xunit;

namespace Coolendar2.Tests
{
    /// <summary>
    /// The configs Coolendar2.exe keeps per user, written to a temporary folder.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder under the temporary path, so test instances and separate runs
        /// never read each other's files.
        /// </summary>
        private readonly string folderPath = Path.Combine(Path.GetTempPath(), "Coolendar2.Tests." + Guid.NewGuid().ToString("N"));

        public ConfigTests()
        {
            // FolderPath is static and read by every Load and Save, so it must be set before the
            // test body touches any config.
            Config.FolderPath = this.folderPath;
        }

        public void Dispose()
        {
            // The folder exists only if a test saved something or created it, hence the check
            // before the recursive delete.
            if (Directory.Exists(this.folderPath))
                Directory.Delete(this.folderPath, true);
        }

        [Fact]
        public void SavedSignInIsLoadedAgainAndAnUpdateKeepsTheFieldsItDoesNotSet()
        {
            new SignInConfig { Address = "localhost:22900", Id = "alice", IsSecure = true, Ticket = "T-1" }.Save();

            // As App.SaveSignInConfigAsync does: a sign-in without auto sign-in drops the ticket.
            new SignInConfig(SignInConfig.Load()) { Ticket = null }.Save();

            // The copy kept Address, Id and IsSecure from the loaded config, while the ticket set
            // to null was written over the saved one.
            var loaded = SignInConfig.Load();
            Assert.Equal("localhost:22900", loaded.Address);
            Assert.Equal("alice", loaded.Id);
            Assert.True(loaded.IsSecure);
            Assert.Null(loaded.Ticket);
        }

        [Fact]
        public void MissingOrDamagedFilesGiveTheDefaults()
        {
            // Nothing has been saved yet, so both loads fall back to their defaults: completed
            // downloads are notified, and multi-instance mode is off.
            Assert.True(DownloadConfig.Load().IsCompletedDownloadNotified);
            Assert.False(RuntimeConfig.Load().IsMultiInstanceMode);

            Directory.CreateDirectory(this.folderPath);
            // Unparsable content under the window config's file name must give the defaults rather
            // than throw.
            File.WriteAllText(Path.Combine(this.folderPath, "WindowConfig.xml"), "<not a config");
            Assert.False(WindowConfig.Load().Topmost);

            // A later Save must replace the damaged file, so the next load reads the saved value.
            new WindowConfig { Topmost = true }.Save();
            Assert.True(WindowConfig.Load().Topmost);
        }

        [Fact]
        public void RemindSettingsRoundTrip()
        {
            var timing = new RemindTiming(true) { Time = 30 };
            new RemindConfig(RemindConfig.Load()) { IsRemindUsed = false, RemindTimings = new List<RemindTiming> { timing }, IsSoundUsed = false, SoundType = RemindSoundType.Custom, CustomSoundPath = @"C:\sounds\bell.wav" }.Save();

            // The load is wrapped in the copy constructor again, as it was for the save, so the
            // check covers copying every reminder field as well as the file round trip.
            var loaded = new RemindConfig(RemindConfig.Load());
            Assert.False(loaded.IsRemindUsed);
            Assert.Equal(30, Assert.Single(loaded.RemindTimings).Time);
            Assert.False(loaded.IsSoundUsed);
            Assert.Equal(RemindSoundType.Custom, loaded.SoundType);
            Assert.Equal(@"C:\sounds\bell.wav", loaded.CustomSoundPath);
        }

        [Fact]
        public void WindowPersistenceIsKeptPerAccount()
        {
            // A window layout is looked up by server address, user key and login id; before any
            // save its list is empty rather than null.
            var alice = WindowPersistenceConfig.Load("http://localhost:22900/coolendar2/Core.svc", 2, "alice");
            Assert.Empty(alice.WindowPersistences);

            var schedule = new WindowPersistence
            {
                TypeFullName = "Weldefen.Coolendar2.Windows.ScheduleWindow",
                Left = 10, Top = 20, Width = 800, Height = 600, Opacity = 0.9,
                State = WindowStateEx.Maximized,
                ViewModelPersistence = "view=week",
            };
            // The same window goes into both the open list and the latest-closed list, and each is
            // read back with exactly one entry.
            new WindowPersistenceConfig(alice) { WindowPersistences = new[] { schedule }, LatestClosedWindowPersistences = new[] { schedule } }.Save();

            // Another user on the same server, and the same key on another server, have their own windows.
            Assert.Empty(WindowPersistenceConfig.Load("http://localhost:22900/coolendar2/Core.svc", 3, "bob").WindowPersistences);
            Assert.Empty(WindowPersistenceConfig.Load("http://other:22900/coolendar2/Core.svc", 2, "alice").WindowPersistences);

            var loaded = WindowPersistenceConfig.Load("http://localhost:22900/coolendar2/Core.svc", 2, "alice");
            var window = Assert.Single(loaded.WindowPersistences);
            Assert.Equal(schedule.TypeFullName, window.TypeFullName);
            // Bounds and opacity are compared as one array of doubles, so 0.9 must come back
            // exactly, not just approximately.
            Assert.Equal(new[] { 10d, 20d, 800d, 600d, 0.9 }, new[] { window.Left, window.Top, window.Width, window.Height, window.Opacity });
            Assert.Equal(WindowStateEx.Maximized, window.State);
            Assert.Equal("view=week", window.ViewModelPersistence);
            Assert.Single(loaded.LatestClosedWindowPersistences);
        }
    }
}
