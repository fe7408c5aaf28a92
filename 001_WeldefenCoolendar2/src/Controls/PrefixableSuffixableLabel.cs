using System.Windows;
using System.Windows.Controls;

namespace Weldefen.Coolendar2.Controls
{
    /// <summary>
    /// Shows Prefix, Text and Suffix joined as DisplayedText; subclasses may build the text their
    /// own way by overriding AdjustDisplayedText.
    /// </summary>
    public class PrefixableSuffixableLabel : Control
    {
        static PrefixableSuffixableLabel()
        {
            // Makes the control look for a default style keyed by its own type instead of
            // Control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PrefixableSuffixableLabel), new FrameworkPropertyMetadata(typeof(PrefixableSuffixableLabel)));
        }

        public PrefixableSuffixableLabel()
        {
            // The virtual call runs before any subclass constructor body, so an override must not
            // depend on fields a subclass constructor sets.
            this.AdjustDisplayedText();
        }

        /// <summary>
        /// A change to any of the three parts rebuilds DisplayedText through the possibly
        /// overridden method.
        /// </summary>
        static void Part_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PrefixableSuffixableLabel).AdjustDisplayedText();
        }

        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            set { SetValue(PrefixProperty, value); }
        }
        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register("Prefix", typeof(string), typeof(PrefixableSuffixableLabel), new FrameworkPropertyMetadata(Part_Changed));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(PrefixableSuffixableLabel), new FrameworkPropertyMetadata(Part_Changed));

        public string Suffix
        {
            get { return (string)GetValue(SuffixProperty); }
            set { SetValue(SuffixProperty, value); }
        }
        public static readonly DependencyProperty SuffixProperty =
            DependencyProperty.Register("Suffix", typeof(string), typeof(PrefixableSuffixableLabel), new FrameworkPropertyMetadata(Part_Changed));

        public string DisplayedText
        {
            get { return (string)GetValue(DisplayedTextProperty); }
            // Outside code can only read it; only this class and subclasses can set it, through
            // the key.
            protected set { SetValue(DisplayedTextPropertyKey, value); }
        }
        private static readonly DependencyPropertyKey DisplayedTextPropertyKey =
            DependencyProperty.RegisterReadOnly("DisplayedText", typeof(string), typeof(PrefixableSuffixableLabel), new FrameworkPropertyMetadata(""));
        public static readonly DependencyProperty DisplayedTextProperty = DisplayedTextPropertyKey.DependencyProperty;

        protected virtual void AdjustDisplayedText()
        {
            // Null parts format as empty: Prefix "(", Text null and Suffix ")" give "()".
            this.DisplayedText = string.Format("{0}{1}{2}", this.Prefix, this.Text, this.Suffix);
        }
    }
}
