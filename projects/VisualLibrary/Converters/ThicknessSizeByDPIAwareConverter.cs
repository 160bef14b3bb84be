using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VisualLibrary.Converters
{
	/// <summary>A thickness given in device pixels, in WPF units at the system DPI (a 1 px line stays 1 px).</summary>
	public class ThicknessSizeByDPIAwareConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double k = new DawHelper().PixelSize;
			Thickness t = (Thickness)value;
			return new Thickness(t.Left * k, t.Top * k, t.Right * k, t.Bottom * k);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double k = new DawHelper().PixelSize;
			Thickness t = (Thickness)value;
			return new Thickness(t.Left / k, t.Top / k, t.Right / k, t.Bottom / k);
		}
	}
}
