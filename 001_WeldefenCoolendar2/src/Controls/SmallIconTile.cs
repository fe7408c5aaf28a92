/*
 * Acts as a content control that carries an icon, a headline, a description and an
 * IsNonHighlighted flag as dependency properties, with all layout left to the default style found
 * by this type. None of the four has a change callback or coercion; they only hold values for the
 * template to bind. The reference and string properties start as null and the flag starts as
 * false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Controls
{
    public class SmallIconTile : ContentControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(SmallIconTile));
        /// <summary>
        /// A bool with no metadata, so it defaults to false; what it changes on screen is decided
        /// by the style.
        /// </summary>
        public static readonly DependencyProperty IsNonHighlightedProperty = DependencyProperty.Register("IsNonHighlighted", typeof(bool), typeof(SmallIconTile));
        public static readonly DependencyProperty HeadlineProperty = DependencyProperty.Register("Headline", typeof(string), typeof(SmallIconTile));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SmallIconTile));

        static SmallIconTile()
        {
            // Without this override the control would use ContentControl's default style and none
            // of these properties would be shown.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SmallIconTile), new FrameworkPropertyMetadata(typeof(SmallIconTile)));
        }

        public ImageSource Icon
        {
            get
            {
                return (ImageSource)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        public bool IsNonHighlighted
        {
            get
            {
                return (bool)GetValue(IsNonHighlightedProperty);
            }
            set
            {
                SetValue(IsNonHighlightedProperty, value);
            }
        }

        public string Headline
        {
            get
            {
                return (string)GetValue(HeadlineProperty);
            }
            set
            {
                SetValue(HeadlineProperty, value);
            }
        }

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }
    }
}
