/*
 * Replaces chosen sides of a bound Thickness with sides from the converter parameter, where a
 * negative side means keep the bound side. Both inputs may be a Thickness or anything
 * ThicknessConverter accepts, such as a string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Weldefen.Coolendar2.Converters
{
	public class ThicknessOverrideConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (parameter == null)
				return value;

			Thickness overrideThickness = parameter is Thickness
				? (Thickness)parameter
				: (Thickness)new ThicknessConverter().ConvertFrom(parameter);

			// When all four sides are negative nothing would change, so the value is returned
			// without parsing.
			if (overrideThickness.Left < 0.0d && overrideThickness.Top < 0.0d && overrideThickness.Right < 0.0d && overrideThickness.Bottom < 0.0d)
				return value;

			Thickness baseThickness = value is Thickness
				? (Thickness)value
				: (Thickness)new ThicknessConverter().ConvertFrom(value);

			// For example, value 5,5,5,5 with parameter "-1,10,-1,0" gives 5,10,5,0; a zero side
			// still overrides.
			return new Thickness(
				overrideThickness.Left < 0.0d ? baseThickness.Left : overrideThickness.Left,
				overrideThickness.Top < 0.0d ? baseThickness.Top : overrideThickness.Top,
				overrideThickness.Right < 0.0d ? baseThickness.Right : overrideThickness.Right,
				overrideThickness.Bottom < 0.0d ? baseThickness.Bottom : overrideThickness.Bottom
				);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
