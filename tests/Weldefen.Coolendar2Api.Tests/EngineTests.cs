/*
 * Exercises ClientEngine end to end against a StandInServer. One ServerFixture starts that server
 * once for the class and disposes it afterwards, and it also resolves the addresses every sign-in
 * uses. The engine's callback-style calls are turned into blocking steps by Wait, which waits
 * until the callback arrives on another thread, and by WaitResult, which also requires success.
 * Announced state changes are gathered either into a list by Record or into blocking collections
 * read by Next, so tests can assert on tags raised on engine threads. Most tests sign in through
 * SignIn and end with SignOut so that their sessions end with them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Weldefen.Coolendar2.StandIn;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Xunit;
using ErrorEventArgs = Weldefen.Coolendar2Api.Client.ErrorEventArgs;
using FileInfo = Weldefen.Coolendar2Api.DataContracts.FileInfo;

namespace Weldefen.Coolendar2Api.Tests
{
    /// <summary>
    /// ClientEngine (NO_WPF build) against the stand-in server hosted in this process on a free
    /// loopback port.
    /// </summary>
    public class EngineTests : IClassFixture<EngineTests.ServerFixture>
    {
        /// <summary>
        /// A wait that exceeds this span fails the test instead of hanging it. It bounds every
        /// callback wait, blocking-collection take and state-change search.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly ServerFixture server;

        public EngineTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// xUnit builds this once for the class through IClassFixture and hands the same instance
        /// to every test, so all tests share one server and its data. The server loads its data
        /// file from the test output directory and listens on a port that was free at construction.
        /// </summary>
        public sealed class ServerFixture : IDisposable
        {
            public ServerFixture()
            {
                Server = new StandInServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StandInServer.DefaultDataFileName), StandInServer.GetFreePort());
                Server.Start();
                // Resolve turns host:port into the address list that SignInAsync takes. The
                // sign-in test expects the first entry to be what the engine records as the
                // identity's ServiceUri.
                Addresses = CanonicalAddressResolveMethod.Resolve("localhost:" + Server.BaseAddress.Port, KnownWcfServiceHost.Core, false);
            }

            public StandInServer Server { get; private set; }

            public IList<string> Addresses { get; private set; }

            public void Dispose()
            {
                Server.Dispose();
            }
        }

        [Fact]
        public void SignIn_WithPasswordAndWithTicket_GivesIdentity_WrongPasswordIsRefused()
        {
            var engine = new ClientEngine();

            // A wrong password must end in a failed callback that carries a readable message, and
            // the engine must be left with no identity.
            var wrong = Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(server.Addresses, "alice", "wrong", false, cb));
            Assert.False(wrong.IsSuccess);
            Assert.False(string.IsNullOrWhiteSpace(wrong.Error.Message));
            Assert.Null(engine.GetIdentity());

            // Passing true here yields a non-null Result string, which is later passed to the
            // SignInAsync overload that takes no password.
            var signIn = Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(server.Addresses, "alice", "alice", true, cb));
            Assert.True(signIn.IsSuccess, signIn.Error?.ToString());
            Assert.NotNull(signIn.Result);
            var identity = engine.GetIdentity();
            Assert.Equal("alice", identity.Id);
            Assert.Equal(server.Addresses[0], identity.ServiceUri.OriginalString);
            Assert.True(engine.ConnectionInfo.IsConnected);

            Assert.True(Wait<AsyncEndedEventArgs>(cb => engine.SignOutAsync(cb)).IsSuccess);
            Assert.Null(engine.GetIdentity());
            Assert.True(engine.ConnectionInfo.IsDisconnected);

            // Signing in with that string after sign-out must restore the same identity key, so
            // the string stays usable once its session has ended.
            var byTicket = Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(server.Addresses, signIn.Result, true, cb));
            Assert.True(byTicket.IsSuccess, byTicket.Error?.ToString());
            Assert.Equal(identity.Key, engine.GetIdentity().Key);
            SignOut(engine);
        }

        [Fact]
        public void AddEditDeleteSchedule_AnnouncesTagsAndKeepsTheSyncCopy()
        {
            var engine = SignIn("alice");
            // Recording starts after sign-in, so the list holds only tags from the add, edit and
            // delete below. Each Assert.Single on a tag type depends on that.
            var tags = Record(engine);

            var schedule = NewSchedule(engine, "Planning");
            var added = Wait<AsyncEndedEventArgs<IList<int>>>(cb => engine.AddScheduleAsync(new[] { schedule }, cb));
            Assert.True(added.IsSuccess, added.Error?.ToString());
            var key = Assert.Single(added.Result);
            // A change made by this engine is announced here with IsSync false. The sync test
            // shows the same tag arriving with IsSync true.
            var addedTag = Assert.IsType<ScheduleAddedTag>(Assert.Single(tags, p => p.TagType == TagType.ScheduleAdded).Tag);
            Assert.Equal(key, addedTag.Target.Key);
            Assert.False(addedTag.IsSync);
            Assert.Contains(WaitResult<IList<Schedule>>(cb => engine.GetSyncRealScheduleAsync(cb)), p => p.Key == key);

            // The copy constructor carries over the stored key, so the edit targets the schedule
            // just added.
            var edited = new Schedule(addedTag.Target) { Name = "Planning moved" };
            Assert.True(Wait<AsyncEndedEventArgs>(cb => engine.EditScheduleAsync(new[] { edited }, cb)).IsSuccess);
            var changedTag = Assert.IsType<ScheduleChangedTag>(Assert.Single(tags, p => p.TagType == TagType.ScheduleChanged).Tag);
            Assert.Equal("Planning moved", changedTag.Target.Name);
            Assert.Equal("Planning moved", WaitResult<IList<Schedule>>(cb => engine.GetScheduleByKeyAsync(new[] { key }, cb)).Single().Name);

            Assert.True(Wait<AsyncEndedEventArgs>(cb => engine.DeleteScheduleAsync(new[] { key }, cb)).IsSuccess);
            Assert.Equal(key, Assert.IsType<ScheduleDeletedTag>(Assert.Single(tags, p => p.TagType == TagType.ScheduleDeleted).Tag).Key);
            // Deleting a schedule also announces the removal of file links aimed at it, and
            // exactly one such tag is expected, keyed by the deleted schedule.
            Assert.Equal(key, Assert.IsType<FileLinkDeletedByTargetTag>(Assert.Single(tags, p => p.TagType == TagType.FileLinkDeletedByTarget).Tag).Target.Key);
            Assert.DoesNotContain(WaitResult<IList<Schedule>>(cb => engine.GetSyncRealScheduleAsync(cb)), p => p.Key == key);
            Assert.All(tags, p => Assert.Equal(StateType.Tagged, p.StateType));
            SignOut(engine);
        }

        [Fact]
        public void ScheduleAddedBySecondEngine_ArrivesBySync()
        {
            // The watcher syncs every 200 ms, so the writer's change must reach it within Timeout.
            // The change arrives through sync, not through a call made on the watcher.
            var watcher = SignIn("alice", TimeSpan.FromMilliseconds(200));
            var writer = SignIn("alice");
            // The blocking collection lets the test thread wait for a tag raised on an engine
            // thread.
            var arrived = new BlockingCollection<ScheduleAddedTag>();
            watcher.StateChanged += (s, e) =>
            {
                if (e.TagType == TagType.ScheduleAdded) arrived.Add((ScheduleAddedTag)e.Tag);
            };

            // Both engines act for the same user, so the writer's schedule lands in a calendar the
            // watcher syncs.
            var key = WaitResult<IList<int>>(cb => writer.AddScheduleAsync(new[] { NewSchedule(writer, "Synced") }, cb)).Single();

            ScheduleAddedTag tag;
            Assert.True(arrived.TryTake(out tag, Timeout));
            // IsSync true marks a tag that came from sync rather than from a call on this engine.
            Assert.True(tag.IsSync);
            Assert.Equal(key, tag.Target.Key);
            Assert.Contains(WaitResult<IList<Schedule>>(cb => watcher.GetSyncRealScheduleAsync(cb)), p => p.Key == key);
            SignOut(writer);
            SignOut(watcher);
        }

        [Fact]
        public void FailingCalls_ReachTheirCallbacksWithReadableErrors()
        {
            var engine = new ClientEngine();
            // A data call made before any sign-in must still reach its callback with a failure and
            // a message, rather than throw to the caller.
            var signedOut = Wait<AsyncEndedEventArgs<IList<Schedule>>>(cb => engine.GetSyncRealScheduleAsync(cb));
            Assert.False(signedOut.IsSuccess);
            Assert.False(string.IsNullOrWhiteSpace(signedOut.Error.Message));

            // The port was free when it was chosen, so nothing is expected to answer on any of the
            // resolved addresses.
            var unreachable = Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(
                CanonicalAddressResolveMethod.Resolve("localhost:" + StandInServer.GetFreePort(), KnownWcfServiceHost.Core, false), "alice", "alice", false, cb));
            Assert.False(unreachable.IsSuccess);
            // The message names the addresses tried.
            Assert.Contains("http://localhost:", unreachable.Error.Message);

            engine = SignIn("alice");
            // No stored schedule has the key int.MaxValue, so the edit fails on the server. Such a
            // call failure must not drop the engine's connection.
            var missing = new Schedule(NewSchedule(engine, "Nowhere")) { Key = int.MaxValue };
            var edit = Wait<AsyncEndedEventArgs>(cb => engine.EditScheduleAsync(new[] { missing }, cb));
            Assert.False(edit.IsSuccess);
            Assert.False(string.IsNullOrWhiteSpace(edit.Error.Message));
            Assert.True(engine.ConnectionInfo.IsConnected);
            SignOut(engine);
        }

        [Fact]
        public void FileLinkedBeforeItsUpload_StandsAfterIt_AndDownloadGivesTheSameBytes()
        {
            var engine = SignIn("alice");
            var tags = Record(engine);
            // GetTempFileName creates both files empty. The finally block deletes them and signs
            // out even when an assertion fails.
            var source = Path.GetTempFileName();
            var target = Path.GetTempFileName();
            try
            {
                // Larger than one chunk, so it travels in pieces.
                var bytes = Enumerable.Range(0, 1500 * 1000).Select(p => (byte)(p * 7)).ToArray();
                // (byte)(p * 7) wraps modulo 256; for example, p = 37 gives 259, which is stored
                // as 3. Because 7 is odd, the pattern repeats only every 256 bytes, so a piece
                // placed at an offset that is not a multiple of 256 changes the content.
                File.WriteAllBytes(source, bytes);

                // Registering the file gives it a key with IsUploaded false, before any content
                // exists on the server.
                var fileInfo = WaitResult<FileInfo>(cb => engine.AddFileInfoAsync("report.bin", bytes.Length, cb));
                Assert.False(fileInfo.IsUploaded);
                // The editors link the new file to its item before they queue the upload.
                var calendar = WaitResult<IList<Calendar>>(cb => engine.GetSyncCalendarAsync(cb)).First(p => p.OwnerKey == engine.GetIdentity().Key);
                // The link key pairs the file info key with a calendar the user owns. Adding the
                // link must succeed even though the upload has not happened yet.
                var link = new FileLink(true) { Key = new FileLinkKey(true) { FileInfoKey = fileInfo.Key, Target = new FileLinkTarget(true) { Type = FileLinkTargetType.Calendar, Key = calendar.Key } } };
                var linked = Wait<AsyncEndedEventArgs>(cb => engine.AddFileLinkAsync(new[] { link }, cb));
                Assert.True(linked.IsSuccess, linked.Error?.ToString());
                var upload = Wait<AsyncEndedEventArgs>(cb => engine.UploadFileAsync(fileInfo.Key, source, callback: cb));
                Assert.True(upload.IsSuccess, upload.Error?.ToString());
                // After the upload, the Uploaded tag, the stored IsUploaded flag and the earlier
                // link to the calendar must all hold.
                Assert.Equal(fileInfo.Key, Assert.IsType<UploadedTag>(Assert.Single(tags, p => p.TagType == TagType.Uploaded).Tag).FileInfoKey);
                Assert.True(WaitResult<IList<FileInfo>>(cb => engine.GetFileInfoByKeyAsync(new[] { fileInfo.Key }, cb)).Single().IsUploaded);
                Assert.Equal(calendar.Key, WaitResult<IList<FileLink>>(cb => engine.GetFileLinkByFileInfoKeyAsync(new[] { fileInfo.Key }, cb, true)).Single().Key.Target.Key);

                var download = Wait<AsyncEndedEventArgs>(cb => engine.DownloadFileAsync(fileInfo.Key, target, callback: cb));
                Assert.True(download.IsSuccess, download.Error?.ToString());
                Assert.Equal(bytes, File.ReadAllBytes(target));

                // A resumed download goes on from the bytes already there.
                File.WriteAllBytes(target, bytes.Take(1000).ToArray());
                // The argument 1000 is the offset to resume from, matching the 1000 bytes left in
                // the file. If those bytes were ignored and the whole content appended, the file
                // would be 1000 bytes too long and the comparison would fail.
                var resumed = Wait<AsyncEndedEventArgs>(cb => engine.DownloadFileAsync(fileInfo.Key, target, 1000, callback: cb));
                Assert.True(resumed.IsSuccess, resumed.Error?.ToString());
                Assert.Equal(bytes, File.ReadAllBytes(target));
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
                SignOut(engine);
            }
        }

        [Fact]
        public void PublicScheduleConfigWrite_AnnouncesTheFilterChange_HereAndBySync()
        {
            var watcher = SignIn("alice", TimeSpan.FromMilliseconds(200));
            var writer = SignIn("alice");
            var written = Record(writer);
            var synced = new BlockingCollection<StateChangedEventArgs>();
            // Every state change the watcher raises is queued, so Next can skip unrelated ones
            // until the filter change turns up.
            watcher.StateChanged += (s, e) => synced.Add(e);

            var set = Wait<AsyncEndedEventArgs>(cb => writer.SetPublicScheduleConfigAsync(new PublicScheduleConfig(true) { IsInUse = true }, cb));
            Assert.True(set.IsSuccess, set.Error?.ToString());

            // The writer announces the filter change once, as a tagged change. The watcher
            // receives the same change type through sync, with a null tag.
            Assert.Single(written, p => p.TagType == TagType.SchedulableItemFilterRelated);
            Assert.Null(Next(synced, p => p.TagType == TagType.SchedulableItemFilterRelated).Tag);
            SignOut(writer);
            SignOut(watcher);
        }

        [Fact]
        public void RootGroups_ComeForTheRootKeyTheClientSendsToThisServerVersion()
        {
            var engine = SignIn("alice");
            // The group tree asks a server of version 2.0.18 or lower for the root groups with int.MaxValue.
            Assert.True(new Version(engine.GetCachedMetadata().Version) <= new Version(2, 0, 18));

            // A GroupFilter with ParentKey int.MaxValue is how root groups are requested. The data
            // file is expected to hold exactly one root.
            var roots = WaitResult<IList<Group>>(cb => engine.GetGroupAsync(new GroupFilter(true) { ParentKey = int.MaxValue }, null, null, cb));

            Assert.Equal(new[] { "Weldefen" }, roots.Select(p => p.Name));
            SignOut(engine);
        }

        [Fact]
        public void LostConnection_IsRecovered_AndAnEndedSessionSignsOut()
        {
            // This test runs its own server on its own port, so stopping and replacing that server
            // leaves the shared fixture server untouched.
            var port = StandInServer.GetFreePort();
            var dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StandInServer.DefaultDataFileName);
            var addresses = CanonicalAddressResolveMethod.Resolve("localhost:" + port, KnownWcfServiceHost.Core, false);
            var states = new BlockingCollection<StateChangedEventArgs>();
            var errors = new BlockingCollection<ErrorEventArgs>();
            var engine = new ClientEngine();
            using (var standIn = new StandInServer(dataFile, port))
            {
                standIn.Start();
                var signIn = Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(addresses, "bob", "bob", false, cb));
                Assert.True(signIn.IsSuccess, signIn.Error?.ToString());
                // The handlers are attached after sign-in, so only events from the outage onward
                // are queued.
                engine.StateChanged += (s, e) => states.Add(e);
                engine.Error += (s, e) => errors.Add(e);

                // Disposing the server stops its listener. The next call then fails, leaves the
                // engine disconnected and starts connection recovery with a countdown above zero.
                standIn.Dispose();
                var lost = Wait<AsyncEndedEventArgs<IList<Calendar>>>(cb => engine.GetCalendarByKeyAsync(new[] { 2 }, cb, true));
                Assert.False(lost.IsSuccess);
                Assert.False(string.IsNullOrWhiteSpace(lost.Error.Message));
                Assert.True(engine.ConnectionInfo.IsDisconnected);
                var countDown = Next(states, p => p.StateType == StateType.ConnectionRecovery);
                Assert.True(((ConnectionRecoveringTag)countDown.Tag).CountDown > 0);

                // The same server again: the session is still known there.
                standIn.Start();
                // TryConnectAsync is not awaited here; success is seen through the Connection
                // state change taken next.
                engine.TryConnectAsync();
                Next(states, p => p.StateType == StateType.Connection);
                Assert.True(engine.ConnectionInfo.IsConnected);
                // Skips recovery ticks whose countdown has reached 0 and expects the next recovery
                // change to carry a null tag, which ends recovery.
                Assert.Null(Next(states, p => p.StateType == StateType.ConnectionRecovery && !(p.Tag is ConnectionRecoveringTag && ((ConnectionRecoveringTag)p.Tag).CountDown == 0)).Tag);
                var again = Wait<AsyncEndedEventArgs<IList<Calendar>>>(cb => engine.GetCalendarByKeyAsync(new[] { 2 }, cb, true));
                Assert.True(again.IsSuccess, again.Error?.ToString());
            }

            // The server is disposed again at this point, so this call fails and its result is not
            // checked. It puts the engine back into recovery before a new server starts.
            Wait<AsyncEndedEventArgs<IList<Calendar>>>(cb => engine.GetCalendarByKeyAsync(new[] { 2 }, cb, true));
            using (var freshServer = new StandInServer(dataFile, port))
            {
                // A new server knows no session: the engine signs out.
                freshServer.Start();
                engine.TryConnectAsync();
                // Reconnecting to a server that lacks the session must raise SignedOutTag on the
                // Identity state and report a SessionAbortedException through Error.
                Assert.IsType<SignedOutTag>(Next(states, p => p.StateType == StateType.Identity).Tag);
                ErrorEventArgs error;
                Assert.True(errors.TryTake(out error, Timeout));
                Assert.IsType<SessionAbortedException>(error.Error);
                Assert.Null(engine.GetIdentity());
            }
        }

        [Fact]
        public void Reminders_ComeOnceWhenTheirTimeIsReached()
        {
            // Unlike SignIn, this never calls StartAsync. Reminders are driven directly through
            // CheckReminders at chosen clock times.
            var engine = new ClientEngine();
            Assert.True(Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(server.Addresses, "alice", "alice", false, cb)).IsSuccess);
            var reminded = new List<RemindingTag>();
            engine.StateChanged += (s, e) =>
            {
                if (e.StateType == StateType.Reminding) reminded.Add((RemindingTag)e.Tag);
            };
            var schedule = NewSchedule(engine, "Review");
            // The start is tomorrow plus two hours, so the one-day reminder falls due two hours
            // from now. For example, if now is 12:00, the start is tomorrow at 14:00 and the
            // reminder is due today at 14:00.
            var start = DateTime.Now.AddDays(1).AddHours(2);
            schedule.StartDate = new DateTimeOffset(start);
            schedule.EndDate = schedule.StartDate.AddHours(1);
            var key = WaitResult<IList<int>>(cb => engine.AddScheduleAsync(new[] { schedule }, cb)).Single();
            // The timings are set after the schedule is added. Only the one-day timing is in use.
            engine.RemindTimings = new[]
            {
                new RemindTiming(true) { Time = 1, TimeType = RemindTimingTimeType.Day },
                new RemindTiming(true) { Time = 5, TimeType = RemindTimingTimeType.Minute, IsInUse = false },
            };

            // Thirty seconds before the one-day mark nothing may come. Thirty seconds after it,
            // exactly one reminder for this schedule is expected, and its period must start within
            // one second of start.
            engine.CheckReminders(start.AddDays(-1).AddSeconds(-30));
            Assert.DoesNotContain(reminded.SelectMany(p => p.Schedules), p => p.Schedule.Key == key);
            engine.CheckReminders(start.AddDays(-1).AddSeconds(30));
            var reminder = Assert.Single(reminded.SelectMany(p => p.Schedules), p => p.Schedule.Key == key);
            Assert.Equal(start, reminder.Period.StartDate.Value, TimeSpan.FromSeconds(1));
            // The unused 5-minute timing gives nothing, and the day's reminder is not repeated.
            engine.CheckReminders(start.AddMinutes(-4));
            // Four minutes before the start, the five-minute timing would be due, but it is
            // disabled; the one-day reminder must not be repeated either, so the count stays at
            // one.
            Assert.Single(reminded.SelectMany(p => p.Schedules), p => p.Schedule.Key == key);

            Assert.True(Wait<AsyncEndedEventArgs>(cb => engine.DeleteScheduleAsync(new[] { key }, cb)).IsSuccess);
            SignOut(engine);
        }

        #region Helpers

        /// <summary>
        /// Uses the user id as the password. A given sync interval is set before StartAsync is
        /// called.
        /// </summary>
        private ClientEngine SignIn(string userId, TimeSpan? syncInterval = null)
        {
            var engine = new ClientEngine();
            if (syncInterval.HasValue) engine.SyncInterval = syncInterval.Value;
            engine.StartAsync();
            var e = Wait<AsyncEndedEventArgs<string>>(cb => engine.SignInAsync(server.Addresses, userId, userId, false, cb));
            Assert.True(e.IsSuccess, e.Error?.ToString());
            return engine;
        }

        /// <summary>
        /// Fails the test if sign-out does not succeed.
        /// </summary>
        private static void SignOut(ClientEngine engine)
        {
            var e = Wait<AsyncEndedEventArgs>(cb => engine.SignOutAsync(cb));
            Assert.True(e.IsSuccess, e.Error?.ToString());
        }

        /// <summary>
        /// A schedule tomorrow, in the sync period, in a calendar the user owns.
        /// </summary>
        private static Schedule NewSchedule(ClientEngine engine, string name)
        {
            var identity = engine.GetIdentity();
            // Picks the first synced calendar that the signed-in user owns. First throws if there
            // is none.
            var calendar = WaitResult<IList<Calendar>>(cb => engine.GetSyncCalendarAsync(cb)).First(p => p.OwnerKey == identity.Key);
            // This is tomorrow at 10:00 local time, and DateTimeOffset takes the local offset for
            // that moment.
            var start = new DateTimeOffset(DateTime.Today.AddDays(1).AddHours(10));
            return new Schedule(true)
            {
                Name = name,
                OwnerKey = identity.Key,
                StartDate = start,
                EndDate = start.AddHours(1),
                CalendarKeys = new[] { calendar.Key },
            };
        }

        /// <summary>
        /// The tagged changes the engine announces from now on.
        /// </summary>
        private static List<StateChangedEventArgs> Record(ClientEngine engine)
        {
            var tags = new List<StateChangedEventArgs>();
            engine.StateChanged += (s, e) =>
            {
                // StateChanged can fire on engine threads, so each add is done under a lock on the
                // list.
                if (e.StateType == StateType.Tagged) lock (tags) tags.Add(e);
            };
            return tags;
        }

        /// <summary>
        /// Runs start with a callback that stores the arguments and sets the event, then blocks up
        /// to Timeout. A callback invoked on the caller's thread still sets the event but leaves
        /// result null. The NotNull assertion then fails the test, which is how this helper
        /// enforces that callbacks arrive on another thread.
        /// </summary>
        private static T Wait<T>(Action<Action<T>> start) where T : AsyncEndedEventArgs
        {
            var callerThread = Thread.CurrentThread.ManagedThreadId;
            T result = null;
            using (var done = new ManualResetEventSlim())
            {
                start(e =>
                {
                    // Callbacks never run on the caller's thread.
                    if (Thread.CurrentThread.ManagedThreadId != callerThread) result = e;
                    done.Set();
                });
                Assert.True(done.Wait(Timeout), "The callback did not come.");
            }
            Assert.NotNull(result);
            return result;
        }

        /// <summary>
        /// Takes queued events in order and drops those that do not match. Each take waits up to
        /// Timeout, so the whole search can last longer while unrelated events keep arriving.
        /// </summary>
        private static StateChangedEventArgs Next(BlockingCollection<StateChangedEventArgs> states, Func<StateChangedEventArgs, bool> match)
        {
            StateChangedEventArgs e;
            while (states.TryTake(out e, Timeout))
            {
                if (match(e)) return e;
            }
            throw new TimeoutException("The state change did not come.");
        }

        /// <summary>
        /// Wait plus a success check that returns the typed result. On failure, the assertion
        /// message is the error's text.
        /// </summary>
        private static T WaitResult<T>(Action<Action<AsyncEndedEventArgs<T>>> start)
        {
            var e = Wait(start);
            Assert.True(e.IsSuccess, e.Error?.ToString());
            return e.Result;
        }

        #endregion
    }
}
