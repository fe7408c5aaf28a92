/*
 * Acts as a text box that turns Return into a search and Escape into a cancel, passing the current
 * Text to commands supplied by the host. SearchCommand and CancelSearchCommand are the host's
 * commands; SearchCommandCore and CancelSearchCommandCore are lazily built DelegateCommands that
 * wrap them and can be bound from the template. Both routes check IsReadOnly and the host
 * command's CanExecute before acting, and a cancel also clears the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Controls
{
    public class SearchTextBox : TextBox
    {
        public static readonly DependencyProperty SearchCommandProperty = DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchTextBox));
        public static readonly DependencyProperty CancelSearchCommandProperty = DependencyProperty.Register("CancelSearchCommand", typeof(ICommand), typeof(SearchTextBox));

        static SearchTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        /// <summary>
        /// Built on first read of the matching Core property and then reused, so every binding gets
        /// the same instance.
        /// </summary>
        private DelegateCommand searchCommandCore;
        private DelegateCommand cancelSearchCommandCore;

        public SearchTextBox()
        {
            KeyDown += SearchTextBox_KeyDown;
        }

        public ICommand SearchCommand
        {
            get
            {
                return (ICommand)GetValue(SearchCommandProperty);
            }
            set
            {
                SetValue(SearchCommandProperty, value);
            }
        }

        public ICommand CancelSearchCommand
        {
            get
            {
                return (ICommand)GetValue(CancelSearchCommandProperty);
            }
            set
            {
                SetValue(CancelSearchCommandProperty, value);
            }
        }

        public ICommand SearchCommandCore
        {
            get
            {
                if (searchCommandCore == null)
                {
                    searchCommandCore = new DelegateCommand(Search, CanSearch);
                }

                return searchCommandCore;
            }
        }

        public ICommand CancelSearchCommandCore
        {
            get
            {
                if (cancelSearchCommandCore == null)
                {
                    cancelSearchCommandCore = new DelegateCommand(CancelSearch, CanCancelSearch);
                }

                return cancelSearchCommandCore;
            }
        }

        /// <summary>
        /// Search needs a host command: with SearchCommand null, or the text box read-only, nothing
        /// runs.
        /// </summary>
        private bool CanSearch()
        {
            return (!IsReadOnly && SearchCommand != null && SearchCommand.CanExecute(Text));
        }

        private void Search()
        {
            // Checked again because the key handler calls Search directly, without going through
            // the command's CanExecute.
            if (!CanSearch())
                return;

            SearchCommand.Execute(Text);
        }

        private bool CanCancelSearch()
        {
            // Unlike search, cancel is allowed with no CancelSearchCommand; then Escape only
            // clears the text.
            return (!IsReadOnly && (CancelSearchCommand == null || CancelSearchCommand.CanExecute(Text)));
        }

        private void CancelSearch()
        {
            if (!CanCancelSearch())
                return;

            if (CancelSearchCommand != null)
            {
                CancelSearchCommand.Execute(Text);
            }

            // Cleared after the command ran, so the command received the text as it was before the
            // cancel.
            Text = string.Empty;
        }

        void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Search();
                // Marked handled even when the search was skipped, so parent elements never
                // receive this Return key.
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelSearch();
                e.Handled = true;
            }
        }
    }
}
