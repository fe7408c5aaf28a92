/*
 * Drives a reminder balloon that shows due schedules, topics and tasks one at a time and lets the
 * user page between them. AppendAsync calls LoadDataAsync, which chains four engine requests for
 * calendars, calendar settings, file links and users. Back on the dispatcher, AppendAsync turns a
 * RemindingTag's entries into item view models and skips entries already on show. Every add or
 * removal on the private item list switches the expiry timer, drops the cached title and, at
 * Loaded priority, either closes the balloon when the list is empty or selects the first item.
 * Update takes change notifications, defers them to the dispatcher and patches, removes or
 * recolors matching items in place, while the timer removes items whose displayed end has passed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.CoolendarCommonApi.DataContracts;
using Weldefen.Coolendar2.SourceLibrary;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// Everything here works on one ObservableCollection of items, seen by the UI through one
    /// ListCollectionView. AppendAsync and the Apply methods change that list only inside
    /// BeginInvoke callbacks queued at Loaded priority.
    /// </summary>
    public class RemindBalloonViewModel : UpdatableViewModel
    {
        /// <summary>
        /// Raised by Close before the list is cleared. Clearing then raises a Reset whose deferred
        /// empty-list check calls Close again, so a handler can see this event twice for one close.
        /// </summary>
        public event EventHandler CloseRequested;


        /// <summary>
        /// Created over the item list so Tick can remove expired items. The list's change handler
        /// turns it on only while the list has at least one item.
        /// </summary>
        private SchedulableItemTimer timer;
        /// <summary>
        /// Cache for Title. Null means stale: the collection handler and the view's CurrentChanged
        /// handler both set it back to null before raising Title.
        /// </summary>
        private string title;
        /// <summary>
        /// Read it through the SchedulableItemViewModels property, which creates the list on first
        /// use and attaches the change handler that keeps timer, title and selection in step.
        /// </summary>
        private ObservableCollection<SchedulableItemViewModel> schedulableItemViewModels;
        /// <summary>
        /// Built on first use over the item list. Its current item is the balloon's selection,
        /// shared by SelectedItem, SelectedNumber, Title and the Move commands.
        /// </summary>
        private ListCollectionView schedulableItemCollectionView;
        /// <summary>
        /// Each command field is filled on the first read of its property, so every binding gets
        /// the same instance for the life of the view model.
        /// </summary>
        private DelegateCommand closeCommand;
        private DelegateCommand openConfigWindowCommand;
        private DelegateCommand movePreviousCommand;
        private DelegateCommand moveNextCommand;


        /// <summary>
        /// The timer is assigned before the list is first touched, because the list's change
        /// handler writes timer.IsEnabled on every add, removal or reset. Passing
        /// SchedulableItemViewModels to RegisterCollection is what creates the list and attaches
        /// that handler.
        /// </summary>
        public RemindBalloonViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
            timer = new SchedulableItemTimer(dispatcher);
            timer.RegisterCollection(SchedulableItemViewModels);
            // Tick prunes items; the timer only runs while the change handler has found items in
            // the list.
            timer.Tick += timer_Tick;
        }


        /// <summary>
        /// Removes each item whose DisplayedEndDate has been reached. Every removal runs the change
        /// handler, so when the last item expires the balloon's deferred check finds the list empty
        /// and closes it.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Taken once, so every item in this pass is judged against the same instant.
            DateTime now = DateTime.Now;

            // Reads Count on each pass because removals shrink the list during the loop.
            for(int i = 0; i < SchedulableItemViewModels.Count; i++)
            {
                SchedulableItemViewModel target = SchedulableItemViewModels[i];

                // Equal counts as ended: an item whose end is exactly now is removed.
                if(now >= target.DisplayedEndDate)
                {
                    SchedulableItemViewModels.RemoveAt(i);
                    // Steps back so the item that slid into slot i is checked too. With [A
                    // (ended), B], A is removed at i = 0, i becomes -1, the loop's i++ brings it
                    // back to 0 and B is examined.
                    i--;
                }
            }
        }


        #region Properties

        /// <summary>
        /// Built on the first read after being cleared. With one item it is the resource text
        /// alone; with several it adds the 1-based position and the count, so the second of three
        /// items reads as the text followed by (2/3).
        /// </summary>
        public string Title
        {
            get
            {
                // The cache lasts until an item is added, removed or reset, or the current item
                // moves; each of these sets the field back to null and raises Title.
                if(title == null)
                {
                    // IsMovable tests the list while the count comes from the view. No filter is
                    // set on the view here, so both counts agree.
                    if(IsMovable)
                    {
                        // SelectedNumber is 0 while nothing is current, which can happen briefly
                        // before the deferred handler selects the first item, giving a suffix such
                        // as (0/2).
                        title = String.Format("{0} ({1}/{2})",
                                              Properties.Resources.RemindBalloonViewModel_N_CoolendarRemind,
                                              SelectedNumber,
                                              SchedulableItemCollectionView.Count);
                    }
                    else
                    {
                        title = Properties.Resources.RemindBalloonViewModel_N_CoolendarRemind;
                    }
                }

                return title;
            }
        }

        /// <summary>
        /// Creates the list on first use and attaches its one change handler. That handler keeps
        /// the timer, the cached title, the open state and the selection in step with the contents.
        /// </summary>
        private ObservableCollection<SchedulableItemViewModel> SchedulableItemViewModels
        {
            get
            {
                if(schedulableItemViewModels == null)
                {
                    schedulableItemViewModels = new ObservableCollection<SchedulableItemViewModel>();
                    // Runs synchronously on each change, then queues a second step on the
                    // dispatcher for work that must wait until the change has settled.
                    schedulableItemViewModels.CollectionChanged += delegate(object pSender, NotifyCollectionChangedEventArgs pE)
                                                                   {
                                                                       // Add, Remove and Reset change the count, so they
                                                                       // refresh state. Move and Replace fall through to
                                                                       // default and leave timer, title and selection
                                                                       // untouched.
                                                                       switch(pE.Action)
                                                                       {
                                                                           case NotifyCollectionChangedAction.Add:
                                                                           case NotifyCollectionChangedAction.Remove:
                                                                           case NotifyCollectionChangedAction.Reset:
                                                                               // Keeps the expiry timer running only while there is
                                                                               // something that can expire; an empty list stops it.
                                                                               timer.IsEnabled = Enumerable.Any<SchedulableItemViewModel>(schedulableItemViewModels);
                                                                               // The count feeds both IsMovable and the (n/count)
                                                                               // suffix, so the cached title is stale after any
                                                                               // count change.
                                                                               title = null;
                                                                               // IsMovable is raised with Title because both derive
                                                                               // from the same count.
                                                                               OnPropertyChanged("IsMovable", "Title");

                                                                               // Deferred to Loaded priority so the check runs
                                                                               // after the current batch of changes has finished.
                                                                               // AppendAsync adds many items in one callback and
                                                                               // each add queues one of these; the first to run
                                                                               // selects the first item and the rest find a current
                                                                               // item already set.
                                                                               BeginInvoke(delegate
                                                                                           {
                                                                                               // An empty list ends the balloon, whether it was
                                                                                               // emptied by the timer, a deletion notification or
                                                                                               // Close itself. Close's own Any guard stops this
                                                                                               // call from clearing the list a second time.
                                                                                               if(!Enumerable.Any<SchedulableItemViewModel>(SchedulableItemViewModels))
                                                                                               {
                                                                                                   Close();
                                                                                               }
                                                                                               // The view leaves nothing current when its first item arrives.
                                                                                               else if(SchedulableItemCollectionView.CurrentItem == null)
                                                                                               {
                                                                                                   SchedulableItemCollectionView.MoveCurrentToFirst();
                                                                                               }
                                                                                           },
                                                                                           DispatcherPriority.Loaded);
                                                                               break;
                                                                           default:
                                                                               return;
                                                                       }
                                                                   };
                }

                return schedulableItemViewModels;
            }
        }

        /// <summary>
        /// True only with two or more items. It decides whether Title carries the (n/count) suffix
        /// and is raised together with Title on each count change.
        /// </summary>
        public bool IsMovable
        {
            get
            {
                // Counts the underlying list rather than the view; with no filter on the view the
                // two are equal.
                return SchedulableItemViewModels.Count > 1;
            }
        }

        /// <summary>
        /// Exposes the list to the UI. Its current item is the only selection state the balloon
        /// keeps.
        /// </summary>
        public ListCollectionView SchedulableItemCollectionView
        {
            get
            {
                if(schedulableItemCollectionView == null)
                {
                    // Wraps the list returned by the property, so reading the view also creates
                    // the list and its change handler if they do not exist yet.
                    schedulableItemCollectionView = new ListCollectionView(SchedulableItemViewModels);
                    // A move of the current item changes the position shown in the title without
                    // changing the count, so the cache is dropped here too.
                    schedulableItemCollectionView.CurrentChanged += delegate(object pSender, EventArgs pE)
                                                                    {
                                                                        title = null;
                                                                        
                                                                        // SelectedItem and SelectedNumber are computed from
                                                                        // the view on each read, so raising them is enough
                                                                        // to refresh bindings.
                                                                        OnPropertyChanged("SelectedItem", "SelectedNumber", "Title");
                                                                    };
                }

                return schedulableItemCollectionView;
            }
        }

        /// <summary>
        /// Reads and writes the view's current item rather than a field, so a bound selector and
        /// the Move commands share one selection.
        /// </summary>
        public SchedulableItemViewModel SelectedItem
        {
            get
            {
                // The cast holds because the view is built over a list of
                // SchedulableItemViewModel. It yields null when nothing is current.
                return (SchedulableItemViewModel)SchedulableItemCollectionView.CurrentItem;
            }
            set
            {
                // No change notification is raised here; it comes from the view's CurrentChanged
                // handler once the move takes effect.
                SchedulableItemCollectionView.MoveCurrentTo(value);
            }
        }

        /// <summary>
        /// 1-based position of the current item for the title. CurrentPosition is -1 when nothing
        /// is current, which gives 0.
        /// </summary>
        public int SelectedNumber
        {
            get
            {
                // For three items with the second current, CurrentPosition is 1 and this returns
                // 2.
                return SchedulableItemCollectionView.CurrentPosition + 1;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Wraps Close with CanClose as its CanExecute test; CanClose returns true, so the command
        /// is always enabled.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                if(closeCommand == null)
                {
                    closeCommand = new DelegateCommand(Close, CanClose);
                }

                return closeCommand;
            }
        }

        /// <summary>
        /// Enabled only while signed in, connected and idle, the same test OpenConfigWindow repeats
        /// before acting.
        /// </summary>
        public ICommand OpenConfigWindowCommand
        {
            get
            {
                if(openConfigWindowCommand == null)
                {
                    // CanExecute is re-evaluated by the command infrastructure, not raised from
                    // this class when the connection or IsInProgress changes.
                    openConfigWindowCommand = new DelegateCommand(OpenConfigWindow, CanOpenConfigWindow);
                }

                return openConfigWindowCommand;
            }
        }

        /// <summary>
        /// Steps back one item with wrap-around; Move(false) recheck its gate before moving.
        /// </summary>
        public ICommand MovePreviousCommand
        {
            get
            {
                if(movePreviousCommand == null)
                {
                    // Both delegates call the shared Move and CanMove methods, so the two paging
                    // commands differ only in the direction flag.
                    movePreviousCommand = new DelegateCommand(delegate
                                                              {
                                                                  Move(false);
                                                              },
                                                              delegate
                                                              {
                                                                  return CanMove(false);
                                                              });
                }

                return movePreviousCommand;
            }
        }

        /// <summary>
        /// Steps forward one item with wrap-around, using the same gate as MovePreviousCommand.
        /// </summary>
        public ICommand MoveNextCommand
        {
            get
            {
                if(moveNextCommand == null)
                {
                    moveNextCommand = new DelegateCommand(delegate
                                                          {
                                                              Move(true);
                                                          },
                                                          delegate
                                                          {
                                                              return CanMove(true);
                                                          });
                }

                return moveNextCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a constant true. Close still consults it, so the command and direct callers
        /// share one gate.
        /// </summary>
        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Raises CloseRequested first, then empties the list. The clear raises a Reset that stops
        /// the timer and queues the empty-list check, which calls Close again; that second call
        /// raises CloseRequested once more but finds nothing to clear.
        /// </summary>
        public void Close()
        {
            if(!CanClose())
            {
                return;
            }

            // Listeners are told before the list is cleared, so they still see the items when the
            // event arrives.
            OnCloseRequested();

            // Skips the clear when the list is already empty, which is the case on the re-entrant
            // call from the change handler.
            if(Enumerable.Any<SchedulableItemViewModel>(SchedulableItemViewModels))
            {
                SchedulableItemViewModels.Clear();
            }
        }

        /// <summary>
        /// Requires a signed-in identity, a live connection and no operation in progress.
        /// </summary>
        public bool CanOpenConfigWindow()
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected && !IsInProgress;
        }

        public void OpenConfigWindow()
        {
            if(!CanOpenConfigWindow())
            {
                return;
            }

            // Opens the settings window on its remind page; nothing here waits for or observes its
            // outcome.
            App.OpenConfigWindowAsync(ConfigWindowViewMode.Remind);
        }

        /// <summary>
        /// Adds to the config-window conditions a view count of at least two, so paging is disabled
        /// with one item even though Move would wrap onto itself.
        /// </summary>
        public bool CanMove(bool isNext)
        {
            // Identity and connection are checked before the count, so the view is not touched
            // when no one is signed in.
            return App.Engine.GetIdentity() != null &&
                   App.Engine.ConnectionInfo.IsConnected &&
                   !IsInProgress &&
                   SchedulableItemCollectionView.Count > 1;
        }

        /// <summary>
        /// Moves the selection one item forward or back and wraps at either end. Title and
        /// SelectedNumber update through the view's CurrentChanged handler.
        /// </summary>
        public void Move(bool isNext)
        {
            // Returns without moving when the gate fails, so a direct call with one item or while
            // offline does nothing.
            if(!CanMove(isNext))
            {
                return;
            }


            if(isNext)
            {
                // MoveCurrentToNext returns false once it steps past the last item; jumping to the
                // first item then wraps around. With three items, next from the third selects the
                // first and the title reads (1/3).
                if(!SchedulableItemCollectionView.MoveCurrentToNext())
                {
                    SchedulableItemCollectionView.MoveCurrentToFirst();
                }
            }
            else
            {
                // Stepping before the first item likewise wraps to the last, so previous from item
                // one of three selects item three.
                if(!SchedulableItemCollectionView.MoveCurrentToPrevious())
                {
                    SchedulableItemCollectionView.MoveCurrentToLast();
                }
            }
        }
        #endregion

        /// <summary>
        /// Gate used after each step of LoadDataAsync. On failure it forwards the error to callback
        /// as a LoadDataResult-typed result and returns false so the caller stops the chain; with a
        /// null callback the error goes nowhere.
        /// </summary>
        private static bool CheckAsyncEndedEventArgs(AsyncEndedEventArgs e, Action<AsyncEndedEventArgs<LoadDataResult>> callback)
        {
            // A successful step returns true and leaves reporting to the end of the chain, so
            // callback is called at most once per load.
            if(e.IsSuccess)
            {
                return true;
            }

            if(callback != null)
            {
                // Only the error is carried; the new event args hold no partial results from
                // earlier steps.
                callback(new AsyncEndedEventArgs<LoadDataResult>(e.Error));
            }

            return false;
        }

        /// <summary>
        /// Static loader that chains four engine calls, each started only from the previous one's
        /// completion: synced calendars, their user settings, synced file links, then the users
        /// named by the tag. Results are bundled into a LoadDataResult. forceRefresh is passed to
        /// all four calls.
        /// </summary>
        public static void LoadDataAsync(RemindingTag remindingTag, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            // Checked before any request starts, so a null tag throws to the caller rather than
            // being reported through the callback.
            if(remindingTag == null)
            {
                throw new ArgumentNullException("remindingTag");
            }

            // Step one. The nesting keeps the order fixed and keeps each earlier result in scope
            // for the final bundle.
            App.Engine.GetSyncCalendarAsync(delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.Calendar>> e)
                                            {
                                                // Any failing step ends the chain here; the later
                                                // requests are never made.
                                                if(!CheckAsyncEndedEventArgs(e, callback))
                                                {
                                                    return;
                                                }

                                                IList<Coolendar2Api.DataContracts.Calendar> syncCalendars = e.Result;

                                                // Step two, started only after the calendars arrive.
                                                App.Engine.GetSyncCalendarUserSettingAsync(delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.CalendarUserSetting>> e2)
                                                                                           {
                                                                                               if(!CheckAsyncEndedEventArgs(e2, callback))
                                                                                               {
                                                                                                   return;
                                                                                               }

                                                                                               IList<Coolendar2Api.DataContracts.CalendarUserSetting> syncCalendarUserSettings = e2.Result;

                                                                                               // Step three; the file links are later filtered per
                                                                                               // item by AppendAsync.
                                                                                               App.Engine.GetSyncFileLinkAsync(delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.FileLink>> e3)
                                                                                                                               {
                                                                                                                                   if(!CheckAsyncEndedEventArgs(e3, callback))
                                                                                                                                   {
                                                                                                                                       return;
                                                                                                                                   }

                                                                                                                                   IList<Coolendar2Api.DataContracts.FileLink> syncFileLinks = e3.Result;

                                                                                                                                   // Collects schedule owners and topic participants in
                                                                                                                                   // tag order. The list is not de-duplicated, so a
                                                                                                                                   // user who owns two schedules appears twice in the
                                                                                                                                   // request.
                                                                                                                                   List<int> userKeys = new List<int>();

                                                                                                                                   // Tasks add no keys, since AppendAsync builds task
                                                                                                                                   // items without user data.
                                                                                                                                   foreach(RemindingTagSchedule remindingTagSchedule in remindingTag.Schedules)
                                                                                                                                   {
                                                                                                                                       userKeys.Add(remindingTagSchedule.Schedule.OwnerKey);
                                                                                                                                   }

                                                                                                                                   // Each topic contributes every key in its UserKeys.
                                                                                                                                   foreach(RemindingTagTopic remindingTagTopic in remindingTag.Topics)
                                                                                                                                   {
                                                                                                                                       foreach(int userKey in remindingTagTopic.Topic.UserKeys)
                                                                                                                                       {
                                                                                                                                           userKeys.Add(userKey);
                                                                                                                                       }
                                                                                                                                   }

                                                                                                                                   // The user lookup is the last step, so every earlier
                                                                                                                                   // list is already in scope for the result.
                                                                                                                                   App.Engine.GetUserByKeyAsync(userKeys,
                                                                                                                                                                delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.User>> e4)
                                                                                                                                                                {
                                                                                                                                                                    if(!CheckAsyncEndedEventArgs(e4, callback))
                                                                                                                                                                    {
                                                                                                                                                                        return;
                                                                                                                                                                    }

                                                                                                                                                                    IList<Coolendar2Api.DataContracts.User> users = e4.Result;

                                                                                                                                                                    // With no callback the loaded data is discarded
                                                                                                                                                                    // after all four requests have run.
                                                                                                                                                                    if(callback != null)
                                                                                                                                                                    {
                                                                                                                                                                        // The success callback is queued to the thread pool,
                                                                                                                                                                        // so it runs off the dispatcher. Failure callbacks
                                                                                                                                                                        // run directly on whatever thread the engine
                                                                                                                                                                        // completes on. Callers that touch UI state must
                                                                                                                                                                        // marshal, as AppendAsync does with BeginInvoke.
                                                                                                                                                                        ThreadPool.QueueUserWorkItem(delegate
                                                                                                                                                                                                     {
                                                                                                                                                                                                         callback(new AsyncEndedEventArgs<LoadDataResult>(null,
                                                                                                                                                                                                                                                          new LoadDataResult(syncCalendars,
                                                                                                                                                                                                                                                                             syncCalendarUserSettings,
                                                                                                                                                                                                                                                                             syncFileLinks,
                                                                                                                                                                                                                                                                             users)));
                                                                                                                                                                                                     });
                                                                                                                                                                    }
                                                                                                                                                                },
                                                                                                                                                                forceRefresh);
                                                                                               },
                                                                                                                               forceRefresh);
                                                                                           },
                                                                                           forceRefresh);
                                            },
                                            forceRefresh);
        }
        /// <summary>
        /// Requires only identity and connection; unlike the other gates it does not test
        /// IsInProgress.
        /// </summary>
        public bool CanAppendAsync(bool forceRefresh = false)
        {
            return App.Engine.GetIdentity() != null && App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// Adds the tag's schedules, topics and tasks once LoadDataAsync has supplied the lookup
        /// data. Both outcomes are marshalled to the dispatcher at Loaded priority: failure sets
        /// the error state and message, success builds the items and sets the normal state, and
        /// each then calls callback.
        /// </summary>
        public void AppendAsync(RemindingTag remindingTag, Action<AsyncEndedEventArgs<LoadDataResult>> callback = null, bool forceRefresh = false)
        {
            // When the gate fails it returns without calling callback, so a caller waiting on the
            // callback never hears back.
            if(!CanAppendAsync(forceRefresh))
            {
                return;
            }

            LoadDataAsync(remindingTag,
                          delegate(AsyncEndedEventArgs<LoadDataResult> e)
                          {
                              // Items already shown stay in place on failure; only the content
                              // state and the error message change.
                              if(!e.IsSuccess)
                              {
                                  // The failure callback may arrive on the engine's thread, so the
                                  // UI-bound state is set on the dispatcher.
                                  BeginInvoke(delegate
                                                               {
                                                                   ContentViewState = ContentViewState.Error;
                                                                   ErrorMessage = e.Error.Message;

                                                                   if(callback != null)
                                                                   {
                                                                       callback(e);
                                                                   }
                                                               },
                                              DispatcherPriority.Loaded);
                                  return;
                              }

                              // The lists are unpacked here, off the dispatcher, and captured by
                              // the closure below.
                              IList<Coolendar2Api.DataContracts.Calendar> calendars = e.Result.SyncCalendars;
                              IList<Coolendar2Api.DataContracts.CalendarUserSetting> calendarUserSettings = e.Result.SyncCalendarUserSettings;
                              IList<Coolendar2Api.DataContracts.FileLink> syncFileLinks = e.Result.SyncFileLinks;
                              IList<Coolendar2Api.DataContracts.User> users = e.Result.Users;

                              // All item building happens in one dispatcher callback, so the list
                              // receives the whole batch before the deferred selection from the
                              // first Add runs.
                              BeginInvoke(delegate
                                                           {
                                                               // A schedule is shown once per period: an existing
                                                               // schedule item with the same key and an equal
                                                               // ActualPeriod causes a skip, so one schedule
                                                               // reminded for two periods yields two items.
                                                               foreach(RemindingTagSchedule remindingTagSchedule in remindingTag.Schedules)
                                                               {
                                                                   if(Enumerable.Any<SchedulableItemViewModel>(SchedulableItemViewModels,
                                                                                                               delegate(SchedulableItemViewModel p)
                                                                                                               {
                                                                                                                   // Topics and tasks in the list never match here
                                                                                                                   // because of the type test.
                                                                                                                   return p is RemindBalloonScheduleViewModel &&
                                                                                                                          ((RemindBalloonScheduleViewModel)p).ActualPeriod.Equals(remindingTagSchedule.Period) &&
                                                                                                                          ((RemindBalloonScheduleViewModel)p).Key == remindingTagSchedule.Schedule.Key;
                                                                                                               }))
                                                                   {
                                                                       continue;
                                                                   }

                                                                   // The item gets the tag's period, schedule and the
                                                                   // user's own setting for it.
                                                                   RemindBalloonScheduleViewModel scheduleViewModel = new RemindBalloonScheduleViewModel(Dispatcher,
                                                                                                                                                         remindingTagSchedule.Period,
                                                                                                                                                         remindingTagSchedule.Schedule,
                                                                                                                                                         remindingTagSchedule.ScheduleUserSetting,
                                                                                                                                                         Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.User>(users,
                                                                                                                                                                                                      delegate(Coolendar2Api.DataContracts.User p)
                                                                                                                                                                                                      {
                                                                                                                                                                                                          // The owner comes from the loaded users by OwnerKey,
                                                                                                                                                                                                          // and FirstOrDefault gives null when the owner is
                                                                                                                                                                                                          // not among them.
                                                                                                                                                                                                          return p.Key == remindingTagSchedule.Schedule.OwnerKey;
                                                                                                                                                                                                      }));


                                                                   // Calendar items are added in the schedule's
                                                                   // CalendarKeys order.
                                                                   foreach(int calendarKey in remindingTagSchedule.Schedule.CalendarKeys)
                                                                   {
                                                                       Coolendar2Api.DataContracts.Calendar calendar = Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.Calendar>(calendars,
                                                                                                                                                                                      delegate(Coolendar2Api.DataContracts.Calendar p)
                                                                                                                                                                                      {
                                                                                                                                                                                          return p.Key == calendarKey;
                                                                                                                                                                                      });

                                                                       // Keys missing from the synced calendars are
                                                                       // skipped, so an item may show fewer calendars than
                                                                       // the schedule lists.
                                                                       if(calendar != null)
                                                                       {
                                                                           // The matching user setting may itself be null when
                                                                           // none was synced for the calendar.
                                                                           Coolendar2Api.DataContracts.CalendarUserSetting calendarUserSetting = Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.CalendarUserSetting>(calendarUserSettings,
                                                                                                                                                                                                                             delegate(Coolendar2Api.DataContracts.CalendarUserSetting p)
                                                                                                                                                                                                                             {
                                                                                                                                                                                                                                 return p.CalendarKey == calendarKey;
                                                                                                                                                                                                                             });

                                                                           scheduleViewModel.CalendarViewModels.Add(new CalendarViewModel(Dispatcher,
                                                                                                                                          calendar,
                                                                                                                                          calendarUserSetting));
                                                                       }
                                                                   }

                                                                   // Only links whose target is a schedule with this
                                                                   // key are attached. Where is lazy, so the filter
                                                                   // runs during the foreach below.
                                                                   IEnumerable<Coolendar2Api.DataContracts.FileLink> targetFileLinks = Enumerable.Where<Coolendar2Api.DataContracts.FileLink>(syncFileLinks,
                                                                                                                                                             delegate(Coolendar2Api.DataContracts.FileLink fileLink)
                                                                                                                                                             {
                                                                                                                                                                 return fileLink.Key.Target.Type == FileLinkTargetType.Schedule &&
                                                                                                                                                                        fileLink.Key.Target.Key == scheduleViewModel.Key;
                                                                                                                                                             });

                                                                   foreach(Coolendar2Api.DataContracts.FileLink fileLink in targetFileLinks)
                                                                   {
                                                                       scheduleViewModel.AttachedFileLinks.Add(fileLink);
                                                                   }

                                                                   // Called before Add, so the item has been given the
                                                                   // current time before the change handler and the
                                                                   // view first see it.
                                                                   scheduleViewModel.ApplyDateTime(DateTime.Now);
                                                                   // Each Add runs the change handler: the timer is
                                                                   // switched on, the title refreshed and the deferred
                                                                   // selection queued.
                                                                   SchedulableItemViewModels.Add(scheduleViewModel);
                                                               }

                                                               // Topics are added after all schedules, so the
                                                               // paging order is schedules, then topics, then
                                                               // tasks, each in tag order.
                                                               foreach(RemindingTagTopic remindingTagTopic in remindingTag.Topics)
                                                               {
                                                                   if(Enumerable.Any<SchedulableItemViewModel>(SchedulableItemViewModels,
                                                                                                               delegate(SchedulableItemViewModel p)
                                                                                                               {
                                                                                                                   // A topic matches on its period plus its topic
                                                                                                                   // compared with the tag's topic.
                                                                                                                   return p is RemindBalloonTopicViewModel && ((RemindBalloonTopicViewModel)p).ActualPeriod.Equals(remindingTagTopic.Period) && ((RemindBalloonTopicViewModel)p).Topic.Equals(remindingTagTopic.Topic);
                                                                                                               }))
                                                                   {
                                                                       continue;
                                                                   }

                                                                   RemindBalloonTopicViewModel topicViewModel = new RemindBalloonTopicViewModel(Dispatcher,
                                                                                                                                                remindingTagTopic.Period,
                                                                                                                                                remindingTagTopic.Topic);

                                                                   // Every user key gets an entry: a loaded user gives
                                                                   // a full UserViewModel and an unknown key a key-only
                                                                   // one, so the participant count always matches
                                                                   // Topic.UserKeys.
                                                                   foreach(int userKey in remindingTagTopic.Topic.UserKeys)
                                                                   {
                                                                       Coolendar2Api.DataContracts.User user = Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.User>(users,
                                                                                                                                                                           delegate(Coolendar2Api.DataContracts.User p)
                                                                                                                                                                           {
                                                                                                                                                                               return p.Key == userKey;
                                                                                                                                                                           });

                                                                       if(user != null)
                                                                       {
                                                                           topicViewModel.UserViewModels.Add(new UserViewModel(Dispatcher,
                                                                                                                               user));
                                                                       }
                                                                       else
                                                                       {
                                                                           topicViewModel.UserViewModels.Add(new UserViewModel(Dispatcher, userKey));
                                                                       }
                                                                   }

                                                                   topicViewModel.ApplyDateTime(DateTime.Now);
                                                                   SchedulableItemViewModels.Add(topicViewModel);
                                                               }

                                                               // Tasks match on key alone, with no period, so a
                                                               // task already shown is not added again by a later
                                                               // tag.
                                                               foreach(RemindingTagTask remindingTagTask in remindingTag.Tasks)
                                                               {
                                                                   if(Enumerable.Any<SchedulableItemViewModel>(SchedulableItemViewModels,
                                                                                                               delegate(SchedulableItemViewModel p)
                                                                                                               {
                                                                                                                   return p is RemindBalloonTaskViewModel && ((RemindBalloonTaskViewModel)p).Key == remindingTagTask.Task.Key;
                                                                                                               }))
                                                                   {
                                                                       continue;
                                                                   }

                                                                   // Unlike schedules and topics, the task item is
                                                                   // built from the task alone with no period.
                                                                   RemindBalloonTaskViewModel taskViewModel = new RemindBalloonTaskViewModel(Dispatcher,
                                                                                                                                             remindingTagTask.Task);

                                                                   // Same filtering as for schedules, but for task
                                                                   // targets.
                                                                   IEnumerable<Coolendar2Api.DataContracts.FileLink> targetFileLinks = Enumerable.Where<Coolendar2Api.DataContracts.FileLink>(syncFileLinks,
                                                                                                                                                             delegate(Coolendar2Api.DataContracts.FileLink fileLink)
                                                                                                                                                             {
                                                                                                                                                                 return fileLink.Key.Target.Type == FileLinkTargetType.Task &&
                                                                                                                                                                        fileLink.Key.Target.Key == taskViewModel.Key;
                                                                                                                                                             });

                                                                   foreach(Coolendar2Api.DataContracts.FileLink fileLink in targetFileLinks)
                                                                   {
                                                                       taskViewModel.AttachedFileLinks.Add(fileLink);
                                                                   }

                                                                   // As with the other kinds, the item is given the
                                                                   // current time before it enters the list.
                                                                   taskViewModel.ApplyDateTime(DateTime.Now);
                                                                   SchedulableItemViewModels.Add(taskViewModel);
                                                               }

                                                               // Set only after every item is added, so the state
                                                               // and the callback follow the full batch.
                                                               ContentViewState = ContentViewState.Normal;

                                                               // The callback runs on the dispatcher here, after
                                                               // the batch is in place.
                                                               if(callback != null)
                                                               {
                                                                   callback(e);
                                                               }
                                                           },
                                          DispatcherPriority.Loaded);
                          },
                          forceRefresh);
        }
        /// <summary>
        /// Refreshes a displayed schedule after a change notification. It returns at once when no
        /// schedule item has the key; otherwise it fetches calendars, calendar settings and the
        /// owner without forcing a refresh and stops silently if any fetch fails.
        /// </summary>
        private void ApplyChangedScheduleAsync(Coolendar2Api.DataContracts.Schedule schedule)
        {
            // Avoids three server requests for schedules the balloon is not showing.
            if(!Enumerable.Any<SchedulableItemViewModel>(SchedulableItemViewModels,
                                                        delegate(SchedulableItemViewModel p)
                                                        {
                                                            return p is RemindBalloonScheduleViewModel && ((RemindBalloonScheduleViewModel)p).Key == schedule.Key;
                                                        }))
            {
                return;
            }

            // Unlike LoadDataAsync, each step here passes false for forceRefresh and reports
            // failures to no one.
            App.Engine.GetSyncCalendarAsync(delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.Calendar>> e)
                                            {
                                                if(!e.IsSuccess)
                                                {
                                                    return;
                                                }

                                                IList<Coolendar2Api.DataContracts.Calendar> calendars = e.Result;

                                                App.Engine.GetSyncCalendarUserSettingAsync(delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.CalendarUserSetting>> e2)
                                                                                           {
                                                                                               if(!e2.IsSuccess)
                                                                                               {
                                                                                                   return;
                                                                                               }

                                                                                               IList<Coolendar2Api.DataContracts.CalendarUserSetting> calendarUserSettings = e2.Result;

                                                                                               // Only the owner is looked up, in a one-element key
                                                                                               // array.
                                                                                               App.Engine.GetUserByKeyAsync(new[]
                                                                                                                            {
                                                                                                                                schedule.OwnerKey
                                                                                                                            },
                                                                                                                            delegate(AsyncEndedEventArgs<IList<Coolendar2Api.DataContracts.User>> e3)
                                                                                                                            {
                                                                                                                                if(!e3.IsSuccess)
                                                                                                                                {
                                                                                                                                    return;
                                                                                                                                }

                                                                                                                                IList<Coolendar2Api.DataContracts.User> users = e3.Result;

                                                                                                                                // owner is null when the lookup did not return
                                                                                                                                // OwnerKey; the item then receives a null owner.
                                                                                                                                Coolendar2Api.DataContracts.User owner = Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.User>(users,
                                                                                                                                                                                                                                     delegate(Coolendar2Api.DataContracts.User p)
                                                                                                                                                                                                                                     {
                                                                                                                                                                                                                                         return p.Key == schedule.OwnerKey;
                                                                                                                                                                                                                                     });

                                                                                                                                // The list is searched again here because items may
                                                                                                                                // have been added or removed while the fetches ran;
                                                                                                                                // if the schedule is gone, nothing happens.
                                                                                                                                BeginInvoke(delegate
                                                                                                                                                             {
                                                                                                                                                                 foreach(SchedulableItemViewModel schedulableItemViewModel in SchedulableItemViewModels)
                                                                                                                                                                 {
                                                                                                                                                                     RemindBalloonScheduleViewModel balloonScheduleViewModel = schedulableItemViewModel as RemindBalloonScheduleViewModel;

                                                                                                                                                                     // Non-schedule items fail the as-cast and are
                                                                                                                                                                     // skipped.
                                                                                                                                                                     if(balloonScheduleViewModel == null || balloonScheduleViewModel.Key != schedule.Key)
                                                                                                                                                                     {
                                                                                                                                                                         continue;
                                                                                                                                                                     }

                                                                                                                                                                     // The item keeps its own ActualPeriod; only the
                                                                                                                                                                     // schedule data is replaced.
                                                                                                                                                                     balloonScheduleViewModel.Apply(balloonScheduleViewModel.ActualPeriod, schedule);
                                                                                                                                                                     balloonScheduleViewModel.Apply(owner);

                                                                                                                                                                     // Drops calendar items the schedule no longer lists;
                                                                                                                                                                     // i-- rechecks the slot after a removal, as in the
                                                                                                                                                                     // timer's pruning loop.
                                                                                                                                                                     for(int i = 0;i < balloonScheduleViewModel.CalendarViewModels.Count;i++)
                                                                                                                                                                     {
                                                                                                                                                                         if(!schedule.CalendarKeys.Contains(balloonScheduleViewModel.CalendarViewModels[i].Key))
                                                                                                                                                                         {
                                                                                                                                                                             balloonScheduleViewModel.CalendarViewModels.RemoveAt(i);
                                                                                                                                                                             i--;
                                                                                                                                                                         }
                                                                                                                                                                     }

                                                                                                                                                                     // Then updates the calendars still listed and adds
                                                                                                                                                                     // new ones. A key missing from the synced calendars
                                                                                                                                                                     // is neither added nor updated, although an existing
                                                                                                                                                                     // item for it survives the loop above.
                                                                                                                                                                     foreach(int calendarKey in schedule.CalendarKeys)
                                                                                                                                                                     {
                                                                                                                                                                         Coolendar2Api.DataContracts.Calendar calendar = Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.Calendar>(calendars,
                                                                                                                                                                                                                                                                                        delegate(Coolendar2Api.DataContracts.Calendar p)
                                                                                                                                                                                                                                                                                        {
                                                                                                                                                                                                                                                                                            return p.Key == calendarKey;
                                                                                                                                                                                                                                                                                        });

                                                                                                                                                                         if(calendar != null)
                                                                                                                                                                         {
                                                                                                                                                                             Coolendar2Api.DataContracts.CalendarUserSetting calendarUserSetting = Enumerable.FirstOrDefault<Coolendar2Api.DataContracts.CalendarUserSetting>(calendarUserSettings,
                                                                                                                                                                                                                                                                                                               delegate(Coolendar2Api.DataContracts.CalendarUserSetting p)
                                                                                                                                                                                                                                                                                                               {
                                                                                                                                                                                                                                                                                                                   return p.CalendarKey == calendarKey;
                                                                                                                                                                                                                                                                                                               });

                                                                                                                                                                             // An existing calendar item is updated in place
                                                                                                                                                                             // rather than replaced, so bindings to it stay
                                                                                                                                                                             // attached.
                                                                                                                                                                             CalendarViewModel calendarViewModel = Enumerable.FirstOrDefault<CalendarViewModel>(balloonScheduleViewModel.CalendarViewModels,
                                                                                                                                                                                                                                                                delegate(CalendarViewModel p)
                                                                                                                                                                                                                                                                {
                                                                                                                                                                                                                                                                    return p.Key == calendarKey;
                                                                                                                                                                                                                                                                });

                                                                                                                                                                             if(calendarViewModel != null)
                                                                                                                                                                             {
                                                                                                                                                                                 calendarViewModel.Apply(calendar);
                                                                                                                                                                                 calendarViewModel.Apply(calendarUserSetting);
                                                                                                                                                                             }
                                                                                                                                                                             else
                                                                                                                                                                             {
                                                                                                                                                                                 balloonScheduleViewModel.CalendarViewModels.Add(new CalendarViewModel(Dispatcher,
                                                                                                                                                                                                                                                       calendar,
                                                                                                                                                                                                                                                       calendarUserSetting));
                                                                                                                                                                             }
                                                                                                                                                                         }
                                                                                                                                                                     }

                                                                                                                                                                     // Stops after the first match, so at most one
                                                                                                                                                                     // schedule item is refreshed per change even if two
                                                                                                                                                                     // periods of the same schedule are shown.
                                                                                                                                                                     break;
                                                                                                                                                                 }
                                                                                                                                                             },
                                                                                                                                            DispatcherPriority.Loaded);
                                                                                                                            },
                                                                                                                            false);
                                                                                           },
                                                                                           false);
                                            },
                                            false);
        }

        /// <summary>
        /// Applies the setting to the first schedule item whose key equals its ScheduleKey; later
        /// items with the same key keep their old setting.
        /// </summary>
        private void ApplyChangedScheduleUserSetting(Coolendar2Api.DataContracts.ScheduleUserSetting scheduleUserSetting)
        {
            foreach(SchedulableItemViewModel schedulableItemViewModel in SchedulableItemViewModels)
            {
                RemindBalloonScheduleViewModel balloonScheduleViewModel = schedulableItemViewModel as RemindBalloonScheduleViewModel;

                if(balloonScheduleViewModel == null || balloonScheduleViewModel.Key != scheduleUserSetting.ScheduleKey)
                {
                    continue;
                }

                balloonScheduleViewModel.Apply(scheduleUserSetting);
                break;
            }
        }

        /// <summary>
        /// Removes the first schedule item with this key and stops. The removal runs the change
        /// handler, which closes the balloon if nothing is left.
        /// </summary>
        private void ApplyDeletedSchedule(int scheduleKey)
        {
            for(int i = 0;i < SchedulableItemViewModels.Count;i++)
            {
                RemindBalloonScheduleViewModel balloonScheduleViewModel = SchedulableItemViewModels[i] as RemindBalloonScheduleViewModel;

                if(balloonScheduleViewModel == null || balloonScheduleViewModel.Key != scheduleKey)
                {
                    continue;
                }

                // Removing inside the loop is fine because the break ends the loop at once.
                SchedulableItemViewModels.RemoveAt(i);
                break;
            }
        }

        /// <summary>
        /// Unlike the schedule methods this visits every schedule item, since many schedules can
        /// share one calendar, updating each one's calendar item with the same key.
        /// </summary>
        private void ApplyChangedCalendar(Coolendar2Api.DataContracts.Calendar calendar)
        {
            foreach(SchedulableItemViewModel schedulableItemViewModel in SchedulableItemViewModels)
            {
                RemindBalloonScheduleViewModel balloonScheduleViewModel = schedulableItemViewModel as RemindBalloonScheduleViewModel;

                if(balloonScheduleViewModel == null)
                {
                    continue;
                }

                // A schedule not on this calendar has no matching item and is left alone.
                CalendarViewModel calendarViewModel = Enumerable.FirstOrDefault<CalendarViewModel>(balloonScheduleViewModel.CalendarViewModels,
                                                                                                   p => p.Key == calendar.Key);

                if(calendarViewModel != null)
                {
                    calendarViewModel.Apply(calendar);
                }
            }
        }

        /// <summary>
        /// Visits every schedule item, like ApplyChangedCalendar, but applies only the user's
        /// setting for the calendar.
        /// </summary>
        private void ApplyChangedCalendarUserSetting(Coolendar2Api.DataContracts.CalendarUserSetting calendarUserSetting)
        {
            foreach(SchedulableItemViewModel schedulableItemViewModel in SchedulableItemViewModels)
            {
                RemindBalloonScheduleViewModel balloonScheduleViewModel = schedulableItemViewModel as RemindBalloonScheduleViewModel;

                if(balloonScheduleViewModel == null)
                {
                    continue;
                }

                CalendarViewModel calendarViewModel = Enumerable.FirstOrDefault<CalendarViewModel>(balloonScheduleViewModel.CalendarViewModels,
                                                                                                   p => p.Key == calendarUserSetting.CalendarKey);

                if(calendarViewModel != null)
                {
                    calendarViewModel.Apply(calendarUserSetting);
                }
            }
        }

        /// <summary>
        /// Removes the calendar from every schedule item that shows it. The schedule items
        /// themselves stay, even when left with no calendars, so the outer index never needs
        /// adjusting.
        /// </summary>
        private void ApplyDeletedCalendar(int calendarKey)
        {
            for(int i = 0;i < SchedulableItemViewModels.Count;i++)
            {
                RemindBalloonScheduleViewModel balloonScheduleViewModel = SchedulableItemViewModels[i] as RemindBalloonScheduleViewModel;

                if(balloonScheduleViewModel == null)
                {
                    continue;
                }

                CalendarViewModel calendarViewModel = Enumerable.FirstOrDefault<CalendarViewModel>(balloonScheduleViewModel.CalendarViewModels,
                                                                                                   p => p.Key == calendarKey);

                if(calendarViewModel != null)
                {
                    balloonScheduleViewModel.CalendarViewModels.Remove(calendarViewModel);
                }
            }
        }

        /// <summary>
        /// Topics are matched with Topic.Equals against the notification's value rather than by a
        /// key field, and only the first match is removed.
        /// </summary>
        private void ApplyDeletedTopic(Coolendar2Api.DataContracts.Topic topic)
        {
            for(int i = 0;i < SchedulableItemViewModels.Count;i++)
            {
                RemindBalloonTopicViewModel topicViewModel = SchedulableItemViewModels[i] as RemindBalloonTopicViewModel;

                if(topicViewModel == null || !topicViewModel.Topic.Equals(topic))
                {
                    continue;
                }

                SchedulableItemViewModels.RemoveAt(i);
                break;
            }
        }

        /// <summary>
        /// A task without a due date is treated as deleted and its item removed; otherwise the
        /// first task item with the key takes the new data.
        /// </summary>
        private void ApplyChangedTask(Coolendar2Api.DataContracts.Task task)
        {
            if(task.DueDate == null)
            {
                // The return keeps the update loop from running for the task that was just
                // removed.
                ApplyDeletedTask(task.Key);
                return;
            }

            foreach(SchedulableItemViewModel schedulableItemViewModel in SchedulableItemViewModels)
            {
                RemindBalloonTaskViewModel taskViewModel = schedulableItemViewModel as RemindBalloonTaskViewModel;

                if(taskViewModel == null || taskViewModel.Key != task.Key)
                {
                    continue;
                }

                taskViewModel.Apply(task);
                break;
            }
        }

        /// <summary>
        /// Removes the first task item with this key; tasks are not shown twice, since AppendAsync
        /// de-duplicates them by key.
        /// </summary>
        private void ApplyDeletedTask(int taskKey)
        {
            for(int i = 0;i < SchedulableItemViewModels.Count;i++)
            {
                RemindBalloonTaskViewModel taskViewModel = SchedulableItemViewModels[i] as RemindBalloonTaskViewModel;

                if(taskViewModel == null || taskViewModel.Key != taskKey)
                {
                    continue;
                }

                SchedulableItemViewModels.RemoveAt(i);
                break;
            }
        }

        /// <summary>
        /// Each item is tested against ScheduleViewModel, TopicViewModel and TaskViewModel in that
        /// order and only the first type that matches receives the new default colors. An item of
        /// none of these types is skipped.
        /// </summary>
        private void ApplyChangedDefaultColorConfig(Coolendar2Api.DataContracts.DefaultColorConfig defaultColorConfig)
        {
            foreach(SchedulableItemViewModel target in SchedulableItemViewModels)
            {
                if(target is ScheduleViewModel)
                {
                    ((ScheduleViewModel)target).Apply(defaultColorConfig);
                }
                else if(target is TopicViewModel)
                {
                    ((TopicViewModel)target).Apply(defaultColorConfig);
                }
                else if(target is TaskViewModel)
                {
                    ((TaskViewModel)target).Apply(defaultColorConfig);
                }
            }
        }

        /// <summary>
        /// Finds the item that owns the link's target and lets the helper add or replace the link;
        /// a target not shown in the balloon is ignored.
        /// </summary>
        private void ApplyAddedOrChangedFileLink(Coolendar2Api.DataContracts.FileLink fileLink, bool isCausedBySync)
        {
            IFileLinkContainer fileLinkContainer = FileLinkContainerHelper.FindFileLinkContainer(SchedulableItemViewModels,
                                                                                                 fileLink.Key.Target);

            if(fileLinkContainer == null)
            {
                return;
            }

            FileLinkContainerHelper.ApplyAddedOrChangedFileLink(fileLinkContainer,
                                                                fileLink);
        }

        /// <summary>
        /// Same lookup as for an added link, then the helper removes the link with this key from
        /// that item.
        /// </summary>
        private void ApplyDeletedFileLink(FileLinkKey fileLinkKey, bool isCausedBySync)
        {
            IFileLinkContainer fileLinkContainer = FileLinkContainerHelper.FindFileLinkContainer(SchedulableItemViewModels,
                                                                                                 fileLinkKey.Target);

            if(fileLinkContainer == null)
            {
                return;
            }

            FileLinkContainerHelper.ApplyDeletedFileLink(fileLinkContainer,
                                                         fileLinkKey);
        }

        /// <summary>
        /// A file can be linked from several items, so every item that holds file links is asked to
        /// drop links to this file.
        /// </summary>
        private void ApplyDeletedFileLinkByFileInfoKey(int fileInfoKey)
        {
            foreach(SchedulableItemViewModel target in SchedulableItemViewModels)
            {
                // Items that do not implement IFileLinkContainer hold no links and are skipped.
                IFileLinkContainer fileLinkContainer = target as IFileLinkContainer;

                if(fileLinkContainer == null)
                {
                    continue;
                }

                FileLinkContainerHelper.ApplyDeletedFileLinkByFileInfoKey(fileLinkContainer,
                                                                          fileInfoKey);
            }
        }

        /// <summary>
        /// Clears every link of the item owning the target in one step, without going through the
        /// helper.
        /// </summary>
        private void ApplyDeletedFileLinkByTarget(FileLinkTarget fileLinkTarget)
        {
            IFileLinkContainer fileLinkContainer = FileLinkContainerHelper.FindFileLinkContainer(SchedulableItemViewModels,
                                                                                                 fileLinkTarget);

            if(fileLinkContainer == null)
            {
                return;
            }

            fileLinkContainer.FileLinks.Clear();
        }

        /// <summary>
        /// Runs the base handling first, then for the listed change kinds defers to the dispatcher
        /// at Loaded priority and routes the tag to the matching Apply method; every other kind
        /// gets only the base handling.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);


            switch(tagType)
            {
                case TagType.ScheduleChanged:
                case TagType.ScheduleUserSettingChanged:
                case TagType.ScheduleDeleted:
                case TagType.CalendarChanged:
                case TagType.CalendarUserSettingChanged:
                case TagType.CalendarDeleted:
                case TagType.TopicDeleted:
                case TagType.TaskChanged:
                case TagType.TaskDeleted:
                case TagType.DefaultColorConfigChanged:
                case TagType.FileLinkAdded:
                case TagType.FileLinkChanged:
                case TagType.FileLinkDeleted:
                case TagType.FileLinkDeletedByFileInfoKey:
                case TagType.FileLinkDeletedByTarget:
                    // Deferring puts each change in the same dispatcher queue as AppendAsync's
                    // batch, so a change is applied either before or after a batch, never in the
                    // middle of one.
                    BeginInvoke(delegate
                                {
                                    // Tested when the deferred delegate runs, not when the
                                    // notification arrived; while IsInitiation is true the
                                    // notification is dropped, not queued again.
                                    if(IsInitiation)
                                    {
                                        return;
                                    }

                                    // tag is cast to the class matching tagType; a mismatched pair
                                    // throws InvalidCastException inside the dispatcher callback.
                                    if(tagType == TagType.ScheduleChanged)
                                    {
                                        ScheduleChangedTag scheduleChangedTag = (ScheduleChangedTag)tag;
                                        // Starts the fetch chain; the item changes later, in a
                                        // further dispatcher callback.
                                        ApplyChangedScheduleAsync(scheduleChangedTag.Target);
                                    }
                                    else if(tagType == TagType.ScheduleUserSettingChanged)
                                    {
                                        ScheduleUserSettingChangedTag scheduleUserSettingChangedTag = (ScheduleUserSettingChangedTag)tag;
                                        ApplyChangedScheduleUserSetting(scheduleUserSettingChangedTag.Target);
                                    }
                                    else if(tagType == TagType.ScheduleDeleted)
                                    {
                                        ScheduleDeletedTag scheduleDeletedTag = (ScheduleDeletedTag)tag;
                                        ApplyDeletedSchedule(scheduleDeletedTag.Key);
                                    }
                                    else if(tagType == TagType.CalendarChanged)
                                    {
                                        CalendarChangedTag calendarChangedTag = (CalendarChangedTag)tag;
                                        ApplyChangedCalendar(calendarChangedTag.Target);
                                    }
                                    else if(tagType == TagType.CalendarUserSettingChanged)
                                    {
                                        CalendarUserSettingChangedTag calendarUserSettingChangedTag = (CalendarUserSettingChangedTag)tag;
                                        ApplyChangedCalendarUserSetting(calendarUserSettingChangedTag.Target);
                                    }
                                    else if(tagType == TagType.CalendarDeleted)
                                    {
                                        CalendarDeletedTag calendarDeletedTag = (CalendarDeletedTag)tag;
                                        ApplyDeletedCalendar(calendarDeletedTag.Key);
                                    }
                                    else if(tagType == TagType.TopicDeleted)
                                    {
                                        TopicDeletedTag topicDeletedTag = (TopicDeletedTag)tag;
                                        // TopicDeletedTag.Key is passed as the Topic that
                                        // ApplyDeletedTopic compares with Equals.
                                        ApplyDeletedTopic(topicDeletedTag.Key);
                                    }
                                    else if(tagType == TagType.TaskChanged)
                                    {
                                        TaskChangedTag taskChangedTag = (TaskChangedTag)tag;
                                        ApplyChangedTask(taskChangedTag.Target);
                                    }
                                    else if(tagType == TagType.TaskDeleted)
                                    {
                                        TaskDeletedTag taskDeletedTag = (TaskDeletedTag)tag;
                                        ApplyDeletedTask(taskDeletedTag.Key);
                                    }
                                    else if(tagType == TagType.DefaultColorConfigChanged)
                                    {
                                        DefaultColorConfigChangedTag defaultColorConfigChangedTag = (DefaultColorConfigChangedTag)tag;
                                        ApplyChangedDefaultColorConfig(defaultColorConfigChangedTag.Target);
                                    }
                                    else if(tagType == TagType.FileLinkAdded)
                                    {
                                        FileLinkAddedTag fileLinkAddedTag = (FileLinkAddedTag)tag;

                                        ApplyAddedOrChangedFileLink(fileLinkAddedTag.Target,
                                                                    fileLinkAddedTag.IsSync);
                                    }
                                    else if(tagType == TagType.FileLinkChanged)
                                    {
                                        FileLinkChangedTag fileLinkChangedTag = (FileLinkChangedTag)tag;

                                        ApplyAddedOrChangedFileLink(fileLinkChangedTag.Target,
                                                                    fileLinkChangedTag.IsSync);
                                    }
                                    else if(tagType == TagType.FileLinkDeleted)
                                    {
                                        FileLinkDeletedTag fileLinkDeletedTag = (FileLinkDeletedTag)tag;

                                        ApplyDeletedFileLink(fileLinkDeletedTag.Key,
                                                             fileLinkDeletedTag.IsSync);
                                    }
                                    else if(tagType == TagType.FileLinkDeletedByFileInfoKey)
                                    {
                                        FileLinkDeletedByFileInfoKeyTag fileLinkDeletedByFileInfoKeyTag = (FileLinkDeletedByFileInfoKeyTag)tag;
                                        ApplyDeletedFileLinkByFileInfoKey(fileLinkDeletedByFileInfoKeyTag.FileInfoKey);
                                    }
                                    else if(tagType == TagType.FileLinkDeletedByTarget)
                                    {
                                        FileLinkDeletedByTargetTag fileLinkDeletedByTargetTag = (FileLinkDeletedByTargetTag)tag;
                                        ApplyDeletedFileLinkByTarget(fileLinkDeletedByTargetTag.Target);
                                    }
                                },
                                DispatcherPriority.Loaded);
                    // Only the kinds listed above reach this code; all others end after
                    // base.Update.
                    break;
            }
        }

        /// <summary>
        /// Copies the delegate to a local before testing it, so a handler removed between the test
        /// and the call cannot cause a NullReferenceException. Being virtual, subclasses can extend
        /// or replace the raise.
        /// </summary>
        protected virtual void OnCloseRequested()
        {
            EventHandler handler = CloseRequested;

            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Carries the four lists LoadDataAsync gathers to AppendAsync. The setters are private, so
        /// the bundle is fixed once built, but the constructor stores the given list references
        /// rather than copies.
        /// </summary>
        public class LoadDataResult
        {
            /// <summary>
            /// Lists are stored as given; a null passed in stays null for the reader.
            /// </summary>
            public LoadDataResult(IList<Coolendar2Api.DataContracts.Calendar> syncCalendars,
                                  IList<Coolendar2Api.DataContracts.CalendarUserSetting> syncCalendarUserSettings,
                                  IList<Coolendar2Api.DataContracts.FileLink> syncFileLinks,
                                  IList<Coolendar2Api.DataContracts.User> users)
            {
                SyncCalendars = syncCalendars;
                SyncCalendarUserSettings = syncCalendarUserSettings;
                SyncFileLinks = syncFileLinks;
                Users = users;
            }


            /// <summary>
            /// Every synced calendar, searched by key when building each schedule's calendar items.
            /// </summary>
            public IList<Coolendar2Api.DataContracts.Calendar> SyncCalendars
            {
                get;
                private set;
            }

            public IList<Coolendar2Api.DataContracts.CalendarUserSetting> SyncCalendarUserSettings
            {
                get;
                private set;
            }

            /// <summary>
            /// Every synced file link, filtered per item by target type and key.
            /// </summary>
            public IList<Coolendar2Api.DataContracts.FileLink> SyncFileLinks
            {
                get;
                private set;
            }

            /// <summary>
            /// The users asked for by the tag's schedule owners and topic participants; keys the
            /// engine did not return have no entry.
            /// </summary>
            public IList<Coolendar2Api.DataContracts.User> Users
            {
                get;
                private set;
            }
        }
    }
}
