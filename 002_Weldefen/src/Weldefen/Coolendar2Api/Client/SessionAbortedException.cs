using System;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// The server ended the session, or it was signed out while a call was under way.
    /// </summary>
    [Serializable]
    public class SessionAbortedException : Exception
    {
        public SessionAbortedException(string message)
            : base(message)
        {
        }
    }
}
