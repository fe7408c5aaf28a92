/*
 * Maps a null bound value to false and passes others through. Back, false becomes null and true
 * returns unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Weldefen.Coolendar2.Converters
{
	public class NullToFalseConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value ?? false;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value ? null : value;
		}
	}
}
