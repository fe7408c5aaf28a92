namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// What a <see cref="StateChangedEventArgs" /> announces.
    /// </summary>
    public enum StateType
    {
        /// <summary>Signed in or out; the tag is a SignedInTag or SignedOutTag.</summary>
        Identity,
        /// <summary>ConnectionInfo changed.</summary>
        Connection,
        /// <summary>Retrying a lost connection; the tag is a ConnectionRecoveringTag.</summary>
        ConnectionRecovery,
        /// <summary>ActionState changed.</summary>
        ActionState,
        /// <summary>BackgroundActionState changed.</summary>
        BackgroundActionState,
        /// <summary>Data changed, here or by sync; TagType and the tag say what.</summary>
        Tagged,
        /// <summary>A reminder time was reached; the tag is a RemindingTag.</summary>
        Reminding,
    }
}
