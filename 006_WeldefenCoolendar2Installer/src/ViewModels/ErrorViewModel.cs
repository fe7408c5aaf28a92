/*
 * Holds the text of an error message for display. The text can only be set through ApplyException.
 */
using Weldefen.Coolendar2.Installer.Properties;
using Weldefen.Coolendar2InstallerApi;
using Weldefen.Coolendar2InstallerApi.ViewModels;
using System;
using System.Windows.Threading;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class ErrorViewModel : ClosableViewModel {
        public ErrorViewModel (Dispatcher dispatcher)
            : base (dispatcher) {
        }

        public string ErrorText {
            get { return this.errorText; }
            private set { this.SetProperty (ref this.errorText, value, "ErrorText"); }
        }
        private string errorText;

        /// <summary>
        /// Only the exception's Message is kept. A null exception, which is also the default,
        /// clears the text to an empty string.
        /// </summary>
        public void ApplyException (Exception exception = null) {
            this.ErrorText = exception != null
                ? exception.Message
                : "";
        }
    }
}
