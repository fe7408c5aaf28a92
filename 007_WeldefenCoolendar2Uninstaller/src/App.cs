/*
 * Starts the uninstaller's user interface. On startup it sets the WPF language to the current
 * culture, creates the main window, and binds a MainWindowViewModel to it as its data context; the
 * view model's close request closes the window. It then starts a half-second dispatcher timer that
 * keeps asking WPF to re-evaluate command availability for the rest of the run.
 */
using System;
using System.Windows;
using Weldefen.Coolendar2.Uninstaller.Windows;
using Weldefen.Coolendar2InstallerApi.SourceLibrary;
using Weldefen.Coolendar2.Uninstaller.Properties;
using Weldefen.Coolendar2InstallerApi.Configuration;
using Weldefen.Coolendar2InstallerApi;
using Weldefen.Coolendar2.Uninstaller.ViewModels;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Uninstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region 割禊 諒猿
        /// <summary>
        /// 500 밀리초마다 호출되는 타이머.
        /// </summary>
        private DispatcherTimer halfSecondTimer;
        #endregion

        #region 이벤트 처리
        /// <summary>
        /// 프로그램을 시작한 이벤트를 처리한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            /// 현재 문화권의 언어가 나오도록 한다.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            /// 창을 새로 생성한다.
            MainWindow mainWindow = new MainWindow();
            // The view model gets the window's dispatcher and passes it down to its child view
            // models, which use it to post work from background threads back to the UI thread.
            MainWindowViewModel data = new MainWindowViewModel(mainWindow.Dispatcher);
            // The view model never closes the window itself; it raises CloseRequested, and this
            // handler does the closing.
            data.CloseRequested += delegate { mainWindow.Close(); };
            mainWindow.DataContext = data;
            mainWindow.Show();

            // The timer is needed because commands such as cancel depend on state that changes
            // without any user input.
            this.halfSecondTimer = new DispatcherTimer();
            this.halfSecondTimer.Tick += this.halfSecondTimer_Tick;
            // Days, hours, minutes, seconds and milliseconds: 0, 0, 0, 0 and 500 give a 500 ms
            // interval.
            this.halfSecondTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            this.halfSecondTimer.Start();
        }

        /// <summary>
        /// 타이머의 이벤트를 처리한다.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void halfSecondTimer_Tick(object sender, EventArgs e)
        {
            // This raises CommandManager's requery event, so bindings that listen to it re-check
            // CanExecute even while the user does nothing.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }
}
