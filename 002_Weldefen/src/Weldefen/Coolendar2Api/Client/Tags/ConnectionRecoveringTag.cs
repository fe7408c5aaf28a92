namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// Announced with StateType.ConnectionRecovery: seconds left before the next attempt (0 while it runs) and the attempts failed so far.
    /// </summary>
    public class ConnectionRecoveringTag
    {
        public ConnectionRecoveringTag(int countDown, int failureCount)
        {
            CountDown = countDown;
            FailureCount = failureCount;
        }

        public int CountDown { get; private set; }

        public int FailureCount { get; private set; }
    }
}
