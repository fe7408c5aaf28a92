using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using Weldefen.Coolendar2.Properties;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Views;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.Client.Tags;

namespace Weldefen.Coolendar2
{
    /// <summary>
    /// The notification-area icon: its state icon and tooltip, its menu, the balloons
    /// (BalloonTipManager) and the reminder balloon with its sound. Made on the application's
    /// thread, which all of it uses.
    /// </summary>
    public class NotifyIconManager : IWeakEventListener
    {
        private readonly Dispatcher dispatcher;
        private readonly NoticeManager noticeManager;
        private readonly TaskbarIcon taskbarIcon;
        private readonly SoundManager soundManager;
        private readonly RemindBalloonViewModel remindBalloonViewModel;
        private readonly RemindBalloonView remindBalloonView;

        private MenuItem signInMenuItem;
        private MenuItem signOutMenuItem;
        private MenuItem tryConnectMenuItem;
        private MenuItem allCalendarManagementMenuItem;
        private MenuItem[] signedInOnlyMenuItems;

        public NotifyIconManager(NoticeManager noticeManager)
        {
            if (noticeManager == null)
                throw new ArgumentNullException("noticeManager");

            // The creating thread's dispatcher; weak events may be raised on other threads and are
            // marshalled here.
            this.dispatcher = Dispatcher.CurrentDispatcher;
            this.noticeManager = noticeManager;

            this.taskbarIcon = new TaskbarIcon();
            this.taskbarIcon.Icon = App.GetLegacyActionIcon();
            this.taskbarIcon.ToolTipText = Resources.NotifyIcon_ToolTip;
            this.taskbarIcon.TrayToolTip = new ActionIconToolTipView { DataContext = new ActionIconToolTipViewModel(this.dispatcher) };
            this.taskbarIcon.ContextMenu = this.CreateContextMenu();
            this.taskbarIcon.TrayMouseDoubleClick += this.TaskbarIcon_TrayMouseDoubleClick;

            this.BalloonTipManager = new BalloonTipManager(this.taskbarIcon);
            this.soundManager = new SoundManager { UseFallback = true, IgnoreException = true };

            this.remindBalloonViewModel = new RemindBalloonViewModel(this.dispatcher);
            // Closing from the view model also closes the taskbar balloon that shows it.
            this.remindBalloonViewModel.CloseRequested += (_, e) => this.taskbarIcon.CloseBalloon();
            this.remindBalloonView = new RemindBalloonView { DataContext = this.remindBalloonViewModel };

            // Weak listeners, so the App-side subscriptions do not keep this object alive.
            App.AddActionIconChangedEventListener(this);
            App.AddEngineStateChangedEventListener(this);
            // The icon would stay in the notification area after the process ends.
            Application.Current.Exit += (_, e) => this.HideNotifyIcon();
        }

        public BalloonTipManager BalloonTipManager { get; private set; }

        /// <summary>
        /// Balloons are shut down before the icon they are shown from is disposed.
        /// </summary>
        public void HideNotifyIcon()
        {
            this.BalloonTipManager.Shutdown();
            this.taskbarIcon.Visibility = Visibility.Collapsed;
            this.taskbarIcon.Dispose();
        }

        /// <summary>
        /// A double click shows the waiting notices, if any, and the program's proper window.
        /// </summary>
        private void TaskbarIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Waiting notices are queued before the proper window is opened.
            if (this.noticeManager.NoticeCount > 0)
                this.noticeManager.ShowNoticesAsync();
            App.OpenProperWindowAsync();
        }

        #region Weak events

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(App.ActionIconChangedWeakEventManager))
            {
                // The event args are read on the raising thread; only the captured icon is used on
                // the dispatcher.
                var legacyIcon = ((ActionIconChangedEventArgs)e).LegacyIcon;
                this.dispatcher.BeginInvoke(new Action(() =>
                {
                    this.taskbarIcon.Icon = legacyIcon;
                    this.UpdateToolTipText();
                }), DispatcherPriority.Loaded);
                return true;
            }
            if (managerType == typeof(App.EngineStateChangedWeakEventManager))
            {
                var args = (StateChangedEventArgs)e;
                this.dispatcher.BeginInvoke(new Action(() => this.ApplyEngineState(args)), DispatcherPriority.Loaded);
                return true;
            }
            return false;
        }

        private void ApplyEngineState(StateChangedEventArgs e)
        {
            // A recovering tag takes precedence: the connected branch runs only for a state change
            // without one.
            var recoveringTag = e.Tag as ConnectionRecoveringTag;
            if (recoveringTag != null)
            {
                // The first failed attempt tells the user; later attempts update the tooltip only.
                if (recoveringTag.FailureCount == 0)
                    this.BalloonTipManager.RequestDisconnectionBalloonTip(ActionIconToolTipViewModel.GetConnectionRecoveryString(recoveringTag));
            }
            else if (e.StateType == StateType.Connection && App.Engine.ConnectionInfo.IsConnected)
            {
                // Only a connection state change with the engine connected hides the disconnection
                // balloon.
                this.BalloonTipManager.HideBalloonTipForDisconnection();
            }

            // Reminding and sign-out are checked apart from the connection branch, so one state
            // change can do more than one of these.
            var remindingTag = e.Tag as RemindingTag;
            if (remindingTag != null)
                this.ShowRemindBalloon(remindingTag);

            if (e.Tag is SignedOutTag)
            {
                // Signing out clears the pending reminders and closes their balloon.
                this.remindBalloonViewModel.Close();
                this.taskbarIcon.CloseBalloon();
            }
        }

        private void UpdateToolTipText()
        {
            // No identity means signed out; the connection state is only looked at when signed in.
            if (App.Engine.GetIdentity() == null)
                this.taskbarIcon.ToolTipText = Resources.NotifyIcon_ToolTip;
            else if (App.Engine.ConnectionInfo.IsDisconnected)
                this.taskbarIcon.ToolTipText = Resources.NotifyIcon_SignedInDisconnectedToolTip;
            else
                this.taskbarIcon.ToolTipText = Resources.NotifyIcon_SignedInToolTip;
        }

        #endregion

        #region Remind balloon

        /// <summary>
        /// Adds the reminded schedules, tasks and topics to the balloon, shows it and plays the
        /// reminder sound set in RemindConfig.
        /// </summary>
        private void ShowRemindBalloon(RemindingTag remindingTag)
        {
            // A failed append shows nothing; a successful one is handled on the icon's thread.
            this.remindBalloonViewModel.AppendAsync(remindingTag, e =>
            {
                if (!e.IsSuccess)
                    return;

                this.dispatcher.BeginInvoke(new Action(() =>
                {
                    // After appending, an empty view shows no balloon and plays no sound.
                    if (this.remindBalloonViewModel.SchedulableItemCollectionView.IsEmpty)
                        return;

                    this.taskbarIcon.ShowCustomBalloon(this.remindBalloonView, PopupAnimation.Slide, null);

                    // The reminder settings are loaded at each reminder, so a changed setting
                    // applies to the next one.
                    var remindConfig = RemindConfig.Load();
                    if (remindConfig.IsSoundUsed)
                        this.soundManager.PlaySoundAsync(remindConfig.SoundType, remindConfig.CustomSoundPath);
                }), DispatcherPriority.Loaded);
            });
        }

        #endregion

        #region Context menu

        private static MenuItem CreateMenuItem(string header, Action action)
        {
            var menuItem = new MenuItem { Header = header };
            menuItem.Click += (_, e) => action();
            return menuItem;
        }

        private ContextMenu CreateContextMenu()
        {
            this.signInMenuItem = CreateMenuItem(Resources.ContextMenuItem_SignIn, App.OpenProperWindowAsync);
            this.signOutMenuItem = CreateMenuItem(Resources.ContextMenuItem_SignOut, () => App.SignOutAsync());
            this.tryConnectMenuItem = CreateMenuItem(Resources.ContextMenuItem_TryConnect, () => App.Engine.TryConnectAsync());
            var scheduleMenuItem = CreateMenuItem(Resources.ContextMenuItem_Schedule, () => App.OpenScheduleWindowAsync());
            var newWindowMenuItem = CreateMenuItem(Resources.ContextMenuItem_NewWindow, () => App.CreateScheduleWindowAsync());
            var addScheduleMenuItem = CreateMenuItem(Resources.ContextMenuItem_AddSchedule, () => App.OpenScheduleEditorWindowAsync());
            var addTaskMenuItem = CreateMenuItem(Resources.ContextMenuItem_AddTask, () => App.OpenTaskEditorWindowAsync());
            var taskManagementMenuItem = CreateMenuItem(Resources.ContextMenuItem_TaskManagement, () => App.OpenTaskManagementWindowAsync());
            var calendarManagementMenuItem = CreateMenuItem(Resources.ContextMenuItem_CalendarManagement, () => App.OpenCalendarManagementWindowAsync());
            this.allCalendarManagementMenuItem = CreateMenuItem(Resources.ContextMenuItem_AllCalendarManagement, () => App.OpenAllCalendarManagementWindowAsync());
            var fileManagementMenuItem = CreateMenuItem(Resources.NotifyIconMananger_ContextMenuItem_FileManagement, () => App.OpenFileManagementWindowAsync());
            var uploadDownloadMenuItem = CreateMenuItem(Resources.NotifyIconMananger_ContextMenuItem_UploadDownload, () => App.OpenUploadDownloadWindowAsync());
            var configMenuItem = CreateMenuItem(Resources.ContextMenuItem_Config, () => App.OpenConfigWindowAsync());

            var allWindowMenuItem = new MenuItem { Header = Resources.ContextMenuItem_AllWindow };
            allWindowMenuItem.Items.Add(CreateMenuItem(Resources.ContextMenuItem_Restore, () => App.RestoreWindowAsync(null, true)));
            allWindowMenuItem.Items.Add(CreateMenuItem(Resources.ContextMenuItem_Minimize, () => App.MinimizeWindowAsync(null, true)));
            allWindowMenuItem.Items.Add(CreateMenuItem(Resources.ContextMenuItem_Close, () => App.CloseWindowAsync(null, true)));

            // These stay in the menu when signed out but are disabled; the all-calendar item is
            // also hidden for non-administrators.
            this.signedInOnlyMenuItems = new[]
            {
                scheduleMenuItem, newWindowMenuItem, addScheduleMenuItem, addTaskMenuItem, taskManagementMenuItem,
                calendarManagementMenuItem, this.allCalendarManagementMenuItem, fileManagementMenuItem, uploadDownloadMenuItem, configMenuItem,
            };

            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(this.signInMenuItem);
            contextMenu.Items.Add(this.signOutMenuItem);
            contextMenu.Items.Add(this.tryConnectMenuItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(scheduleMenuItem);
            contextMenu.Items.Add(newWindowMenuItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(addScheduleMenuItem);
            contextMenu.Items.Add(addTaskMenuItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(taskManagementMenuItem);
            contextMenu.Items.Add(calendarManagementMenuItem);
            contextMenu.Items.Add(this.allCalendarManagementMenuItem);
            contextMenu.Items.Add(fileManagementMenuItem);
            contextMenu.Items.Add(uploadDownloadMenuItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(configMenuItem);
            contextMenu.Items.Add(CreateMenuItem(Resources.ContextMenuItem_AboutCoolendar, () => App.OpenAboutWindowAsync()));
            contextMenu.Items.Add(allWindowMenuItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(CreateMenuItem(Resources.ContextMenuItem_Exit, App.TryShutDownAsync));
            // Visibility and enabled state are recomputed each time the menu opens rather than
            // kept in step with state events.
            contextMenu.Opened += (_, e) => this.AdjustContextMenu();
            return contextMenu;
        }

        /// <summary>
        /// Signed out, only sign-in, about, the window commands and exit apply; reconnecting only
        /// while disconnected; all calendars only for an administrator.
        /// </summary>
        private void AdjustContextMenu()
        {
            var identity = App.Engine.GetIdentity();
            var isSignedIn = identity != null;

            this.signInMenuItem.Visibility = isSignedIn ? Visibility.Collapsed : Visibility.Visible;
            this.signOutMenuItem.Visibility = isSignedIn ? Visibility.Visible : Visibility.Collapsed;
            // Reconnect appears only while signed in and disconnected.
            this.tryConnectMenuItem.Visibility = isSignedIn && App.Engine.ConnectionInfo.IsDisconnected ? Visibility.Visible : Visibility.Collapsed;
            foreach (var menuItem in this.signedInOnlyMenuItems)
                menuItem.IsEnabled = isSignedIn;
            // The sign-in test comes first, so identity is never read while it is null.
            this.allCalendarManagementMenuItem.Visibility = isSignedIn && identity.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}
