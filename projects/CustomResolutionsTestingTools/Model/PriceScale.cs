using System;
using System.Globalization;
using CustomResolutionsTypes;

namespace CustomResolutionsTestingTools.Model
{
    /// <summary>
    /// Price format of the test instrument: prices are multiples of MinMovement * PointValue.
    /// </summary>
    public class PriceScale : IPriceScale
    {
        public double MinMovement { get; set; }
        public double PointValue { get; set; }

        public double PriceFromString(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture);
        }

        /// <param name="full">all decimals of the price step, otherwise without trailing zeros</param>
        public string PriceToString(double price, bool full)
        {
            int decimals = Decimals(MinMovement * PointValue);
            return full
                ? price.ToString("F" + decimals, CultureInfo.CurrentCulture)
                : Math.Round(price, decimals).ToString(CultureInfo.CurrentCulture);
        }

        private static int Decimals(double step)
        {
            if (!(step > 0) || double.IsInfinity(step))
                return 0;
            // 0.03125 -> "0.03125" -> 5
            string text = ((decimal)step).ToString(CultureInfo.InvariantCulture);
            int point = text.IndexOf('.');
            return point < 0 ? 0 : Math.Min(text.Length - point - 1, 10);
        }
    }
}
