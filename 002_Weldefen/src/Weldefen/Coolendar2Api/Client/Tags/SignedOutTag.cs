namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// Announced with StateType.Identity after a sign-out; Identity is the one signed out.
    /// </summary>
    public class SignedOutTag
    {
        public SignedOutTag(Identity identity)
        {
            Identity = identity;
        }

        public Identity Identity { get; private set; }
    }
}
