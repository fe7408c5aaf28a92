/*
 * Acts as a content control that carries a main icon, an overlay icon, a headline and a
 * description as dependency properties, and leaves all drawing to its default style. The static
 * constructor makes WPF look up that style by this type, so a theme style keyed on
 * ExtraLargeIconTile supplies the template that binds these four values. None of the properties
 * has a default, coercion or change callback; each just stores what a binding or setter gives it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Weldefen.Coolendar2.Controls
{
    public class ExtraLargeIconTile : ContentControl
    {
        /// <summary>
        /// Registered without metadata, so the icon, overlay, headline and description all start as
        /// null, and a template bound to them must cope with empty values.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ExtraLargeIconTile));
        public static readonly DependencyProperty OverlayIconProperty = DependencyProperty.Register("OverlayIcon", typeof(ImageSource), typeof(ExtraLargeIconTile));
        public static readonly DependencyProperty HeadlineProperty = DependencyProperty.Register("Headline", typeof(string), typeof(ExtraLargeIconTile));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ExtraLargeIconTile));

        static ExtraLargeIconTile()
        {
            // Without this override the control would resolve ContentControl's default style and
            // none of the four properties would appear on screen.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtraLargeIconTile), new FrameworkPropertyMetadata(typeof(ExtraLargeIconTile)));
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

        public ImageSource OverlayIcon
        {
            get
            {
                return (ImageSource)GetValue(OverlayIconProperty);
            }
            set
            {
                SetValue(OverlayIconProperty, value);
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
