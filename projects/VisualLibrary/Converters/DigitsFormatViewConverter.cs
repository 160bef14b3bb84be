using System;
using System.Globalization;

namespace VisualLibrary.Converters
{
	/// <summary>Shows a number with its significant decimals; parameter "currency" shows it as money.
	/// (Callers call Convert directly: it needs no WPF binding interface.)</summary>
	public class DigitsFormatViewConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double d = System.Convert.ToDouble(value, culture);
			if (string.Equals(parameter as string, "currency", StringComparison.OrdinalIgnoreCase))
				return d.ToString("C", culture);
			return d.ToString("#,0.##########", culture);
		}
	}
}
