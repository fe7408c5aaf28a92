namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// Whether the engine currently reaches the server of its session.
    /// </summary>
    public class ConnectionInfo
    {
        internal ConnectionInfo(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; private set; }

        public bool IsDisconnected
        {
            get { return !IsConnected; }
        }
    }
}
