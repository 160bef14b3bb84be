/*
 * Turns an integer item number into a brush whose colour lies partway between ColorFrom and
 * ColorTo, for WPF bindings. The colours and the item range are static, so every converter
 * instance shares them, and they must be set before the first binding is evaluated. Convert takes
 * its colour from GetTransitionalColor2, and GetTransitionalColor is not called from here.
 * Converting back is refused.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace BrineLia.SyraRia {
    public class ItemNoToColorConverter : IValueConverter {
        /// <summary>
        /// Static, so changing these recolours every later conversion in the process, not just one
        /// binding.
        /// </summary>
        public static Color ColorFrom { get; set; }
        public static Color ColorTo { get; set; }

        public static int FirstItemNo { get; set; }
        public static int LastItemNo { get; set; }

        /// <summary>
        /// The value must be a boxed int, or the cast throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var nItem = (int)value;
            return new SolidColorBrush(GetTransitionalColor2(nItem));
        }

        public static Color GetTransitionalColor(int nValue) {
            // The fraction is the item number over the size of the range and is not offset by
            // FirstItemNo. For example, First=0, Last=9 and nValue=5 give 0.5.
            double dblPercentage = ((double)nValue) / (LastItemNo - FirstItemNo + 1);
            // Red is only a starting struct, because all four channels are overwritten below.
            Color clrTransitional = Colors.Red;
            int nDifferenceA = Math.Abs(ColorFrom.A - ColorTo.A);

            // Each channel starts from the smaller of the two values and adds the scaled
            // difference, so it runs from low to high whichever colour is lower. For example,
            // From.R=200, To.R=100 and 0.25 give 125.
            clrTransitional.A = (ColorFrom.A >= ColorTo.A) ? ColorTo.A : ColorFrom.A;
            clrTransitional.A += (byte)(nDifferenceA * dblPercentage);

            var nDifferenceR = Math.Abs(ColorFrom.R - ColorTo.R);
            clrTransitional.R = (ColorFrom.R >= ColorTo.R) ? ColorTo.R : ColorFrom.R;
            clrTransitional.R += (byte)(nDifferenceR * dblPercentage);

            var nDifferenceG = Math.Abs(ColorFrom.G - ColorTo.G);

            clrTransitional.G = (ColorFrom.G >= ColorTo.G) ? ColorTo.G : ColorFrom.G;
            clrTransitional.G += (byte)(nDifferenceG * dblPercentage);

            var nDifferenceB = Math.Abs(ColorFrom.B - ColorTo.B);
            clrTransitional.B = (ColorFrom.B >= ColorTo.B) ? ColorTo.B : ColorFrom.B;
            clrTransitional.B += (byte)(nDifferenceB * dblPercentage);

            return clrTransitional;
        }

        public static Color GetTransitionalColor2(int nValue) {
            double dblPercentage = ((double)nValue) / (LastItemNo - FirstItemNo + 1);
            Color clrTransitional = Colors.Red;
            int nDifferenceA = Math.Abs(ColorFrom.A - ColorTo.A);

            // Alpha uses the same low-to-high rule as GetTransitionalColor.
            clrTransitional.A = (ColorFrom.A >= ColorTo.A) ? ColorTo.A : ColorFrom.A;
            clrTransitional.A += (byte)(nDifferenceA * dblPercentage);

            var difference = Math.Abs(ColorFrom.R - ColorTo.R);
            // R, G and B start at ColorFrom and move toward ColorTo. For example, From.R=200,
            // To.R=100 and 0.25 give 200-25=175.
            clrTransitional.R = ColorFrom.R;
            if (ColorFrom.R <= ColorTo.R)
                clrTransitional.R += (byte)(difference * dblPercentage);
            else
                clrTransitional.R -= (byte)(difference * dblPercentage);

            difference = Math.Abs(ColorFrom.G - ColorTo.G);
            clrTransitional.G = ColorFrom.G;
            if (ColorFrom.G <= ColorTo.G)
                clrTransitional.G += (byte)(difference * dblPercentage);
            else
                clrTransitional.G -= (byte)(difference * dblPercentage);

            difference = Math.Abs(ColorFrom.B - ColorTo.B);
            clrTransitional.B = ColorFrom.B;
            if (ColorFrom.B <= ColorTo.B)
                clrTransitional.B += (byte)(difference * dblPercentage);
            else
                clrTransitional.B -= (byte)(difference * dblPercentage);

            return clrTransitional;
        }

        /// <summary>
        /// Conversion is one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
