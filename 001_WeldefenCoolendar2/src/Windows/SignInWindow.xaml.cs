/*
 * Lets the user sign in while keeping a PasswordBox and the view model's Password in step by hand,
 * copying the value in both directions. DataContextChanged moves the PropertyChanged subscription
 * from the old view model to the new one. When IsInProgress turns false, focus moves to the first
 * input that still needs a value. When the address box loses focus, it is given the normalized
 * address.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Weldefen.Coolendar2.ViewModels;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.Windows
{
    /// <summary>
    /// Interaction logic for SignInWindow.xaml
    /// </summary>
    public partial class SignInWindow : VersatileWindow
    {
        public SignInWindow()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.SignInWindow_DataContextChanged;
        }

        private void FocusProperControlAsync()
        {
            // Background priority queues the focus change behind pending layout and input work, so
            // the text boxes show their current values when it runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The address is checked with IsNullOrWhiteSpace, but the user id only with
                // IsNullOrEmpty, so a user id made only of spaces counts as filled and focus goes
                // to the password.
                if (string.IsNullOrWhiteSpace(this.addressTextBox.Text))
                {
                    this.addressTextBox.Focus();
                }
                else if (string.IsNullOrEmpty(this.userIdTextBox.Text))
                {
                    this.userIdTextBox.Focus();
                }
                else
                {
                    this.passwordBox.Focus();
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void SignInWindowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var changedViewModel = sender as SignInWindowViewModel;
            // Writing only when the values differ avoids a needless PasswordChanged round trip
            // back into the view model.
            if (e.PropertyName == "Password" && changedViewModel != null && this.passwordBox.Password != changedViewModel.Password)
            {
                this.passwordBox.Password = changedViewModel.Password;
            }

            if (e.PropertyName != "IsInProgress")
            {
                return;
            }

            var signInWindowViewModel = this.DataContext as SignInWindowViewModel;
            // Focus moves only when a sign-in attempt ends, not when it starts.
            if (signInWindowViewModel != null && signInWindowViewModel.IsInProgress == false)
            {
                this.FocusProperControlAsync();
            }
        }

        private void SignInWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is SignInWindowViewModel)
            {
                ((SignInWindowViewModel)e.OldValue).PropertyChanged -= this.SignInWindowViewModel_PropertyChanged;
            }

            if (e.NewValue is SignInWindowViewModel)
            {
                var signInWindowViewModel = (SignInWindowViewModel)e.NewValue;
                // Removing before adding keeps one subscription if the same view model is assigned
                // again.
                signInWindowViewModel.PropertyChanged -= this.SignInWindowViewModel_PropertyChanged;
                signInWindowViewModel.PropertyChanged += this.SignInWindowViewModel_PropertyChanged;
                // A PasswordBox cannot be bound, so its text is copied both ways here.
                this.passwordBox.Password = signInWindowViewModel.Password;
            }
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var signInWindowViewModel = this.DataContext as SignInWindowViewModel;
            if (signInWindowViewModel != null)
            {
                // This also runs when code sets the box's Password; the view model then gets the
                // value it already holds.
                signInWindowViewModel.Password = this.passwordBox.Password;
            }
        }

        // When the dialog was canceled once, the SignInWindow could not be opened again, because it was left invalid.
        // So the viewmodel is made valid in LostKeyboardFocus: before the keyboard focus is lost, the viewmodel can't be valid.
        private void addressTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var signInWindowViewModel = this.DataContext as SignInWindowViewModel;
            if (signInWindowViewModel != null)
            {
                // The box gets NormalizeValue applied to the view model's Address, not to the
                // box's own text; nothing happens when the DataContext is not a
                // SignInWindowViewModel.
                this.addressTextBox.Text = CanonicalAddressResolveMethod.NormalizeValue(signInWindowViewModel.Address);
            }
        }
    }
}
