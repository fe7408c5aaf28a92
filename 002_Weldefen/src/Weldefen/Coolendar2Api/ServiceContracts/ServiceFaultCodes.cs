namespace Weldefen.Coolendar2Api.ServiceContracts
{
    /// <summary>
    /// Fault code names of the FaultException a service throws; the fault's reason is a message
    /// a user can read.
    /// </summary>
    public static class ServiceFaultCodes
    {
        public const string SessionAborted = "SessionAborted";
        public const string SignInFailed = "SignInFailed";
        public const string AccessDenied = "AccessDenied";
        public const string NotFound = "NotFound";
        public const string InvalidArgument = "InvalidArgument";
    }
}
