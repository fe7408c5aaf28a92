using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// A text block that shows its Content with every http(s) address as a link opening in the
    /// user's browser.
    /// </summary>
    public class HyperlinkedText : TextBlock
    {
        /// <summary>
        /// A match runs up to the first whitespace, angle bracket or double quote, so an address
        /// inside quotes or angle brackets stops at the closing mark.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"https?://[^\s<>""]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public HyperlinkedText()
        {
            this.TextWrapping = TextWrapping.Wrap;
        }

        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(string), typeof(HyperlinkedText), new FrameworkPropertyMetadata(null, Content_Changed));

        /// <summary>
        /// A null Content is built as an empty string, which leaves no inlines at all.
        /// </summary>
        private static void Content_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HyperlinkedText)d).BuildInlines((string)e.NewValue ?? "");
        }

        private void BuildInlines(string content)
        {
            // All inlines are rebuilt on every change; no earlier run or link is kept.
            this.Inlines.Clear();
            int index = 0;
            foreach (Match match in UrlRegex.Matches(content))
            {
                if (match.Index > index)
                    this.Inlines.Add(new Run(content.Substring(index, match.Index - index)));

                Uri uri;
                // An invalid match is left as plain text: index is not advanced, so the next gap
                // run or the tail run takes it in.
                if (!Uri.TryCreate(match.Value, UriKind.Absolute, out uri))
                    continue;

                var link = new Hyperlink(new Run(match.Value)) { NavigateUri = uri };
                link.RequestNavigate += (_, e) =>
                {
                    try
                    {
                        // Shell execute opens the address with the user's default handler; a
                        // failure is shown to the user rather than thrown from the click.
                        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        UIHelper.ShowError(ex.Message);
                    }
                    // Marked handled so the Hyperlink does no navigation of its own.
                    e.Handled = true;
                };
                this.Inlines.Add(link);
                index = match.Index + match.Length;
            }
            if (index < content.Length)
                this.Inlines.Add(new Run(content.Substring(index)));
        }
    }
}
