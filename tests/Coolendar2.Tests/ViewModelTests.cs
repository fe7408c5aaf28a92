/*
 * Exercises client view models that can be built on the current thread's Dispatcher without any
 * window. It covers the schedule filter's persisted state and its word matching, the state machine
 * of one upload/download item, the search page counter, and a reminder timing's derived minutes
 * and text together with its change notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.DataContracts.Tests;
using Xunit;

namespace Coolendar2.Tests
{
    /// <summary>
    /// The rules of Coolendar2.exe's view models that run without WPF: the schedule filter, a
    /// transfer of the upload/download queue, the search pages and the remind timings.
    /// </summary>
    public class ViewModelTests
    {
        public ViewModelTests()
        {
            Pinned.CultureAndZone();
        }

        [Fact]
        public void FilterRecoversWhatItPersistedAndDefaultsOnDamagedData()
        {
            // The settings carry extra blanks and a duplicated, unsorted key list, so the round
            // trip below shows how the persisted form is normalized.
            var filter = new SchedulableItemFilterViewModel(Dispatcher.CurrentDispatcher)
            {
                SearchWords = "  team   meeting ",
                UnselectedCalendarKeys = new[] { 7, 3, 7 },
                IsCalendarlessScheduleIncluded = false,
                IsImportantOnly = true,
                IsCompletedTaskIncluded = false,
                IsLeaveTopicIncluded = false,
            };

            var recovered = new SchedulableItemFilterViewModel(Dispatcher.CurrentDispatcher);
            recovered.Recover(filter.Persist());
            // After persisting and recovering, the blanks are collapsed and trimmed, and the keys
            // come back sorted with the duplicate dropped: {7, 3, 7} becomes {3, 7}.
            Assert.Equal("team meeting", recovered.SearchWords);
            Assert.Equal(new[] { 3, 7 }, recovered.UnselectedCalendarKeys);
            Assert.False(recovered.IsCalendarlessScheduleIncluded);
            Assert.True(recovered.IsImportantOnly);
            // With completed tasks and leave topics switched off, the task and topic switches come
            // back null, while their other sub-options stay true.
            Assert.Null(recovered.IsTaskIncluded);
            Assert.Null(recovered.IsTopicIncluded);
            Assert.True(recovered.IsScheduleIncluded && recovered.IsInCompletedTaskIncluded && recovered.IsCustomTopicIncluded);

            // Damaged persisted data resets every setting to its default instead of keeping the
            // values recovered a moment earlier.
            recovered.Recover("<not persisted data");
            Assert.Null(recovered.SearchWords);
            Assert.Empty(recovered.UnselectedCalendarKeys);
            Assert.False(recovered.IsImportantOnly);
            Assert.True(recovered.IsCalendarlessScheduleIncluded);
            Assert.Equal(true, recovered.IsTaskIncluded);
            Assert.Equal(true, recovered.IsTopicIncluded);
        }

        /// <summary>
        /// Each case gives search words, name, description and the expected result. Matching
        /// ignores case, and every word must appear in the name or the description: "team room"
        /// passes with "team" in the name and "room" in the description, while "team lunch" fails
        /// because "lunch" is in neither. Null words match anything.
        /// </summary>
        [Theory]
        [InlineData(null, "Lunch", null, true)]
        [InlineData("TEAM meet", "Team meeting", null, true)]
        [InlineData("team room", "Team meeting", "Room 3", true)]
        [InlineData("team lunch", "Team meeting", "Room 3", false)]
        public void FilterKeepsItemsHoldingEverySearchWordIgnoringCase(string searchWords, string name, string description, bool expected)
        {
            var filter = new SchedulableItemFilterViewModel(Dispatcher.CurrentDispatcher) { SearchWords = searchWords };

            Assert.Equal(expected, filter.IsSearchSatisfied(name, description));
        }

        [Fact]
        public void TransferEndsFinishedFailedOrCanceledAndResetsToStandBy()
        {
            // Each call makes a fresh download item, which the false argument selects as the state
            // texts below show. 200 is the total size: TransferredSize reaches it on completion,
            // and progress percentages are taken against it. The item is started before it is
            // returned.
            Func<UploadDownloadViewModel> startDownload = () =>
            {
                var item = new UploadDownloadViewModel(Dispatcher.CurrentDispatcher, false, 5, 200, Path.Combine(Path.GetTempPath(), "report.pdf"));
                item.Start();
                return item;
            };

            var finished = startDownload();
            // Ending without an error completes the transfer even though only 40 was reported: the
            // size jumps to the full 200 and the progress to 100, and no remaining time is shown.
            finished.ReportProgress(40);
            finished.End(null, false);
            Assert.Equal(UploadDownloadState.Completed, finished.State);
            Assert.Equal(200, finished.TransferredSize);
            Assert.Equal(100, finished.Progress);
            Assert.Null(finished.RemainingTimeText);
            Assert.Equal(Resources.UploadDownloadListItem_Label_DownloadCompleted, finished.StateText);

            var failed = startDownload();
            // An error's message becomes the state text.
            failed.End(new IOException("The disk is full."), false);
            Assert.Equal(UploadDownloadState.Error, failed.State);
            Assert.Equal("The disk is full.", failed.StateText);

            var canceled = startDownload();
            // With the second argument true, the canceled item still counts as both an error state
            // and an ended state, but its text is the canceled-by-user resource rather than the
            // exception's message.
            canceled.End(new OperationCanceledException(), true);
            Assert.True(canceled.IsErrorState && canceled.IsEndedState);
            Assert.Equal(Resources.UploadDownloadListViewModel_S_CanceledByUser, canceled.StateText);

            // Reset returns the item to stand-by and clears the error and the transferred size, so
            // it can be started again.
            canceled.Reset();
            Assert.Equal(UploadDownloadState.StandBy, canceled.State);
            Assert.Null(canceled.ErrorMessage);
            Assert.Equal(0, canceled.TransferredSize);
            Assert.Equal(Resources.UploadDownloadListItem_Label_DownloadStandBy, canceled.StateText);

            // A resumed transfer starts again from the bytes already there.
            canceled.Start(50);
            Assert.True(canceled.IsInProgressState);
            // Progress is a percentage of the 200-byte total: 50 / 200 gives 25.
            Assert.Equal(25, canceled.Progress);
        }

        /// <summary>
        /// The parameters are the first item's zero-based index, the count of items known from that
        /// index, the page size, and then the expected one-based first and last numbers and whether
        /// more items follow. For index 20 with 11 known and a page size of 10, the page shows 21
        /// to 30, and the eleventh known item means more follow. With exactly 10 known, none
        /// follow. Index 0 with 4 known shows 1 to 4.
        /// </summary>
        [Theory]
        [InlineData(20, 11, 10, 21, 30, true)]
        [InlineData(10, 10, 10, 11, 20, false)]
        [InlineData(0, 4, 10, 1, 4, false)]
        public void SearchPageShowsItsItemNumbersAndWhetherMoreFollow(int firstItemIndex, int knownCount, int pageSize, int firstItemNo, int lastItemNo, bool hasMoreItem)
        {
            var pageRunner = new PageRunnerViewModel();

            pageRunner.SetPageInfo(firstItemIndex, knownCount, pageSize);

            Assert.Equal(firstItemNo, pageRunner.FirstItemNo);
            Assert.Equal(lastItemNo, pageRunner.LastItemNo);
            Assert.Equal(hasMoreItem, pageRunner.HasMoreItem);
        }

        [Fact]
        public void RemindTimingTextAndMinutesFollowTimeAndUnitAndGoBackIntoTheContract()
        {
            var timing = new RemindTimingViewModel(new RemindTiming(true) { Time = 2, TimeType = RemindTimingTimeType.Hour });
            // TimeInMinute is Time multiplied by the unit's length in minutes: 2 hours give 120,
            // and later 3 days give 3 * 1440 = 4320.
            Assert.Equal(120, timing.TimeInMinute);
            Assert.Equal("2 hour(s) before", timing.TimingString);

            var changed = new List<string>();
            timing.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            timing.TimeType = RemindTimingTimeType.Day;
            timing.Time = 3;
            // Each setter raises its own change first and then the two derived properties, always
            // with TimeInMinute before TimingString.
            Assert.Equal(new[] { "TimeType", "TimeInMinute", "TimingString", "Time", "TimeInMinute", "TimingString" }, changed);
            Assert.Equal(4320, timing.TimeInMinute);
            Assert.Equal("3 day(s) before", timing.TimingString);

            timing.IsInUse = false;
            // ToRemindTiming yields a contract equal by value to one built directly, including the
            // IsInUse change made through the view model.
            Assert.Equal(new RemindTiming(true) { IsInUse = false, Time = 3, TimeType = RemindTimingTimeType.Day }, timing.ToRemindTiming());
        }
    }
}
