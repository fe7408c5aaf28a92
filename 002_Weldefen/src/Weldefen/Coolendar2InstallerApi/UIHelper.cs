using System;
using System.Windows;

namespace Weldefen.Coolendar2InstallerApi
{
    /// <summary>
    /// Message boxes over the wizard's main window; callable from worker threads.
    /// </summary>
    public static class UIHelper
    {
        public static void ShowError(string message)
        {
            Show(message, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }

        public static MessageBoxResult AskYesNo(string message)
        {
            return Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        }

        public static MessageBoxResult AskOkCancel(string message, MessageBoxResult defaultResult)
        {
            return Show(message, MessageBoxButton.OKCancel, MessageBoxImage.Question, defaultResult);
        }

        /// <summary>
        /// The box is shown on the UI thread, owned by the main window and titled like it.
        /// </summary>
        private static MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            var application = Application.Current;
            if (application == null)
                return MessageBox.Show(message, "", button, image, defaultResult);

            return application.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
            {
                var owner = application.MainWindow;
                return owner != null
                    ? MessageBox.Show(owner, message, owner.Title, button, image, defaultResult)
                    : MessageBox.Show(message, "", button, image, defaultResult);
            }));
        }
    }
}
