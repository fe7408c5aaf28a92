/*
 * Picks a list selection mode from a bound value: Extended when ConverterHelper.FalsyValueToFalse
 * returns true for it, otherwise Single.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Weldefen.Coolendar2.Converters
{
	public class TruthyValueToExtendedSelectionModeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ConverterHelper.FalsyValueToFalse(value) ? SelectionMode.Extended : SelectionMode.Single;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
