/*
 * Builds a paginated print preview of a list schedule for the period around BaseDate. LoadAsync
 * fetches schedules, public schedules, topics and tasks through ListScheduleViewModel, then groups
 * them by day through a collection view. It flattens the days into one ordered list of day
 * headers, filtered items and "no item" placeholders. An off-screen print view then takes these
 * entries one at a time and is measured after each, so a new page view model starts whenever the
 * content grows taller than the page. Filter changes and page size or padding changes all go
 * through one lazily created DelayedAction, which reruns the load.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Weldefen.Coolendar2.Controls;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.Views;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi.DataContracts;

#endregion

namespace Weldefen.Coolendar2.ViewModels
{
    public class ListScheduleListPrintPreviewViewModel : PrintPreviewViewModel
    {
        #region Properties

        /// <summary>
        /// Backing field for the lazily created DelayedAction; only the property below should
        /// create or read it, so that every trigger shares one instance.
        /// </summary>
        private DelayedAction applyingFilterOrPageMediaInfoDelayedAction;

        private SchedulableItemFilterViewModel schedulableItemFilterViewModel;

        /// <summary>
        /// Created on first use, so it is bound to this view model's Dispatcher and runs
        /// ApplySchedulableItemFilterOrPageMediaInfo at Loaded priority. The filter setter, the
        /// filter handler and the page media handler all call OverrideNRun on this same instance.
        /// </summary>
        private DelayedAction ApplyingFilterOrPageMediaInfoDelayedAction
        {
            get
            {
                if (applyingFilterOrPageMediaInfoDelayedAction == null)
                {
                    applyingFilterOrPageMediaInfoDelayedAction = new DelayedAction(ApplySchedulableItemFilterOrPageMediaInfo,
                                                                                   DispatcherPriority.Loaded,
                                                                                   Dispatcher, 500);
                }

                return applyingFilterOrPageMediaInfoDelayedAction;
            }
        }

        /// <summary>
        /// Reloads only when IsNormal or IsEmpty is true; in any other content state the request is
        /// dropped, and LoadAsync also refuses while IsInProgress holds.
        /// </summary>
        private void ApplySchedulableItemFilterOrPageMediaInfo()
        {
            if (!IsNormal && !IsEmpty) return;

            LoadAsync();
        }

        public SchedulableItemFilterViewModel SchedulableItemFilterViewModel
        {
            get { return schedulableItemFilterViewModel; }
            // Detaches from the old filter before attaching to the new one, so a replaced filter
            // can no longer trigger reloads. Assigning the same instance returns early, which
            // avoids subscribing twice. Assigning null only detaches and does not reload.
            set
            {
                if (schedulableItemFilterViewModel == value) return;

                if (schedulableItemFilterViewModel != null)
                    schedulableItemFilterViewModel.FilterChanged -=
                        SchedulableItemFilterViewModel_FilterChanged;

                schedulableItemFilterViewModel = value;
                if (schedulableItemFilterViewModel != null)
                {
                    schedulableItemFilterViewModel.FilterChanged += SchedulableItemFilterViewModel_FilterChanged;
                    ApplyingFilterOrPageMediaInfoDelayedAction.OverrideNRun();
                }
            }
        }

        private void SchedulableItemFilterViewModel_FilterChanged(object sender, EventArgs e)
        {
            ApplyingFilterOrPageMediaInfoDelayedAction.OverrideNRun();
        }

        /// <summary>
        /// The pagination below reads OrientedPageMediaWidth, OrientedPageMediaHeight and
        /// OrientedPageMediaPadding, so a change to the page size or padding reported by the base
        /// class must rebuild the pages.
        /// </summary>
        private void ListScheduleListPrintPreviewViewModel_PropertyChanged(object sender,
                                                                           System.ComponentModel.
                                                                               PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PageMediaSize":
                case "PageMediaPadding":
                    ApplyingFilterOrPageMediaInfoDelayedAction.OverrideNRun();
                    return;
            }
        }

        /// <summary>
        /// Fixed to portrait; the pagination measures against the oriented page media sizes for
        /// this orientation.
        /// </summary>
        public override PrintOrientation PrintOrientation
        {
            get { return PrintOrientation.Portrait; }
        }

        /// <summary>
        /// Starts at the moment of construction. Changing BaseDate or either day count does not
        /// reload on its own; the new values take effect on the next LoadAsync through
        /// AdjustPeriod.
        /// </summary>
        private DateTime baseDate = DateTime.Now;

        public DateTime BaseDate
        {
            get { return baseDate; }
            set
            {
                SetProperty(ref baseDate, value, new[] {"BaseDate"});
            }
        }

        private int dayCountBeforeBaseDate;

        public int DayCountBeforeBaseDate
        {
            get { return dayCountBeforeBaseDate; }
            set
            {
                SetProperty(ref dayCountBeforeBaseDate, value, new[] {"DayCountBeforeBaseDate"});
            }
        }

        private int dayCountAfterBaseDate;

        public int DayCountAfterBaseDate
        {
            get { return dayCountAfterBaseDate; }
            set
            {
                SetProperty(ref dayCountAfterBaseDate, value, new[] {"DayCountAfterBaseDate"});
            }
        }

        private Period period;

        /// <summary>
        /// Set only by AdjustPeriod, so it reflects the values at the last load, not later edits to
        /// BaseDate or the day counts.
        /// </summary>
        public Period Period
        {
            get { return period; }
            private set
            {
                SetProperty(ref period, value, new[] {"Period"});
            }
        }

        private string periodText;

        public string PeriodText
        {
            get { return periodText; }
            private set
            {
                SetProperty(ref periodText, value, new[] {"PeriodText"});
            }
        }

        private ObservableCollection<ListScheduleListPrintViewModel> listScheduleListPrintViewModels;

        public ObservableCollection<ListScheduleListPrintViewModel> ListScheduleListPrintViewModels
        {
            get
            {
                if (listScheduleListPrintViewModels == null)
                {
                    listScheduleListPrintViewModels = new ObservableCollection<ListScheduleListPrintViewModel>();
                }

                return listScheduleListPrintViewModels;
            }
        }

        /// <summary>
        /// LoadAsync calls this before requesting data, so the request, the grouping and the page
        /// layout all use the same period and heading text.
        /// </summary>
        private void AdjustPeriod()
        {
            Period = ListScheduleViewModel.GetPeriod(BaseDate, DayCountBeforeBaseDate, DayCountAfterBaseDate);

            PeriodText = ListScheduleViewModel.GetPeriodText(BaseDate, DayCountBeforeBaseDate, DayCountAfterBaseDate);
        }

        #endregion

        #region Constructor/Destructor

        public ListScheduleListPrintPreviewViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            // Subscribes to its own PropertyChanged so that base-class page media changes reach
            // the reload logic above.
            PropertyChanged += ListScheduleListPrintPreviewViewModel_PropertyChanged;
        }

        #endregion

        /// <summary>
        /// A load needs a signed-in identity, a live connection and no load already in progress.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !IsInProgress;
        }

        /// <summary>
        /// Each call rebuilds every page from scratch. Control passes from the data request, to a
        /// Loaded-priority dispatcher callback that builds the entry list, to a self-rescheduling
        /// pagination step. The optional callback fires once: on refusal, on error, or after the
        /// last entry has been paged.
        /// </summary>
        public void LoadAsync(Action<AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            // Check for can-execute
            if (!CanLoadAsync(forceRefresh))
            {
                // A refused load still completes the callback, with
                // LoadAsyncNotAvailableException.Empty, so callers waiting on it are not left
                // hanging.
                if (callback != null)
                    callback(
                        new AsyncEndedEventArgs
                            <ListScheduleViewModel.LoadDataResult>(
                            LoadAsyncNotAvailableException.Empty));

                return;
            }

            ContentViewState = ContentViewState.Progress;

            // The clear is queued at Loaded priority before the result handler, which is later
            // queued at the same priority. The old pages are therefore removed before new ones are
            // added.
            BeginInvoke(() => ListScheduleListPrintViewModels.Clear(), DispatcherPriority.Loaded);

            AdjustPeriod();

            // The first argument comes from the freshly adjusted Period through
            // ClientEngine.IsInSyncPeriod; forceRefresh is passed through to the data request.
            ListScheduleViewModel.LoadDataAsync(ClientEngine.IsInSyncPeriod(new PeriodOffset(Period)),
                BaseDate, DayCountBeforeBaseDate, DayCountAfterBaseDate, true, (e) =>
                {
                    // Every state change from the result is posted back through BeginInvoke at
                    // Loaded priority, whether the load failed or succeeded.
                    if (!e.IsSuccess)
                        BeginInvoke(() =>
                        {
                            ContentViewState = ContentViewState.Error;
                            ErrorMessage = e.Error.Message;

                            if (callback != null)
                                callback(e);
                        }, DispatcherPriority.Loaded);
                    else
                        BeginInvoke(() =>
                        {
                            // The identity is checked again because it can be gone by the time the
                            // data arrives; that case is reported as an error with S_NoIdentity.
                            var identity = App.Engine.GetIdentity();
                            if (identity == null)
                            {
                                ContentViewState = ContentViewState.Error;
                                ErrorMessage = Resources.S_NoIdentity;

                                if (callback != null)
                                    callback(new AsyncEndedEventArgs<ListScheduleViewModel.LoadDataResult>(
                                        new Exception(Resources.S_NoIdentity)));

                                return;
                            }

                            // Flat list in print order: for each day, a header followed by either
                            // its filtered items or one "no item" placeholder.
                            var resolvedItemViewModels = new List<ViewModel>();

                            // Get current period.
                            var period = Period; // Must be stored in temp variable to prevent trim-during-save.
                            // A fresh, empty collection view is used only to group the items by
                            // day. Its first group description must be a
                            // ListScheduleGroupDescription, and its period needs the start and end
                            // dates that AdjustPeriod produced.
                            var schedulableItemCollectionView
                                = ListScheduleViewModel.CreateSchedulableItemCollectionView(new ObservableCollection<SchedulableItemViewModel>());
                            ((ListScheduleGroupDescription)schedulableItemCollectionView.GroupDescriptions[0])
                                .SetPeriod(Dispatcher, period.StartDate.Value, period.EndDate.Value);

                            // Create schedulable item view models.
                            foreach (var schedule in e.Result.Schedules)
                            {
                                // Matches the schedule's user settings and owner by key; when no
                                // match exists, null is passed on to AddScheduleToList.
                                var scheduleUserSetting
                                    = e.Result.ScheduleUserSettings.FirstOrDefault(p => p.ScheduleKey == schedule.Key);
                                var owner
                                    = e.Result.Users.FirstOrDefault(p => p.Key == schedule.OwnerKey);

                                // The Add helpers put items into the view's source collection and
                                // are given the filter view model, whose result is later read from
                                // IsFilterSatisfied.
                                ListScheduleViewModel.AddScheduleToList(Dispatcher, Period, schedulableItemCollectionView.SourceCollection as ObservableCollection<SchedulableItemViewModel>, period.StartDate.Value, period.EndDate.Value,
                                    e.Result.SyncCalendars, e.Result.SyncCalendarUserSettings,
                                    e.Result.Groups, e.Result.Users, e.Result.FileLinks, schedule, scheduleUserSetting, owner, SchedulableItemFilterViewModel);
                            }

                            foreach (var publicSchedule in e.Result.PublicSchedules)
                                ListScheduleViewModel.AddPublicScheduleToList(Dispatcher, schedulableItemCollectionView.SourceCollection as ObservableCollection<SchedulableItemViewModel>, period.StartDate.Value, period.EndDate.Value,
                                    e.Result.PublicCalendars, e.Result.PublicCalendarUserSettings,
                                    publicSchedule, SchedulableItemFilterViewModel);

                            foreach (var topic in e.Result.Topics)
                                ListScheduleViewModel.AddTopicToList(Dispatcher, schedulableItemCollectionView.SourceCollection as ObservableCollection<SchedulableItemViewModel>, period.StartDate.Value, period.EndDate.Value,
                                    topic, e.Result.Users, SchedulableItemFilterViewModel);

                            foreach (var task in e.Result.Tasks)
                                ListScheduleViewModel.AddTaskToList(Dispatcher, Period, schedulableItemCollectionView.SourceCollection as ObservableCollection<SchedulableItemViewModel>, period.StartDate.Value, period.EndDate.Value,
                                    e.Result.FileLinks, task, SchedulableItemFilterViewModel);

                            // For each day group: copy the group's items into its group name and
                            // refresh it, add a header, then add only the items that pass the
                            // filter. For example, a day with three items of which one passes
                            // yields a header and one item, while a day where none pass yields a
                            // header and a placeholder.
                            foreach (CollectionViewGroup group in schedulableItemCollectionView.Groups)
                            {
                                var groupName = (ListScheduleGroupDescription.GroupName)group.Name;
                                groupName.Items = group.Items;
                                groupName.RefreshSchedulableItemViewModelRelatedProperty();

                                resolvedItemViewModels.Add(new ListScheduleListPrintGroupHeaderViewModel(groupName.Date,
                                    groupName.IsHoliday));

                                if (group.Items.Any(p => ((SchedulableItemViewModel)p).IsFilterSatisfied))
                                {
                                    foreach (SchedulableItemViewModel item in group.Items)
                                        if (item.IsFilterSatisfied)
                                            resolvedItemViewModels.Add(item);
                                }
                                else
                                {
                                    resolvedItemViewModels.Add(new ListScheduleListPrintNoItemViewModel());
                                }
                            }

                            #region Prepare print dependency

                            // This view is never shown; it is measured to decide where each page
                            // breaks, at the page width and with the page padding.
                            var printView = ListScheduleListPrintDocumentPaginator.CreateListScheduleListPrintView();

                            printView.Width = OrientedPageMediaWidth;
                            printView.Padding = OrientedPageMediaPadding;

                            // Pages are numbered from 1, and each new page gets the current page
                            // count plus one.
                            ListScheduleListPrintViewModels.Add(new ListScheduleListPrintViewModel(Dispatcher, 1, this));
                            var currentPrintViewModel = ListScheduleListPrintViewModels.Last();
                            var currentItemViewModels = currentPrintViewModel.ItemViewModels;
                            printView.DataContext = currentPrintViewModel;
                            var currentResolvedItemIndex = 0;

                            #endregion

                            #region Calculate pagination.

                            // Declared as null first so that the lambda can refer to itself when
                            // it reschedules.
                            Action calculatePagesAction = null;
                            calculatePagesAction = () =>
                            {
                                // The check runs at the start of the following step, so it judges
                                // the entry appended in the previous step. Each append adds two
                                // entries, an item or header followed by its separator, so the
                                // entry at Count - 2 is the one that overflowed.
                                if (printView.ActualHeight > OrientedPageMediaHeight)
                                {
                                    // If the overflowing entry is not a header, the last day
                                    // header on this page and the entry after it (its header
                                    // separator) are copied to the new page first, so the day's
                                    // heading repeats there. The overflowing entry and its
                                    // separator then move over.
                                    if (currentItemViewModels.Count > 2)
                                    {
                                        var newPrintViewModel = new ListScheduleListPrintViewModel(Dispatcher, ListScheduleListPrintViewModels.Count + 1, this);
                                        var newItemViewModels = newPrintViewModel.ItemViewModels;
                                        ListScheduleListPrintViewModels.Add(newPrintViewModel);

                                        // Move the last two items from the current container to the new container.
                                        if (currentItemViewModels.ElementAt(currentItemViewModels.Count - 2).GetType()
                                            != typeof(ListScheduleListPrintGroupHeaderViewModel))
                                        {
                                            var lastPrintGroupHeaderViewModel =
                                                (ListScheduleListPrintGroupHeaderViewModel)
                                                currentItemViewModels.LastOrDefault(
                                                    p => p is ListScheduleListPrintGroupHeaderViewModel);
                                            if (lastPrintGroupHeaderViewModel != null)
                                            {
                                                newItemViewModels.Add(lastPrintGroupHeaderViewModel);
                                                newItemViewModels.Add(
                                                    currentItemViewModels.ElementAt(
                                                        currentItemViewModels.IndexOf(lastPrintGroupHeaderViewModel) + 1));
                                            }
                                        }
                                        newItemViewModels.Add(currentItemViewModels.ElementAt(currentItemViewModels.Count - 2));
                                        newItemViewModels.Add(currentItemViewModels.ElementAt(currentItemViewModels.Count - 1));

                                        currentItemViewModels.RemoveAt(currentItemViewModels.Count - 1);
                                        currentItemViewModels.RemoveAt(currentItemViewModels.Count - 1);
                                        // If the page now ends after an entry other than a header,
                                        // its trailing separator is replaced with a plain
                                        // separator. This undoes the header separator that was
                                        // swapped in when a header had been appended after that
                                        // entry.
                                        if (currentItemViewModels.ElementAt(currentItemViewModels.Count - 2).GetType()
                                            != typeof(ListScheduleListPrintGroupHeaderViewModel))
                                        {
                                            currentItemViewModels.RemoveAt(currentItemViewModels.Count - 1);
                                            currentItemViewModels.Add(new ListScheduleListPrintSeparatorViewModel());
                                        }

                                        currentPrintViewModel = newPrintViewModel;
                                        currentItemViewModels = currentPrintViewModel.ItemViewModels;
                                        printView.DataContext = currentPrintViewModel;
                                    }
                                    else // Move the failed item to the new container.
                                    {
                                        // A page holding only one entry and its separator cannot
                                        // be split further. The separator is dropped, the
                                        // oversized entry stays alone on this page, and a fresh
                                        // page starts only if entries remain. For example,
                                        // [bigItem, separator] becomes [bigItem].
                                        currentItemViewModels.RemoveAt(currentItemViewModels.Count - 1);
                                        if (currentResolvedItemIndex < resolvedItemViewModels.Count)
                                        {
                                            var newPrintViewModel = new ListScheduleListPrintViewModel(Dispatcher, ListScheduleListPrintViewModels.Count + 1, this);
                                            ListScheduleListPrintViewModels.Add(newPrintViewModel);

                                            currentPrintViewModel = newPrintViewModel;
                                            currentItemViewModels = currentPrintViewModel.ItemViewModels;
                                            printView.DataContext = currentPrintViewModel;
                                        }
                                    }
                                }

                                // Check if it has been the end of the items.
                                if (currentResolvedItemIndex >= resolvedItemViewModels.Count)
                                {
                                    // Detaches the measuring view from the last page. Once the
                                    // total is known, every page receives the same page count.
                                    printView.DataContext = null;

                                    foreach (var item in ListScheduleListPrintViewModels)
                                    {
                                        item.PageCount = ListScheduleListPrintViewModels.Count;
                                    }

                                    ContentViewState = ContentViewState.Normal;

                                    if (callback != null)
                                        callback(e);
                                    return;
                                }

                                // Append the next item.
                                var resolvedItemViewModel = resolvedItemViewModels[currentResolvedItemIndex++];
                                // Before a day header, the previous entry's trailing separator
                                // becomes a header separator; the header is then followed by its
                                // own header separator. Other entries get a plain separator.
                                if (resolvedItemViewModel is ListScheduleListPrintGroupHeaderViewModel)
                                {
                                    if (currentItemViewModels.Count > 0)
                                    {
                                        currentItemViewModels.RemoveAt(currentItemViewModels.Count - 1);
                                        currentItemViewModels.Add(new ListScheduleListPrintGroupHeaderSeparatorViewModel());
                                    }

                                    currentItemViewModels.Add(resolvedItemViewModel);
                                    currentItemViewModels.Add(new ListScheduleListPrintGroupHeaderSeparatorViewModel());
                                }
                                else
                                {
                                    currentItemViewModels.Add(resolvedItemViewModel);
                                    currentItemViewModels.Add(new ListScheduleListPrintSeparatorViewModel());
                                }

                                // Measuring with unlimited height lets the view report its full
                                // content height, which the next step compares against the page
                                // height.
                                printView.Measure(new Size(OrientedPageMediaWidth, double.PositiveInfinity));
                                printView.Arrange(new Rect(new Point(0, 0), printView.DesiredSize));

                                // Scan the rest items.
                                Dispatcher.BeginInvoke(calculatePagesAction, DispatcherPriority.ContextIdle);
                            };
                            // The first step runs at once on an empty first page; it finds no
                            // overflow and appends the first entry.
                            calculatePagesAction();

                            #endregion
                        }, DispatcherPriority.Loaded);
                }, forceRefresh);
        }
    }
}
