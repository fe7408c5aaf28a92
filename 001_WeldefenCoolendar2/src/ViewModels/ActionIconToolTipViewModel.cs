namespace Weldefen.Coolendar2.ViewModels
{
    using System;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Weldefen.Coolendar2Api.Client;
    using Weldefen.Coolendar2Api.Client.Tags;
    using Properties = Weldefen.Coolendar2.Properties;

    /// <summary>
    /// Represents a ViewModel type for the <see cref="Views.ActionIconToolTip"/>.
    /// </summary>
    public class ActionIconToolTipViewModel : UpdatableViewModel
    {
        #region Fields

        private bool isSignedIn = false;
        private string userId = null;
        private string host = null;
        private SecurityMode? securityMode = null;
        private bool isConnected = false;
        /// <summary>
        /// Field initializers run before the constructor, so App and App.Engine must already be
        /// available when the first instance is created.
        /// </summary>
        private ImageSource actionIcon = App.GetActionIcon();
        private string action = GetActionString(null);
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionIconToolTipViewModel"/> class on the specified dispather.
        /// </summary>
        /// <param name="dispatcher">A <see cref="Dispatcher"/> instance representing a Dispatcher object that the ViewModel is asociated with.</param>
        public ActionIconToolTipViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
            // Weak listeners, so the application's events do not keep this view model alive.
            App.AddActionIconChangedEventListener(this);
            App.AddNoticeCountChangedEventListener(this);

            this.ContentViewState = ContentViewState.Normal;

            // Queues a full refresh of identity, connection and action text.
            this.Update();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether an <see cref="Identity"/> exists.
        /// </summary>
        public bool IsSignedIn
        {
            get { return isSignedIn; }
            set { this.SetProperty(ref isSignedIn, value, "IsSignedIn"); }
        }

        /// <summary>
        /// Gets or sets the identifier of the signed-in user.
        /// The default is <c>null</c>.
        /// </summary>
        public string UserId
        {
            get { return userId; }
            set { this.SetProperty(ref userId, value, "UserId"); }
        }

        /// <summary>
        /// Gets or sets the host name. Returns the string representing the host.
        /// The default is <c>null</c>.
        /// </summary>
        public string Host
        {
            get { return host; }
            set { this.SetProperty(ref host, value, "Host"); }
        }

        public SecurityMode? SecurityMode
        {
            get { return securityMode; }
            // The three flags derive from this value, so a change notifies all of them as well.
            private set { this.SetProperty(ref securityMode, value, "SecurityMode", "IsNoSecurityMode", "IsNormalSecurityMode", "IsHighSecurityMode"); }
        }

        public bool IsNoSecurityMode
        {
            get { return this.SecurityMode == ViewModels.SecurityMode.No; }
            // Only true selects a mode; setting false leaves the current mode unchanged. The same
            // rule applies to the other two flags.
            set { this.SecurityMode = value ? ViewModels.SecurityMode.No : this.SecurityMode; }
        }

        public bool IsNormalSecurityMode
        {
            get { return this.SecurityMode == ViewModels.SecurityMode.Normal; }
            set { this.SecurityMode = value ? ViewModels.SecurityMode.Normal : this.SecurityMode; }
        }

        public bool IsHighSecurityMode
        {
            get { return this.SecurityMode == ViewModels.SecurityMode.High; }
            set { this.SecurityMode = value ? ViewModels.SecurityMode.High : this.SecurityMode; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Engine"/> has established the connection.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set { this.SetProperty(ref isConnected, value, "IsConnected"); }
        }

        /// <summary>
        /// Gets or sets an icon which represents the current action.
        /// </summary>
        public ImageSource ActionIcon
        {
            get { return actionIcon; }
            set { this.SetProperty(ref actionIcon, value, "ActionIcon"); }
        }

        /// <summary>
        /// Gets or sets a text string which represents the current action.
        /// </summary>
        public string Action
        {
            get { return action; }
            set { this.SetProperty(ref action, value, "Action"); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Both handled events write their properties through the dispatcher at Loaded priority and
        /// return true; other managers go to the base class.
        /// </summary>
        public override bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(App.ActionIconChangedWeakEventManager))
            {
                var actionIconChangedEventArgs = e as ActionIconChangedEventArgs;
                this.BeginInvoke(new Action(() =>
                {
                    this.ActionIcon = actionIconChangedEventArgs.Icon;
                }), DispatcherPriority.Loaded);
                return true;
            }
            else if (managerType == typeof(App.NoticeCountChangedWeakEventManager))
            {
                this.BeginInvoke(new Action(() =>
                {
                    // Rebuilt without a tag, so a connection recovery message already shown is
                    // replaced by the engine state or the notice count.
                    this.Action = GetActionString();
                }), DispatcherPriority.Loaded);
                return true;
            }
            return base.ReceiveWeakEvent(managerType, sender, e);
        }

        /// <summary>
        /// Four texts depending on whether a countdown is running and whether earlier attempts
        /// failed. Example: CountDown 10 and FailureCount 2 give the countdown text with 10 and 3.
        /// </summary>
        public static string GetConnectionRecoveryString(ConnectionRecoveringTag tag)
        {
            if (tag == null) throw new ArgumentNullException("tag");

            if (tag.CountDown > 0)
            {
                if (tag.FailureCount > 0)
                {
                    return string.Format(
                        Properties.Resources.S_ConnectionRecoverCountdown,
                        tag.CountDown,
                        tag.FailureCount + 1
                    );
                }
                else
                {
                    return string.Format(
                        Properties.Resources.S_FirstConnectionRecoverCountdown,
                        tag.CountDown
                    );
                }
            }
            else
            {
                if (tag.FailureCount > 0)
                {
                    return string.Format(
                        Properties.Resources.S_ConnectionRecovering,
                        tag.FailureCount + 1
                    );
                }
                else
                {
                    return string.Format(
                        Properties.Resources.S_FirstConnectionRecovering
                    );
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the action string.
        /// </summary>
        /// <returns>
        /// The localized strings that represnts a current action state.
        /// </returns>
        private static string GetActionString(object tag = null)
        {
            // Order of precedence: a recovery tag, then the foreground action, then the background
            // action, then pending notices, then the idle text.
            if (tag is ConnectionRecoveringTag)
            {
                return GetConnectionRecoveryString(tag as ConnectionRecoveringTag);
            }
            else if (App.Engine.ActionState != ActionState.None)
            {
                return App.Engine.ActionState.ToLocalizedString();
            }
            else if (App.Engine.BackgroundActionState != ActionState.None)
            {
                return App.Engine.BackgroundActionState.ToLocalizedString();
            }
            else if (App.NoticeCount != 0)
            {
                return string.Format(Properties.Resources.S_TheNNoticeMessageExists, App.NoticeCount);
            }
            else
            {
                return ActionState.None.ToLocalizedString();
            }
        }

        /// <summary>
        /// Handles the changes for <see cref="IsSignedIn"/>, <see cref="UserId"/> and <see cref="Host"/>.
        /// </summary>
        void ApplyChangedIdentity()
        {
            // A null identity means signed out, and the user id and host are cleared; the security
            // mode is read either way.
            Identity identity = App.Engine.GetIdentity();
            this.IsSignedIn = identity != null;
            this.UserId = this.IsSignedIn ? identity.Id : null;
            this.Host = this.IsSignedIn ? identity.ServiceUri.Host : null;
            this.SecurityMode = App.GetSecurityMode();
        }

        /// <summary>
        /// Handles the changes for <see cref="IsConnected"/>.
        /// </summary>
        void ApplyChangedConnection()
        {
            this.IsConnected = App.Engine.ConnectionInfo.IsConnected;
        }

        /// <summary>
        /// Handles the changes for <see cref="Action"/>.
        /// </summary>
        void ApplyChangedInfomationForActionString(object tag = null)
        {
            this.Action = GetActionString(tag);
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Only these state types change the tooltip: Identity refreshes the identity, Connection the
        /// connection, and the three others the action text with the given tag.
        /// </summary>
        protected override void Update(StateType stateType, TagType tagType, object tag)
        {
            base.Update(stateType, tagType, tag);

            if (stateType == StateType.Identity
                || stateType == StateType.ActionState
                || stateType == StateType.ConnectionRecovery
                || stateType == StateType.BackgroundActionState
                || stateType == StateType.Connection)
            {
                // The properties are written through the dispatcher at Loaded priority, as in
                // ReceiveWeakEvent.
                this.BeginInvoke(new Action(() =>
                {
                    if (stateType == StateType.Identity)
                    {
                        this.ApplyChangedIdentity();
                    }

                    if (stateType == StateType.Connection)
                    {
                        this.ApplyChangedConnection();
                    }

                    if (
                        stateType == StateType.ActionState
                        || stateType == StateType.ConnectionRecovery
                        || stateType == StateType.BackgroundActionState)
                    {
                        this.ApplyChangedInfomationForActionString(tag);
                    }
                }), DispatcherPriority.Loaded);
            }
        }

        protected override void Update()
        {
            base.Update();

            // Refreshes everything in one dispatcher call; the action text gets no tag, so no
            // recovery message appears here.
            this.BeginInvoke(new Action(() =>
            {
                this.ApplyChangedIdentity();
                this.ApplyChangedConnection();
                this.ApplyChangedInfomationForActionString();
            }), DispatcherPriority.Loaded);
        }
        #endregion
    }
}
