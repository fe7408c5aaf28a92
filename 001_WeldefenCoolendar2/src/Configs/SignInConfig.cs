namespace Weldefen.Coolendar2
{
    /// <summary>
    /// The latest sign-in: the address and id the sign-in window offers, and the ticket of an auto
    /// sign-in (null when the user did not ask for it).
    /// </summary>
    public class SignInConfig : Config
    {
        public SignInConfig()
        {
        }

        public SignInConfig(SignInConfig other)
        {
            this.Address = other.Address;
            this.Id = other.Id;
            this.IsSecure = other.IsSecure;
            this.Ticket = other.Ticket;
        }

        public string Address { get; set; }

        public string Id { get; set; }

        public bool IsSecure { get; set; }

        public string Ticket { get; set; }

        protected override string FileName
        {
            get { return "SignInConfig.xml"; }
        }

        public static SignInConfig Load()
        {
            return Load<SignInConfig>("SignInConfig.xml");
        }
    }
}
