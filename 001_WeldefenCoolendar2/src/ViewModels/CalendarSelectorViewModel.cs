/*
 * Keeps a set of selected calendars for display: it loads them by key from the engine, wraps each
 * one in a CalendarViewModel, and keeps a joined name text, a tooltip and a single display color
 * in step with that set. LoadAsync drives loading. It calls the static LoadDataAsync, which
 * fetches calendars and then their user settings, and hands the result back on a thread-pool
 * thread. The view models are built there and then added to the collection on the dispatcher.
 * Every change to the collection, and every engine notice that Update lets through, re-runs the
 * two delayed actions that rebuild the text and the color. All collection changes and
 * derived-property updates are queued on the dispatcher at Loaded priority.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;


using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
	public class CalendarSelectorViewModel : UpdatableViewModel, IContentCompletableViewModel
	{
        #region DataTypes

        /// <summary>
        /// Carries the calendars and their per-user settings that LoadDataAsync fetched, as one
        /// result; both lists must be non-null or the constructor throws.
        /// </summary>
        public class LoadDataResult
        {
            public LoadDataResult(IList<Calendar> calendars, IList<CalendarUserSetting> calendarUserSettings)
            {
                if (null == calendars)
                    throw new ArgumentNullException("calendars");
                if (null == calendarUserSettings)
                    throw new ArgumentNullException("calendarUserSettings");

                this.Calendars = calendars;
                this.CalendarUserSettings = calendarUserSettings;
            }

            public IList<Calendar> Calendars { get; private set; }
            public IList<CalendarUserSetting> CalendarUserSettings { get; private set; }

        }
        #endregion

        #region Constructors

        public CalendarSelectorViewModel(Dispatcher dispatcher) : base(dispatcher)
		{
            
        }

        #endregion

        #region Fields

        private bool isReadOnly = false;
        private bool? isImportant = null;
        private bool? isInUse = null;

        private bool isWriteScheduleAvailableOnly = false;

        /// <summary>
        /// Created lazily by SelectedCalendarViewModels so that the CollectionChanged handler is
        /// attached exactly once.
        /// </summary>
        private ObservableCollection<CalendarViewModel> selectedCalendarViewModels;
        /// <summary>
        /// A sorted view over selectedCalendarViewModels; the text and color refreshes read items
        /// through it, so both follow its sort order rather than insertion order.
        /// </summary>
        private ListCollectionView selectedCalendarCollectionView = null;

        private SourceLibrary.DelayedAction updateSelectedCalendarsTextDelayedAction;
        private string selectedCalendarsText;
        private string selectedCalendarsToolTipText;

        private SourceLibrary.DelayedAction updateSelectedCalendarsColorDelayedAction;
        private Color selectedCalendarsColor = PredefinedColors.DefaultScheduleColor;

        #endregion

        #region Properties

        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { SetProperty(ref isReadOnly, value, "IsReadOnly"); }
        }

        public bool? IsImportant
        {
            get { return isImportant; }
            set { SetProperty(ref isImportant, value, "IsImportant"); }
        }

        public bool? IsInUse
        {
            get { return isInUse; }
            set { SetProperty(ref isInUse, value, "IsInUse"); }
        }

        public bool IsWriteScheduleAvailableOnly
        {
            get { return isWriteScheduleAvailableOnly; }
            set { SetProperty(ref isWriteScheduleAvailableOnly, value, "IsWriteScheduleAvailableOnly"); }
        }

        public bool IsLargeEnough
        {
            // No setter raises a change for this property; the CollectionChanged handler in
            // SelectedCalendarViewModels raises it whenever the count may have changed.
            get { return SelectedCalendarViewModels.Count >= LargeEnoughBaseCount; }
        }

        public ObservableCollection<CalendarViewModel> SelectedCalendarViewModels
        {
            get
            {
                // On first access this creates the collection and attaches a handler, so any Add,
                // Remove or Clear schedules a text and color rebuild and a refresh of
                // IsLargeEnough.
                if (null == selectedCalendarViewModels)
                {
                    selectedCalendarViewModels = new ObservableCollection<CalendarViewModel>();
                    selectedCalendarViewModels.CollectionChanged += (_, e) =>
                        {
                            UpdateSelectedCalendarsTextDelayedAction.OverrideNRun();
                            UpdateSelectedCalendarsColorDelayedAction.OverrideNRun();
                            OnPropertyChanged("IsLargeEnough");
                        };
                }

                return selectedCalendarViewModels; 
            }
            
        }

        public ListCollectionView SelectedCalendarCollectionView
        {
            get
            {
                // On first access this builds the view over SelectedCalendarViewModels and copies
                // the default calendar sort descriptions into it, so the same ordering applies
                // from then on.
                if (null == selectedCalendarCollectionView)
                {
                    selectedCalendarCollectionView = new ListCollectionView(SelectedCalendarViewModels);
                    foreach (SortDescription sd in CalendarListViewModel.DefaultCalendarSortDescriptions)
                    {
                        selectedCalendarCollectionView.SortDescriptions.Add(sd);
                    }
                }

                return selectedCalendarCollectionView;
            }
        }
        
        private SourceLibrary.DelayedAction UpdateSelectedCalendarsTextDelayedAction
        {
            get
            {
                if (null == updateSelectedCalendarsTextDelayedAction)
                {
                    // The action runs on this view model's Dispatcher at Loaded priority; it
                    // builds a comma-joined line and a one-name-per-line tooltip from the sorted
                    // view.
                    updateSelectedCalendarsTextDelayedAction = new SourceLibrary.DelayedAction(() =>
                        {
                            // An empty selection clears both texts to null instead of leaving
                            // stale names.
                            if (!SelectedCalendarViewModels.Any())
                            {
                                SelectedCalendarsText = null;
                                SelectedCalendarsToolTipText = null;
                                return;
                            }

                            StringBuilder sb = new StringBuilder();
                            StringBuilder sb2 = new StringBuilder();
                            foreach (var vm in SelectedCalendarCollectionView)
                            {
                                // The separator is written only once the builder already holds
                                // text, so no comma leads the first name; with calendars A, B and
                                // C in view order the result is "A, B, C" and a three-line
                                // tooltip.
                                if (sb.Length > 0)
                                {
                                    sb.Append(", ");
                                    sb2.AppendLine();
                                }

                                sb.Append(((CalendarViewModel)vm).Name);
                                sb2.Append(((CalendarViewModel)vm).Name);
                            }

                            // If every name is empty the builders stay empty, and both texts
                            // become null rather than an empty string.
                            SelectedCalendarsText = sb.Length > 0 ? sb.ToString() : null;
                            SelectedCalendarsToolTipText = sb2.Length > 0 ? sb2.ToString() : null;
                            return;
                        }, DispatcherPriority.Loaded, Dispatcher, 0);
                }
                return updateSelectedCalendarsTextDelayedAction; 
            }
            
        }

        public string SelectedCalendarsText
        {
            get { return selectedCalendarsText; }
            set { SetProperty(ref selectedCalendarsText, value, "SelectedCalendarsText"); }
        }

        public string SelectedCalendarsToolTipText
        {
            get { return selectedCalendarsToolTipText; }
            set { SetProperty(ref selectedCalendarsToolTipText, value, "SelectedCalendarsToolTipText"); }
        }

        private SourceLibrary.DelayedAction UpdateSelectedCalendarsColorDelayedAction
        {
            get
            {
                if (null == updateSelectedCalendarsColorDelayedAction)
                {
                    // Picks the display color in three steps: the first calendar in sorted view
                    // order, then the cached default schedule color, then the predefined default.
                    updateSelectedCalendarsColorDelayedAction = new SourceLibrary.DelayedAction(() =>
                        {
                            if (!SelectedCalendarCollectionView.IsEmpty)
                            {
                                SelectedCalendarsColor = ((CalendarViewModel)SelectedCalendarCollectionView.GetItemAt(0)).ActualColor;
                                return;
                            }

                            // The engine's cached config may be null, or may have no schedule
                            // color; in either case the predefined color is used.
                            var defaultColorConfig = App.Engine.GetCachedDefaultColorConfig();
                            if (null != defaultColorConfig && defaultColorConfig.ScheduleColor != null)
                            {
                                SelectedCalendarsColor = defaultColorConfig.ScheduleColor.Value;
                                return;
                            }

                            SelectedCalendarsColor = PredefinedColors.DefaultScheduleColor;
                        }, DispatcherPriority.Loaded, Dispatcher, 0);
                }
                return updateSelectedCalendarsColorDelayedAction; 
            }
        }

        public Color SelectedCalendarsColor
        {
            get { return selectedCalendarsColor; }
            // The incoming color is passed through ToPredefinedColor before SetProperty compares
            // and stores it, so the stored value is the converted one.
            set { SetProperty(ref selectedCalendarsColor, value.ToPredefinedColor(), "SelectedCalendarsColor"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the call succeeded. On failure it wraps the error in a typed result,
        /// passes it to the callback if there is one, and returns false so the caller stops that
        /// chain.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            if (e.IsSuccess)
            {
                return true;
            }

            if (callback != null)
            {
                callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
            }

            return false;
        }
        
		/// <summary>
		/// Fetches in two steps. First it gets the calendars for the requested keys, then the user
		/// settings for the keys of the calendars actually returned. An error at either step is
		/// passed on to the callback. On success the combined result is posted to the thread pool,
		/// so the callback never runs on the engine's own completion thread. forceRefresh is passed
		/// to both engine calls.
		/// </summary>
		public static void LoadDataAsync(IList<int> selectedCalendarKeys, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            if (null == selectedCalendarKeys)
                throw new ArgumentNullException("selectedCalendarKeys");

            App.Engine.GetCalendarByKeyAsync(selectedCalendarKeys, e =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback))
                {
                    return;
                }

                var calendars = e.Result;

                // Settings are requested for e.Result's keys, not selectedCalendarKeys, so a
                // requested key that returned no calendar is not queried.
                App.Engine.GetCalendarUserSettingAsync(e.Result.Select(p => p.Key).ToArray(), e2 =>
                    {
                        if (!CheckAsyncEndedEventArgs(e2, callback))
                        {
                            return;
                        }

                        var userSettings = e2.Result;
                        // With no callback the fetched data is simply dropped once both requests
                        // finish.
                        if (callback != null)
                        {
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                callback(new AsyncEndedEventArgs<LoadDataResult>((Exception)null, new LoadDataResult(calendars, userSettings)));
                            });
                        }
                    }, forceRefresh);

                
            }, forceRefresh);
        }

        public bool CanLoadAsync(bool forceRefresh = false)
        {
            // Loading needs a signed-in identity and a live connection, and must not overlap a
            // load already in progress.
            return (null != App.Engine.GetIdentity() && App.Engine.ConnectionInfo.IsConnected && !IsInProgress);
        }

        public void LoadAsync(IList<int> selectedCalendarKeys, Action<AsyncEndedEventArgs<LoadDataResult>> callback, bool forceRefresh = false)
        {
            if (null == selectedCalendarKeys)
                throw new ArgumentNullException("selectedCalendarKeys");

            // When loading is not possible the callback runs at once on the caller's thread, and
            // the view state is left unchanged.
            if (!CanLoadAsync(forceRefresh))
            {
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs<LoadDataResult>(LoadAsyncNotAvailableException.Empty));
                }

                return;
            }

            ContentViewState = ViewModels.ContentViewState.Progress;
            // The clear is queued at the same Loaded priority as the later add, so the dispatcher
            // runs it first and old items never mix with new ones.
            BeginInvoke(new Action(() =>
            {
                SelectedCalendarViewModels.Clear();
            }), DispatcherPriority.Loaded);

            LoadDataAsync(selectedCalendarKeys, e =>
            {
                if (!e.IsSuccess)
                {
                    BeginInvoke(new Action(() =>
                        {
                            ContentViewState = ViewModels.ContentViewState.Error;
                            ErrorMessage = e.Error.Message;
                            if (callback != null)
                            {
                                callback(e);
                            }
                        }), DispatcherPriority.Loaded);

                    return;
                }

                // The identity is checked again after the fetch, because the session may have
                // ended while the requests were pending.
                Identity identity = App.Engine.GetIdentity();
                if (null == identity)
                {
                    BeginInvoke(new Action(() =>
                        {
                            ContentViewState = ViewModels.ContentViewState.Error;
                            ErrorMessage = Coolendar2.Properties.Resources.S_NoIdentity;
                            if (callback != null)
                            {
                                callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Coolendar2.Properties.Resources.S_NoIdentity)));
                            }
                        }), DispatcherPriority.Loaded);

                    return;
                }

                // This loop runs on the thread-pool thread. A calendar with no matching setting
                // gets a null setting through FirstOrDefault, and is still added.
                List<CalendarViewModel> itemViewModels = new List<CalendarViewModel>();
                foreach (var calendar in e.Result.Calendars)
                {
                    var cus = e.Result.CalendarUserSettings.FirstOrDefault(p => p.CalendarKey == calendar.Key);
                    itemViewModels.Add(new CalendarViewModel(Dispatcher, calendar, cus));
                }

                // The items are added on the dispatcher. The state changes to Normal before the
                // callback, and ContentCompleted is raised only on this success path.
                BeginInvoke(new Action(() =>
                {
                    foreach (var vm in itemViewModels)
                    {
                        SelectedCalendarViewModels.Add(vm);
                    }

                    ContentViewState = ViewModels.ContentViewState.Normal;
                    if (null != callback)
                        callback(e);

                    OnContentCompleted();
                }), DispatcherPriority.Loaded);
            }, forceRefresh);
        }

        /// <summary>
        /// Only the color depends on the default color config, so only the color action is re-run.
        /// </summary>
        private void ApplyChangedDefaultColorConfig()
        {
            UpdateSelectedCalendarsColorDelayedAction.OverrideNRun();
        }

        /// <summary>
        /// Returns false and changes nothing when the changed calendar is not among the selected
        /// ones. Otherwise it updates that view model in place and rebuilds the text and color,
        /// since the name and color may both have changed.
        /// </summary>
        private bool ApplyChangedCalendarAsync(Calendar calendar)
        {
            var itemViewModel = SelectedCalendarViewModels.FirstOrDefault(p => p.Key == calendar.Key);
            if (null == itemViewModel)
            {
                return false;
            }

            itemViewModel.Apply(calendar);
            UpdateSelectedCalendarsTextDelayedAction.OverrideNRun();
            UpdateSelectedCalendarsColorDelayedAction.OverrideNRun();
            return true;
        }

        /// <summary>
        /// Removing the item also fires CollectionChanged, which schedules the same refreshes and
        /// updates IsLargeEnough; the method returns false when the key is not selected.
        /// </summary>
        private bool ApplyDeletedCalendar(int calendarKey)
        {
            var itemViewModel = SelectedCalendarViewModels.FirstOrDefault(p => p.Key == calendarKey);
            if (null == itemViewModel)
            {
                return false;
            }

            SelectedCalendarViewModels.Remove(itemViewModel);
            UpdateSelectedCalendarsTextDelayedAction.OverrideNRun();
            UpdateSelectedCalendarsColorDelayedAction.OverrideNRun();
            return true;
        }

        /// <summary>
        /// A changed user setting is applied only to a calendar already in the selection, and only
        /// the color is rebuilt afterwards.
        /// </summary>
        private bool ApplyChangedCalendarUserSettingAsync(CalendarUserSetting calendarUserSetting)
        {
            var itemViewModel = SelectedCalendarViewModels.FirstOrDefault(p => p.Key == calendarUserSetting.CalendarKey);
            if (null == itemViewModel)
            {
                return false;
            }

            itemViewModel.Apply(calendarUserSetting);
            UpdateSelectedCalendarsColorDelayedAction.OverrideNRun();
            return true;
        }
                
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);

            // Only default color changes and tagged changes get past this point;
            // every other notice is ignored here.
            if (tagType != TagType.DefaultColorConfigChanged && 
                stateType != StateType.Tagged)
            {
                return;
            }

            // The tag is handled later on the dispatcher. The state check therefore runs at that
            // point, and changes that arrive during loading or after an error are dropped.
            BeginInvoke(new Action(() =>
                {
                    if (!IsNormal && !IsEmpty)
                        return;

                    // Each branch casts tag to the type that matches tagType, so a tag object of a
                    // different type for that tagType would throw here.
                    if (tagType == TagType.DefaultColorConfigChanged)
                    {
                        ApplyChangedDefaultColorConfig();
                    }

                    if (tagType == TagType.CalendarChanged)
                    {
                        ApplyChangedCalendarAsync(((CalendarChangedTag)tag).Target);
                    }

                    if (tagType == TagType.CalendarDeleted)
                    {
                        ApplyDeletedCalendar(((CalendarDeletedTag)tag).Key);
                    }

                    if (tagType == TagType.CalendarUserSettingChanged)
                    {
                        ApplyChangedCalendarUserSettingAsync(((CalendarUserSettingChangedTag)tag).Target);
                    }

                }), DispatcherPriority.Loaded);
        }

        #endregion

        #region Events

        public event EventHandler ContentCompleted;
        protected virtual void OnContentCompleted()
        {
            // The handler is copied to a local first, so a handler removed on another thread
            // between the null check and the call does not cause a null invocation.
            var h = ContentCompleted;
            if (null != h)
                h(this, EventArgs.Empty);
        }

        #endregion
    }
}
