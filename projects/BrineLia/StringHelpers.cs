using System;
using System.Globalization;
using System.Linq;

namespace BrineLia
{
    /// <summary>Counts of decimals a number needs to be shown exactly (for "F{n}" formats).</summary>
    public static class StringHelpers
    {
        /// <summary>Decimals of the value (up to 15 significant digits), kept within [countIntMin, countIntMax]; countFloatMax > 0 caps them.</summary>
        public static int GetStringFormatDoubleCountForValue(double value, int countIntMin, int countIntMax, int countFloatMax)
        {
            int count = 0;
            if (!double.IsNaN(value) && !double.IsInfinity(value))
            {
                string text = value.ToString("G15", CultureInfo.InvariantCulture);
                int e = text.IndexOf('E');
                int exponent = e >= 0 ? int.Parse(text.Substring(e + 1), CultureInfo.InvariantCulture) : 0;
                string mantissa = e >= 0 ? text.Substring(0, e) : text;
                int dot = mantissa.IndexOf('.');
                count = Math.Max(0, (dot >= 0 ? mantissa.Length - dot - 1 : 0) - exponent);
            }
            if (countFloatMax > 0)
                count = Math.Min(count, countFloatMax);
            return Math.Max(countIntMin, Math.Min(countIntMax, count));
        }

        /// <summary>Most decimals any of the values needs; whole numbers count as one decimal when intWithFormatF1.</summary>
        public static int GetOptimizeStringFormatDoubleCountForValues(double[] values, bool intWithFormatF1)
        {
            int count = values.Select(v => GetStringFormatDoubleCountForValue(v, 0, 15, 0)).DefaultIfEmpty(0).Max();
            return count == 0 && intWithFormatF1 ? 1 : count;
        }
    }
}
