/*
 * Turns a file path string into its shell file icon for binding, with the converter parameter
 * choosing the size. A blank or non-string path becomes an empty string before the lookup.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Weldefen.Coolendar2.SourceLibrary;

namespace Weldefen.Coolendar2.Converters
{
	[ValueConversion(typeof(string), typeof(BitmapSource))]
	public class StringToShellFileIconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string filePath = value as string;
			if (string.IsNullOrWhiteSpace(filePath))
				filePath = "";

			string parameterText = parameter as string;
			if (string.IsNullOrWhiteSpace(parameterText))
				parameterText = "";

			// The parameter is matched after ToLower. "small" and "large" pick those sizes;
			// anything else, blank included, keeps ExtraLarge.
			ShellIconSize sis = ShellIconSize.ExtraLarge;
			switch (parameterText.ToLower())
			{
			case "small":
				sis = ShellIconSize.Small;
				break;
			case "large":
				sis = ShellIconSize.Large;
				break;
			}
			
			return ShellIcon.GetFileIcon(filePath, sis);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
