using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VisualLibrary.Converters
{
	/// <summary>true -> Visible, false -> Collapsed; a parameter of true inverts.</summary>
	public class BoolToCollapsedConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or non-bool values count as false.
			bool visible = value is bool && (bool)value;
			// A XAML ConverterParameter arrives as a string, so "true" in any case, trimmed,
			// inverts like a bool true; any other parameter leaves the mapping as is.
			if ((parameter is bool && (bool)parameter) || (parameter is string && string.Equals(((string)parameter).Trim(), "true", StringComparison.OrdinalIgnoreCase)))
				visible = !visible;
			return visible ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Hidden reads back as false.
			bool visible = value is Visibility && (Visibility)value == Visibility.Visible;
			return (parameter is bool && (bool)parameter) || (parameter is string && string.Equals(((string)parameter).Trim(), "true", StringComparison.OrdinalIgnoreCase)) ? !visible : visible;
		}
	}
}
