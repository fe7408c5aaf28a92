using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.ViewModels
{
    /// <summary>
    /// The sign-in window: server address, id and password (or the saved ticket of an auto
    /// sign-in), secure connection and auto sign-in. Signing in goes through App.SignInAsync, which
    /// saves the latest sign-in; WindowManager closes the window once the engine is signed in.
    /// </summary>
    public class SignInWindowViewModel : VersatileWindowViewModel, ISupportInitialize
    {
        /// <summary>
        /// The text the password box shows while a saved ticket stands in for the password.
        /// </summary>
        internal const string TicketPlaceholder = "*********************";

        private string address = "";
        private string userId = "";
        private string password = "";
        private string ticket = "";
        private bool isSecure;
        private bool isAutoSignIn;
        private int initializationCount;
        private ICommand signInCommand;

        public SignInWindowViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
            this.ContentViewState = ContentViewState.Normal;
        }

        public event EventHandler<SignInCompletedEventArgs> SignInCompleted;

        public bool IsInInitialization
        {
            get { return this.initializationCount > 0; }
        }

        public string Address
        {
            get { return this.address; }
            set { this.SetProperty(ref this.address, value ?? "", "Address"); }
        }

        public string UserId
        {
            get { return this.userId; }
            set
            {
                // Another id cannot use the saved ticket of the previous one.
                if (this.SetProperty(ref this.userId, value ?? "", "UserId") && !this.IsInInitialization)
                    this.ForgetTicket();
            }
        }

        public string Password
        {
            get { return this.password; }
            set
            {
                if (this.SetProperty(ref this.password, value ?? "", "Password") && !this.IsInInitialization && this.password != TicketPlaceholder)
                    this.Ticket = "";
            }
        }

        /// <summary>
        /// The ticket of the latest auto sign-in; empty when none is kept.
        /// </summary>
        public string Ticket
        {
            get { return this.ticket; }
            set { this.SetProperty(ref this.ticket, value ?? "", "Ticket", "IsTicketUsed"); }
        }

        public bool IsTicketUsed
        {
            get { return this.ticket != ""; }
        }

        public bool IsSecure
        {
            get { return this.isSecure; }
            set
            {
                // Turning the secure connection off is confirmed by the user.
                if (!value && this.isSecure && !this.IsInInitialization &&
                    UIHelper.AskOkCancel(Properties.Resources.SignInWindowViewModel_S_IsSecureWarning, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                {
                    this.OnPropertyChanged("IsSecure");
                    return;
                }
                this.SetProperty(ref this.isSecure, value, "IsSecure");
            }
        }

        public bool IsAutoSignIn
        {
            get { return this.isAutoSignIn; }
            set
            {
                // Keeping a ticket on this computer is confirmed by the user.
                if (value && !this.isAutoSignIn && !this.IsInInitialization &&
                    UIHelper.AskOkCancel(Properties.Resources.SignInWindowViewModel_S_AutoSignInWarning, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                {
                    this.OnPropertyChanged("IsAutoSignIn");
                    return;
                }
                if (this.SetProperty(ref this.isAutoSignIn, value, "IsAutoSignIn") && !value && !this.IsInInitialization)
                    this.ForgetTicket();
            }
        }

        public ICommand SignInCommand
        {
            get
            {
                if (this.signInCommand == null)
                    this.signInCommand = new DelegateCommand(this.SignIn, this.CanSignIn);
                return this.signInCommand;
            }
        }

        public void BeginInit()
        {
            this.initializationCount++;
        }

        public void EndInit()
        {
            this.initializationCount--;
        }

        private void ForgetTicket()
        {
            if (this.ticket == "")
                return;
            this.Ticket = "";
            if (this.password == TicketPlaceholder)
                this.Password = "";
        }

        public bool CanSignIn()
        {
            if (this.IsInProgress || string.IsNullOrWhiteSpace(this.address))
                return false;
            return this.IsTicketUsed || (this.userId != "" && this.password != "");
        }

        /// <summary>
        /// Signs in with the saved ticket while it stands, else with the id and password.
        /// </summary>
        public void SignIn()
        {
            if (!this.CanSignIn())
                return;

            this.ContentViewState = ContentViewState.Progress;
            Action<Coolendar2Api.Client.AsyncEndedEventArgs<string>> callback = e =>
            {
                this.BeginInvoke(() =>
                {
                    this.ContentViewState = ContentViewState.Normal;
                    if (!e.IsSuccess)
                        return;

                    var handler = this.SignInCompleted;
                    if (handler != null)
                        handler(this, new SignInCompletedEventArgs(e.Result));
                });
            };

            var address = this.address.Trim();
            if (this.IsTicketUsed)
                App.SignInAsync(address, this.ticket, this.isSecure, this.isAutoSignIn, true, callback: callback);
            else
                App.SignInAsync(address, this.userId, this.password, this.isSecure, this.isAutoSignIn, true, callback: callback);
        }
    }
}
