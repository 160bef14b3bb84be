/*
 * Turns CAS enum values into display text for one-way WPF bindings. A CASItemType becomes a
 * localized period title, optionally shifted one period coarser. A CASMonthlyType is named by
 * CASRelease. The other enum types are formatted from their member names. Any other input gives
 * "None".
 */
using BeldeRia.TPO.CAS.EnumTypes;
using System;
using System.Globalization;
using System.Windows.Data;

namespace BeldeRia.TPO.CAS.Converters
{
    /// <summary>
    /// Converts CASItemType value to a description text
    /// </summary>
    public class CASTypesToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returned unchanged for null, for unrecognised types, and for CASItemType values
            // outside the four handled cases.
            string result = "None";

            if (value is CASItemType)
            {
                #region value is of CASItemType

                bool bUpTitle = false;

                // A parameter of "uptitle", in any letter case, picks the next coarser title:
                // Monthly gives Yearly, Weekly gives Quarterly, Daily gives Monthly, and
                // HalfHourly gives Daily.
                if (parameter != null && parameter.ToString().ToLowerInvariant() == "uptitle")
                    bUpTitle = true;

                switch ((CASItemType)value)
                {
                    case CASItemType.Monthly:
                        result = bUpTitle ? Properties.TPOResource.TitleYearly : Properties.TPOResource.TitleMonthly;
                        break;
                    case CASItemType.Weekly:
                        result = bUpTitle ? Properties.TPOResource.TitleQuarterly : Properties.TPOResource.TitleWeekly;
                        break;
                    case CASItemType.Daily:
                        result = bUpTitle ? Properties.TPOResource.TitleMonthly : Properties.TPOResource.TitleDaily;
                        break;
                    case CASItemType.HalfHourly:
                        result = bUpTitle ? Properties.TPOResource.TitleDaily : Properties.TPOResource.TitleItraday;
                        break;
                }
                #endregion value is of CASItemType
            }
            else if (value is CASMonthlyType)
            {
                result = Model.CASRelease.CASMothlyName((CASMonthlyType)value);
            }
            else if (value is CASWeeklyType)
            {
                result = ((CASWeeklyType)value).ToString();
                // Drops the first character of the enum member name and keeps the rest.
                result = result.Substring(1, result.Length - 1);
            }
            else if (value is CASDailyType)
            {
                result = ((CASDailyType)value).ToString();
                result = result.Substring(1, result.Length - 1);
            }
            else if (value is CASHalfHourlyType)
            {
                result = ((CASHalfHourlyType)value).ToString();
                // Drops a two-character prefix, then puts a colon after the next two characters.
                // For example, a remainder of 0930 becomes 09:30.
                result = result.Substring(2, result.Length - 2);
                result = result.Insert(2, ":");
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is provided.
            throw new NotSupportedException();
        }
    }
}
