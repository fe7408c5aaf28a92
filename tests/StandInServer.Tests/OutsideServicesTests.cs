using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Weldefen.Coolendar2.StandIn;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts;
using Xunit;
using Log = Weldefen.Coolendar2.WcfProxies.Coolendar2Log;
using Notice = Weldefen.Coolendar2.WcfProxies.CoolendarNotice;
using Update = Weldefen.Coolendar2.WcfProxies.Coolendar2Update;

namespace StandInServer.Tests
{
    /// <summary>
    /// The log, update and notice services of the stand-in server, reached through the contracts
    /// 001's clients use.
    /// </summary>
    public class OutsideServicesTests : IClassFixture<OutsideServicesTests.ServerFixture>
    {
        public class ServerFixture : IDisposable
        {
            /// <summary>
            /// Notice 1 is open to all. Notice 2 is only for versions in the range 1.0-1.9 and is
            /// urgent. Notice 3 ended before the query date, notice 4 is not in use, and notice 5
            /// is in another culture. The Win64 download address is relative.
            /// </summary>
            const string Data = @"<StandInData>
  <Update LatestVersion='2.1.0'>
    <Description>New version</Description>
    <Download Platform='Win32' Url='http://localhost/setup32.msi' />
    <Download Platform='Win64' Url='update/setup64.exe' />
  </Update>
  <Notices>
    <Notice Key='1' CultureCode='en-US' StartDate='2020-01-01T00:00:00+00:00' EndDate='2100-01-01T00:00:00+00:00' Title='For all' ContentType='Text'>Hello</Notice>
    <Notice Key='2' CultureCode='en-US' StartDate='2020-01-01T00:00:00+00:00' EndDate='2100-01-01T00:00:00+00:00' TargetVersionRange='1.0-1.9' Title='Old versions' ContentType='Text' IsUrgent='true'>Please update</Notice>
    <Notice Key='3' CultureCode='en-US' StartDate='2020-01-01T00:00:00+00:00' EndDate='2021-01-01T00:00:00+00:00' Title='Expired' ContentType='Text'>Gone</Notice>
    <Notice Key='4' CultureCode='en-US' StartDate='2020-01-01T00:00:00+00:00' EndDate='2100-01-01T00:00:00+00:00' Title='Draft' ContentType='Text' IsInUse='false'>Not yet</Notice>
    <Notice Key='5' CultureCode='ko-KR' StartDate='2020-01-01T00:00:00+00:00' EndDate='2100-01-01T00:00:00+00:00' Title='Korean' ContentType='Text'>Annyeong</Notice>
  </Notices>
</StandInData>";

            readonly string dataFilePath = Path.Combine(Path.GetTempPath(), "StandInServer.Tests." + Guid.NewGuid().ToString("N") + ".xml");
            /// <summary>
            /// Public so that a test can write the file the server serves. Nothing creates it
            /// before the download test writes it.
            /// </summary>
            public readonly string UpdateFilePath = Path.Combine(Path.GetTempPath(), "StandInServer.Tests." + Guid.NewGuid().ToString("N") + ".exe");

            public ServerFixture()
            {
                File.WriteAllText(dataFilePath, Data);
                Server = new Weldefen.Coolendar2.StandIn.StandInServer(dataFilePath, Weldefen.Coolendar2.StandIn.StandInServer.GetFreePort(), UpdateFilePath);
                Server.Start();
            }

            public Weldefen.Coolendar2.StandIn.StandInServer Server { get; private set; }

            public T Open<T>(string path)
            {
                // Creates a new channel factory with a default BasicHttpBinding for the given path
                // under the server's base address.
                return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(new Uri(Server.BaseAddress, path))).CreateChannel();
            }

            public void Dispose()
            {
                Server.Dispose();
                File.Delete(dataFilePath);
                File.Delete(UpdateFilePath);
            }
        }

        readonly ServerFixture fixture;

        public OutsideServicesTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void LogRecordsStartAndEndEntries()
        {
            // A new identifier picks out this test's entries among all entries in the shared
            // server's store.
            var identifier = Guid.NewGuid().ToString();
            var log = fixture.Open<Log.ICore>(Weldefen.Coolendar2.StandIn.StandInServer.LogPath);

            log.AddStartDateTimeLog(identifier);
            log.AddEndDateTimeLog(identifier);

            // The operations are one-way: wait for the server to record them.
            var watch = Stopwatch.StartNew();
            LogEntryKind[] kinds;
            do
            {
                Thread.Sleep(20);
                // Reading LogEntries under the store's SyncRoot keeps the read from overlapping
                // the service adding entries on another thread.
                lock (fixture.Server.Store.SyncRoot)
                    kinds = fixture.Server.Store.LogEntries.Where(p => p.Identifier == identifier).Select(p => p.Kind).ToArray();
            }
            while (kinds.Length < 2 && watch.Elapsed < TimeSpan.FromSeconds(10));

            // Sorting first makes the comparison independent of the order in which the two one-way
            // calls were recorded.
            Assert.Equal(new[] { "Start", "End" }, kinds.OrderBy(p => p).Select(p => p.ToString()));
        }

        [Fact]
        public void UpdateAnswersTheLatestVersionForThePlatform()
        {
            var update = fixture.Open<Update.ICore>(Weldefen.Coolendar2.StandIn.StandInServer.UpdatePath);

            // The two operations give the same information. The relative Win64 address comes back
            // made absolute against the server's base address, while the absolute Win32 address is
            // returned unchanged.
            var info64 = update.GetWinClientInfo2("en-US", Update.Platform.Win64, true);
            var info32 = update.GetWinClientInfo("en-US", Update.Platform.Win32);

            Assert.Equal("2.1.0", info64.LatestVersion);
            Assert.Equal("New version", info64.Description);
            Assert.Equal(new Uri(fixture.Server.BaseAddress, "update/setup64.exe").AbsoluteUri, info64.DownloadUrl);
            Assert.Equal("http://localhost/setup32.msi", info32.DownloadUrl);
        }

        [Fact]
        public void UpdateDownloadAddressGivesTheUpdateFile()
        {
            // 100,000 bytes, each p * 13 cut to 8 bits, so the content is not uniform. They are
            // written after the server has started and must still be what the download returns.
            var bytes = Enumerable.Range(0, 100 * 1000).Select(p => (byte)(p * 13)).ToArray();
            File.WriteAllBytes(fixture.UpdateFilePath, bytes);
            // The address the update service gives for Win64 is the one that serves the update
            // file.
            var address = fixture.Open<Update.ICore>(Weldefen.Coolendar2.StandIn.StandInServer.UpdatePath).GetWinClientInfo("en-US", Update.Platform.Win64).DownloadUrl;

            using (var client = new WebClient())
                Assert.Equal(bytes, client.DownloadData(address));
        }

        /// <summary>
        /// At the query date, version 2.0.0 in en-US sees only notice 1, 1.5.0 falls in notice 2's
        /// range and sees both, and ko-KR sees only notice 5. Notice 3, which has ended, and notice
        /// 4, which is not in use, appear in none of the cases.
        /// </summary>
        [Theory]
        [InlineData("2.0.0", "en-US", new[] { 1 })]
        [InlineData("1.5.0", "en-US", new[] { 1, 2 })]
        [InlineData("2.0.0", "ko-KR", new[] { 5 })]
        public void ThenNoticesFollowDateVersionCultureAndUse(string version, string culture, int[] expected)
        {
            var notice = fixture.Open<Notice.ICore>(Weldefen.Coolendar2.StandIn.StandInServer.NoticePath);

            var keys = notice.GetThenNoticeKey(new ThenNoticeFilter(true)
            {
                CultureCode = culture,
                Date = new DateTimeOffset(2026, 6, 1, 0, 0, 0, TimeSpan.Zero),
                Target = NoticeTarget.WindowClient,
                TargetVersion = Version.Parse(version),
            });

            Assert.Equal(expected, keys.Select(p => p.Key));
            // Only notice 2 is urgent, so the urgency flags follow the keys one for one.
            Assert.Equal(expected.Select(p => p == 2), keys.Select(p => p.IsUrgent));
            // Fetching by those keys gives the same notices in the same order.
            Assert.Equal(expected, notice.GetNoticeByKey(keys.Select(p => p.Key).ToList()).Select(p => p.Key));
        }

        [Fact]
        public void NoticeQueriesSearchPageAndRefuseInvalidFilters()
        {
            var notice = fixture.Open<Notice.ICore>(Weldefen.Coolendar2.StandIn.StandInServer.NoticePath);

            // Searching all targets for "update" finds only notice 2, whose content holds the
            // word.
            var found = notice.GetNotice(new NoticeFilter(true) { SearchWords = "update", SearchTargets = NoticeSearchTargets.All }, null, null);
            var page = notice.GetNotice(new NoticeFilter(true), new Range(true) { Index = 1, Count = 2 }, new Sort<NoticeSortTarget>(true) { Direction = ListSortDirection.Descending });
            var fault = Assert.Throws<FaultException>(() => notice.GetNotice(new NoticeFilter(true) { SearchTargets = 0 }, null, null));

            Assert.Equal(new[] { 2 }, found.Select(p => p.Key));
            // Index 1 with count 2 skips the first notice in descending order and takes the next
            // two, which with this data are notices 3 and 2.
            Assert.Equal(new[] { 3, 2 }, page.Select(p => p.Key));
            // A filter with no search targets is refused with a fault whose code name is
            // InvalidArgument.
            Assert.Equal("InvalidArgument", fault.Code.Name);
        }
    }
}
