/*
 * Label that puts a user id in parentheses after its text, between prefix and suffix, and rebuilds
 * the shown string whenever UserId changes.
 */
using System.Windows;

namespace Weldefen.Coolendar2.Controls
{
    public class SimpleUserLabel : PrefixableSuffixableLabel
    {
        static void UserId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SimpleUserLabel).AdjustDisplayedText();
        }

        public string UserId
        {
            get { return (string)GetValue(UserIdProperty); }
            set { SetValue(UserIdProperty, value); }
        }
        public static readonly DependencyProperty UserIdProperty =
            DependencyProperty.Register("UserId", typeof(string), typeof(SimpleUserLabel),
                    new FrameworkPropertyMetadata(UserId_Changed));

        /// <summary>
        /// With Prefix "[", Text "Ann", UserId "a1" and Suffix "]", this gives "[Ann(a1)]". A null
        /// or empty UserId drops the parentheses and gives "[Ann]".
        /// </summary>
        protected override void AdjustDisplayedText()
        {
            if (string.IsNullOrEmpty(this.UserId))
            {
                this.DisplayedText = string.Format("{0}{1}{2}", this.Prefix, this.Text, this.Suffix);
            }
            else
            {
                this.DisplayedText = string.Format("{0}{1}({2}){3}", this.Prefix, this.Text, this.UserId, this.Suffix);
            }
        }
    }
}
