using System;
using System.Collections.Generic;
using System.Linq;
using KaseBar.Properties;

namespace KaseBar
{
    /// <summary>
    /// Default settings of the Kase bar: box size in points and its bounds.
    /// </summary>
    internal static class DefaultSettings
    {
        public const double BoxSize = 10;
        public const double MinPoints = 1;
        public const double MaxPoints = 1000;
        public const EBoxSizeType BoxSizeType = EBoxSizeType.Points;

        public static IEnumerable<T> GetEnumsList<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static string GetBoxSizeTypesName(EBoxSizeType type)
        {
            switch (type)
            {
                case EBoxSizeType.FixedPrice:
                    return Resources.FixedPrice;
                case EBoxSizeType.Points:
                    return Resources.Points;
                default:
                    return type.ToString();
            }
        }
    }
}
