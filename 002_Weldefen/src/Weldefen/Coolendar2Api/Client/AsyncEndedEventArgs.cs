using System;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Outcome of an asynchronous engine call: success, or the error that ended it.
    /// </summary>
    public class AsyncEndedEventArgs : EventArgs
    {
        public static readonly AsyncEndedEventArgs Success = new AsyncEndedEventArgs(null);

        public AsyncEndedEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }

        public bool IsSuccess
        {
            get { return Error == null; }
        }
    }

    /// <summary>
    /// Outcome of an asynchronous engine call with its result; the result is default when it failed.
    /// </summary>
    public class AsyncEndedEventArgs<T> : AsyncEndedEventArgs
    {
        public AsyncEndedEventArgs(Exception error)
            : base(error)
        {
        }

        public AsyncEndedEventArgs(Exception error, T result)
            : base(error)
        {
            Result = result;
        }

        public T Result { get; private set; }
    }
}
