namespace Weldefen.Coolendar2Api.Client.Tags
{
    /// <summary>
    /// Announced with StateType.Identity after a sign-in.
    /// </summary>
    public class SignedInTag
    {
        public SignedInTag(Identity identity)
        {
            Identity = identity;
        }

        public Identity Identity { get; private set; }
    }
}
