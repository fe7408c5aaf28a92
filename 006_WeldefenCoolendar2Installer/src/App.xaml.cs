/*
 * Sets up the installer when the application starts. It makes every WPF element format text for
 * the current culture and sets a static upgrade flag if the command line carries
 * /IsLaunchedByCoolendar2. It shows the main window with a view model that can close it, then
 * starts a half-second timer that keeps asking WPF to re-check whether each command can run.
 */
using System;
using System.Linq;
using System.Windows;
using Weldefen.Coolendar2.Installer.Windows;
using Weldefen.Coolendar2.Installer.ViewModels;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Globalization;

namespace Weldefen.Coolendar2.Installer {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private void Application_Startup(object sender, StartupEventArgs e) {
            // This runs before the main window is created, so the window and everything in it use
            // the current culture's language.
            FrameworkElement.LanguageProperty.OverrideMetadata (
                typeof (FrameworkElement),
                new FrameworkPropertyMetadata (
                    XmlLanguage.GetLanguage (CultureInfo.CurrentCulture.IetfLanguageTag)));

            // Skip(1) drops the executable path. The match ignores case, so
            // "/islaunchedbycoolendar2" also sets the flag.
            bool isLaunchedByCoolendar2App = Environment.GetCommandLineArgs ().Skip (1).FirstOrDefault (p => string.Compare (p, "/IsLaunchedByCoolendar2", true) == 0) != null;
            if (isLaunchedByCoolendar2App)
                IsUpgradeMode = true;

            MainWindow mainWindow = new MainWindow();
            var mainWindowViewModel = new MainWindowViewModel (mainWindow.Dispatcher);
            mainWindowViewModel.CloseRequested += (_, __) => mainWindow.Close();
            mainWindow.DataContext = mainWindowViewModel;
            mainWindow.Show ();

            // Every 500 ms the tick calls InvalidateRequerySuggested, which makes WPF ask commands
            // again whether they can run. State such as InstallationViewModel.CanCancel changes on
            // worker threads without raising any notice.
            this.halfSecondTimer = new DispatcherTimer ();
            this.halfSecondTimer.Tick += this.halfSecondTimer_Tick;
            this.halfSecondTimer.Interval = new TimeSpan (0, 0, 0, 0, 500);
            this.halfSecondTimer.Start ();
        }

        private void halfSecondTimer_Tick (object sender, EventArgs e) {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested ();
        }

        /// <summary>
        /// The flag starts false and is only ever set to true, once, during startup.
        /// </summary>
        public static bool IsUpgradeMode { get; private set; }
        private DispatcherTimer halfSecondTimer;
    }
}
