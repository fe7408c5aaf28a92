/*
 * Carries the failure that caused an Error event. The constructor rejects null with
 * ArgumentNullException, so Exception is never null.
 */
using System;

namespace Weldefen.Coolendar2.Installer.ViewModels {
    public class ErrorEventArgs : EventArgs {
        public ErrorEventArgs (Exception exception) {
            if (exception == null)
                throw new ArgumentNullException ("exception");
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
