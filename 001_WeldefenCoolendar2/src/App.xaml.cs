/*
 * Starts and runs a WPF desktop client whose state lives in static fields shared by the whole
 * process. Main reads the product version, parses command-line switches, hands off to an already
 * running instance when single-instance mode applies, shows an optional splash screen and runs the
 * App. Application_Startup loads tray icons, creates the client engine and the window, notice,
 * tray, update and controller managers, then on a pool thread shows the first window and tries
 * automatic sign-in. Engine state, engine errors, tray-icon changes and notice-count changes are
 * re-raised as static events that listeners join through IWeakEventListener, following the WPF
 * weak event pattern. The remaining static helpers sign in and out, shut down, and open windows,
 * queuing view-model setup onto each window's dispatcher at Loaded priority.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.ServiceModel.Channels;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Serialization;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;
using ErrorEventArgs = Weldefen.Coolendar2Api.Client.ErrorEventArgs;

using WeakEvents;
using Weldefen.Coolendar2Api;
using Weldefen.Coolendar2Api.Client;
using Weldefen.Coolendar2Api.DataContracts;
using Weldefen.CoolendarNoticeApi.DataContracts;
using Weldefen.Coolendar2.WcfProxies;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2.Windows;

namespace Weldefen.Coolendar2
{
    public partial class App : Application
    {
        /// <summary>
        /// Set once in Main from the entry assembly's ProductVersion. Version.Parse throws a
        /// FormatException when that text is not a plain dotted version, so a product version such
        /// as "1.2.3-beta" would stop the process before any window appears.
        /// </summary>
        public static Version CurrentVersion;

        /// <summary>
        /// Created in Application_Startup and null before it. Sign-in, sign-out, icon selection and
        /// GetSecurityMode all read it without a null check.
        /// </summary>
        public static ClientEngine Engine;
        /// <summary>
        /// These managers are assigned only in Application_Startup. Most helpers below dereference
        /// them directly, so the helpers must not run before startup. NoticeCount, GetActionIcon,
        /// RequestDownloadBalloonTip and the unhandled-exception handler are the places that check
        /// for null first.
        /// </summary>
        private static WindowManager WindowManager;
        private static NotifyIconManager NotifyIconManager;
        private static UpdateManager UpdateManager;
        private static NoticeManager NoticeManager;
        private static AnalyticLogManager AnalyticLogManager;
        private static ControllerServiceManager ControllerServiceManager;

        /// <summary>
        /// Runs before Main's body, because Main is a static member of App. It replaces default
        /// property metadata for every FrameworkElement, so the values apply to all controls
        /// created later unless a control sets its own.
        /// </summary>
        static App()
        {
            // ShowDuration is in milliseconds. Int32.MaxValue, about 24.8 days, keeps a tooltip
            // open for as long as the pointer stays on the control.
            ToolTipService.ShowDurationProperty
                .OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(Int32.MaxValue)
                );
            // A delay of zero means that moving straight to the next control shows its tooltip at
            // once.
            ToolTipService.BetweenShowDelayProperty
                .OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(0)
                );
            // WPF otherwise formats dates and numbers in bindings as en-US. Taking the current
            // culture's IETF tag makes the user's locale the default format.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)
                )
            );
            // Only machines with at most four logical processors get a cap: 10 frames per second
            // per processor. For example, 2 processors give 20 fps and 4 give 40 fps. Larger
            // machines keep the WPF default rate.
            if (Environment.ProcessorCount <= 4)
            {
                Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline),
                    new FrameworkPropertyMetadata {
                        DefaultValue = 10 * Environment.ProcessorCount
                    }
                );
            }
        }

        /// <summary>
        /// Returns 1 when the help text was shown or when another instance was asked to come
        /// forward, and 0 after the application's run loop ends.
        /// </summary>
        [STAThread]
        public static int Main()
        {
            // The version must be read first, because ParseCommandLineArgs may show help text that
            // formats CurrentVersion.
            CurrentVersion = Version.Parse(
                FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion
            );
            // ForceMultiInstance is set only by the argument parse, so the parse must come before
            // the instance check on the next line.
            if (!ParseCommandLineArgs()) return 1;

            if (!ForceMultiInstance && !CheckInstanceMode()) return 1;

            SplashScreen splash = null;
            // With autoClose true, the splash screen closes itself once the application has
            // finished loading. No other code has to close it.
            if (!NoSplashScreen)
            {
                splash = new SplashScreen("app_splash.png");
                splash.Show(autoClose: true);
            }

            var app = new App();
            app.InitializeComponent();
            app.Run();
            return 0;
        }

        /// <summary>
        /// Returns true when this process should go on starting up. It returns false only when
        /// another process of the application is found: that process is asked to activate its
        /// default target, and any exception from that request is swallowed, so this process still
        /// exits quietly. The using block releases the returned process object either way.
        /// </summary>
        private static bool CheckInstanceMode()
        {
            var rc = RuntimeConfig.Load();
            // The multi-instance setting in the runtime config skips the search for a first
            // process entirely.
            if (rc.IsMultiInstanceMode) return true;

            using (var firstProcess = Coolendar2Process.GetFirstProcess())
            {
                if (firstProcess == null) return true;
                try { firstProcess.ActivateAsync(WcfProxies.Coolendar2Controller.ActivationTarget.Default); }
                catch { /* ignored */ }
            }
            return false;
        }

        /// <summary>
        /// These switches default to false and are set only by ParseCommandLineArgs. Each one can
        /// be overridden per call by the nullable arguments of SignInAsync and SignOutAsync.
        /// </summary>
        private static bool NoSplashScreen { get; set; }
        private static bool NoAutoSignIn { get; set; }
        private static bool NoSignInWindow { get; set; }
        private static bool NoSessionStartingWindow { get; set; }
        private static bool ForceMultiInstance { get; set; }

        /// <summary>
        /// The resource format receives the version as {0} and the executable's file name as {1}.
        /// </summary>
        private static string GetCommandLineHelpText()
        {
            return String.Format(global::Weldefen.Coolendar2.Properties.Resources.CommandLine_HelpText,
                CurrentVersion.ToString(),
                Path.GetFileName(Assembly.GetEntryAssembly().Location)
            );
        }

        /// <summary>
        /// Index 0 of the argument array is the program path, so the loop starts at 1. Matching is
        /// a case-insensitive whole-string compare. Unknown arguments are ignored, and repeated
        /// switches just set the same flag again. For example, "/nosplashscreen
        /// /FORCEMULTIINSTANCE" sets both flags. "/?" returns false at once, and Main then exits
        /// with code 1 even if switches before it were already set.
        /// </summary>
        private static bool ParseCommandLineArgs()
        {
            var args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                var arg = args[i];
                if (String.Compare(arg, "/?", ignoreCase: true) == 0)
                {
                    UIHelper.ShowInfo(GetCommandLineHelpText());
                    return false;
                }
                if (String.Compare(arg, "/NoSplashScreen", ignoreCase: true) == 0)
                {
                    NoSplashScreen = true;
                }
                if (String.Compare(arg, "/NoAutoSignIn", ignoreCase: true) == 0)
                {
                    NoAutoSignIn = true;
                }
                if (String.Compare(arg, "/NoSignInWindow", ignoreCase: true) == 0)
                {
                    NoSignInWindow = true;
                }
                if (String.Compare(arg, "/NoSessionStartingWindow", ignoreCase: true) == 0)
                {
                    NoSessionStartingWindow = true;
                }
                if (String.Compare(arg, "/ForceMultiInstance", ignoreCase: true) == 0)
                {
                    ForceMultiInstance = true;
                }
            }
            return true;
        }

        /// <summary>
        /// The order of steps matters here. The icons are loaded before the engine exists, because
        /// its StateChanged handler selects an icon. The engine's handlers are attached before
        /// StartAsync, so no early state change is lost. The notice manager is created before the
        /// tray manager, which takes it as an argument.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The start time is sent asynchronously so startup does not wait for it. CleanUpOnExit
            // later sends the matching end time.
            AnalyticLogManager = new AnalyticLogManager();
            AnalyticLogManager.SendStartDateTimeAsync();

            // Certificate validation is registered before the engine starts, so the engine's first
            // connection already uses this callback.
            ServerCertificateManager.RegisterServerCertificateValidationCallback();
            // Attached before the engine and managers are created, so a failure while constructing
            // them is also routed to the fatal-error path.
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;
            InitializeActionIcon();
            Engine = new ClientEngine();
            // The reminder timings are kept on this computer; none are handed over when reminders are off.
            var remindConfig = RemindConfig.Load();
            Engine.RemindTimings = remindConfig.IsRemindUsed ? remindConfig.RemindTimings : null;
            Engine.StateChanged += Engine_StateChanged;
            Engine.Error += Engine_Error;
            Engine.StartAsync();
            WindowManager = new WindowManager();
            NoticeManager = new NoticeManager();
            // A change in the notice count reselects the tray icon, because the legacy icons have
            // notice variants. Listeners are then notified after the icon.
            NoticeManager.NoticeCountChanged += (_, __) =>
            {
                RaiseActionIconChanged();
                OnNoticeCountChanged();
            };
            NotifyIconManager = new NotifyIconManager(NoticeManager);
            UpdateManager = new UpdateManager();
            ControllerServiceManager = new ControllerServiceManager();

            // Runs on a thread-pool thread, so the first window and the automatic sign-in do not
            // hold up the UI thread after startup.
            ThreadPool.QueueUserWorkItem((s) =>
            {
                if (!NoSignInWindow) WindowManager.DisplayProperWindowAsync();
                if (!NoAutoSignIn)
                {
                    try
                    {
                        var signInConfig = SignInConfig.Load();
                        // Automatic sign-in needs both a saved address and a saved ticket.
                        // SaveSignInConfigAsync stores a ticket only when the last sign-in was
                        // automatic, so a manual sign-in leaves nothing for this branch to use.
                        if(signInConfig.Address != null && signInConfig.Ticket != null) 
                        {
                            // The saved ticket is re-saved after success (saveSignInConfig true),
                            // and the stored IsSecure value is passed on as the nullable security
                            // choice. Failures reported asynchronously are shown by the sign-in
                            // callback. The catch below handles only exceptions thrown while
                            // loading the config or starting the sign-in.
                            SignInAsync(signInConfig.Address, signInConfig.Ticket, signInConfig.IsSecure, true, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        UIHelper.ShowError(String.Format(global::Weldefen.Coolendar2.Properties.Resources.S_ErrorOccurredWhileAutoSignInWithTheCause, ex.Message));
                    }
                }
            });
        }

        /// <summary>
        /// Unlike TryShutDownAsync, session end asks nothing about unsaved windows or unfinished
        /// transfers, and it does not call Shutdown. It only runs the shared cleanup.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            HandleSessionEnding();
        }

        /// <summary>
        /// Shows the fatal-error window on another thread and blocks until the user closes it. It
        /// then hides the tray icon through a synchronous dispatcher call and ends the process with
        /// exit code 1, so the normal cleanup in CleanUpOnExit is not run.
        /// </summary>
        private void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            FatalErrorWindow.ShowInAnotherThreadAndWaitClose(e.ExceptionObject);

            if (NotifyIconManager != null)
            {
                Dispatcher.Invoke(new Action(() => NotifyIconManager.HideNotifyIcon()), DispatcherPriority.Loaded);
            }

            Environment.Exit(exitCode: 1);
        }

        #region Engine

        /// <summary>
        /// The icon is reselected before listeners hear about the state change, so a listener that
        /// reads GetActionIcon already sees the new icon.
        /// </summary>
        private void Engine_StateChanged(object sender, StateChangedEventArgs e)
        {
            RaiseActionIconChangedIfNeeded(e);
            OnEngineStateChanged(e);
        }

        private void Engine_Error(object sender, ErrorEventArgs e)
        {
            OnEngineError(e);
        }

        #endregion

        #region EngineStateChangedWeakEvent

        /// <summary>
        /// The four weak-event regions below share one shape. StartListening and StopListening hook
        /// the private static event to DeliverEvent. The source argument is ignored because the
        /// event is static, while listeners are still keyed on Application.Current.
        /// </summary>
        public class EngineStateChangedWeakEventManager : WeakEventManagerBase<EngineStateChangedWeakEventManager, Application>
        {
            protected override void StartListening(Application source)
            {
                EngineStateChanged += DeliverEvent;
            }
            protected override void StopListening(Application source)
            {
                EngineStateChanged -= DeliverEvent;
            }
        }

        /// <summary>
        /// Serializes adds and removes for this one event. Each event has its own lock, so
        /// registration for one event never waits on another.
        /// </summary>
        private static object EngineStateChangedWeakEventManagerSyncLock = new Object();

        private static event EventHandler<StateChangedEventArgs> EngineStateChanged;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a listener removed on
        /// another thread between the check and the call cannot cause a NullReferenceException.
        /// Application.Current is passed as the sender.
        /// </summary>
        private static void OnEngineStateChanged(StateChangedEventArgs e)
        {
            var handler = EngineStateChanged;
            if (handler != null) handler(Current, e);
        }

        /// <summary>
        /// Listeners are registered against Application.Current, the same source that
        /// OnEngineStateChanged passes as sender, so delivery matches the registration.
        /// </summary>
        public static void AddEngineStateChangedEventListener(IWeakEventListener listener)
        {
            lock (EngineStateChangedWeakEventManagerSyncLock)
            {
                EngineStateChangedWeakEventManager.AddListener(Current, listener);
            }
        }

        public static void RemoveEngineStateChangedEventListener(IWeakEventListener listener)
        {
            lock (EngineStateChangedWeakEventManagerSyncLock)
            {
                EngineStateChangedWeakEventManager.RemoveListener(Current, listener);
            }
        }

        #endregion

        #region EngineErrorWeakEvent

        /// <summary>
        /// Engine errors reach listeners unchanged, with Application.Current as the sender, just as
        /// Engine_Error received them.
        /// </summary>
        public class EngineErrorWeakEventManager : WeakEventManagerBase<EngineErrorWeakEventManager, Application>
        {
            protected override void StartListening(Application source)
            {
                EngineError += DeliverEvent;
            }
            protected override void StopListening(Application source)
            {
                EngineError -= DeliverEvent;
            }
        }

        private static object EngineErrorWeakEventManagerSyncLock = new Object();

        private static event EventHandler<ErrorEventArgs> EngineError;

        /// <summary>
        /// Uses the same copy-then-invoke pattern as OnEngineStateChanged.
        /// </summary>
        private static void OnEngineError(ErrorEventArgs e)
        {
            var handler = EngineError;
            if (handler != null) handler(Current, e);
        }

        public static void AddEngineErrorEventListener(IWeakEventListener listener)
        {
            lock (EngineErrorWeakEventManagerSyncLock)
            {
                EngineErrorWeakEventManager.AddListener(Current, listener);
            }
        }

        public static void RemoveEngineErrorEventListener(IWeakEventListener listener)
        {
            lock (EngineErrorWeakEventManagerSyncLock)
            {
                EngineErrorWeakEventManager.RemoveListener(Current, listener);
            }
        }

        #endregion

        #region ActionIconChangedWeakEvent

        /// <summary>
        /// Listeners receive both forms of the newly selected icon in ActionIconChangedEventArgs:
        /// the frozen WPF image and the System.Drawing icon.
        /// </summary>
        public class ActionIconChangedWeakEventManager : WeakEventManagerBase<ActionIconChangedWeakEventManager, Application>
        {
            protected override void StartListening(Application source)
            {
                ActionIconChanged += DeliverEvent;
            }
            protected override void StopListening(Application source)
            {
                ActionIconChanged -= DeliverEvent;
            }
        }

        private static object ActionIconChangedWeakEventManagerSyncLock = new Object();

        private static event EventHandler<ActionIconChangedEventArgs> ActionIconChanged;

        /// <summary>
        /// Raised from RaiseActionIconChanged, which can run on whichever thread raised the engine
        /// or notice event. No dispatcher is involved here.
        /// </summary>
        private static void OnActionIconChanged(ActionIconChangedEventArgs e)
        {
            var handler = ActionIconChanged;
            if (handler != null) handler(Current, e);
        }

        public static void AddActionIconChangedEventListener(IWeakEventListener listener)
        {
            lock (ActionIconChangedWeakEventManagerSyncLock)
            {
                ActionIconChangedWeakEventManager.AddListener(Current, listener);
            }
        }

        public static void RemoveActionIconChangedEventListener(IWeakEventListener listener)
        {
            lock (ActionIconChangedWeakEventManagerSyncLock)
            {
                ActionIconChangedWeakEventManager.RemoveListener(Current, listener);
            }
        }

        #endregion 

        #region NoticeCountWeakEvent

        /// <summary>
        /// This event carries only EventArgs.Empty. Listeners read the new value from
        /// App.NoticeCount.
        /// </summary>
        public class NoticeCountChangedWeakEventManager : WeakEventManagerBase<NoticeCountChangedWeakEventManager, Application>
        {
            protected override void StartListening(Application source)
            {
                NoticeCountChanged += DeliverEvent;
            }
            protected override void StopListening(Application source)
            {
                NoticeCountChanged -= DeliverEvent;
            }
        }

        private static object NoticeCountChangedWeakEventManagerSyncLock = new Object();

        private static event EventHandler NoticeCountChanged;

        private static void OnNoticeCountChanged()
        {
            var handler = NoticeCountChanged;
            if (handler != null) handler(Current, EventArgs.Empty);
        }

        public static void AddNoticeCountChangedEventListener(IWeakEventListener listener)
        {
            lock (NoticeCountChangedWeakEventManagerSyncLock)
            {
                NoticeCountChangedWeakEventManager.AddListener(Current, listener);
            }
        }

        public static void RemoveNoticeCountChangedEventListener(IWeakEventListener listener)
        {
            lock (NoticeCountChangedWeakEventManagerSyncLock)
            {
                NoticeCountChangedWeakEventManager.RemoveListener(Current, listener);
            }
        }

        #endregion

        #region BalloonTip

        /// <summary>
        /// Queued on the application's thread, which owns the tray icon and its balloons.
        /// </summary>
        public static void RequestDownloadBalloonTip(string filePath)
        {
            // If the tray manager has not been created yet when the queued work runs, the request
            // is dropped without error.
            Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (NotifyIconManager != null)
                    NotifyIconManager.BalloonTipManager.RequestDownloadBalloonTip(filePath);
            }), DispatcherPriority.Loaded);
        }

        #endregion

        #region Ticker

        /// <summary>
        /// Returns 0 until Application_Startup has created the notice manager.
        /// </summary>
        public static int NoticeCount
        {
            get
            {
                if (NoticeManager == null) return 0;

                return NoticeManager.NoticeCount;
            }
        }

        #endregion 

        #region ActionIcon

        private static void CreateActionIconNLegacyActionIcon(
            string iconName, out BitmapImage icon, out Drawing.Icon legacyIcon)
        {
            var icoUri = new Uri("pack://application:,,,/Images/" + iconName);
            icon = new BitmapImage(icoUri);
            icon.Freeze();
            legacyIcon = new Drawing.Icon(GetResourceStream(icoUri).Stream);
        }

        /// <summary>
        /// Fills all fourteen icon fields in seven pairs. This must finish before any GetActionIcon
        /// call, because the selection code returns these fields without checking them for null.
        /// </summary>
        private static void InitializeActionIcon()
        {
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedIn.ico", out SignedInIcon, out SignedInLegacyIcon
            );
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedInDownload.ico", out SignedInDownloadIcon, out SignedInDownloadLegacyIcon
            );
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedInUpload.ico", out SignedInUploadIcon, out SignedInUploadLegacyIcon
            );
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedInDisconnected.ico", out SignedInDisconnectedIcon, out SignedInDisconnectedLegacyIcon
            );
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedInWithNotice.ico", out SignedInWithNoticeIcon, out SignedInWithNoticeLegacyIcon
            );
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedOut.ico", out SignedOutIcon, out SignedOutLegacyIcon
            );
            CreateActionIconNLegacyActionIcon(
                "App_Icon_SignedOutWithNotice.ico", out SignedOutWithNoticeIcon, out SignedOutWithNoticeLegacyIcon
            );
        }

        /// <summary>
        /// Only identity, connection and foreground or background action changes can alter the
        /// icon. Every other state type returns early, so those changes do not raise
        /// ActionIconChanged.
        /// </summary>
        private static void RaiseActionIconChangedIfNeeded(StateChangedEventArgs e)
        {
            if (e.StateType != StateType.BackgroundActionState &&
                e.StateType != StateType.Identity &&
                e.StateType != StateType.Connection &&
                e.StateType != StateType.ActionState)
            {
                return;
            }
            RaiseActionIconChanged();
        }

        private static void RaiseActionIconChanged()
        {
            BitmapImage icon;
            Drawing.Icon legacyIcon;
            GetActionIcon(out icon, out legacyIcon);
            OnActionIconChanged(new ActionIconChangedEventArgs(icon, legacyIcon));
        }

        /// <summary>
        /// The checks run in a fixed priority order: signed out, disconnected, foreground upload,
        /// foreground download, background upload, background download, and finally idle. The first
        /// match wins. For example, a foreground download together with a background upload gives
        /// the download pair. The notice count only chooses between legacy variants, and only in
        /// the signed-out and idle cases. A disconnected session with 3 notices still gets the
        /// disconnected pair.
        /// </summary>
        private static void GetActionIcon(out BitmapImage icon, out Drawing.Icon legacyIcon)
        {
            var identity = Engine.GetIdentity();
            // Checked for null because engine state changes can arrive before Application_Startup
            // has created the notice manager.
            var noticeWithNoticeIcon = NoticeManager != null && NoticeManager.NoticeCount > 0;
            if (identity == null)
            {
                icon = SignedOutIcon;
                legacyIcon = noticeWithNoticeIcon ? SignedOutWithNoticeLegacyIcon : SignedOutLegacyIcon;
                return;
            }

            if (Engine.ConnectionInfo.IsDisconnected)
            {
                icon = SignedInDisconnectedIcon;
                legacyIcon = SignedInDisconnectedLegacyIcon;
                return;
            }

            if (Engine.ActionState.IsUploadAction())
            {
                icon = SignedInUploadIcon;
                legacyIcon = SignedInUploadLegacyIcon;
                return;
            }

            if (Engine.ActionState.IsDownloadAction())
            {
                icon = SignedInDownloadIcon;
                legacyIcon = SignedInDownloadLegacyIcon;
                return;
            }

            if (Engine.BackgroundActionState.IsUploadAction())
            {
                icon = SignedInUploadIcon;
                legacyIcon = SignedInUploadLegacyIcon;
                return;
            }

            if (Engine.BackgroundActionState.IsDownloadAction())
            {
                icon = SignedInDownloadIcon;
                legacyIcon = SignedInDownloadLegacyIcon;
                return;
            }

            icon = SignedInIcon;
            legacyIcon = noticeWithNoticeIcon ? SignedInWithNoticeLegacyIcon : SignedInLegacyIcon;
        }

        /// <summary>
        /// Runs the full selection and keeps only the WPF image. GetLegacyActionIcon below does the
        /// same and keeps only the System.Drawing icon.
        /// </summary>
        public static BitmapImage GetActionIcon()
        {
            BitmapImage icon;
            Drawing.Icon legacyIcon;
            GetActionIcon(out icon, out legacyIcon);
            return icon;
        }

        public static Drawing.Icon GetLegacyActionIcon()
        {
            BitmapImage icon;
            Drawing.Icon legacyIcon;
            GetActionIcon(out icon, out legacyIcon);
            return legacyIcon;
        }

        /// <summary>
        /// Returns null when signed out. A service URI without the https scheme gives No. An https
        /// host that the certificate manager recognizes gives High, and any other https host gives
        /// Normal.
        /// </summary>
        public static SecurityMode? GetSecurityMode()
        {
            var identity = Engine.GetIdentity();
            if (identity == null)
            {
                return null;
            }

            if (identity.ServiceUri.Scheme != Uri.UriSchemeHttps) return SecurityMode.No;
            if (ServerCertificateManager.IsCertificatedHost(identity.ServiceUri.Host)) return SecurityMode.High;

            return SecurityMode.Normal;
        }

        /// <summary>
        /// Assigned only by InitializeActionIcon, and null before it runs.
        /// </summary>
        private static BitmapImage SignedInIcon;
        private static Drawing.Icon SignedInLegacyIcon;
        private static BitmapImage SignedInDownloadIcon;
        private static Drawing.Icon SignedInDownloadLegacyIcon;
        private static BitmapImage SignedInUploadIcon;
        private static Drawing.Icon SignedInUploadLegacyIcon;
        private static BitmapImage SignedInDisconnectedIcon;
        private static Drawing.Icon SignedInDisconnectedLegacyIcon;
        private static BitmapImage SignedInWithNoticeIcon;
        private static Drawing.Icon SignedInWithNoticeLegacyIcon;
        private static BitmapImage SignedOutIcon;
        private static Drawing.Icon SignedOutLegacyIcon;
        private static BitmapImage SignedOutWithNoticeIcon;
        private static Drawing.Icon SignedOutWithNoticeLegacyIcon;

        #endregion

        #region SignIn, SignOut, CleanUpOnExit

        public static void InvalidateRequerySuggestedAsync()
        {
            WindowManager.InvalidateRequerySuggestedAsync();
        }

        /// <summary>
        /// Returns true when the caller may go ahead: either no window is dirty, or the user
        /// answered Yes. The dialog's default button is No.
        /// </summary>
        private static bool AskIfDirty()
        {
            if (!WindowManager.ContainsDirtyWindow()) return true;

            return UIHelper.AskYesNo(global::Weldefen.Coolendar2.Properties.Resources.S_AskIgnoreModifiedDataNShutDown, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Looks up UploadDownloadWindow whatever its visibility, and inspects only the first
        /// match. The view model is read through that window's dispatcher with a synchronous
        /// Invoke, so the read happens on the thread that owns it. The method returns true when
        /// every item is in an ended state or when the user agrees to cancel the rest.
        /// </summary>
        private static bool AskIfUnendedUploadDownload()
        {
            var windows = WindowManager.GetWindow(typeof(UploadDownloadWindow), null /* isVisible */);
            if (!windows.Any()) return true;

            bool containsUnendedItem = false;
            windows[0].Dispatcher.Invoke(new Action(() =>
            {
                var viewModel = (UploadDownloadWindowViewModel)windows[0].DataContext;
                containsUnendedItem = viewModel.UploadDownloadListViewModel.UploadDownloadViewModels.Any(p => !p.IsEndedState);
            }), DispatcherPriority.Loaded);
            if (!containsUnendedItem) return true;

            return UIHelper.AskYesNo(global::Weldefen.Coolendar2.Properties.Resources.App_S_AskCancelUnendedUploadDownloadNShutDown, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Unsaved edits are checked first. If the user then declines to cancel unfinished
        /// transfers, the transfer window is opened so the pending items are in view, and the
        /// operation is abandoned.
        /// </summary>
        private static bool CheckForgettableIssueBeforeSignOutOrShutDown()
        {
            if (!AskIfDirty()) return false;

            if (!AskIfUnendedUploadDownload())
            {
                OpenUploadDownloadWindowAsync();
                return false;
            }
            return true;
        }

        /// <summary>
        /// The prompts run synchronously on the calling thread. Only the cleanup and Shutdown are
        /// queued to the application dispatcher, so a cancelled prompt leaves everything running.
        /// </summary>
        public static void TryShutDownAsync()
        {
            if (!CheckForgettableIssueBeforeSignOutOrShutDown()) return;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CleanUpOnExit();
                Current.Shutdown();
            }), DispatcherPriority.Loaded);
        }

        private static void HandleSessionEnding()
        {
            CleanUpOnExit();
        }

        /// <summary>
        /// Shared by user shutdown and session end. It stops the controller service, shuts down the
        /// windows and then sends the end time.
        /// </summary>
        private static void CleanUpOnExit()
        {
            ControllerServiceManager.ShutdownAsync();
            WindowManager.Shutdown();
            AnalyticLogManager.SendEndDateTime();
        }

        #endregion

        #region CheckForUpdatesAsync

        /// <summary>
        /// The optional callback is passed straight to the update manager. Its bool argument is set
        /// by that manager.
        /// </summary>
        public static void CheckForUpdatesAsync(Action<bool> callback = null)
        {
            UpdateManager.CheckForUpdatesAsync(callback: callback);
        }

        #endregion

        #region SignInAsync

        /// <summary>
        /// Runs on a thread-pool thread. It copies the existing config and then overwrites the
        /// address, id, security flag and ticket. A ticket is kept only for automatic sign-in. With
        /// isAutoSignIn false, Ticket is saved as null, so the next startup skips automatic
        /// sign-in. A failure is shown to the user and does not reach the sign-in callback.
        /// </summary>
        private static void SaveSignInConfigAsync(
            string address, string userId, string ticket, bool isSecure, bool isAutoSignIn)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    var signInConfig = new SignInConfig(SignInConfig.Load())
                    {
                        Address = address,
                        Id = userId,
                        IsSecure = isSecure,
                        Ticket = isAutoSignIn ? ticket : null
                    };
                    signInConfig.Save();
                }
                catch (Exception ex)
                {
                    UIHelper.ShowError(ex.Message, global::Weldefen.Coolendar2.Properties.Resources.S_FailedToSaveLatestSignIn);
                }
            });
        }

        /// <summary>
        /// A null userId means passwordOrTicket is a ticket; otherwise it is a password. A null
        /// isSecure is passed on to CanonicalAddressResolveMethod.Resolve to decide. Any current session is
        /// signed out first, and a failed or cancelled sign-out ends with the callback reporting
        /// that error, without attempting sign-in.
        /// </summary>
        private static void SignInAsyncRaw(string address, string userId, string passwordOrTicket,
            bool? isSecure, bool isAutoSignIn, bool saveSignInConfig,
            bool? noSessionStartingWindow = null, Action<AsyncEndedEventArgs<string>> callback = null)
        {
            // A null argument falls back to the command-line switch, and the value is inverted
            // because the flag means "display". For example, with /NoSessionStartingWindow and a
            // null argument the flag is false. An explicit false argument displays the window
            // whatever the switch says.
            WindowManager.SetAutoResetFlagForDisplayingSessionStartingWindow(
                noSessionStartingWindow.HasValue ? !noSessionStartingWindow.Value : !NoSessionStartingWindow
            );

            // Wraps the caller's callback. On success it saves the config using the engine's
            // reported identity id, so a ticket sign-in with a null userId still records an id.
            // e.Result is saved as the ticket, and the security flag comes from the scheme
            // actually connected, not from isSecure. Failures show a message unless the session
            // was aborted. The caller's callback always runs last.
            Action<AsyncEndedEventArgs<string>> actualCallback = (e) =>
            {
                if (e.IsSuccess)
                {
                    var identity = Engine.GetIdentity();
                    if (identity != null)
                    {
                        if (saveSignInConfig)
                        {
                            SaveSignInConfigAsync(
                                address, identity.Id, e.Result,
                                identity.ServiceUri.Scheme == Uri.UriSchemeHttps, isAutoSignIn
                            );
                        }
                    }
                }
                else
                {
                    if (!(e.Error is SessionAbortedException))
                    {
                        UIHelper.ShowError(e.Error.Message);
                    }
                }
                if (callback != null) callback(e);
            };

            // Resolved before any sign-out, so an exception from Resolve reaches the caller
            // synchronously and the current session stays signed in.
            var resolvedAddresses = CanonicalAddressResolveMethod.Resolve(
                address, KnownWcfServiceHost.Core, isSecure
            );

            // When a session is active it is signed out first, with the sign-in window suppressed
            // between the two steps. A failed or cancelled sign-out skips actualCallback, so no
            // error box is shown and no config is saved. Only the caller's callback sees the
            // error.
            if (Engine.GetIdentity() != null)
            {
                SignOutAsync(noSignInWindow: true, callback: (e) =>
                {
                    if (!e.IsSuccess)
                    {
                        if (callback != null) callback(new AsyncEndedEventArgs<string>(e.Error));
                        return;
                    }

                    // The id overload treats the string as a password. The overload without an id
                    // treats it as a ticket.
                    if (userId != null)
                    {
                        Engine.SignInAsync(
                            resolvedAddresses, userId, passwordOrTicket, isAutoSignIn,
                            callback: actualCallback
                        );
                    }
                    else
                    {
                        Engine.SignInAsync(
                            resolvedAddresses, passwordOrTicket, isAutoSignIn,
                            callback: actualCallback
                        );
                    }
                });
            }
            else
            {
                if (userId != null)
                {
                    Engine.SignInAsync(
                        resolvedAddresses, userId, passwordOrTicket, isAutoSignIn,
                        callback: actualCallback
                    );
                }
                else
                {
                    Engine.SignInAsync(
                        resolvedAddresses, passwordOrTicket, isAutoSignIn,
                        callback: actualCallback
                    );   
                }
            }
        }

        /// <summary>
        /// Checks the arguments before anything else, so a null address, id or password throws here
        /// instead of being reported through the callback.
        /// </summary>
        public static void SignInAsync(string address, string userId, string password,
            bool? isSecure, bool isAutoSignIn, bool saveSignInConfig,
            bool? noSessionStartingWindow = null, Action<AsyncEndedEventArgs<string>> callback = null)
        {
            if (address == null) throw new ArgumentNullException("address");
            if (userId == null) throw new ArgumentNullException("userId");
            if (password == null) throw new ArgumentNullException("password");

            SignInAsyncRaw(address, userId, password, isSecure,
                isAutoSignIn, saveSignInConfig, noSessionStartingWindow: noSessionStartingWindow,
                callback: callback
            );
        }

        /// <summary>
        /// Blocks the calling thread until the sign-in callback sets the event. It returns false
        /// for any failure, including a cancelled sign-out of the previous session.
        /// </summary>
        public static bool SignIn(string address, string userId, string password,
            bool? isSecure, bool isAutoSignIn, bool saveSignInConfig, bool? noSessionStartingWindow = null)
        {
            var isSuccess = false;
            using (var waitEvent = new ManualResetEventSlim())
            {
                SignInAsync(address, userId, password, isSecure, isAutoSignIn, saveSignInConfig,
                    noSessionStartingWindow: noSessionStartingWindow,
                    callback: (e) =>
                    {
                        isSuccess = e.IsSuccess;
                        waitEvent.Set();
                    }
                );
                waitEvent.Wait();
            }
            return isSuccess;
        }

        /// <summary>
        /// A null userId is passed on, which makes SignInAsyncRaw take the ticket path.
        /// </summary>
        public static void SignInAsync(string address, string ticket,
            bool? isSecure, bool isAutoSignIn, bool saveSignInConfig,
            bool? noSessionStartingWindow = null, Action<AsyncEndedEventArgs<string>> callback = null)
        {
            if (address == null) throw new ArgumentNullException("address");
            if (ticket == null) throw new ArgumentNullException("ticket");

            SignInAsyncRaw(address, null, ticket, isSecure,
                isAutoSignIn, saveSignInConfig, noSessionStartingWindow,
                callback: callback
            );
        }

        /// <summary>
        /// The blocking ticket form. It waits on the event exactly as the password form does.
        /// </summary>
        public static bool SignIn(string address, string ticket,
            bool? isSecure, bool isAutoSignIn, bool saveSignInConfig, bool? noSessionStartingWindow = null)
        {
            var isSuccess = false;
            using (var waitEvent = new ManualResetEventSlim())
            {
                SignInAsync(address, ticket, isSecure,
                    isAutoSignIn, saveSignInConfig, noSessionStartingWindow,
                    callback: (e) =>
                    {
                        isSuccess = e.IsSuccess;
                        waitEvent.Set();
                    }
                );
                waitEvent.Wait();
            }
            return isSuccess;
        }

        #endregion

        #region SignOutAsync

        /// <summary>
        /// When already signed out, it reports success at once and shows no prompts. If the user
        /// cancels on a prompt, the callback gets an exception whose message is the localized
        /// cancellation text. Otherwise the sign-in-window flag is set, with the same null fallback
        /// to the command-line switch, and the engine completes the callback.
        /// </summary>
        public static void SignOutAsync(bool? noSignInWindow = null, Action<AsyncEndedEventArgs> callback = null)
        {
            if (Engine.GetIdentity() == null)
            {
                if (callback != null) callback(AsyncEndedEventArgs.Success);
                return;
            }
            if (!CheckForgettableIssueBeforeSignOutOrShutDown())
            {
                if (callback != null) callback(new AsyncEndedEventArgs(new Exception(global::Weldefen.Coolendar2.Properties.Resources.S_SignOutCanceledByUser)));
                return;
            }

            WindowManager.SetAutoResetFlagForDisplayingSignInWindow(
                noSignInWindow.HasValue ? !noSignInWindow.Value : !NoSignInWindow
            );
            Engine.SignOutAsync(callback: callback);
        }

        /// <summary>
        /// Blocks until SignOutAsync reports. An already signed-out engine returns true at once,
        /// because that callback runs synchronously.
        /// </summary>
        public static bool SignOut(bool? noSignInWindow = null)
        {
            var isSuccess = false;
            using (var waitEvent = new ManualResetEventSlim())
            {
                SignOutAsync(noSignInWindow: noSignInWindow, callback: (e) =>
                {
                    isSuccess = e.IsSuccess;
                    waitEvent.Set();
                });
                waitEvent.Wait();
            }
            return isSuccess;
        }

        #endregion

        #region CreateWindow

        /// <summary>
        /// Creates a new window, or recovers one, of the given type. When a window of that type
        /// already existed, the new one's stored position is cleared to NaN on its own dispatcher
        /// before showing, so it is not placed at the recovered coordinates. The first window of a
        /// type is shown with whatever position recovery gave it.
        /// </summary>
        private static WindowBase CreateWindowAsync(Type windowType)
        {
            var hasNoneSameTypeWindow = !WindowManager.ContainsWindow(windowType);
            var window = WindowManager.RecoverOrCreateWindow(windowType);
            if (!hasNoneSameTypeWindow)
            {
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    window.Left = window.Top = Double.NaN;
                    WindowManager.ShowNActivateWindowAsync(window);
                }), DispatcherPriority.Loaded);
            }
            else
            {
                WindowManager.ShowNActivateWindowAsync(window);
            }
            return window;
        }

        #endregion

        #region OpenWindow

        /// <summary>
        /// Returns the existing window of this type when there is one, otherwise recovers or
        /// creates one. It does not show the window.
        /// </summary>
        private static WindowBase GetSingletonWindow(Type windowType)
        {
            return WindowManager.GetOrRecoverOrCreateWindow(windowType);
        }

        /// <summary>
        /// The singleton helpers below all start here: they get the one window, restore and
        /// activate it, and then queue their view-model setup.
        /// </summary>
        private static WindowBase OpenSingletonWindowAsync(Type windowType)
        {
            var window = GetSingletonWindow(windowType);
            WindowManager.RestoreNShowNActivateWindowAsync(window);
            return window;
        }

        #endregion

        #region ScheduleWindow

        /// <summary>
        /// isFirstWindow is read before CreateWindowAsync, because afterwards the new window would
        /// count as an existing one. Extra schedule windows have their search words cleared inside
        /// one BeginInit/EndInit batch before the initial load.
        /// </summary>
        public static ScheduleWindow CreateScheduleWindowAsync()
        {
            var isFirstWindow = !WindowManager.ContainsWindow(typeof(ScheduleWindow));
            var window = (ScheduleWindow)CreateWindowAsync(typeof(ScheduleWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (ScheduleWindowViewModel)window.DataContext;
                if (!isFirstWindow)
                {
                    viewModel.BeginInit();
                    viewModel.SchedulableItemFilterButtonViewModel.SchedulableItemFilterViewModel.SearchWords = null;
                    viewModel.EndInit();
                }
                viewModel.InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// Reuses the single schedule window and queues its initial load on that window's
        /// dispatcher.
        /// </summary>
        public static ScheduleWindow OpenScheduleWindowAsync()
        {
            var window = (ScheduleWindow)OpenSingletonWindowAsync(typeof(ScheduleWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((ScheduleWindowViewModel)window.DataContext).InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region ScheduleEditorWindow

        /// <summary>
        /// Loads an existing schedule by key, with refreshIfSameKey false. No follow-up work waits
        /// for the load.
        /// </summary>
        public static ScheduleEditorWindow OpenScheduleEditorWindowAsync(int scheduleKey)
        {
            var window = (ScheduleEditorWindow)OpenSingletonWindowAsync(typeof(ScheduleEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((ScheduleEditorWindowViewModel)window.DataContext).LoadAsync(scheduleKey: scheduleKey,
                    callback: null, refreshIfSameKey: false
                );
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// Starts a new schedule. The name and attachments are applied only after the load reports
        /// success, and are queued again on the window's dispatcher so the view model is changed on
        /// its own thread, whatever thread the callback runs on. Attachments are added only when
        /// keys are given.
        /// </summary>
        public static ScheduleEditorWindow OpenScheduleEditorWindowAsync(
            string scheduleName = null, IEnumerable<int> attachedFileInfoKeys = null)
        {
            var window = (ScheduleEditorWindow)OpenSingletonWindowAsync(typeof(ScheduleEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (ScheduleEditorWindowViewModel)window.DataContext;
                viewModel.LoadAsync(callback: e =>
                {
                    if (!e.IsSuccess) return;

                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        viewModel.Name = scheduleName;
                        if (attachedFileInfoKeys != null)
                        {
                            viewModel.AttachmentListViewModel.AddNewFileLinkAsync(attachedFileInfoKeys);
                        }
                    }), DispatcherPriority.Loaded);
                });
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// Both dates are nullable and are assigned together inside one BeginInit/EndInit batch
        /// after a successful load.
        /// </summary>
        public static ScheduleEditorWindow OpenScheduleEditorWindowAsync(
            DateTime? startDate, DateTime? userFriendlyEndDate)
        {
            var window = (ScheduleEditorWindow)OpenSingletonWindowAsync(typeof(ScheduleEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (ScheduleEditorWindowViewModel)window.DataContext;
                viewModel.LoadAsync(callback: e =>
                {
                    if (!e.IsSuccess) return;

                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        viewModel.BeginInit();
                        viewModel.StartDateDate = startDate;
                        viewModel.UserFriendlyEndDateDate = userFriendlyEndDate;
                        viewModel.EndInit();
                    }), DispatcherPriority.Loaded);
                });
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region TaskManagementWindow

        /// <summary>
        /// Reuses the single task-management window and queues its initial load.
        /// </summary>
        public static TaskManagementWindow OpenTaskManagementWindowAsync()
        {
            var window = (TaskManagementWindow)OpenSingletonWindowAsync(typeof(TaskManagementWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((TaskManagementWindowViewModel)window.DataContext).InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region TaskEditorWindow

        /// <summary>
        /// Opens an existing task by key, with refreshIfSameKey false.
        /// </summary>
        public static TaskEditorWindow OpenTaskEditorWindowAsync(int taskKey)
        {
            var window = (TaskEditorWindow)OpenSingletonWindowAsync(typeof(TaskEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((TaskEditorWindowViewModel)window.DataContext).LoadAsync(taskKey: taskKey,
                    callback: null, refreshIfSameKey: false);
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// Starts a new task. The content and attachment links are applied only after a successful
        /// load, and are queued again on the window's dispatcher.
        /// </summary>
        public static TaskEditorWindow OpenTaskEditorWindowAsync(
            string content = null, IEnumerable<int> attachedFileInfoKeys = null)
        {
            var window = (TaskEditorWindow)OpenSingletonWindowAsync(typeof(TaskEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (TaskEditorWindowViewModel)window.DataContext;
                viewModel.LoadAsync(callback: e =>
                {
                    if (!e.IsSuccess) return;

                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        viewModel.Content = content;
                        if (attachedFileInfoKeys != null)
                        {
                            viewModel.AttachmentListViewModel.AddNewFileLinkAsync(attachedFileInfoKeys);
                        }
                    }), DispatcherPriority.Loaded);
                });
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// A null due date delegates to the overload above with its defaults, which gives a blank
        /// editor with no content and no attachments.
        /// </summary>
        public static TaskEditorWindow OpenTaskEditorWindowAsync(DateTime? userFriendlyDueDate)
        {
            if (!userFriendlyDueDate.HasValue) return OpenTaskEditorWindowAsync();

            var window = (TaskEditorWindow)OpenSingletonWindowAsync(typeof(TaskEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (TaskEditorWindowViewModel)window.DataContext;
                viewModel.LoadAsync(callback: e =>
                {
                    if (!e.IsSuccess) return;

                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        viewModel.BeginInit();
                        viewModel.UserFriendlyDueDate = userFriendlyDueDate;
                        viewModel.EndInit();
                    }), DispatcherPriority.Loaded);
                });
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region CalendarManagementWindow

        /// <summary>
        /// Both calendar-management helpers reuse their single window and queue its initial load.
        /// </summary>
        public static CalendarManagementWindow OpenCalendarManagementWindowAsync()
        {
            var window = (CalendarManagementWindow)OpenSingletonWindowAsync(typeof(CalendarManagementWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((CalendarManagementWindowViewModel)window.DataContext).InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        public static AllCalendarManagementWindow OpenAllCalendarManagementWindowAsync()
        {
            var window = (AllCalendarManagementWindow)OpenSingletonWindowAsync(typeof(AllCalendarManagementWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((AllCalendarManagementWindowViewModel)window.DataContext).InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region CalendarEditorWindow

        /// <summary>
        /// Opens an existing calendar by key, with refreshIfSameKey false.
        /// </summary>
        public static CalendarEditorWindow OpenCalendarEditorWindowAsync(int calendarKey)
        {
            var window = (CalendarEditorWindow)OpenSingletonWindowAsync(typeof(CalendarEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((CalendarEditorWindowViewModel)window.DataContext).LoadAsync(calendarKey: calendarKey,
                    callback: null, refreshIfSameKey: false);
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// Starts a new calendar after a successful load. When attachment keys are given, the
        /// more-info section is also made visible. Unlike the schedule and task forms, this load
        /// passes refreshIfSameKey false.
        /// </summary>
        public static CalendarEditorWindow OpenCalendarEditorWindowAsync(
            string calendarName = null, IEnumerable<int> attachedFileInfoKeys = null)
        {
            var window = (CalendarEditorWindow)OpenSingletonWindowAsync(typeof(CalendarEditorWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (CalendarEditorWindowViewModel)window.DataContext;
                viewModel.LoadAsync(callback: e =>
                {
                    if (!e.IsSuccess) return;

                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        viewModel.Name = calendarName;
                        if (attachedFileInfoKeys != null)
                        {
                            viewModel.AttachmentListViewModel.AddNewFileLinkAsync(attachedFileInfoKeys);
                            viewModel.IsMoreInfoVisible = true;
                        }
                    }), DispatcherPriority.Loaded);
                }, refreshIfSameKey: false);
            }), DispatcherPriority.Loaded);
            return window;
        }


        #endregion

        #region ConfigWindow

        /// <summary>
        /// The view mode is set inside an init batch before loading, so the load already sees the
        /// requested mode.
        /// </summary>
        public static ConfigWindow OpenConfigWindowAsync(ConfigWindowViewMode viewMode = ConfigWindowViewMode.BasicConfig)
        {
            var window = (ConfigWindow)OpenSingletonWindowAsync(typeof(ConfigWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (ConfigWindowViewModel)window.DataContext;
                viewModel.BeginInit();
                viewModel.ViewMode = viewMode;
                viewModel.EndInit();
                viewModel.InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region PrintPreviewWindow

        /// <summary>
        /// The three print-preview helpers share one window. The caller's filter is copied through
        /// Persist and Recover, so the preview gets its own filter state instead of sharing the
        /// caller's view model. autoCloseIfNoItem false keeps the preview open even when nothing
        /// matches. This week form also sets the week count and the two ratios around the base
        /// date.
        /// </summary>
        public static PrintPreviewWindow OpenPrintPreviewWindowForWeekAsync(DateTime baseDate,
            int weekCount, int ratioBeforeBase, int ratioAfterBase, SchedulableItemFilterViewModel filterViewModel = null)
        {
            var window = (PrintPreviewWindow)OpenSingletonWindowAsync(typeof(PrintPreviewWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (PrintPreviewWindowViewModel)window.DataContext;
                viewModel.BeginInit();
                viewModel.PrintMode = PrintPreviewWindowPrintMode.Week;
                viewModel.BaseDate = baseDate;
                viewModel.WeekCount = weekCount;
                viewModel.RatioBeforeBase = ratioBeforeBase;
                viewModel.RatioAfterBase = ratioAfterBase;
                if (filterViewModel != null)
                {
                    viewModel.SchedulableItemFilterButtonViewModel
                        .SchedulableItemFilterViewModel.Recover(filterViewModel.Persist());
                }
                viewModel.EndInit();
                viewModel.LoadAsync(autoCloseIfNoItem: false);
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// Month mode needs only the base date and the optional filter copy.
        /// </summary>
        public static PrintPreviewWindow OpenPrintPreviewWindowForMonthAsync(DateTime baseDate,
            SchedulableItemFilterViewModel filterViewModel = null)
        {
            var window = (PrintPreviewWindow)OpenSingletonWindowAsync(typeof(PrintPreviewWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (PrintPreviewWindowViewModel)window.DataContext;
                viewModel.BeginInit();
                viewModel.PrintMode = PrintPreviewWindowPrintMode.Month;
                viewModel.BaseDate = baseDate;
                if (filterViewModel != null)
                {
                    viewModel.SchedulableItemFilterButtonViewModel
                        .SchedulableItemFilterViewModel.Recover(filterViewModel.Persist());
                }
                viewModel.EndInit();
                viewModel.LoadAsync(autoCloseIfNoItem: false);
            }), DispatcherPriority.Loaded);
            return window;
        }

        /// <summary>
        /// List mode covers the base date plus the given number of days before and after it.
        /// </summary>
        public static PrintPreviewWindow OpenPrintPreviewWindowForListAsync(DateTime baseDate,
            int dayCountBeforeBaseDate, int dayCountAfterBaseDate, SchedulableItemFilterViewModel filterViewModel = null)
        {
            var window = (PrintPreviewWindow)OpenSingletonWindowAsync(typeof(PrintPreviewWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (PrintPreviewWindowViewModel)window.DataContext;
                viewModel.BeginInit();
                viewModel.PrintMode = PrintPreviewWindowPrintMode.List;
                viewModel.BaseDate = baseDate;
                viewModel.DayCountBeforeBaseDate = dayCountBeforeBaseDate;
                viewModel.DayCountAfterBaseDate = dayCountAfterBaseDate;
                if (filterViewModel != null)
                {
                    viewModel.SchedulableItemFilterButtonViewModel
                        .SchedulableItemFilterViewModel.Recover(filterViewModel.Persist());
                }
                viewModel.EndInit();
                viewModel.LoadAsync(autoCloseIfNoItem: false);
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region NewVersionWindow

        /// <summary>
        /// All three values are required and are checked before the window is opened. They are
        /// assigned on the window's dispatcher without an init batch.
        /// </summary>
        public static NewVersionWindow OpenNewVersionWindowAsync(
            string newVersion, string description, string downloadUrl)
        {
            if (newVersion == null) throw new ArgumentNullException("newVersion");
            if (description == null) throw new ArgumentNullException("description");
            if (downloadUrl == null) throw new ArgumentNullException("downloadUrl");

            var window = (NewVersionWindow)OpenSingletonWindowAsync(typeof(NewVersionWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (NewVersionWindowViewModel)window.DataContext;
                viewModel.NewVersion = newVersion;
                viewModel.Description = description;
                viewModel.DownloadUrl = downloadUrl;
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region AboutWindow

        /// <summary>
        /// Opens the single About window with no view-model setup.
        /// </summary>
        public static AboutWindow OpenAboutWindowAsync()
        {
            return (AboutWindow)OpenSingletonWindowAsync(typeof(AboutWindow));
        }

        #endregion

        #region FileManagementWindow

        /// <summary>
        /// Reuses the single file-management window and queues its initial load.
        /// </summary>
        public static FileManagementWindow OpenFileManagementWindowAsync()
        {
            var window = (FileManagementWindow)OpenSingletonWindowAsync(typeof(FileManagementWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((FileManagementWindowViewModel)window.DataContext).InitializeLoadAsync();
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region NoticeWindow

        /// <summary>
        /// Not a singleton: each call creates a separate notice window. The notice is applied
        /// before the window is shown. The NaN defaults for left and top leave placement to the
        /// window instead of fixed coordinates.
        /// </summary>
        public static NoticeWindow CreateNoticeWindowAsync(Notice notice,
            double left = Double.NaN, double top = Double.NaN)
        {
            if (notice == null) throw new ArgumentNullException("notice");

            var window = (NoticeWindow)WindowManager.CreateWindow(typeof(NoticeWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (NoticeWindowViewModel)window.DataContext;
                viewModel.Apply(notice);
                window.Left = left;
                window.Top = top;
                WindowManager.ShowNActivateWindowAsync(window);
            }), DispatcherPriority.Loaded);
            return window;
        }

        #endregion

        #region UploadDownloadWindow

        /// <summary>
        /// Only restores and activates the transfer window. Queuing transfers is done through
        /// EnqueueUploadDownloadAsync.
        /// </summary>
        public static UploadDownloadWindow OpenUploadDownloadWindowAsync()
        {
            return (UploadDownloadWindow)OpenSingletonWindowAsync(typeof(UploadDownloadWindow));
        }

        /// <summary>
        /// Ignored when signed out. The transfer window is fetched or created but not shown here.
        /// The request sequence is enumerated later on that window's dispatcher, not at call time.
        /// </summary>
        public static void EnqueueUploadDownloadAsync(IEnumerable<UploadDownloadRequest> requests)
        {
            if (Engine.GetIdentity() == null) return;

            var window = (UploadDownloadWindow)GetSingletonWindow(typeof(UploadDownloadWindow));
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var viewModel = (UploadDownloadWindowViewModel)window.DataContext;
                viewModel.UploadDownloadListViewModel.EnqueueUploadDownload(requests);
            }), DispatcherPriority.Loaded);
        }

        #endregion

        #region Common Window

        /// <summary>
        /// Forwards to the window manager, which also decides the first window shown at startup.
        /// </summary>
        public static void OpenProperWindowAsync()
        {
            WindowManager.DisplayProperWindowAsync();
        }

        /// <summary>
        /// This helper and the next ones forward the type and visibility filters unchanged to the
        /// window manager.
        /// </summary>
        public static void RestoreWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            WindowManager.RestoreNShowNActivateWindowAsync(windowType, isVisible: isVisible);
        }

        public static void MinimizeWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            WindowManager.MinimizeWindowAsync(windowType, isVisible: isVisible);
        }

        public static void CloseWindowAsync(Type windowType = null, bool? isVisible = null)
        {
            WindowManager.CloseWindowAsync(windowType, isVisible: isVisible);
        }

        /// <summary>
        /// A null window throws. A clone that the window manager cannot produce shows an
        /// information message and returns null.
        /// </summary>
        public static WindowBase CloneWindowAsync(WindowBase window)
        {
            if (window == null) throw new ArgumentNullException("window");

            var cloned = WindowManager.CloneWindow(window);
            if (cloned == null)
            {
                UIHelper.ShowInfo(global::Weldefen.Coolendar2.Properties.Resources.S_FailedToCloneWindow);
                return null;
            }
            // On the clone's own dispatcher its recovered position is cleared, the window is
            // shown, and an initial load is started when its view model implements
            // ILoadInitializableViewModel.
            cloned.Dispatcher.BeginInvoke(new Action(() =>
            {
                cloned.Left = cloned.Top = Double.NaN;
                WindowManager.ShowNActivateWindowAsync(cloned);// 초기 위치 지정 전에 IsVisible 속성을 설정하지 않기 위함.

                if (cloned.DataContext is ILoadInitializableViewModel)
                {
                    (cloned.DataContext as ILoadInitializableViewModel).InitializeLoadAsync();
                }
            }), DispatcherPriority.Loaded);
            return cloned;
        }

        /// <summary>
        /// Forwards the type and visibility filters with the topmost value to the window manager.
        /// </summary>
        public static void SetWindowTopmostAsync(Type windowType, bool? isVisible, bool topmost)
        {
            WindowManager.SetWindowTopmostAsync(windowType, isVisible, topmost);
        }

        /// <summary>
        /// Returns the window manager's list for the given type and visibility filters.
        /// AskIfUnendedUploadDownload uses the same lookup through the manager.
        /// </summary>
        public static IList<WindowBase> GetWindow(Type windowType = null, bool? isVisible = null)
        {
            return WindowManager.GetWindow(windowType, isVisible: isVisible);
        }

        #endregion
    }
}
