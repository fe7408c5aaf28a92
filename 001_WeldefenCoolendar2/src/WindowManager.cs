/*
 * Runs every application window on its own STA thread with its own dispatcher and tracks the live
 * windows in a locked list. The manager saves window placement and view-model data per signed-in
 * identity and restores it on the next sign-in. It also keeps the last-closed placement for each
 * window type so that a window reopened later comes back where it was. Engine state changes drive
 * sign-in and sign-out handling. A half-second timer merges requests to re-evaluate command
 * availability into one pass over all window dispatchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Timers;
using Weldefen.Coolendar2.Windows;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.Client.Tags;
using System.Windows.Input;
using System.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Weldefen.Coolendar2Api.DataContracts;
using System.Windows.Threading;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// Owns window creation, lookup, persistence and show/close/minimize commands. Most commands
    /// only queue work on each window's own dispatcher and return at once.
    /// </summary>
    public class WindowManager
    {
        /// <summary>
        /// Live windows. Every access takes a lock on this list. CreateWindowRaw adds a window once
        /// its factory has finished, and the window's Closed handler removes it.
        /// </summary>
        private List<WindowBase> windows = new List<WindowBase>();
        /// <summary>
        /// Last-closed placement per window type, keyed by the type's full name. Each type holds at
        /// most one entry, and a later close of the same type replaces it.
        /// </summary>
        private Dictionary<string, WindowPersistence> latestClosedWindowPersistences = new Dictionary<string, WindowPersistence>();

        #region Constructors

        public WindowManager()
        {
            // Sign-in and sign-out arrive through this handler. See Engine_StateChanged.
            App.Engine.StateChanged += this.Engine_StateChanged;

            // System.Timers.Timer raises Elapsed on a thread-pool thread every 500 ms. Each tick
            // only acts if a requery was requested since the last tick.
            this.halfSecondTimer = new System.Timers.Timer(500.0d);
            this.halfSecondTimer.Elapsed += this.ProcessIsInvalidateRequerySuggestedRequested;
            this.halfSecondTimer.Start();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the view model's dirty flag on the window's own thread through a blocking Invoke.
        /// Returns false when the DataContext does not implement IDirtyableViewModel.
        /// </summary>
        private static bool IsDirtyWindow(WindowBase window)
        {
            bool isDirty = false;

            // Invoke is synchronous, so isDirty is already set when the method returns.
            window.Dispatcher.Invoke(() =>
            {
                IDirtyableViewModel viewModel = window.DataContext as IDirtyableViewModel;
                if (viewModel != null && viewModel.IsDirty == true)
                {
                    isDirty = true;
                }
            }, DispatcherPriority.Loaded);

            return isDirty;
        }

        /// <summary>
        /// A null windowType or isVisible matches every window. Type matching is exact, so
        /// subclasses do not match. The action runs while the list lock is held, and the callers
        /// here only queue dispatcher work from it.
        /// </summary>
        private void ForEachWindowType(Type windowType, bool? isVisible, Action<WindowBase> action)
        {
            lock (this.windows)
            {
                foreach (WindowBase window in this.windows)
                {
                    if (windowType == null || window.GetType() == windowType)
                    {
                        if (isVisible == null || window.IsVisible == isVisible.Value)
                        {
                            action(window);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Captures bounds, opacity, state and view-model data on the window's thread. Returns null
        /// when the window is not IPersistableWindow, when its restore bounds are empty, or when
        /// anything inside throws, because the catch discards the exception.
        /// </summary>
        private static WindowPersistence PersistWindow(WindowBase window)
        {
            IPersistableWindow persistableWindow = window as IPersistableWindow;
            if (persistableWindow == null)
            {
                return null;
            }

            WindowPersistence persistence = null;
            window.Dispatcher.Invoke(() =>
            {
                try
                {
                    Rect bounds = persistableWindow.RestoreBounds;
                    // An empty rectangle leaves persistence null, so such a window is neither
                    // saved nor remembered as last closed.
                    if (bounds == Rect.Empty)
                    {
                        return;
                    }

                    IPersistableViewModel viewModel = window.DataContext as IPersistableViewModel;
                    persistence = new WindowPersistence()
                    {
                        TypeFullName = window.GetType().FullName,
                        Left = bounds.Left,
                        Top = bounds.Top,
                        Width = bounds.Width,
                        Height = bounds.Height,
                        Opacity = persistableWindow.Opacity,
                        State = persistableWindow.WindowStateEx,
                        ViewModelPersistence = (viewModel != null ? viewModel.Persist() : null),
                    };
                }
                catch
                {
                }
            }, DispatcherPriority.Loaded);

            return persistence;
        }

        /// <summary>
        /// Type.GetType with a name that is not assembly-qualified searches only the calling
        /// assembly and mscorlib. Returns null when the type is not found or CreateWindow does not
        /// know it. The new window is not shown here. Its placement is queued at Loaded priority,
        /// so work queued later at the same priority, such as showing, runs after it.
        /// </summary>
        private WindowBase RecoverWindow(WindowPersistence persistence)
        {
            Type type = Type.GetType(persistence.TypeFullName);
            if (type == null)
            {
                return null;
            }

            WindowBase window = this.CreateWindow(type, persistence.ViewModelPersistence);
            if (window == null)
            {
                return null;
            }

            window.Dispatcher.BeginInvoke(() =>
            {
                // Manual startup location makes the restored Left and Top take effect instead of
                // the default placement.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = persistence.Left;
                window.Top = persistence.Top;
                window.Width = persistence.Width;
                window.Height = persistence.Height;
                window.Opacity = persistence.Opacity;

                IPersistableWindow persistableWindow = window as IPersistableWindow;
                if (persistableWindow != null)
                {
                    persistableWindow.WindowStateEx = persistence.State;
                }
            }, DispatcherPriority.Loaded);

            return window;
        }

        #region Window Persistence methods

        /// <summary>
        /// Writes the visible windows and a snapshot of the last-closed map to the configuration
        /// for this identity. The existing configuration is loaded and copied with both lists
        /// replaced. Any failure, loading included, is shown to the user as an error and not
        /// thrown.
        /// </summary>
        private void SaveWindowPersistence(Identity identity)
        {
            IList<WindowPersistence> latestClosedPersistences = null;
            lock (this.latestClosedWindowPersistences)
            {
                // The snapshot lets the file work run without holding the lock.
                latestClosedPersistences = this.latestClosedWindowPersistences.Values.ToArray();
            }

            List<WindowPersistence> persistences = new List<WindowPersistence>();
            // Only visible windows are saved. Hidden windows, such as collapsed standby windows,
            // are left out.
            foreach (WindowBase window in this.GetWindow(null, true))
            {
                WindowPersistence persistence = PersistWindow(window);
                if (persistence != null)
                {
                    persistences.Add(persistence);
                }
            }

            try
            {
                // The key is the normalized service address plus the identity's key and id. It is
                // built the same way as in LoadWindowPersistence, so the two find the same entry.
                string normalizedUri = CanonicalAddressResolveMethod.NormalizeValue(identity.ServiceUri.OriginalString);
                var windowPersistenceConfig = WindowPersistenceConfig.Load(normalizedUri, identity.Key, identity.Id);
                new WindowPersistenceConfig(windowPersistenceConfig) { LatestClosedWindowPersistences = latestClosedPersistences, WindowPersistences = persistences }.Save();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(ex.Message, Properties.Resources.S_FailedToSaveLatestWindowPersistence);
            }
        }

        /// <summary>
        /// Always replaces the last-closed map from the saved configuration. When displayWindow is
        /// true, it also recreates, shows and initializes each saved window. Exceptions from
        /// loading the configuration are not caught here.
        /// </summary>
        private void LoadWindowPersistence(Identity identity, bool displayWindow)
        {
            string normalizedUri = CanonicalAddressResolveMethod.NormalizeValue(identity.ServiceUri.OriginalString);
            WindowPersistenceConfig persistenceConfig = WindowPersistenceConfig.Load(normalizedUri, identity.Key, identity.Id);
            lock (this.latestClosedWindowPersistences)
            {
                this.latestClosedWindowPersistences.Clear();
                foreach (WindowPersistence persistence in persistenceConfig.LatestClosedWindowPersistences)
                {
                    // If two saved entries share a type name, the later one wins.
                    this.latestClosedWindowPersistences[persistence.TypeFullName] = persistence;
                }
            }

            if (displayWindow == false)
            {
                return;
            }

            int count = 0;
            foreach (WindowPersistence persistence in persistenceConfig.WindowPersistences)
            {
                WindowBase window = this.RecoverWindow(persistence);
                if (window == null)
                {
                    lock (this.latestClosedWindowPersistences)
                    {
                        // A type that cannot be restored loses its last-closed entry. A later
                        // RecoverOrCreateWindow for that type then creates the window from
                        // scratch.
                        this.latestClosedWindowPersistences.Remove(persistence.TypeFullName);
                    }
                    continue;
                }

                // Three steps are queued at Loaded priority on the same dispatcher and run in this
                // order: the placement queued by RecoverWindow, then Show and Activate, then
                // InitializeLoadAsync.
                ShowNActivateWindowAsync(window);
                window.Dispatcher.BeginInvoke(() =>
                {
                    ILoadInitializableViewModel viewModel = window.DataContext as ILoadInitializableViewModel;
                    if (viewModel != null)
                    {
                        viewModel.InitializeLoadAsync();
                    }
                }, DispatcherPriority.Loaded);
                count++;
            }

            // This also covers an empty saved list and a list where every window failed to
            // restore. In both cases the schedule window is shown.
            if (count == 0)
            {
                DisplayInitialScheduleWindowAsync();
            }
        }

        /// <summary>
        /// Shows the schedule window, recovered from its last-closed entry if possible. The window
        /// is clamped to the work area, centered, and its view model is initialized. Because
        /// RecoverWindow's placement was queued first, CenterScreen replaces the restored position
        /// while the restored size is kept.
        /// </summary>
        private void DisplayInitialScheduleWindowAsync()
        {
            WindowBase scheduleWindow = this.RecoverOrCreateWindow(typeof(ScheduleWindow));
            scheduleWindow.Dispatcher.BeginInvoke(() =>
            {
                Rect screenRect = SystemParameters.WorkArea;

                // Example: a restored width of 2000 on a 1920-wide work area becomes 1920. The
                // height is clamped the same way.
                if (scheduleWindow.Width > screenRect.Width)
                {
                    scheduleWindow.Width = screenRect.Width;
                }

                if (scheduleWindow.Height > screenRect.Height)
                {
                    scheduleWindow.Height = screenRect.Height;
                }

                scheduleWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // This queues Show for after this lambda finishes, so InitializeLoadAsync below is
                // called before the window is actually shown.
                ShowNActivateWindowAsync(scheduleWindow);
                ILoadInitializableViewModel viewModel = scheduleWindow.DataContext as ILoadInitializableViewModel;
                if (viewModel != null)
                {
                    viewModel.InitializeLoadAsync();
                }
            }, DispatcherPriority.Loaded);
        }

        #endregion

        #endregion

        #region Window Factory methods

        /// <summary>
        /// Starts a background STA thread that builds the window, wires its handlers, signals, then
        /// pumps messages with Dispatcher.Run until the Closed handler shuts that dispatcher down.
        /// The caller blocks up to 60 seconds for the signal and then registers the window. The
        /// returned window is not shown.
        /// </summary>
        private WindowBase CreateWindowRaw(Func<WindowBase> factoryFunc)
        {
            ManualResetEvent windowCreatedEvent = new ManualResetEvent(false);
            WindowBase window = null;
            // window is written on the new thread and read here only after the event has been
            // signaled.
            Thread windowThread = new Thread(() =>
            {
                window = factoryFunc();
                // Windows marked IAlwaysTopmostWindow are always topmost. Every other window reads
                // the setting from WindowConfig each time one is created.
                if (window is IAlwaysTopmostWindow)
                {
                    window.Topmost = true;
                }
                else
                {
                    WindowConfig windowConfig = WindowConfig.Load();
                    window.Topmost = windowConfig.Topmost;
                }

                // Runs on the window's thread. A dirty view model asks the user first, and any
                // answer other than Yes cancels the close. Otherwise the placement is recorded as
                // last closed, and standby windows are hidden instead of closed.
                window.Closing += (_, e) =>
                {
                    IDirtyableViewModel dirtyableViewModel = window.DataContext as IDirtyableViewModel;
                    if (dirtyableViewModel != null && dirtyableViewModel.IsDirty == true)
                    {
                        if (UIHelper.AskYesNo(Properties.Resources.S_AskIgnoreModifiedDataNClose, MessageBoxResult.No) != MessageBoxResult.Yes)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }

                    WindowPersistence persistence = PersistWindow(window);
                    if (persistence != null)
                    {
                        // Example: a window closed while minimized is remembered as Normal, so
                        // reopening it does not start minimized.
                        if (persistence.State == WindowStateEx.Minimized)
                        {
                            persistence.State = WindowStateEx.Normal;
                        }

                        lock (this.latestClosedWindowPersistences)
                        {
                            this.latestClosedWindowPersistences[persistence.TypeFullName] = persistence;
                        }
                    }

                    IStandByWindow standByWindow = window as IStandByWindow;
                    if (standByWindow != null)
                    {
                        // The close is cancelled and the window is collapsed when it does not need
                        // a session or a session identity exists. Its placement has still been
                        // recorded above.
                        if (standByWindow.IsSessionRequired == false || App.Engine.GetIdentity() != null)
                        {
                            e.Cancel = true;
                            window.Dispatcher.BeginInvoke(() => window.Visibility = Visibility.Collapsed, DispatcherPriority.Loaded);
                        }
                    }
                };

                // Runs only after a close that was not cancelled. Clearing DataContext detaches
                // the view model. Shutting down this thread's dispatcher ends Dispatcher.Run, so
                // the thread exits.
                window.Closed += (_, e) =>
                {
                    lock (this.windows)
                    {
                        this.windows.Remove(window);
                    }

                    window.DataContext = null;

                    Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                };

                // Signaled before Dispatcher.Run starts. Work the caller queues with BeginInvoke
                // waits in the queue and runs once the loop pumps.
                windowCreatedEvent.Set();

                Dispatcher.Run();
            });
            windowThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive after the foreground threads
            // end.
            windowThread.IsBackground = true;
            windowThread.Start();

            // If the factory does not finish within 60 seconds, creation fails with an exception
            // and the window is not registered.
            if (windowCreatedEvent.WaitOne(60000) == false)
            {
                throw new InvalidOperationException("Window creation has been failed.");
            }

            lock (this.windows)
            {
                this.windows.Add(window);
            }

            windowCreatedEvent.Dispose();

            return window;
        }

        /// <summary>
        /// Prefills the sign-in view model from the saved SignInConfig, turning null values into
        /// empty strings. The values are set between BeginInit and EndInit.
        /// </summary>
        private SignInWindow CreateSignInWindow()
        {
            return (SignInWindow)this.CreateWindowRaw(() =>
            {
                SignInWindow window = new SignInWindow();
                SignInConfig config = SignInConfig.Load();
                SignInWindowViewModel viewModel = new SignInWindowViewModel(window.Dispatcher);

                viewModel.BeginInit();

                viewModel.Address = (config.Address ?? "");
                viewModel.UserId = (config.Id ?? "");
                viewModel.Ticket = (config.Ticket ?? "");
                viewModel.IsSecure = config.IsSecure;
                // Example: a null saved ticket gives Ticket "", IsAutoSignIn false and Password
                // "". Any non-empty ticket turns on auto sign-in and shows the placeholder instead
                // of a password.
                viewModel.IsAutoSignIn = (config.Ticket != null);
                viewModel.Password = (viewModel.Ticket != "" ? SignInWindowViewModel.TicketPlaceholder : "");
                // A close request from the view model goes through window.Close, so the Closing
                // handler still applies.
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                viewModel.EndInit();

                window.DataContext = viewModel;

                return window;
            });
        }

        /// <summary>
        /// viewModelPersistence may be null. Recover receives it unchanged.
        /// </summary>
        private ScheduleWindow CreateScheduleWindow(string viewModelPersistence = null)
        {
            return (ScheduleWindow)this.CreateWindowRaw(() =>
            {
                ScheduleWindow window = new ScheduleWindow();
                ScheduleWindowViewModel viewModel = new ScheduleWindowViewModel(window.Dispatcher);
                viewModel.Recover(viewModelPersistence);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        /// <summary>
        /// The schedule editor takes no saved view-model data. The same holds for every factory
        /// that has no viewModelPersistence parameter.
        /// </summary>
        private ScheduleEditorWindow CreateScheduleEditorWindow()
        {
            return (ScheduleEditorWindow)this.CreateWindowRaw(() =>
            {
                ScheduleEditorWindow window = new ScheduleEditorWindow();
                ScheduleEditorWindowViewModel viewModel = new ScheduleEditorWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        /// <summary>
        /// Restores the task management view model from viewModelPersistence, which may be null.
        /// </summary>
        private TaskManagementWindow CreateTaskManagementWindow(string viewModelPersistence = null)
        {
            return (TaskManagementWindow)this.CreateWindowRaw(() =>
            {
                TaskManagementWindow window = new TaskManagementWindow();
                TaskManagementWindowViewModel viewModel = new TaskManagementWindowViewModel(window.Dispatcher);
                viewModel.Recover(viewModelPersistence);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private TaskEditorWindow CreateTaskEditorWindow()
        {
            return (TaskEditorWindow)this.CreateWindowRaw(() =>
            {
                TaskEditorWindow window = new TaskEditorWindow();
                TaskEditorWindowViewModel viewModel = new TaskEditorWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private CalendarManagementWindow CreateCalendarManagementWindow()
        {
            return (CalendarManagementWindow)this.CreateWindowRaw(() =>
            {
                CalendarManagementWindow window = new CalendarManagementWindow();
                CalendarManagementWindowViewModel viewModel = new CalendarManagementWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        /// <summary>
        /// Restores the view model from viewModelPersistence, which may be null.
        /// </summary>
        private AllCalendarManagementWindow CreateAllCalendarManagementWindow(string viewModelPersistence = null)
        {
            return (AllCalendarManagementWindow)this.CreateWindowRaw(() =>
            {
                AllCalendarManagementWindow window = new AllCalendarManagementWindow();
                AllCalendarManagementWindowViewModel viewModel = new AllCalendarManagementWindowViewModel(window.Dispatcher);
                viewModel.Recover(viewModelPersistence);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private CalendarEditorWindow CreateCalendarEditorWindow()
        {
            return (CalendarEditorWindow)this.CreateWindowRaw(() =>
            {
                CalendarEditorWindow window = new CalendarEditorWindow();
                CalendarEditorWindowViewModel viewModel = new CalendarEditorWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private PrintPreviewWindow CreatePrintPreviewWindow()
        {
            return (PrintPreviewWindow)this.CreateWindowRaw(() =>
            {
                PrintPreviewWindow window = new PrintPreviewWindow();
                // Starts maximized. RecoverWindow or CloneWindow may later set a saved state
                // through IPersistableWindow.
                window.WindowState = WindowState.Maximized;
                PrintPreviewWindowViewModel viewModel = new PrintPreviewWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private ConfigWindow CreateConfigWindow()
        {
            return (ConfigWindow)this.CreateWindowRaw(() =>
            {
                ConfigWindow window = new ConfigWindow();
                ConfigWindowViewModel viewModel = new ConfigWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private NewVersionWindow CreateNewVersionWindow()
        {
            return (NewVersionWindow)this.CreateWindowRaw(() =>
            {
                NewVersionWindow window = new NewVersionWindow();
                NewVersionWindowViewModel viewModel = new NewVersionWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private AboutWindow CreateAboutWindow()
        {
            return (AboutWindow)this.CreateWindowRaw(() =>
            {
                AboutWindow window = new AboutWindow();
                AboutWindowViewModel viewModel = new AboutWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private NoticeWindow CreateNoticeWindow()
        {
            return (NoticeWindow)this.CreateWindowRaw(() =>
            {
                NoticeWindow window = new NoticeWindow();
                NoticeWindowViewModel viewModel = new NoticeWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        private UploadDownloadWindow CreateUploadDownloadWindow()
        {
            return (UploadDownloadWindow)this.CreateWindowRaw(() =>
            {
                UploadDownloadWindow window = new UploadDownloadWindow();
                UploadDownloadWindowViewModel viewModel = new UploadDownloadWindowViewModel(window.Dispatcher);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        /// <summary>
        /// Restores the file management view model from viewModelPersistence, which may be null.
        /// </summary>
        private FileManagementWindow CreateFileManagementWindow(string viewModelPersistence = null)
        {
            return (FileManagementWindow)this.CreateWindowRaw(() =>
            {
                FileManagementWindow window = new FileManagementWindow();
                FileManagementWindowViewModel viewModel = new FileManagementWindowViewModel(window.Dispatcher);
                viewModel.Recover(viewModelPersistence);
                viewModel.CloseRequested += (_, e) => WindowManager.CloseWindowAsync(window);

                window.DataContext = viewModel;

                return window;
            });
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dispatches on the exact window type. viewModelPersistence reaches only the schedule,
        /// task management, all-calendar management and file management windows. Any other type
        /// returns null. The window is created hidden on its own thread.
        /// </summary>
        public WindowBase CreateWindow(Type windowType, string viewModelPersistence = null)
        {
            if (windowType == null)
            {
                throw new ArgumentNullException("windowType");
            }

            if (windowType == typeof(SignInWindow))
            {
                return this.CreateSignInWindow();
            }

            if (windowType == typeof(ScheduleWindow))
            {
                return this.CreateScheduleWindow(viewModelPersistence);
            }

            if (windowType == typeof(ScheduleEditorWindow))
            {
                return this.CreateScheduleEditorWindow();
            }

            if (windowType == typeof(TaskManagementWindow))
            {
                return this.CreateTaskManagementWindow(viewModelPersistence);
            }

            if (windowType == typeof(TaskEditorWindow))
            {
                return this.CreateTaskEditorWindow();
            }

            if (windowType == typeof(CalendarManagementWindow))
            {
                return this.CreateCalendarManagementWindow();
            }

            if (windowType == typeof(AllCalendarManagementWindow))
            {
                return this.CreateAllCalendarManagementWindow(viewModelPersistence);
            }

            if (windowType == typeof(CalendarEditorWindow))
            {
                return this.CreateCalendarEditorWindow();
            }

            if (windowType == typeof(PrintPreviewWindow))
            {
                return this.CreatePrintPreviewWindow();
            }

            if (windowType == typeof(ConfigWindow))
            {
                return this.CreateConfigWindow();
            }

            if (windowType == typeof(NewVersionWindow))
            {
                return this.CreateNewVersionWindow();
            }

            if (windowType == typeof(AboutWindow))
            {
                return this.CreateAboutWindow();
            }

            if (windowType == typeof(NoticeWindow))
            {
                return this.CreateNoticeWindow();
            }

            if (windowType == typeof(UploadDownloadWindow))
            {
                return this.CreateUploadDownloadWindow();
            }

            if (windowType == typeof(FileManagementWindow))
            {
                return this.CreateFileManagementWindow(viewModelPersistence);
            }

            return null;
        }

        /// <summary>
        /// Prefers the last-closed placement of this type. When that placement is used, the
        /// viewModelPersistence argument is ignored and the stored view-model data applies. The
        /// last-closed entry stays in the map after recovery.
        /// </summary>
        public WindowBase RecoverOrCreateWindow(Type windowType, string viewModelPersistence = null)
        {
            WindowPersistence persistence = null;
            lock (this.latestClosedWindowPersistences)
            {
                if (this.latestClosedWindowPersistences.ContainsKey(windowType.FullName))
                {
                    persistence = this.latestClosedWindowPersistences[windowType.FullName];
                }
            }

            if (persistence != null)
            {
                WindowBase window = this.RecoverWindow(persistence);
                if (window != null)
                {
                    return window;
                }
            }

            return this.CreateWindow(windowType, viewModelPersistence);
        }

        /// <summary>
        /// Returns the first registered window of exactly this type, visible or hidden, before
        /// falling back to recovery or creation. Does not show the window.
        /// </summary>
        public WindowBase GetOrRecoverOrCreateWindow(Type windowType, string viewModelPersistence = null)
        {
            if (windowType == null)
            {
                throw new ArgumentNullException("windowType");
            }

            WindowBase window = null;
            lock (this.windows)
            {
                window = this.windows.FirstOrDefault(p => p.GetType() == windowType);
            }

            if (window != null)
            {
                return window;
            }

            return this.RecoverOrCreateWindow(windowType, viewModelPersistence);
        }

        #region Synchronous query methods

        /// <summary>
        /// With no filters, the list count is returned directly. Otherwise both filters are applied
        /// as in GetWindow.
        /// </summary>
        public int GetWindowCount(Type windowType = null, bool? isVisible = null)
        {
            lock (this.windows)
            {
                if (windowType == null && isVisible == null)
                {
                    return this.windows.Count;
                }

                return this.windows.Count(p => (windowType == null || p.GetType() == windowType) && (isVisible == null || p.IsVisible == isVisible.Value));
            }
        }

        /// <summary>
        /// Returns an array snapshot, so callers can iterate it after the lock is released.
        /// </summary>
        public IList<WindowBase> GetWindow(Type windowType = null, bool? isVisible = null)
        {
            lock (this.windows)
            {
                return this.windows.Where(p => (windowType == null || p.GetType() == windowType) && (isVisible == null || p.IsVisible == isVisible.Value)).ToArray();
            }
        }

        /// <summary>
        /// Always false without a session identity. Otherwise it checks each window on its own
        /// dispatcher, one blocking call at a time, and stops at the first dirty one. It iterates a
        /// snapshot, so the list lock is not held during those calls.
        /// </summary>
        public bool ContainsDirtyWindow()
        {
            if (App.Engine.GetIdentity() == null)
            {
                return false;
            }

            foreach (WindowBase window in this.GetWindow(null, null))
            {
                if (IsDirtyWindow(window) == true)
                {
                    return true;
                }
            }

            return false;
        }

        public bool ContainsWindow(Type windowType)
        {
            if (windowType == null)
            {
                throw new ArgumentNullException("windowType");
            }

            lock (this.windows)
            {
                return this.windows.Any(p => p.GetType() == windowType);
            }
        }

        /// <summary>
        /// Creates a new window of the same type with the same bounds, opacity, state and
        /// view-model data. Returns null when the source window cannot be persisted. The clone is
        /// not shown, and the last-closed map is not touched.
        /// </summary>
        public WindowBase CloneWindow(WindowBase window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            WindowPersistence persistence = PersistWindow(window);
            if (persistence == null)
            {
                return null;
            }

            return this.RecoverWindow(persistence);
        }

        #endregion

        #region Asynchronous command methods

        /// <summary>
        /// Queues Close on the window's thread at Normal priority. The Closing handler may still
        /// cancel the close or only hide the window.
        /// </summary>
        public static void CloseWindowAsync(WindowBase window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            window.Dispatcher.BeginInvoke(() => window.Close(), DispatcherPriority.Normal);
        }

        public void CloseWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            this.ForEachWindowType(windowType, isVisible, (window) => { CloseWindowAsync(window); });
        }

        /// <summary>
        /// IsDirty is cleared first, so the Closing prompt is skipped and no data-loss question
        /// appears. Standby windows can still end up hidden rather than closed.
        /// </summary>
        public void ClearDirtyNCloseWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            this.ForEachWindowType(windowType, isVisible, (window) =>
            {
                window.Dispatcher.BeginInvoke(() =>
                {
                    if (window.DataContext is IDirtyableViewModel)
                    {
                        (window.DataContext as IDirtyableViewModel).IsDirty = false;
                    }
                    CloseWindowAsync(window);
                }, DispatcherPriority.Loaded);
            });
        }

        /// <summary>
        /// Show and Activate run on the window's thread. Any exception they throw is discarded.
        /// </summary>
        public static void ShowNActivateWindowAsync(WindowBase window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            window.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    window.Show();
                    window.Activate();
                }
                catch
                {
                    // Ignore all exception
                    return;
                }
            }, DispatcherPriority.Loaded);
        }

        public void ShowNActivateWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            this.ForEachWindowType(windowType, isVisible, (window) => { ShowNActivateWindowAsync(window); });
        }

        /// <summary>
        /// Without a session, the sign-in window is brought up. If any window is visible, all
        /// visible windows are restored and activated. Otherwise the schedule window is recovered
        /// from its last-closed entry and initialized, or the initial schedule window is shown.
        /// </summary>
        public void DisplayProperWindowAsync()
        {
            if (App.Engine.GetIdentity() == null)
            {
                RestoreNShowNActivateWindowAsync(this.GetOrRecoverOrCreateWindow(typeof(SignInWindow)));
                return;
            }

            if (this.GetWindowCount(null, true) > 0)
            {
                this.RestoreNShowNActivateWindowAsync(null, true);
                return;
            }

            #region For schedule window

            WindowPersistence persistence = null;
            lock (this.latestClosedWindowPersistences)
            {
                if (this.latestClosedWindowPersistences.ContainsKey(typeof(ScheduleWindow).FullName))
                {
                    persistence = this.latestClosedWindowPersistences[typeof(ScheduleWindow).FullName];
                }
            }

            if (persistence != null)
            {
                WindowBase window = this.RecoverWindow(persistence);
                if (window != null)
                {
                    ShowNActivateWindowAsync(window);
                    window.Dispatcher.BeginInvoke(() =>
                    {
                        ILoadInitializableViewModel viewModel = window.DataContext as ILoadInitializableViewModel;
                        if (viewModel != null)
                        {
                            viewModel.InitializeLoadAsync();
                        }
                    }, DispatcherPriority.Loaded);

                    return;
                }
            }

            // Reached when there is no last-closed schedule entry or when recovering it failed.
            DisplayInitialScheduleWindowAsync();

            #endregion
        }

        /// <summary>
        /// The Win32 ShowWindow restore runs before Show and Activate, so a minimized or maximized
        /// window returns to its normal state. Any exception is discarded.
        /// </summary>
        public static void RestoreNShowNActivateWindowAsync(WindowBase window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            window.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    ShowWindow(new WindowInteropHelper(window).Handle, SW_RESTORE);
                    window.Show();
                    window.Activate();
                }
                catch
                {
                    // Ignore all exception
                    return;
                }
            }, DispatcherPriority.Loaded);
        }

        public void RestoreNShowNActivateWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            this.ForEachWindowType(windowType, isVisible, (window) => { RestoreNShowNActivateWindowAsync(window); });
        }

        /// <summary>
        /// Queues minimizing on the window's thread. Any exception is discarded.
        /// </summary>
        public static void MinimizeWindowAsync(WindowBase window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            window.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    window.WindowState = WindowState.Minimized;
                }
                catch
                {
                    // Ignore all exception
                }
            }, DispatcherPriority.Loaded);
        }

        public void MinimizeWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            this.ForEachWindowType(windowType, isVisible, (window) => { MinimizeWindowAsync(window); });
        }

        /// <summary>
        /// Windows marked IAlwaysTopmostWindow are skipped. Every other matching window gets the
        /// new Topmost value, and a visible one is hidden and shown again after the change.
        /// </summary>
        public void SetWindowTopmostAsync(Type windowType, bool? isVisible, bool topmost)
        {
            this.ForEachWindowType(windowType, isVisible, (window) =>
            {
                WindowBase capturedWindow = window;
                if (capturedWindow is IAlwaysTopmostWindow)
                {
                    return;
                }

                capturedWindow.Dispatcher.BeginInvoke(() =>
                {
                    capturedWindow.Topmost = topmost;
                    if (capturedWindow.IsVisible == true)
                    {
                        capturedWindow.Hide();
                        capturedWindow.Show();
                    }
                }, DispatcherPriority.Loaded);
            });
        }

        #endregion

        /// <summary>
        /// Saves persistence before closing, because SaveWindowPersistence only records visible
        /// windows and the close would hide or remove them. Without a session, nothing is saved.
        /// All windows are then closed with their dirty state discarded.
        /// </summary>
        public void Shutdown()
        {
            Identity identity = App.Engine.GetIdentity();
            if (identity != null)
            {
                this.SaveWindowPersistence(identity);
            }

            this.ClearDirtyNCloseWindowAsync();
        }

        #endregion

        #region State Machine mothods

        /// <summary>
        /// One-shot flag. The next signed-in event uses it to decide whether to display saved
        /// windows, then clears it.
        /// </summary>
        public void SetAutoResetFlagForDisplayingSessionStartingWindow(bool value)
        {
            this.autoResetFlagForDisplayingSessionStartingWindow = value;
        }

        /// <summary>
        /// One-shot flag. The next signed-out event uses it to decide whether to show the sign-in
        /// window, then clears it.
        /// </summary>
        public void SetAutoResetFlagForDisplayingSignInWindow(bool value)
        {
            this.autoResetFlagForDisplayingSignInWindow = value;
        }

        /// <summary>
        /// Every state change requests a command requery. On sign-in, sign-in windows are closed
        /// and persistence is loaded, with windows displayed only if the one-shot flag was set. On
        /// sign-out, persistence is saved before every window is closed, and the sign-in window
        /// appears only if its flag was set.
        /// </summary>
        private void Engine_StateChanged(object sender, StateChangedEventArgs e)
        {
            this.InvalidateRequerySuggestedAsync();

            // For auto sign in after session starting successfully
            if (e.StateType == StateType.Identity)
            {
                if (e.Tag is SignedInTag)
                {
                    this.CloseWindowAsync(typeof(SignInWindow));
                    this.LoadWindowPersistence((e.Tag as SignedInTag).Identity, this.autoResetFlagForDisplayingSessionStartingWindow);
                    this.autoResetFlagForDisplayingSessionStartingWindow = false;
                }
                else if (e.Tag is SignedOutTag)
                {
                    this.SaveWindowPersistence((e.Tag as SignedOutTag).Identity);
                    this.ClearDirtyNCloseWindowAsync();
                    if (this.autoResetFlagForDisplayingSignInWindow == true)
                    {
                        RestoreNShowNActivateWindowAsync(this.GetOrRecoverOrCreateWindow(typeof(SignInWindow)));
                    }
                    this.autoResetFlagForDisplayingSignInWindow = false;
                }
            }
        }

        /// <summary>
        /// Only sets a flag, and the timer acts on it within about half a second. Example: ten
        /// calls during one 500 ms interval produce a single requery pass.
        /// </summary>
        public void InvalidateRequerySuggestedAsync()
        {
            this.isInvalidateRequerySuggestedRequested = true;
        }

        bool isInvalidateRequerySuggestedRequested = false;
        /// <summary>
        /// Clears the flag before posting, so a request arriving during this pass is handled on the
        /// next tick. Each window has its own dispatcher thread, so InvalidateRequerySuggested is
        /// posted to every window and to the application dispatcher. Every exception is discarded.
        /// </summary>
        private void ProcessIsInvalidateRequerySuggestedRequested(object sender, ElapsedEventArgs e)
        {
            if (this.isInvalidateRequerySuggestedRequested == false)
            {
                return;
            }

            this.isInvalidateRequerySuggestedRequested = false;

            lock (this.windows)
            {
                foreach (Window window in this.windows)
                {
                    try
                    {
                        window.Dispatcher.BeginInvoke(() =>
                        {
                            try
                            {
                                CommandManager.InvalidateRequerySuggested();
                            }
                            catch
                            {
                            }
                        }, DispatcherPriority.Loaded);
                    }
                    catch
                    {
                    }
                }
            }

            try
            {
                // Any failure reaching the application dispatcher is discarded along with failures
                // from the call itself.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        CommandManager.InvalidateRequerySuggested();
                    }
                    catch
                    {
                    }
                }, DispatcherPriority.Loaded);
            }
            catch
            {
            }
        }

        bool autoResetFlagForDisplayingSessionStartingWindow = false;
        bool autoResetFlagForDisplayingSignInWindow = false;

        #endregion

        #region For Timer

        /// <summary>
        /// Win32 show command that restores a minimized or maximized window. It is used with
        /// ShowWindow below.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Created and started in the constructor. This field keeps the timer referenced for the
        /// manager's lifetime.
        /// </summary>
        System.Timers.Timer halfSecondTimer;

        #endregion
    }
}
