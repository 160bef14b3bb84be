/*
 * WPF value converters for the restore views. One formats a size as text with two decimals and a
 * unit, one picks a text brush from a nullable restore verdict, and one bundles several bound
 * values into a single array for a command parameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using BrineLia;

namespace OBRITIA.Converters
{
    class WeightToWeightFormatConverter: IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is double)
            {
                double i = (double)value;
                // Positive values under 0.01 are shown as 0.01 so that a tiny nonzero size does
                // not read as zero. For example, 0.004 gives "0.01 Mb" and 3.5 gives "3.50 Mb";
                // zero and negative values pass through unchanged.
                if (i < 0.01 && i > 0)
                    i = 0.01;
                return string.Format("{0} {1}", i.ToString("F2"), parameter != null ? parameter.ToString() : "Mb");
            }
            // Null or non-double input ends up here and throws.
            throw new System.ArgumentException();
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    class CanBeRestoredToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // A null verdict is olive, true is blue and false is red; a non-bool value fails the
            // cast.
            if (value == null)
                return new SolidColorBrush(Colors.Olive);

            return new SolidColorBrush((bool)value ? Colors.Blue : Colors.Red);
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    public class ArrayCommandParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns a new array of the bound values in binding order.
            return values.ToArray();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
