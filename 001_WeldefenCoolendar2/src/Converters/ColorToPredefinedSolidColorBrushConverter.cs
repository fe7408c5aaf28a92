/*
 * Value converter that maps a Color, or a non-null Color?, to the brush in
 * PredefinedColors.AllBrushes whose color equals PredefinedColors.ToPredefinedColor of the input.
 * Conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Linq;

namespace Weldefen.Coolendar2.Converters
{
    /// <summary>
    /// I know Color to SolidColorBrush
    /// </summary>
    [ValueConversion(typeof(Color), typeof(SolidColorBrush))]
    [ValueConversion(typeof(Nullable<Color>), typeof(SolidColorBrush))]
    public class ColorToPredefinedSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Color) || !(value is Nullable<Color>))
            {
                throw new ArgumentException("The value is not a Color or Color? type.");
            }

            if (value == null)
            {
                throw new ArgumentException("The value can not be null.");
            }

            // A boxed Color? with a value is an ordinary boxed Color at run time, so both branches
            // unwrap the same color.
            Color predefinedColor = (value is Color) ? PredefinedColors.ToPredefinedColor((Color)value) : PredefinedColors.ToPredefinedColor(((Nullable<Color>)value).Value);
            // First with a predicate throws InvalidOperationException when no brush in AllBrushes
            // has the mapped color.
            return PredefinedColors.AllBrushes.First<SolidColorBrush>(p => p.Color == predefinedColor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because ConvertBack always throws, this converter suits only one-way bindings.
            throw new NotSupportedException();
        }
    }
}
