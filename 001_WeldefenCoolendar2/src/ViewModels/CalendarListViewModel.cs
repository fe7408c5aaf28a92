/*
 * Keeps the current user's calendars as CalendarListItemViewModel rows and provides filter flags,
 * selection tracking and commands to add, use or disuse, delete and recolor calendars. A load runs
 * a chain of engine requests: calendars, then user settings, then file links, then the user's
 * expanded standings. It filters the calendars on a pool thread and posts the result to the
 * dispatcher, where the new rows arrive and ContentViewState moves from Progress to Normal, Empty
 * or Error. After that, Update applies change tags for calendars, user settings and file links one
 * at a time, and reloads the listed keys when the connection state changes. The use, delete and
 * color actions each come as a static form that takes a Dispatcher for posting result messages,
 * plus an instance form that also requires IsNormal or IsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarCommonApi;
using Weldefen.CoolendarCommonApi.Collections;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Update, overridden at the end, receives the engine's change notifications. This class makes
    /// its own changes to the row collection through BeginInvoke on its dispatcher.
    /// </summary>
    public class CalendarListViewModel : UpdatableViewModel, IContentCompletableViewModel
    {
        /// <summary>
        /// The dispatcher goes to the base type. Item view models and the instance action wrappers
        /// then use the Dispatcher property to post engine results back to that dispatcher.
        /// </summary>
        public CalendarListViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// CalendarCollectionView gets these sort descriptions when it is first built. Rows sort by
        /// Name, and two calendars with the same name still get a fixed order by Key.
        /// </summary>
        public static readonly SortDescription[] DefaultCalendarSortDescriptions
            = new SortDescription[] { new SortDescription("Name", ListSortDirection.Ascending), new SortDescription("Key", ListSortDirection.Ascending) };

        /// <summary>
        /// Carries the result of LoadDataAsync or LoadSyncDataAsync. Calendars has already been
        /// filtered by the flags passed in. CalendarUserSettings and FileLinks hold everything that
        /// was fetched, so a lookup by key still works for every listed calendar. Standings holds
        /// the current user's expanded standings.
        /// </summary>
        public class LoadDataResult
        {
            public LoadDataResult(IList<Calendar> calendars, IList<CalendarUserSetting> calendarUserSettings,
                IList<FileLink> fileLinks, IList<ExpandedStanding> standings)
            {
                Calendars = calendars;
                CalendarUserSettings = calendarUserSettings;
                FileLinks = fileLinks;
                Standings = standings;
            }

            public IList<Calendar> Calendars { get; private set; }
            public IList<CalendarUserSetting> CalendarUserSettings { get; private set; }
            public IList<FileLink> FileLinks { get; private set; }
            public IList<ExpandedStanding> Standings { get; private set; }
        }

        /// <summary>
        /// Raised on the dispatcher only at the end of a successful LoadAsync, after the rows are
        /// added and the caller's callback has run. The reload that follows a connection change
        /// does not raise it.
        /// </summary>
        public event EventHandler ContentCompleted;

        protected virtual void OnContentCompleted()
        {
            var handler = ContentCompleted;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after any change to CalendarViewModels and whenever a row's IsSelected changes.
        /// Listeners re-read the selection, because the event does not carry the changed items.
        /// </summary>
        public event EventHandler SelectedItemsChanged;

        protected virtual void OnSelectedItemsChanged()
        {
            var handler = SelectedItemsChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Holds the expanded standings from the last successful load; they go to rows created
        /// later and to DeleteCalendar. LoadAsyncImpl sets it to null at the start of a load, and
        /// it stays null until a load succeeds.
        /// </summary>
        private IList<ExpandedStanding> Standings { get; set; }


        /// <summary>
        /// Tri-state filter. Null shows calendars of any importance; true or false keeps only the
        /// calendars whose effective importance matches. It is read when a load starts and by
        /// IsFilterSatisfied for rows added by live updates.
        /// </summary>
        private bool? isImportant = null;
        public bool? IsImportant
        {
            get { return isImportant; }
            set { SetProperty(ref isImportant, value, "IsImportant"); }
        }

        /// <summary>
        /// Same tri-state rule for the in-use flag. During a load, a calendar without a user
        /// setting counts as in use. ApplyChangedCalendarUserSettingAsync also reads this filter to
        /// drop or skip rows.
        /// </summary>
        private bool? isInUse = null;
        public bool? IsInUse
        {
            get { return isInUse; }
            set { SetProperty(ref isInUse, value, "IsInUse"); }
        }

        /// <summary>
        /// While true, DeleteCalendarForSelectedIfNotIsCheckBoxSelectionCommand is disabled and its
        /// execute body returns at once.
        /// </summary>
        private bool isCheckBoxSelection;
        public bool IsCheckBoxSelection
        {
            get { return isCheckBoxSelection; }
            set { SetProperty(ref isCheckBoxSelection, value, "IsCheckBoxSelection"); }
        }

        /// <summary>
        /// When true, only calendars the user may write schedules into are kept. The check applies
        /// at load time and again when a listed calendar changes.
        /// </summary>
        private bool isWriteScheduleAvailableOnly;
        public bool IsWriteScheduleAvailableOnly
        {
            get { return isWriteScheduleAvailableOnly; }
            set { SetProperty(ref isWriteScheduleAvailableOnly, value, "IsWriteScheduleAvailableOnly"); }
        }

        /// <summary>
        /// When true, every row that enters CalendarViewModels is marked selected, including rows
        /// added by a load. The mark is set before the row's IsSelected handler is attached, so it
        /// raises no per-row event; one SelectedItemsChanged then follows for the whole change.
        /// </summary>
        private bool addedItemAutoSelection;
        public bool AddedItemAutoSelection
        {
            get { return addedItemAutoSelection; }
            set { SetProperty(ref addedItemAutoSelection, value, "AddedItemAutoSelection"); }
        }

        private ObservableCollection<CalendarListItemViewModel> calendarViewModels;
        /// <summary>
        /// Compares the row count with LargeEnoughBaseCount from the base type. The count alone
        /// decides the value, so its change notification is raised after every collection change.
        /// </summary>
        public bool IsLargeEnough
        {
            get
            {
                return CalendarViewModels.Count >= LargeEnoughBaseCount;
            }
        }

        /// <summary>
        /// The collection is created on first access and its CollectionChanged handler is hooked at
        /// that point, so every later add, remove or clear goes through the handler. The handler
        /// keeps one IsSelected subscription per row it sees.
        /// </summary>
        public ObservableCollection<CalendarListItemViewModel> CalendarViewModels
        {
            get
            {
                if (calendarViewModels == null)
                {
                    calendarViewModels = new ObservableCollection<CalendarListItemViewModel>();
                    calendarViewModels.CollectionChanged += (_, e) =>
                    {
                        // Move has no case here, so moving a row only raises the two notifications
                        // at the end of the handler.
                        switch (e.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                            case NotifyCollectionChangedAction.Remove:
                            case NotifyCollectionChangedAction.Replace:
                                // Rows that leave the collection lose their subscription, so they
                                // no longer raise SelectedItemsChanged.
                                if (e.OldItems != null)
                                {
                                    foreach (CalendarListItemViewModel p in e.OldItems)
                                    {
                                        p.PropertyChanged -= new PropertyChangedEventHandler(CalendarListItemViewModel_PropertyChanged);
                                    }
                                }
                                if (e.NewItems != null)
                                {
                                    foreach (CalendarListItemViewModel p in e.NewItems)
                                    {
                                        // Detaching first means a row that is added again, or was
                                        // already subscribed, does not get a second handler and
                                        // does not raise SelectedItemsChanged twice.
                                        p.PropertyChanged -= new PropertyChangedEventHandler(CalendarListItemViewModel_PropertyChanged);

                                        if (AddedItemAutoSelection)
                                        {
                                            p.IsSelected = true;
                                        }

                                        p.PropertyChanged += new PropertyChangedEventHandler(CalendarListItemViewModel_PropertyChanged);
                                    }
                                }
                                break;
                            // A Reset event carries no item lists, so the handler walks the
                            // current contents instead. After Clear the collection holds no rows,
                            // so the loop only does work for a Reset that leaves items in place.
                            case NotifyCollectionChangedAction.Reset:
                                foreach (var p in CalendarViewModels)
                                {
                                    p.PropertyChanged -= new PropertyChangedEventHandler(CalendarListItemViewModel_PropertyChanged);

                                    if (AddedItemAutoSelection)
                                    {
                                        p.IsSelected = true;
                                    }

                                    p.PropertyChanged += new PropertyChangedEventHandler(CalendarListItemViewModel_PropertyChanged);
                                }
                                break;
                        }

                        // Raised for every action, including Move, and after the auto-selection
                        // above, so listeners see the selection as it now stands.
                        OnSelectedItemsChanged();
                        OnPropertyChanged("IsLargeEnough");
                    };
                }
                return calendarViewModels;
            }
        }

        /// <summary>
        /// Only IsSelected changes reach listeners; changes to other row properties are ignored
        /// here.
        /// </summary>
        private void CalendarListItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                OnSelectedItemsChanged();
            }
        }

        private ListCollectionView calendarCollectionView;
        /// <summary>
        /// Built once over CalendarViewModels with the default sort. The view follows the
        /// collection's change events, so rows added later appear in sorted position.
        /// </summary>
        public ListCollectionView CalendarCollectionView
        {
            get
            {
                if (calendarCollectionView == null)
                {
                    calendarCollectionView = new ListCollectionView(CalendarViewModels);
                    foreach (var p in DefaultCalendarSortDescriptions)
                    {
                        calendarCollectionView.SortDescriptions.Add(p);
                    }
                }
                return calendarCollectionView;
            }
        }

        private SelectableViewModelHelper<CalendarListItemViewModel> selectableViewModelHelper;
        /// <summary>
        /// Built lazily over the same collection instance. All three selection commands below come
        /// from this one helper.
        /// </summary>
        private SelectableViewModelHelper<CalendarListItemViewModel> SelectableViewModelHelper
        {
            get
            {
                if (selectableViewModelHelper == null)
                {
                    selectableViewModelHelper = new SelectableViewModelHelper<CalendarListItemViewModel>(CalendarViewModels);
                }
                return selectableViewModelHelper;
            }
        }

        public ICommand SelectAllCommand
        {
            get { return SelectableViewModelHelper.SelectAllCommand; }
        }

        public ICommand SelectCommand
        {
            get { return SelectableViewModelHelper.SelectCommand; }
        }

        public ICommand DeselectCommand
        {
            get { return SelectableViewModelHelper.DeselectCommand; }
        }

        #region Commands

        private DelegateCommand addCalendarCommand;
        /// <summary>
        /// Created lazily. Its can-execute check reads identity, connection and view state again
        /// each time the command system queries it.
        /// </summary>
        public ICommand AddCalendarCommand
        {
            get
            {
                if (addCalendarCommand == null)
                {
                    addCalendarCommand = new DelegateCommand(
                        () => AddCalendar(),
                        () => CanAddCalendar());
                }
                return addCalendarCommand;
            }
        }

        private DelegateCommand<CalendarListItemViewModel> useCalendarForRelatedCommand;
        /// <summary>
        /// The ForRelated commands act on the rows CalendarViewModels.GetRelatedItems returns for
        /// the command parameter, while the plain commands act on the parameter alone. Both the
        /// execute and the can-execute paths recompute that set on every call.
        /// </summary>
        public ICommand UseCalendarForRelatedCommand
        {
            get
            {
                if (useCalendarForRelatedCommand == null)
                {
                    useCalendarForRelatedCommand = new DelegateCommand<CalendarListItemViewModel>(
                        p => UseOrDisuseCalendar(CalendarViewModels.GetRelatedItems(p).ToArray(), true),
                        p => CanUseOrDisuseCalendar(CalendarViewModels.GetRelatedItems(p).ToArray(), true));
                }
                return useCalendarForRelatedCommand;
            }
        }

        private DelegateCommand<CalendarListItemViewModel> useCalendarCommand;
        /// <summary>
        /// GetItemAsList turns a null parameter into an empty list. CanUseOrDisuseCalendar returns
        /// false for an empty list, so the command is disabled when no row is given.
        /// </summary>
        public ICommand UseCalendarCommand
        {
            get
            {
                if (useCalendarCommand == null)
                {
                    useCalendarCommand = new DelegateCommand<CalendarListItemViewModel>(
                        p => UseOrDisuseCalendar(GetItemAsList(p), true),
                        p => CanUseOrDisuseCalendar(GetItemAsList(p), true));
                }
                return useCalendarCommand;
            }
        }

        private DelegateCommand<CalendarListItemViewModel> disuseCalendarForRelatedCommand;
        /// <summary>
        /// Same shape as UseCalendarForRelatedCommand, but with isInUse false. It is enabled only
        /// while at least one related row is in use, because a set whose rows are all unused is
        /// refused.
        /// </summary>
        public ICommand DisuseCalendarForRelatedCommand
        {
            get
            {
                if (disuseCalendarForRelatedCommand == null)
                {
                    disuseCalendarForRelatedCommand = new DelegateCommand<CalendarListItemViewModel>(
                        p => UseOrDisuseCalendar(CalendarViewModels.GetRelatedItems(p).ToArray(), false),
                        p => CanUseOrDisuseCalendar(CalendarViewModels.GetRelatedItems(p).ToArray(), false));
                }
                return disuseCalendarForRelatedCommand;
            }
        }

        private DelegateCommand<CalendarListItemViewModel> disuseCalendarCommand;
        /// <summary>
        /// Enabled only while the given row is in use. If the row is already unused, its single
        /// flag matches the request and the check returns false.
        /// </summary>
        public ICommand DisuseCalendarCommand
        {
            get
            {
                if (disuseCalendarCommand == null)
                {
                    disuseCalendarCommand = new DelegateCommand<CalendarListItemViewModel>(
                        p => UseOrDisuseCalendar(GetItemAsList(p), false),
                        p => CanUseOrDisuseCalendar(GetItemAsList(p), false));
                }
                return disuseCalendarCommand;
            }
        }

        private DelegateCommand<CalendarListItemViewModel> deleteCalendarForRelatedCommand;
        /// <summary>
        /// Passes askDelete true, so the user confirms before anything is sent. CanDeleteCalendar
        /// only checks for a non-empty set and a usable session; DeleteCalendar handles per-row
        /// rights and in-use refusals.
        /// </summary>
        public ICommand DeleteCalendarForRelatedCommand
        {
            get
            {
                if (deleteCalendarForRelatedCommand == null)
                {
                    deleteCalendarForRelatedCommand = new DelegateCommand<CalendarListItemViewModel>(
                        p => DeleteCalendar(CalendarViewModels.GetRelatedItems(p).ToArray(), true),
                        p => CanDeleteCalendar(CalendarViewModels.GetRelatedItems(p).ToArray()));
                }
                return deleteCalendarForRelatedCommand;
            }
        }

        private DelegateCommand<CalendarListItemViewModel> deleteCalendarCommand;
        /// <summary>
        /// Deletes only the parameter row, after confirmation. A null parameter gives an empty
        /// list, which disables the command.
        /// </summary>
        public ICommand DeleteCalendarCommand
        {
            get
            {
                if (deleteCalendarCommand == null)
                {
                    deleteCalendarCommand = new DelegateCommand<CalendarListItemViewModel>(
                        p => DeleteCalendar(GetItemAsList(p), true),
                        p => CanDeleteCalendar(GetItemAsList(p)));
                }
                return deleteCalendarCommand;
            }
        }

        private DelegateCommand deleteCalendarForSelectedIfNotIsCheckBoxSelectionCommand;
        /// <summary>
        /// Acts on the rows GetSelectedItems returns. The guard at the top of the execute body also
        /// stops callers that run the command without checking CanExecute while check-box selection
        /// is on.
        /// </summary>
        public ICommand DeleteCalendarForSelectedIfNotIsCheckBoxSelectionCommand
        {
            get
            {
                if (deleteCalendarForSelectedIfNotIsCheckBoxSelectionCommand == null)
                {
                    deleteCalendarForSelectedIfNotIsCheckBoxSelectionCommand = new DelegateCommand(
                        () =>
                        {
                            if (IsCheckBoxSelection) return;

                            DeleteCalendar(CalendarViewModels.GetSelectedItems().ToArray(), true);
                        },
                        () => !IsCheckBoxSelection && CanDeleteCalendar(CalendarViewModels.GetSelectedItems().ToArray()));
                }
                return deleteCalendarForSelectedIfNotIsCheckBoxSelectionCommand;
            }
        }
        #endregion

        /// <summary>
        /// Applies the load-time filter to a single row, for rows created from live change
        /// notifications. It reads the row's own flags instead of recomputing them from settings
        /// and standings. Example: with IsImportant true and IsInUse null, a row with IsImportant
        /// false fails, and a row with IsImportant true passes whatever its in-use state.
        /// </summary>
        private bool IsFilterSatisfied(CalendarListItemViewModel viewModel)
        {
            if (IsWriteScheduleAvailableOnly && !viewModel.IsWriteScheduleAvailable) return false;
            if (IsImportant != null && viewModel.IsImportant != IsImportant.Value) return false;
            if (IsInUse != null && viewModel.IsInUse != IsInUse.Value) return false;
            return true;
        }

        /// <summary>
        /// Runs on a pool thread at the end of a load. With no filter active, the input list is
        /// returned as it is. Otherwise each calendar is tested for importance, in-use state and
        /// write rights, in that order, and the first failed test skips the calendar.
        /// </summary>
        private static IList<Calendar> GetFilteredCalendarList(IList<Calendar> calendars, IList<CalendarUserSetting> userSettings, Identity identity, IList<ExpandedStanding> standings, bool? isImportant, bool? isInUse, bool isWriteScheduleAvailableOnly)
        {
            if (isImportant == null && isInUse == null && !isWriteScheduleAvailableOnly)
            {
                return calendars;
            }

            // Starts as the shared empty array and becomes a real list only on the first match, so
            // a filter that keeps nothing allocates no list. The reference comparison below tells
            // the two cases apart.
            IList<Calendar> list = EmptyArray<Calendar>.Value;
            foreach (var p in calendars)
            {
                // Searches the settings in a line for each calendar. A calendar with no setting
                // gets null here, and GetActualIsImportant receives that null unchanged.
                var userSetting = userSettings.FirstOrDefault(q => q.CalendarKey == p.Key);
                var calendarIsImportant = p.GetActualIsImportant(userSetting);
                if (isImportant != null && isImportant.Value != calendarIsImportant) continue;
                // A missing setting counts as in use. Example: with isInUse false, a calendar
                // without a setting yields true here and is skipped, while one whose setting says
                // IsInUse false is kept.
                var calendarIsInUse = userSetting == null || userSetting.IsInUse;
                if (isInUse != null && isInUse.Value != calendarIsInUse) continue;
                // Write rights depend on both the identity and the expanded standings, which is
                // why the load chains fetch the standings before they filter.
                var calendarIsWriteScheduleAvailable = Authorizer.CanBeScheduleCalendar(identity, standings, p);
                if (isWriteScheduleAvailableOnly && !calendarIsWriteScheduleAvailable) continue;

                if (list == EmptyArray<Calendar>.Value)
                {
                    list = new List<Calendar>();
                }
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// Builds one row and attaches the file links whose target is this calendar. Links aimed at
        /// other target types or at other calendars are left out. The whole fileLinks list is
        /// scanned once per row.
        /// </summary>
        private static CalendarListItemViewModel CreateCalendarViewModel(Dispatcher dispatcher, IList<ExpandedStanding> standings, IList<FileLink> fileLinks, Calendar calendar, CalendarUserSetting calendarUserSetting = null)
        {
            var viewModel = new CalendarListItemViewModel(dispatcher, standings, calendar, calendarUserSetting);
            var fileLinksItems = fileLinks.Where(fileLink => fileLink.Key.Target.Type == FileLinkTargetType.Calendar && fileLink.Key.Target.Key == calendar.Key);
            foreach (var p in fileLinksItems)
            {
                viewModel.AttachedFileLinks.Add(p);
            }
            return viewModel;
        }

        /// <summary>
        /// Wraps a single command parameter in a list so the single-row commands can share the
        /// list-based methods.
        /// </summary>
        private IList<CalendarListItemViewModel> GetItemAsList(CalendarListItemViewModel viewModel)
        {
            if (viewModel == null) return EmptyArray<CalendarListItemViewModel>.Value;
            return new CalendarListItemViewModel[] { viewModel };
        }

        /// <summary>
        /// Adding needs a signed-in identity, a live connection, and IsNormal or IsEmpty to be
        /// true.
        /// </summary>
        public bool CanAddCalendar()
        {
            return App.Engine.GetIdentity() != null
                 && App.Engine.ConnectionInfo.IsConnected
                 && (IsNormal || IsEmpty);
        }

        /// <summary>
        /// Opens the calendar editor with both arguments null. The list itself is not changed here.
        /// </summary>
        public void AddCalendar()
        {
            if (!CanAddCalendar()) return;

            App.OpenCalendarEditorWindowAsync(null, null);
        }

        /// <summary>
        /// The two lists are parallel: the key at index i belongs to the in-use flag at index i.
        /// Null or empty lists return false, and lists of different lengths throw. Example: isInUse
        /// true with flags [true, false, true] gives matchCount 2, which is not 3, so the check
        /// goes on to identity and connection. Flags [true, true] give 2 of 2 and return false.
        /// </summary>
        public static bool CanUseOrDisuseCalendar(
            Dispatcher dispatcher,
            IList<int> targetCalendarKeys, IList<bool> targetIsInUses,
            bool isInUse)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targetCalendarKeys == null || targetCalendarKeys.Count == 0) return false;
            if (targetIsInUses == null || targetIsInUses.Count == 0) return false;
            if (targetCalendarKeys.Count != targetIsInUses.Count)
            {
                throw new ArgumentException("targetCalendarKeys.Count != targetIsInUses.Count");
            }
            int matchCount = 0;
            foreach (var p in targetIsInUses)
            {
                if (p == isInUse) matchCount++;
            }
            if (matchCount == targetIsInUses.Count) return false;  // 모두 같은 경우

            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }


        /// <summary>
        /// Reads the current user settings for the keys and writes back copies with IsInUse set, so
        /// every other field of each setting is kept. Both engine callbacks are posted to the
        /// dispatcher at Loaded priority, where failures appear as error messages.
        /// CalendarViewModels is not changed here.
        /// </summary>
        public static void UseOrDisuseCalendar(Dispatcher dispatcher, IList<int> targetCalendarKeys, IList<bool> targetIsInUses, bool isInUse)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            // Repeats the check for direct callers of this static method. Nothing is sent when
            // every target already has the requested state.
            if (!CanUseOrDisuseCalendar(dispatcher, targetCalendarKeys, targetIsInUses, isInUse)) return;

            App.Engine.GetCalendarUserSettingAsync(targetCalendarKeys,
                e =>
                {
                    Extensions.BeginInvoke(dispatcher, new Action(
                        () =>
                        {
                            if (!e.IsSuccess)
                            {
                                UIHelper.ShowError(e.Error.Message);
                                return;
                            }

                            // Makes one copy per returned setting, in result order, with only
                            // IsInUse changed. The targets' own flags are not read here, so a
                            // calendar already in the requested state is written again with the
                            // same value.
                            var userSettings = new CalendarUserSetting[e.Result.Count];
                            for (int i = 0; i < userSettings.Length; i++)
                            {
                                userSettings[i] = new CalendarUserSetting(e.Result[i]) { IsInUse = isInUse };
                            }
                            // The save starts only after the read has succeeded, and its success
                            // path does nothing further.
                            App.Engine.SetCalendarUserSettingAsync(userSettings, e2 =>
                            {
                                Extensions.BeginInvoke(dispatcher, new Action(() =>
                                {
                                    if (!e2.IsSuccess)
                                    {
                                        UIHelper.ShowError(e2.Error.Message);
                                        return;
                                    }
                                }), DispatcherPriority.Loaded);
                            });
                        }),
                        DispatcherPriority.Loaded);
                },
                false);
        }

        /// <summary>
        /// Projects the rows into the parallel key and in-use arrays that the key-based overload
        /// expects. Both Select calls walk targets in the same order, so the two arrays stay
        /// aligned.
        /// </summary>
        public static bool CanUseOrDisuseCalendar(Dispatcher dispatcher, IList<CalendarListItemViewModel> targets, bool isInUse)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targets == null || targets.Count == 0) return false;
            return CanUseOrDisuseCalendar(
                dispatcher,
                targets.Select(p => p.Key).ToArray(),
                targets.Select(p => p.IsInUse).ToArray(),
                isInUse);
        }

        /// <summary>
        /// Same projection for the action. A null or empty list returns without sending anything.
        /// </summary>
        public static void UseOrDisuseCalendar(Dispatcher dispatcher, IList<CalendarListItemViewModel> targets, bool isInUse)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targets == null || targets.Count == 0) return;
            UseOrDisuseCalendar(
                dispatcher,
                targets.Select(p => p.Key).ToArray(),
                targets.Select(p => p.IsInUse).ToArray(),
                isInUse);
        }

        /// <summary>
        /// Instance form of the check. It also requires IsNormal or IsEmpty, so the action is
        /// unavailable in any other view state.
        /// </summary>
        public bool CanUseOrDisuseCalendar(IList<int> targetCalendarKeys, IList<bool> targetIsInUses, bool isInUse)
        {
            return CanUseOrDisuseCalendar(Dispatcher, targetCalendarKeys, targetIsInUses, isInUse)
                 && (IsNormal || IsEmpty);
        }

        /// <summary>
        /// Passes this view model's Dispatcher, so the engine callbacks post their error messages
        /// to it.
        /// </summary>
        public void UseOrDisuseCalendar(IList<int> targetCalendarKeys, IList<bool> targetIsInUses, bool isInUse)
        {
            if (!CanUseOrDisuseCalendar(targetCalendarKeys, targetIsInUses, isInUse)) return;

            CalendarListViewModel.UseOrDisuseCalendar(Dispatcher, targetCalendarKeys, targetIsInUses, isInUse);
        }

        public bool CanUseOrDisuseCalendar(IList<CalendarListItemViewModel> targets, bool isInUse)
        {
            if (targets == null || targets.Count == 0) return false;
            return CanUseOrDisuseCalendar(
                targets.Select(p => p.Key).ToArray(),
                targets.Select(p => p.IsInUse).ToArray(),
                isInUse);
        }

        public void UseOrDisuseCalendar(IList<CalendarListItemViewModel> targets, bool isInUse)
        {
            if (targets == null || targets.Count == 0) return;

            UseOrDisuseCalendar(
                targets.Select(p => p.Key).ToArray(),
                targets.Select(p => p.IsInUse).ToArray(),
                isInUse);
        }

        /// <summary>
        /// Checks one row. A null row, or a row that is still in use, cannot be deleted; otherwise
        /// the authorizer decides from the current identity and the row's calendar.
        /// </summary>
        public static bool GetIsDeleteAvailable(Dispatcher dispatcher, CalendarListItemViewModel calendarViewModel)
        {
            if (calendarViewModel == null) return false;
            if (calendarViewModel.IsInUse) return false;
            return Authorizer.CanDeleteCalendar(
                App.Engine.GetIdentity(), 
                calendarViewModel.Calendar);
        }

        /// <summary>
        /// Checks only for a non-empty target list, an identity and a connection. In-use state and
        /// authority are checked inside DeleteCalendar, where a refusal comes with a message.
        /// </summary>
        public static bool CanDeleteCalendar(Dispatcher dispatcher, IList<ExpandedStanding> standings, IList<CalendarListItemViewModel> targets)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (targets == null || targets.Count == 0) return false;
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// The steps run in a fixed order: optional confirmation, refusal if any target is in use,
        /// identity check, authority filtering, and only then the engine request. Errors from the
        /// request appear on the dispatcher. Rows are not removed here; ApplyDeletedCalendar
        /// removes them when Update receives a CalendarDeleted tag.
        /// </summary>
        public static void DeleteCalendar(Dispatcher dispatcher, IList<ExpandedStanding> standings, IList<CalendarListItemViewModel> targets, bool askDelete = true)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (!CanDeleteCalendar(dispatcher, standings, targets)) return;

            if (askDelete)
            {
                // The prompt shows the full target count, taken before rows without delete rights
                // are dropped further down.
                if (UIHelper.AskDeleteCalendars(targets.Count) != System.Windows.MessageBoxResult.OK)
                {
                    return;
                }
            }

            // A single row that is still in use blocks the whole batch, and nothing is deleted.
            if (targets.Any(p => p.IsInUse))
            {
                UIHelper.ShowError(Coolendar2.Properties.Resources.S_CanNotDeleteCalendarInUse);
                return;
            }

            var identity = App.Engine.GetIdentity();
            if (identity == null)
            {
                UIHelper.ShowError(Coolendar2.Properties.Resources.S_NoIdentity);
                return;
            }

            // Example: with 5 targets of which 3 pass the authorizer, count is 3. The user is
            // asked about the 2 excluded rows and, on OK, only the 3 are sent. With count 0 the
            // batch is refused outright. This prompt appears even when askDelete is false.
            var count = targets.Count(p => Authorizer.CanDeleteCalendar(identity, p.Calendar));
            if (count == 0)
            {
                UIHelper.ShowError(Coolendar2.Properties.Resources.S_NoAuthority);
                return;
            }
            else if (targets.Count != count)
            {
                if (UIHelper.AskOkCancel(
                        string.Format(
                            Coolendar2.Properties.Resources.S_AskContinueExceptTheNItemBecauseNoDeleteAuthority,
                            targets.Count - count),
                        System.Windows.MessageBoxResult.OK) != System.Windows.MessageBoxResult.OK)
                {
                    return;
                }

                // 삭제 권한이 있는 아이템만 삭제함
                targets = targets.Where(p => Authorizer.CanDeleteCalendar(identity, p.Calendar)).ToArray();
            }

            // Keys come from targets after the narrowing above. The callback only reports
            // failures.
            App.Engine.DeleteCalendarAsync(targets.Select(p => p.Key).ToArray(), e =>
            {
                Extensions.BeginInvoke(dispatcher, new Action(() =>
                {
                    if (!e.IsSuccess)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }), DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Instance form of the check; it also requires IsNormal or IsEmpty.
        /// </summary>
        public bool CanDeleteCalendar(IList<CalendarListItemViewModel> targets)
        {
            return CanDeleteCalendar(Dispatcher, Standings, targets)
                 && (IsNormal || IsEmpty);
        }

        public void DeleteCalendar(IList<CalendarListItemViewModel> targets, bool askDelete = true)
        {
            if (!CanDeleteCalendar(targets)) return;

            CalendarListViewModel.DeleteCalendar(Dispatcher, Standings, targets, askDelete);
        }


        /// <summary>
        /// A color change reaches the user's own calendars through the calendar itself and other
        /// owners' calendars through the user's setting. A target therefore counts only if it holds
        /// the object that would be edited. Example: two own rows with calendars and one foreign
        /// row without a setting give counts 2 and 0, which is enough to enable the action.
        /// </summary>
        public static bool CanEditCalendarColor(Dispatcher dispatcher, IList<CalendarListItemViewModel> targets, Color color)
        {
            if (targets == null || targets.Count == 0) return false;
            var identity = App.Engine.GetIdentity();
            if (identity == null) return false;
            if (!App.Engine.ConnectionInfo.IsConnected) return false;

            var ownCalendarCount = targets.Count(p => p.OwnerKey == identity.Key && p.Calendar != null);
            var otherCalendarCount = targets.Count(p => p.OwnerKey != identity.Key && p.CalendarUserSetting != null);

            if (ownCalendarCount == 0 && otherCalendarCount == 0) return false;
            return true;
        }


        /// <summary>
        /// Splits targets by owner. Own calendars get a copied Calendar with DefaultColor replaced;
        /// foreign ones get a copied user setting with Color replaced. Both requests are sent even
        /// when one list is empty. They run independently and each reports its own error on the
        /// dispatcher.
        /// </summary>
        public static void EditCalendarColor(Dispatcher dispatcher, IList<CalendarListItemViewModel> targets, Color color)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            if (!CanEditCalendarColor(dispatcher, targets, color)) return;

            // CanEditCalendarColor has just checked that an identity exists, and identity.Key is
            // compared against each row's OwnerKey.
            var identity = App.Engine.GetIdentity();
            var calendars = new List<Calendar>();
            var userSettings = new List<CalendarUserSetting>();
            foreach (var p in targets)
            {
                if (p.OwnerKey == identity.Key)
                {
                    if (p.Calendar != null)
                    {
                        calendars.Add(new Calendar(p.Calendar) { DefaultColor = color });
                    }
                }
                else if (p.CalendarUserSetting != null)
                {
                    userSettings.Add(new CalendarUserSetting(p.CalendarUserSetting) { Color = color });
                }
            }

            App.Engine.EditCalendarAsync(calendars, e =>
            {
                Extensions.BeginInvoke(dispatcher, new Action(() =>
                {
                    if (!e.IsSuccess)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }), DispatcherPriority.Loaded);
            });

            App.Engine.SetCalendarUserSettingAsync(userSettings, e =>
            {
                Extensions.BeginInvoke(dispatcher, new Action(() =>
                {
                    if (!e.IsSuccess)
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }), DispatcherPriority.Loaded);
            });
        }

        public bool CanEditCalendarColor(IList<CalendarListItemViewModel> targets, Color color)
        {
            return CanEditCalendarColor(Dispatcher, targets, color)
                 && (IsNormal || IsEmpty);
        }

        /// <summary>
        /// Calls the static method directly. It skips the view-state condition, but the static
        /// method still runs its own CanEditCalendarColor check.
        /// </summary>
        public void EditCalendarColor(IList<CalendarListItemViewModel> targets, Color color)
        {
            CalendarListViewModel.EditCalendarColor(Dispatcher, targets, color);
        }


        /// <summary>
        /// Guard shared by every step of the load chains. On success the step goes on. On failure
        /// the error reaches the callback as a failed LoadDataResult, and false is returned so the
        /// chain stops. In that case the callback runs on whatever thread the engine used for that
        /// step.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            if (e.IsSuccess) return true;

            if (callback != null)
            {
                callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
            }
            return false;
        }

        /// <summary>
        /// Fetches the given calendars, then their user settings, then their file links, then the
        /// current user's expanded standings. Each step starts inside the previous step's callback
        /// and passes forceRefresh on. The first failure ends the chain with an error. On success
        /// the result is filtered and delivered on a pool thread, so the callback must post any UI
        /// work itself. Without a callback the requests still run, but nothing is reported.
        /// </summary>
        public static void LoadDataAsync(IList<int> calendarKeys, bool? isImportant, bool? isInUse, bool isWriteScheduleAvailableOnly, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            if (calendarKeys == null) throw new ArgumentNullException("calendarKeys");

            App.Engine.GetCalendarByKeyAsync(calendarKeys, e =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback)) return;
                var calendars = e.Result;

                // Settings are requested for the keys the engine returned, not for the keys the
                // caller passed in.
                App.Engine.GetCalendarUserSettingAsync(calendars.Select(p => p.Key).ToArray(), e1 =>
                {
                    if (!CheckAsyncEndedEventArgs(e1, callback)) return;
                    var userSettings = e1.Result;

                    // One calendar-type target per returned calendar, in the same order.
                    var fileLinkTargets = new FileLinkTarget[calendars.Count];
                    for (int i = 0; i < fileLinkTargets.Length; i++)
                    {
                        fileLinkTargets[i] = new FileLinkTarget(true)
                        {
                            Type = FileLinkTargetType.Calendar,
                            Key = calendars[i].Key
                        };
                    }

                    App.Engine.GetFileLinkByTargetAsync(fileLinkTargets, e2 =>
                    {

                        if (!CheckAsyncEndedEventArgs(e2, callback)) return;
                        var fileLinks = e2.Result;

                        // Identity is read just before the standings are needed. If it is gone at
                        // that point, the load ends with S_NoIdentity.
                        var identity = App.Engine.GetIdentity();
                        if (identity == null)
                        {
                            if (callback != null)
                            {
                                callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Coolendar2.Properties.Resources.S_NoIdentity)));
                            }
                            return;
                        }
                        App.Engine.GetUserExpandedStandingAsync(new int[] { identity.Key }, e3 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e3, callback)) return;

                            // Only one user key was requested, so exactly one entry is expected.
                            // Any other count is reported as S_NoUserStanding.
                            if (e3.Result.Count != 1)
                            {
                                if (callback != null)
                                {
                                    callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Coolendar2.Properties.Resources.S_NoUserStanding)));
                                }
                                return;
                            }
                            var standings = e3.Result[0].Standings;
                            if (callback != null)
                            {
                                // Filtering runs inside the queued work item on the pool thread,
                                // not in the engine callback.
                                ThreadPool.QueueUserWorkItem(state => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult(GetFilteredCalendarList(calendars, userSettings, identity, standings, isImportant, isInUse, isWriteScheduleAvailableOnly), userSettings, fileLinks, standings))));
                            }
                        }, forceRefresh);
                    }, forceRefresh);
                }, forceRefresh);
            }, forceRefresh);
        }

        /// <summary>
        /// Same chain and result shape as LoadDataAsync. The difference is that calendars, user
        /// settings and file links come from the engine's sync set, so no key list is needed.
        /// </summary>
        public static void LoadSyncDataAsync(bool? isImportant, bool? isInUse, bool isWriteScheduleAvailableOnly, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            App.Engine.GetSyncCalendarAsync(e =>
            {
                if (!CheckAsyncEndedEventArgs(e, callback)) return;
                var calendars = e.Result;

                App.Engine.GetSyncCalendarUserSettingAsync(e1 =>
                {
                    if (!CheckAsyncEndedEventArgs(e1, callback)) return;
                    var userSettings = e1.Result;

                    App.Engine.GetSyncFileLinkAsync(e2 =>
                    {
                        if (!CheckAsyncEndedEventArgs(e2, callback)) return;
                        var fileLinks = e2.Result;

                        var identity = App.Engine.GetIdentity();
                        if (identity == null)
                        {
                            if (callback != null)
                            {
                                callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Coolendar2.Properties.Resources.S_NoIdentity)));
                            }
                            return;
                        }
                        App.Engine.GetUserExpandedStandingAsync(new int[] { identity.Key }, e3 =>
                        {
                            if (!CheckAsyncEndedEventArgs(e3, callback)) return;

                            if (e3.Result.Count != 1)
                            {
                                if (callback != null)
                                {
                                    callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Coolendar2.Properties.Resources.S_NoUserStanding)));
                                }
                                return;
                            }
                            var standings = e3.Result[0].Standings;
                            if (callback != null)
                            {
                                ThreadPool.QueueUserWorkItem(state => callback(new AsyncEndedEventArgs<LoadDataResult>(null, new LoadDataResult(GetFilteredCalendarList(calendars, userSettings, identity, standings, isImportant, isInUse, isWriteScheduleAvailableOnly), userSettings, fileLinks, standings))));
                            }
                        }, forceRefresh);
                    }, forceRefresh);
                }, forceRefresh);
            }, forceRefresh);
        }

        /// <summary>
        /// A load needs an identity and a connection, and it is refused while IsInProgress is set.
        /// A call refused this way reports LoadAsyncNotAvailableException to its callback instead
        /// of starting.
        /// </summary>
        public bool CanLoadAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null
                && App.Engine.ConnectionInfo.IsConnected
                && !IsInProgress;
        }

        // isSync 파라미터로 Sync함수를 호출하거나 호출하지 않음.
        private void LoadAsyncImpl(bool isSync, IList<int> calendarKeys, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            // Keys are required only on the key-based path; the sync path ignores them.
            if (!isSync && calendarKeys == null) throw new ArgumentNullException("calendarKeys");

            // When loading is not possible, the callback runs at once on the calling thread and
            // the view state is left as it was.
            if (!CanLoadAsync(forceRefresh))
            {
                if (callback != null)
                {
                    callback(new AsyncEndedEventArgs<LoadDataResult>(LoadAsyncNotAvailableException.Empty));
                }
                return;
            }
            // Cleared until this load succeeds; it is set again together with the new rows.
            Standings = null;
            var isWriteScheduleAvailableOnly = IsWriteScheduleAvailableOnly;
            // Set before any request starts. Every action that requires IsNormal or IsEmpty stays
            // unavailable until the result sets the state again.
            ContentViewState = ContentViewState.Progress;
            // The clear is queued before any request is made. On the dispatcher it therefore runs
            // ahead of the adds that a later result queues at the same priority.
            this.BeginInvoke(new Action(() =>
            {
                CalendarViewModels.Clear();
            }), DispatcherPriority.Loaded);

            // Runs on whatever thread delivered the result, normally the pool thread from the load
            // chain. The rows are built on that thread, and only the collection changes, state
            // changes and the caller's callback are posted to the dispatcher.
            var loadDataResultCallback = new Action<AsyncEndedEventArgs<LoadDataResult>>(p =>
            {
                if (!p.IsSuccess)
                {
                    // On failure the caller's callback runs on the dispatcher, after the error
                    // state and message are set.
                    BeginInvoke(new Action(() =>
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = p.Error.Message;
                        if (callback != null)
                        {
                            callback(p);
                        }
                    }), DispatcherPriority.Loaded);
                    return;
                }

                // Checked again, because the result may arrive after the user's identity is gone.
                var identity = App.Engine.GetIdentity();
                if (identity == null)
                {
                    BeginInvoke(new Action(() =>
                    {
                        ContentViewState = ContentViewState.Error;
                        ErrorMessage = Coolendar2.Properties.Resources.S_NoIdentity;
                        if (callback != null)
                        {
                            callback(new AsyncEndedEventArgs<LoadDataResult>(new Exception(Coolendar2.Properties.Resources.S_NoIdentity)));
                        }
                    }), DispatcherPriority.Loaded);
                    return;
                }
                // Each calendar is paired with its user setting by key; a calendar without one
                // gets a null setting.
                var itemViewModels = new List<CalendarListItemViewModel>();
                foreach (var calendar in p.Result.Calendars)
                {
                    itemViewModels.Add(CreateCalendarViewModel(
                        this.Dispatcher,
                        p.Result.Standings,
                        p.Result.FileLinks,
                        calendar,
                        p.Result.CalendarUserSettings.FirstOrDefault(q => q.CalendarKey == calendar.Key)));
                }
                // Rows are added one at a time. Each add raises CollectionChanged,
                // SelectedItemsChanged and the IsLargeEnough notification.
                BeginInvoke(new Action(() =>
                {
                    foreach (var item in itemViewModels)
                    {
                        CalendarViewModels.Add(item);
                    }
                    // Set after the rows are added. Live updates create new rows with it only when
                    // the state set below is Normal or Empty.
                    Standings = p.Result.Standings;
                    // An empty result is shown as Empty rather than Normal.
                    ContentViewState = CalendarViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
                    if (callback != null)
                    {
                        callback(p);
                    }
                    // Raised last, after the caller's callback.
                    OnContentCompleted();
                }), DispatcherPriority.Loaded);
            });
            // The filter flags are read here and passed as values, so changes made during the load
            // take effect only at the next load.
            if (isSync)
            {
                LoadSyncDataAsync(IsImportant, IsInUse, isWriteScheduleAvailableOnly, loadDataResultCallback, forceRefresh);
            }
            else
            {
                LoadDataAsync(
                    calendarKeys,
                    IsImportant,
                    IsInUse,
                    isWriteScheduleAvailableOnly, loadDataResultCallback, forceRefresh);
            }
        }

        /// <summary>
        /// Loads only the given calendar keys; null keys throw inside LoadAsyncImpl.
        /// </summary>
        public void LoadAsync(IList<int> calendarKeys, Action<AsyncEndedEventArgs<LoadDataResult>> callback, bool forceRefresh = false)
        {
            LoadAsyncImpl(false, calendarKeys, callback, forceRefresh);
        }

        /// <summary>
        /// Loads the engine's sync set, so no keys are needed.
        /// </summary>
        public void LoadAsync(Action<AsyncEndedEventArgs<LoadDataResult>> callback, bool forceRefresh = false)
        {
            LoadAsyncImpl(true, null, callback, forceRefresh);
        }

        /// <summary>
        /// The null argument binds to the overload that takes a callback, so this form loads the
        /// sync set without a callback.
        /// </summary>
        public void LoadAsync(bool forceRefresh = false)
        {
            LoadAsync(null, forceRefresh);
        }

        /// <summary>
        /// Handles a CalendarChanged tag. A calendar already listed is updated in place and removed
        /// only if the write-schedule filter now rejects it. An unlisted calendar is fetched with
        /// its user setting and file links. It is added on the dispatcher only if the view is
        /// Normal or Empty, the calendar is still absent, and it passes IsFilterSatisfied.
        /// </summary>
        private void ApplyAddedOrChangedCalendarAsync(Calendar calendar)
        {
            var viewModel = CalendarViewModels.FirstOrDefault(p => p.Key == calendar.Key);

            if (viewModel != null)
            {
                viewModel.Apply(calendar);
                // For a row already listed, only the write-schedule filter is checked again;
                // importance and in-use state are not re-evaluated here.
                if (IsWriteScheduleAvailableOnly && !viewModel.IsWriteScheduleAvailable)
                {
                    CalendarViewModels.Remove(viewModel);
                }
            }
            else
            {
                // If either fetch fails, the calendar is simply not added and no message is shown.
                App.Engine.GetCalendarUserSettingAsync(new int[] { calendar.Key }, e =>
                {
                    if (!e.IsSuccess)
                    {
                        return;
                    }
                    var calendarUserSetting = e.Result.FirstOrDefault(p => p.CalendarKey == calendar.Key);

                    var fileLinkTarget = new FileLinkTarget(true)
                    {
                        Type = FileLinkTargetType.Calendar,
                        Key = calendar.Key
                    };
                    App.Engine.GetFileLinkByTargetAsync(new FileLinkTarget[] { fileLinkTarget }, e1 =>
                    {
                        if (!e1.IsSuccess)
                        {
                            return;
                        }
                        var fileLinks = e1.Result;
                        BeginInvoke(new Action(() =>
                        {

                            // Checked again on the dispatcher because the fetches take time: a
                            // load may have started, or another notification may already have
                            // added the same calendar.
                            if (!IsNormal && !IsEmpty) return;
                            if (CalendarViewModels.Any(p => p.Key == calendar.Key)) return;

                            // Uses the Standings from the last successful load.
                            viewModel = CreateCalendarViewModel(Dispatcher, Standings, fileLinks, calendar, calendarUserSetting);
                            if (!IsFilterSatisfied(viewModel)) return;

                            CalendarViewModels.Add(viewModel);
                            // Adding the first item moves the view out of Empty.
                            ContentViewState = CalendarViewModels.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
                        }), DispatcherPriority.Loaded);
                    }, false);
                }, false);
            }
        }

        /// <summary>
        /// Does nothing when the key is not listed.
        /// </summary>
        private void ApplyDeletedCalendar(int deletedCalendarKey)
        {
            var viewModel = CalendarViewModels.FirstOrDefault(p => p.Key == deletedCalendarKey);
            if (viewModel != null)
            {
                CalendarViewModels.Remove(viewModel);
            }
        }

        /// <summary>
        /// Handles a CalendarUserSettingChanged tag. A listed row is removed if its new in-use flag
        /// no longer matches an active IsInUse filter; otherwise the setting is applied to it. For
        /// an unlisted calendar that matches, the calendar is fetched and passed to
        /// ApplyAddedOrChangedCalendarAsync, which runs the full filter. Example: with IsInUse
        /// true, a setting with IsInUse false removes a listed row and is ignored for an unlisted
        /// one.
        /// </summary>
        private void ApplyChangedCalendarUserSettingAsync(CalendarUserSetting calendarUserSetting)
        {
            var viewModel = CalendarViewModels.FirstOrDefault(p => p.Key == calendarUserSetting.CalendarKey);
            if (viewModel != null)
            {
                if (IsInUse != null)
                {
                    if (calendarUserSetting.IsInUse != IsInUse.Value)
                    {
                        CalendarViewModels.Remove(viewModel);
                        return;
                    }
                }
                viewModel.Apply(calendarUserSetting);
            }
            else
            {
                if (IsInUse != null)
                {
                    if (calendarUserSetting.IsInUse != IsInUse.Value)
                    {
                        return;
                    }
                }
                App.Engine.GetCalendarByKeyAsync(new int[] { calendarUserSetting.CalendarKey }, e =>
                {
                    if (!e.IsSuccess)
                    {
                        return;
                    }

                    BeginInvoke(new Action(() =>
                    {
                        // Same view-state guard as in ApplyAddedOrChangedCalendarAsync, which then
                        // fetches the user setting again before adding the row.
                        if (!IsNormal && !IsEmpty) return;

                        ApplyAddedOrChangedCalendarAsync(e.Result[0]);
                    }), DispatcherPriority.Loaded);
                }, false);
            }
        }

        /// <summary>
        /// Finds the row that owns the link's target and lets it add or replace the link. Links
        /// whose target is not in the list are ignored.
        /// </summary>
        private void ApplyAddedOrChangedFileLink(FileLink fileLink, bool isCausedBySync)
        {
            var container = FileLinkContainerHelper.FindFileLinkContainer(CalendarViewModels, fileLink.Key.Target);
            if (container == null) return;
            container.ApplyAddedOrChangedFileLink(fileLink);
        }

        private void ApplyDeletedFileLink(FileLinkKey fileLinkKey, bool isCausedBySync)
        {
            var container = FileLinkContainerHelper.FindFileLinkContainer(CalendarViewModels, fileLinkKey.Target);
            if (container == null) return;
            container.ApplyDeletedFileLink(fileLinkKey);
        }

        /// <summary>
        /// Every row is asked, and rows that are not an IFileLinkContainer are skipped.
        /// </summary>
        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            foreach (var p in CalendarViewModels)
            {
                var container = p as IFileLinkContainer;
                if (container == null) continue;
                container.ApplyDeletedFileLinkByFileInfoKey(fileInfoKey);
            }
        }

        /// <summary>
        /// Clears every link of the matching row at once.
        /// </summary>
        private void ApplyDeletedFileLinkByTarget(FileLinkTarget fileLinkTarget)
        {
            var container = FileLinkContainerHelper.FindFileLinkContainer(CalendarViewModels, fileLinkTarget);
            if (container == null) return;
            container.FileLinks.Clear();
        }

        /// <summary>
        /// Called by the base type for engine state and tag notifications. The base handling runs
        /// first. After that, only connection changes and the calendar, user-setting and file-link
        /// tags listed below are handled, each posted to the dispatcher so the collection changes
        /// there.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);

            if (stateType == StateType.Connection ||
                tagType == TagType.CalendarChanged ||
                tagType == TagType.CalendarDeleted ||
                tagType == TagType.CalendarUserSettingChanged ||
                tagType == TagType.FileLinkAdded ||
                tagType == TagType.FileLinkChanged ||
                tagType == TagType.FileLinkDeleted ||
                tagType == TagType.FileLinkDeletedByTarget ||
                tagType == TagType.FileLinkDeletedByFileInfoKey)
            {
                BeginInvoke(new Action(() =>
                {
                    if (stateType == StateType.Connection)
                    {
                        // On a connection change, the listed keys are reloaded with forceRefresh
                        // set and the same filters. Calendars not already listed are not picked
                        // up, and an empty list sends an empty key array. If the reload fails, the
                        // current rows stay in place.
                        CalendarListViewModel.LoadDataAsync(
                            CalendarViewModels.Select(p => p.Key).ToArray(),
                            IsImportant,
                            IsInUse,
                            IsWriteScheduleAvailableOnly,
                            result =>
                            {
                                if (result.IsSuccess)
                                {
                                    // The list is rebuilt from scratch from the reload result, and
                                    // Standings is replaced to match. The callback runs on a worker
                                    // thread, so the rebuild is marshalled back to the dispatcher.
                                    BeginInvoke(new Action(() =>
                                    {
                                        // Unlike LoadAsync, this path never passes through
                                        // Progress and does not raise ContentCompleted.
                                        ContentViewState = result.Result.Calendars.Count > 0 ? ContentViewState.Normal : ContentViewState.Empty;
                                        CalendarViewModels.Clear();
                                        foreach (var p in result.Result.Calendars)
                                        {
                                            CalendarViewModels.Add(CreateCalendarViewModel(
                                                Dispatcher,
                                                result.Result.Standings,
                                                result.Result.FileLinks,
                                                p,
                                                result.Result.CalendarUserSettings.FirstOrDefault(q => q.CalendarKey == p.Key)));
                                        }
                                        Standings = result.Result.Standings;
                                    }), DispatcherPriority.Loaded);
                                }
                            },
                            true);
                    }
                    else
                    {
                        // Each case casts the tag to the type that matches its TagType and passes
                        // the changed object or key to the matching Apply method.
                        switch (tagType)
                        {
                            case TagType.CalendarChanged:
                                var calendar = ((CalendarChangedTag)tag).Target;
                                ApplyAddedOrChangedCalendarAsync(calendar);
                                break;

                            case TagType.CalendarDeleted:
                                var calendarKey = ((CalendarDeletedTag)tag).Key;
                                ApplyDeletedCalendar(calendarKey);
                                break;

                            case TagType.CalendarUserSettingChanged:
                                var userSetting = ((CalendarUserSettingChangedTag)tag).Target;
                                ApplyChangedCalendarUserSettingAsync(userSetting);
                                break;

                            case TagType.FileLinkAdded:
                                var fileLinkAddedTag = (FileLinkAddedTag)tag;
                                ApplyAddedOrChangedFileLink(fileLinkAddedTag.Target, fileLinkAddedTag.IsSync);
                                break;

                            case TagType.FileLinkChanged:
                                var fileLinkChangedTag = (FileLinkChangedTag)tag;
                                ApplyAddedOrChangedFileLink(fileLinkChangedTag.Target, fileLinkChangedTag.IsSync);
                                break;

                            case TagType.FileLinkDeleted:
                                var fileLinkDeletedTag = (FileLinkDeletedTag)tag;
                                ApplyDeletedFileLink(fileLinkDeletedTag.Key, fileLinkDeletedTag.IsSync);
                                break;

                            case TagType.FileLinkDeletedByTarget:
                                var fileLinkTarget = ((FileLinkDeletedByTargetTag)tag).Target;
                                ApplyDeletedFileLinkByTarget(fileLinkTarget);
                                break;

                            case TagType.FileLinkDeletedByFileInfoKey:
                                var fileInfoKey = ((FileLinkDeletedByFileInfoKeyTag)tag).FileInfoKey;
                                ApplyDeletedFileLinkByFileInfoKey(fileInfoKey);
                                break;
                        }
                    }
                }), DispatcherPriority.Loaded);
            }
        }
    }
}
