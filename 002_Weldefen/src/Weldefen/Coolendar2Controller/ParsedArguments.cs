namespace Weldefen.Coolendar2Controller
{
    /// <summary>
    /// Parsed Arguments
    /// </summary>
    public class ParsedArguments
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedArguments"/> class.
        /// </summary>
        /// <param name="controlTarget"><see cref="ControlTarget"/></param>
        /// <param name="controlAction"><see cref="ControlAction"/></param>
        /// <param name="noSplashScreen">if no splash screen, true</param>
        /// <param name="noSignInWindow">if no signIn window, true</param>
        /// <param name="noSessionStartingWindow">if no session-starting window, true</param>
        /// <param name="address">operation address</param>
        /// <param name="id">user id</param>
        /// <param name="password">password</param>
        /// <param name="isSecure">if secured when signIn, true</param>
        public ParsedArguments(ControlTarget controlTarget, ControlAction controlAction, bool noSplashScreen, bool noSignInWindow, bool noSessionStartingWindow, string address, string id, string password, bool? isSecure)
        {
            // Values are set only here, and the private setters keep the object unchanged after
            // construction. Nothing is checked, so a null or empty address, id or password is
            // stored as given.
            this.ControlTarget = controlTarget;
            this.ControlAction = controlAction;
            this.NoSplashScreen = noSplashScreen;
            this.NoSignInWindow = noSignInWindow;
            this.NoSessionStartingWindow = noSessionStartingWindow;
            // The address is stored as given, with no scheme, port or path added here.
            this.Address = address;
            this.Id = id;
            this.Password = password;
            // A nullable keeps "not given" apart from false. CanonicalAddressResolveMethod.Resolve
            // returns both secure and plain addresses when it gets null.
            this.IsSecure = isSecure;
        }

        /// <summary>
        /// Gets <see cref="ControlTarget"/>
        /// </summary>
        public ControlTarget ControlTarget { get; private set; }

        /// <summary>
        /// Gets <see cref="ControlAction"/>
        /// </summary>
        public ControlAction ControlAction { get; private set; }

        /// <summary>
        /// Gets if no splash screen, true
        /// </summary>
        public bool NoSplashScreen { get; private set; }

        /// <summary>
        /// Gets if no signIn window, true
        /// </summary>
        public bool NoSignInWindow { get; private set; }

        /// <summary>
        /// Gets if no session-starting window, true
        /// </summary>
        public bool NoSessionStartingWindow { get; private set; }

        /// <summary>
        /// Gets operation address
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// Gets user id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets password
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets if secured when signIn, true
        /// </summary>
        public bool? IsSecure { get; private set; }
    }
}
