using System;

namespace Weldefen.Coolendar2.Uninstaller.ViewModels
{
    /// <summary>
    /// 오류가 발생했음을 전달하는 이벤트의 인자.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            // Null is rejected so Error handlers can always read Exception.Message.
            if (exception == null) { throw new ArgumentNullException("exception"); }
            this.Exception = exception;
        }

        /// <summary>
        /// 예외.
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
