/*
 * Acts as a button that shows one color from the fixed palette in PredefinedColors. Any Color
 * assigned is first coerced by PredefinedColors.ToPredefinedColor. The change callback then finds
 * the brush in PredefinedColors.AllBrushes whose color equals the coerced value and publishes it
 * through the read-only ColorBrush for the template to paint with. SideLength is a plain size that
 * defaults to 16 and has no callback.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Controls
{
    public class PredefinedColorButton : ButtonBase
    {
        /// <summary>
        /// Coercion runs before the change callback, so Color_Changed always receives a palette
        /// color. The callback does not run for the default value, which is why ColorBrush has its
        /// own matching default.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(PredefinedColorButton), new FrameworkPropertyMetadata(PredefinedColors.DefaultColor, Color_Changed, Color_Coerce));

        /// <summary>
        /// Read-only: only code holding this key, here the private setter, can change ColorBrush;
        /// bindings and styles can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey ColorBrushPropertyKey = DependencyProperty.RegisterReadOnly("ColorBrush", typeof(SolidColorBrush), typeof(PredefinedColorButton), new FrameworkPropertyMetadata(PredefinedColors.DefaultColorBrush));
        public static readonly DependencyProperty ColorBrushProperty = ColorBrushPropertyKey.DependencyProperty;

        public static readonly DependencyProperty SideLengthProperty = DependencyProperty.Register("SideLength", typeof(double), typeof(PredefinedColorButton), new FrameworkPropertyMetadata(16d));

        static PredefinedColorButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PredefinedColorButton), new FrameworkPropertyMetadata(typeof(PredefinedColorButton)));
        }

        public Color Color
        {
            get
            {
                return (Color)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }

        private static void Color_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (PredefinedColorButton)d;

            // FirstOrDefault returns null when no palette brush has exactly this color, and the
            // fallback then shows DefaultColorBrush instead.
            @this.ColorBrush = PredefinedColors.AllBrushes.FirstOrDefault(p => p.Color == (Color)e.NewValue) ?? PredefinedColors.DefaultColorBrush;
        }

        private static object Color_Coerce(DependencyObject d, object value)
        {
            // Runs on every set, including from bindings, so the stored Color is whatever
            // ToPredefinedColor returns for the requested value, not necessarily the value itself.
            return PredefinedColors.ToPredefinedColor((Color)value);
        }

        public SolidColorBrush ColorBrush
        {
            get
            {
                return (SolidColorBrush)GetValue(ColorBrushProperty);
            }
            private set
            {
                SetValue(ColorBrushPropertyKey, value);
            }
        }

        public double SideLength
        {
            get
            {
                return (double)GetValue(SideLengthProperty);
            }
            set
            {
                SetValue(SideLengthProperty, value);
            }
        }
    }
}
