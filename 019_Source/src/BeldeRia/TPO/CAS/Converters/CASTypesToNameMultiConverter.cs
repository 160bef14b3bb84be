/*
 * Multi-binding converter that formats a CAS enum from the first bound value, using an optional
 * int in the second value. For CASItemType, a negative int gives a period title, and other ints
 * defer to CASTypesToNameConverter. For CASHalfHourlyType, a negative int gives a 1-based block
 * number, and other ints give a shifted hh:mm time. Every other case defers to the single-value
 * converter held in singleConv. The result is "None" when nothing matches.
 */
using BeldeRia.TPO.CAS.EnumTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace BeldeRia.TPO.CAS.Converters
{
    /// <summary>
    /// Converts CASItemType value to a description text
    /// </summary>
    public class CASTypesToNameMultiConverter : IMultiValueConverter
    {
        #region Properties

        private List<CASHalfHourlyType> _casHHs = null;
        /// <summary>
        /// Built lazily on first access and cached for the converter's lifetime. Enum.GetValues
        /// returns the members in ascending order of their underlying values, and that order gives
        /// the block numbers below.
        /// </summary>
        public List<CASHalfHourlyType> CASHHs
        {
            get
            {
                if (_casHHs == null)
                {
                    var cashhtype = Enum.GetValues(typeof(CASHalfHourlyType)) as CASHalfHourlyType[];
                    _casHHs = cashhtype.ToList();
                }
                return _casHHs;
            }
        }
        #endregion Properties

        CASTypesToNameConverter singleConv = new CASTypesToNameConverter();


        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "None";

            // A null or empty values array, or a first value of any other type, leaves "None".
            if (values != null && values.Length > 0)
            {
                var firstVal = values.First();
                if (
                      (firstVal is CASItemType)
                      || (firstVal is CASMonthlyType)
                      || (firstVal is CASWeeklyType)
                      || (firstVal is CASDailyType)
                      || (firstVal is CASDailyType)
                      || (firstVal is CASHalfHourlyType)
                   )
                {
                    // Without an int second value, the code falls to the last branch. That branch
                    // passes a null parameter, so "uptitle" is ignored there.
                    if (values.Length > 1 && values.ElementAt(1) is int)
                    {
                        if (firstVal is CASItemType)
                        {
                            // A negative int selects title mode. This matches the single
                            // converter, except that HalfHourly without "uptitle" gives
                            // TitleBlockNumber instead of TitleItraday.
                            if ((int)values.ElementAt(1) < 0)
                            {
                                bool bUpTitle = false;

                                if (parameter != null && parameter.ToString().ToLowerInvariant() == "uptitle")
                                    bUpTitle = true;

                                switch ((CASItemType)firstVal)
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
                                        result = bUpTitle ? Properties.TPOResource.TitleDaily : Properties.TPOResource.TitleBlockNumber;
                                        break;
                                }
                            }
                            else
                            {
                                result = (string)singleConv.Convert(firstVal, targetType, parameter, culture);
                            }
                        }
                        else if (firstVal is CASHalfHourlyType)
                        {
                            if ((int)values.ElementAt(1) < 0)
                            {
                                // Gives the member's 1-based position in CASHHs. The first member
                                // gives "1".
                                result = (CASHHs.IndexOf((CASHalfHourlyType)firstVal) + 1).ToString();

                            }
                            else
                            {
                                // The int is treated as seconds, with 28800 subtracted. For
                                // example, 32400 gives an offset of 3600, and a member whose
                                // digits are 0930 then yields 9*3600 + 30*60 + 3600 = 37800
                                // seconds, shown as 10:30.
                                int offsetVal = (int)values.ElementAt(1) - 28800;
                                string valStr = ((CASHalfHourlyType)firstVal).ToString();
                                string valNUM = valStr.Substring(2, valStr.Length - 2);

                                int hh;
                                int mm;
                                // The hours come from the first two digits after the two-character
                                // prefix, and the minutes from the next two. If either parse
                                // fails, the result stays "None".
                                if (Int32.TryParse(valNUM.Substring(0, 2), out hh) && Int32.TryParse(valNUM.Substring(2, 2), out mm))
                                {
                                    int finalVal = mm * 60 + hh * 60 * 60 + offsetVal;
                                    // One day is added or subtracted at most once. For example,
                                    // digits 2330 with an offset of 3600 give 88200, which wraps
                                    // to 1800 and is shown as 00:30.
                                    if (finalVal < 0)
                                    {
                                        //Before 0:00 - Yesterday
                                        finalVal += 24 * 60 * 60;
                                    }
                                    else if (finalVal >= 24 * 60 * 60)
                                    {
                                        //After 24:00 - Tomorrow
                                        finalVal -= 24 * 60 * 60;
                                    }
                                    TimeSpan ts = new TimeSpan(0,0,finalVal);                                    
                                    result = ts.ToString(@"hh\:mm");
                                }
                            }
                        }
                        else
                        {
                            // Other CAS enum types ignore the int and the parameter.
                            result = (string)singleConv.Convert(firstVal, targetType, null, culture);
                        }
                    }
                    else
                    {
                        result = (string)singleConv.Convert(firstVal, targetType, null, culture);
                    }
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IMultiValueConverter Members
    }
}
