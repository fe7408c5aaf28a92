using System;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// An error the engine met outside any call's callback, such as a failed sync poll.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
